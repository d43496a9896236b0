using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of one row of a data grid: the row's parameter, shown as text in the Value
    /// column and, unless the row is read-only, edited there in place; the identifier, units,
    /// description and group come from the row descriptor. Rows that scroll out of view stop
    /// polling their parameter; the row types with an editor of their own set
    /// ValueEditorViewModel.
    /// </summary>
    public class DataGridRowDescriptorViewModel : SingleParameterComponentViewModel
    {
        private readonly Action _invalidateVisibility;
        private bool _isSelected;
        private bool _isVisible = true;

        /// <param name="rowDescriptorIndex">The row's place among the rows of the grid.</param>
        /// <param name="invalidateVisibility">Asks the grid to tell the rows again which of them
        /// are in view, after a change that moves rows.</param>
        /// <param name="allowInPlacePropertyEditing">Whether the identifier, units and description
        /// can be edited in the grid's cells.</param>
        /// <param name="supportsTrendingWhileEditing">Whether the row can be added to a trend while
        /// its value is being edited.</param>
        /// <param name="isConnectivityRequired">Whether the row shows a value only while its device
        /// is connected; a row with an editor of its own that handles the connection sets it
        /// false.</param>
        public DataGridRowDescriptorViewModel(DataGridRowDescriptor rowDescriptor, int rowDescriptorIndex, DataGridDescriptor dataGridDescriptor,
            ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, Action invalidateVisibility,
            IServiceProvider serviceProvider, IUserInteraction userInteraction, bool isSelected, bool allowInPlacePropertyEditing,
            bool supportsTrendingWhileEditing = false, bool isConnectivityRequired = true)
            : base(rowDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            RowDescriptor = rowDescriptor;
            RowDescriptorIndex = rowDescriptorIndex;
            DataGridDescriptor = dataGridDescriptor;
            _invalidateVisibility = invalidateVisibility;
            _isSelected = isSelected;
            AllowInPlacePropertyEditing = allowInPlacePropertyEditing;
            SupportsTrendingWhileEditing = supportsTrendingWhileEditing;
            IsConnectivityRequired = isConnectivityRequired;
        }

        public DataGridRowDescriptor RowDescriptor { get; }

        public int RowDescriptorIndex { get; }

        public DataGridDescriptor DataGridDescriptor { get; }

        public bool AllowInPlacePropertyEditing { get; }

        public bool SupportsTrendingWhileEditing { get; }

        public bool IsConnectivityRequired { get; }

        public LocalizedString Identifier => RowDescriptor.Identifier;

        public LocalizedString Units => RowDescriptor.Units;

        public LocalizedString Description => RowDescriptor.Description;

        public LocalizedString GroupName => RowDescriptor.GroupName;

        public override bool ReadOnly => RowDescriptor.ReadOnly;

        public override Priority UpdatePriority => RowDescriptor.UpdatePriority;

        /// <summary>
        /// A row out of view is read once rather than polled.
        /// </summary>
        public override bool UpdateContinuously => RowDescriptor.UpdateContinuously && IsVisible;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                SignalPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Set by the grid as the row scrolls in and out of view.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }
                _isVisible = value;
                SignalPropertyChanged(nameof(IsVisible));
                if (RowDescriptor.UpdateContinuously)
                {
                    base.DescriptorPropertyChanged(new PropertyChangedEventArgs(nameof(UpdateContinuously)));
                }
            }
        }

        /// <summary>
        /// The editor of the value, for the row types that have one (null for the others and for
        /// read-only rows).
        /// </summary>
        public object ValueEditorViewModel { get; protected set; }

        /// <summary>
        /// The value as text. Setting it writes the text, as typed in the current culture, to the
        /// device; a value the parameter does not accept is not written and Error says why.
        /// </summary>
        public string Value
        {
            get { return ParameterValue; }
            set
            {
                if (ReadOnly || Parameter == null)
                {
                    return;
                }
                var textValue = new TextValue(value, CultureInfo.CurrentCulture);
                var basicParameter = Parameter as IBasicParameter;
                if (basicParameter != null && !basicParameter.IsValidValue(textValue))
                {
                    Error = string.Format("\"{0}\" is not a valid value.\n\n{1}", value, GetWriteConstraintString(Parameter));
                    SignalPropertyChanged(nameof(Value));
                    return;
                }
                IsUserChangingValue = true;
                WriteValue(textValue);
            }
        }

        /// <summary>
        /// The parameter's initial value from its specification, as text.
        /// </summary>
        public virtual string DefaultValue => RowDescriptor.DefaultValue?.AsString();

        /// <summary>
        /// What a trend needs to plot the row's parameter.
        /// </summary>
        public virtual TrendServicePlotInfo TrendServicePlotInfo =>
            new TrendServicePlotInfo(RowDescriptor.ToolParameterName, Parameter?.Descriptor, RowDescriptor.Identifier, RowDescriptor.Units, LocalizedEnumeration.NullLocalizedEnumeration);

        /// <summary>
        /// The grid's update priority changed: the parameter is polled again at the row's priority.
        /// </summary>
        public void UpdatePriorityChanged()
        {
            base.DescriptorPropertyChanged(new PropertyChangedEventArgs(nameof(UpdatePriority)));
        }

        /// <summary>
        /// Shows the current value again, after a change of how it is formatted.
        /// </summary>
        protected void RefreshValue()
        {
            if (Parameter != null && Parameter.IsValued)
            {
                SetValue(Parameter);
            }
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            base.SetValue(parameter);
            SignalPropertyChanged(nameof(Value));
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(DataGridRowDescriptor.Identifier):
                case nameof(DataGridRowDescriptor.Units):
                case nameof(DataGridRowDescriptor.Description):
                case nameof(DataGridRowDescriptor.DefaultValue):
                    SignalPropertyChanged(e.PropertyName);
                    break;
                case nameof(DataGridRowDescriptor.GroupName):
                    SignalPropertyChanged(nameof(GroupName));
                    _invalidateVisibility?.Invoke();
                    break;
            }
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            var helpInformation = RowDescriptor.HelpInformation;
            if (helpInformation == null)
            {
                return null;
            }
            return new HelpInformationDescriptorViewModel(helpInformation, ServiceProvider, () => helpInformation.UseSidDescription
                ? helpInformation.GetSidDescription(Parameter?.Descriptor?.Description)
                : helpInformation.Description);
        }
    }
}
