/*
 * Presents an Array1DDescriptor to the view by building an ArrayGridViewModel that lays out the
 * array as one row or one column of cells. The grid reads the parameter, number format, update
 * settings, device and help through delegates on the descriptor, so changes to these reach it
 * without a rebuild. A change of orientation, parameter, device or element count disposes the grid
 * and builds a new one, because the cell layout is fixed when the grid is created. The view model
 * also gives the label text, the search matches within it and fixed margins, and it copies the
 * current Metro style into each grid it builds.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a one-dimensional array grid: the label, and the grid of the array's
    /// elements laid out in a row or a column as the descriptor says. The grid reads, edits,
    /// copies and pastes the values; it is made anew when the array, its layout or its size
    /// changes.
    /// </summary>
    public class Array1DViewModel : ComponentViewModelBase
    {
        /// <summary>
        /// Every grid built here uses this row height.
        /// </summary>
        private const int CellHeight = 19;

        private readonly Array1DDescriptor _descriptor;
        private readonly AbstractClipboard _clipboard;
        private readonly ParameterDocumentUserRegistry _registry;
        private readonly ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly bool _readOnly;
        /// <summary>
        /// This is replaced on each rebuild and set to null by Dispose.
        /// </summary>
        private ArrayGridViewModel _arrayGridViewModel;
        /// <summary>
        /// Kept here so that a grid built after a layout change gets the current style.
        /// </summary>
        private bool _isMetroStyle;
        private double _minHeight;

        public Array1DViewModel(Array1DDescriptor descriptor, AbstractClipboard clipboard, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider,
            bool readOnly = false)
            : base(descriptor, serviceProvider)
        {
            _descriptor = descriptor;
            _clipboard = clipboard;
            _registry = registry;
            _pollingGroupProvider = pollingGroupProvider;
            _userInteraction = userInteraction;
            _readOnly = readOnly;
            BuildArrayGrid();
        }

        public ArrayGridViewModel ArrayGridViewModel => _arrayGridViewModel;

        /// <summary>
        /// The label: the identifier, with the units in brackets when there are any.
        /// </summary>
        public string Identifier => LocalizedString.IsNullOrEmpty(_descriptor.Units)
            ? _descriptor.Identifier?.ToString()
            : _descriptor.Identifier + " (" + _descriptor.Units + ")";

        /// <summary>
        /// The label joins the identifier and the units, so a highlight on either property is
        /// matched against the whole label. For example, with "Curve" and "mm" a search for "mm"
        /// finds it in "Curve (mm)".
        /// </summary>
        public MatchCollection HighlightedIdentifierText =>
            _descriptor.HighlightedProperty != null
            && (_descriptor.HighlightedProperty.PropertyName == nameof(Array1DDescriptor.Identifier) || _descriptor.HighlightedProperty.PropertyName == nameof(Array1DDescriptor.Units))
                ? _descriptor.HighlightedProperty.Regex.Matches(Identifier ?? string.Empty)
                : null;

        public Array1DDescriptor.ArrayOrientation Orientation => _descriptor.Orientation;

        public double MinHeight
        {
            get { return _minHeight; }
            set
            {
                _minHeight = value;
                SignalPropertyChanged(nameof(MinHeight));
            }
        }

        public bool IsMetroStyle
        {
            get { return _isMetroStyle; }
            set
            {
                _isMetroStyle = value;
                // Style changes are forwarded to the current grid; a grid built later gets the
                // style from the stored field instead.
                _arrayGridViewModel.IsMetroStyle = value;
                SignalPropertyChanged(nameof(IsMetroStyle));
            }
        }

        public int MarginLeft => 1;

        public int MarginTop => 1;

        public int MarginRight => 2;

        public int MarginBottom => 2;

        public int LabelMarginLeft => 2;

        public int LabelMarginTop => 1;

        public int LabelMarginRight => 2;

        public int LabelMarginBottom => 3;

        public override void Dispose()
        {
            base.Dispose();
            // The grid is disposed after the base class and then cleared, so that a later rebuild
            // or Dispose does not reach the old one.
            _arrayGridViewModel?.Dispose();
            _arrayGridViewModel = null;
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            var helpInformation = _descriptor.HelpInformation;
            if (helpInformation == null)
            {
                return null;
            }
            // The description is chosen each time it is read: with UseSidDescription set, it comes
            // from the current parameter descriptor, which may be null; otherwise the user's text
            // is used.
            return new HelpInformationDescriptorViewModel(helpInformation, ServiceProvider, () => helpInformation.UseSidDescription
                ? helpInformation.GetSidDescription(_descriptor.ParameterDescriptor?.Description)
                : helpInformation.Description);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(Array1DDescriptor.Orientation):
                case nameof(Array1DDescriptor.ParameterName):
                case nameof(Array1DDescriptor.DeviceName):
                case nameof(Array1DDescriptor.Elements):
                    // The old grid is disposed before a new one is built. Then Orientation and
                    // ArrayGridViewModel are signalled so that the view binds to the new grid.
                    _arrayGridViewModel?.Dispose();
                    BuildArrayGrid();
                    SignalPropertyChanged(nameof(Orientation));
                    SignalPropertyChanged(nameof(ArrayGridViewModel));
                    break;
                case nameof(Array1DDescriptor.Identifier):
                case nameof(Array1DDescriptor.Units):
                    SignalPropertyChanged(nameof(Identifier));
                    break;
                case nameof(Array1DDescriptor.HighlightColor):
                    // The highlight color is pushed into the existing grid, so no rebuild is
                    // needed.
                    _arrayGridViewModel.HighlightColor = _descriptor.HighlightColor;
                    break;
                case nameof(Array1DDescriptor.HighlightedProperty):
                    SignalPropertyChanged(nameof(HighlightedIdentifierText));
                    break;
            }
        }

        private void BuildArrayGrid()
        {
            // The element count is read once, which fixes the grid size until the next rebuild;
            // the other settings stay live through the delegates below.
            int elements = _descriptor.Elements;
            var arrayGridDescriptor = new ArrayGridDescriptor(() => _descriptor.ParameterName,
                () => _descriptor.NumberFormat,
                () => _descriptor.UpdateContinuously,
                () => _descriptor.UpdatePriority,
                () => _descriptor.DeviceName,
                () => _descriptor.HelpInformation,
                elements);
            bool vertical = _descriptor.Orientation == Array1DDescriptor.ArrayOrientation.Vertical;
            // With 8 elements, a Vertical grid has 8 rows and 1 column, and a Horizontal one has 1
            // row and 8 columns. While the descriptor is unknown, Elements is 0, which gives zero
            // rows or zero columns.
            _arrayGridViewModel = new ArrayGridViewModel(arrayGridDescriptor, CellHeight, _descriptor.HighlightColor, _clipboard, _registry, _pollingGroupProvider,
                vertical ? elements : 1, vertical ? 1 : elements, _userInteraction, ServiceProvider, _readOnly)
            {
                IsMetroStyle = _isMetroStyle
            };
        }
    }
}
