/*
 * A WPF view for a three-dimensional lookup table, showing a horizontal index array, a vertical
 * index array and an output array, each in its own grid with an identifier label. Each time a
 * non-null data context arrives, the handler copies margin values from LookupTable3DViewModel onto
 * the labels and grids. CommitChanges asks the three grids to commit in turn, and selection always
 * reports the single node held in Tag. Dispose drops event subscribers and detaches the
 * data-context handler that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.Tool
{
    public partial class LookupTable3DView : ITableView, IRunModeSelectable, IDisposable
    {
        public event Action<IEnumerable<Node>> SelectedNodesChanged;

        public LookupTable3DView()
        {
            InitializeComponent();
            DataContextChanged += LookupTable3DView_DataContextChanged;
        }

        public void Dispose()
        {
            // Setting the event to null removes every subscriber at once.
            SelectedNodesChanged = null;
            DataContextChanged -= LookupTable3DView_DataContextChanged;
        }

        #region Private Properties
        /// <summary>
        /// This is a direct cast, so a non-null DataContext of any other type throws
        /// InvalidCastException, and a null DataContext yields null.
        /// </summary>
        private LookupTable3DViewModel LookupTable3DViewModel => (LookupTable3DViewModel)DataContext;
        #endregion
        #region Public Methods
        public bool CommitChanges()
        {
            // The && operator short-circuits, so if the horizontal grid fails, the vertical and
            // output grids are not committed at all. The result is true only when all three
            // commit.
            return _horizontalIndexArrayGrid.CommitChanges() && _verticalIndexArrayGrid.CommitChanges() && _outputArrayGrid.CommitChanges();
        }

        public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
        {
            // The mouse arguments are ignored. The result is always a one-element array built from
            // Tag, which holds a null element when Tag is null and throws when Tag is not a Node.
            return new Node[] { (Node)Tag };
        }
        #endregion
        #region Private Methods
        private void LookupTable3DView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the data context is cleared, the margins from the previous view model are left
            // as they were.
            if (DataContext == null)
            {
                return;
            }
            // Thickness takes left, top, right, bottom. The horizontal index label gets the shared
            // right margin plus its own bottom spacing, while the grids below use
            // ArrayBottomMargin.
            _horizontalIndexIdentifierTextBlock.Margin = new Thickness(0, 0, LookupTable3DViewModel.MarginRight, LookupTable3DViewModel.HorzIndexLabelBottomMargin);
            _horizontalIndexArrayGrid.Margin = new Thickness(0, 0, LookupTable3DViewModel.MarginRight, LookupTable3DViewModel.ArrayBottomMargin);
            // The vertical index label is the only element here with a left margin. It shares
            // ArrayBottomMargin with the grids.
            _verticalIndexIdentifierTextBlock.Margin = new Thickness(LookupTable3DViewModel.MarginLeft, 0, 0, LookupTable3DViewModel.ArrayBottomMargin);
            _verticalIndexArrayGrid.Margin = new Thickness(LookupTable3DViewModel.VertIndexArrayLeftMargin, 0, LookupTable3DViewModel.VertIndexArrayRightMargin, LookupTable3DViewModel.ArrayBottomMargin);
            _outputArrayGrid.Margin = new Thickness(0, 0, LookupTable3DViewModel.MarginRight, LookupTable3DViewModel.ArrayBottomMargin);
            _outputIdentifierTextBlock.Margin = new Thickness(0, 0, LookupTable3DViewModel.MarginRight, 0);
        }
        #endregion
    }
}
