/*
 * Keeps the editor's list box selection in step with a shared DataSeries collection, selecting the
 * index of each added item and the position a removed one left.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    public partial class DataSeriesEditorView : CustomWindow
    {
        public DataSeriesEditorView ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Chaining to the parameterless constructor creates _listBox before the collection handler
        /// can run.
        /// </summary>
        public DataSeriesEditorView ( ObservableCollection<DataSeries> dataSeriesCollection ) : this ()
        {
            dataSeriesCollection.CollectionChanged += DataSeriesCollection_CollectionChanged;
        }

        public DataSeriesEditorView ( ObservableCollection<DataSeries> dataSeriesCollection, Window owner )
            : this (dataSeriesCollection)
        {
            Owner = owner;
        }

        protected override void OnClosed ( System.EventArgs e )
        {
            base.OnClosed(e);
        }

        private void DataSeriesCollection_CollectionChanged ( object sender, NotifyCollectionChangedEventArgs e )
        {
            switch ( e.Action )
            {
                case NotifyCollectionChangedAction.Add:
                    // Adding to a three-item collection gives NewStartingIndex 3, so index 3, the
                    // fourth entry, gets selected.
                    _listBox.SelectedIndex = e.NewStartingIndex;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removing index 1 selects whatever the list box now holds at index 1.
                    _listBox.SelectedIndex = e.OldStartingIndex;
                    break;
                // Replace, Move and Reset keep the current selection.
                default:
                    break;
            }
        }
    }
}
