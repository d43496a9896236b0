/*
 * Presents a numeric data grid row to the view. It wraps a DataGridNumericRowDescriptor, adds a
 * numeric editor only for writable rows, and formats parameter values with the row's number format
 * and enumeration. Trending while editing is turned off, and the value is re-rendered whenever the
 * descriptor reports an Enumeration change.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    public class DataGridNumericRowDescriptorViewModel : DataGridRowDescriptorViewModel
    {
        private readonly DataGridNumericRowDescriptor _dataGridNumericRowDescriptor;

        public DataGridNumericRowDescriptorViewModel(DataGridNumericRowDescriptor dataGridNumericRowDescriptor,
                                                     int rowDescriptorIndex,
                                                     DataGridDescriptor dataGridDescriptor,
                                                     ParameterDocumentUserRegistry registry,
                                                     Action invalidateVisibility,
                                                     ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                                                     IServiceProvider serviceProvider,
                                                     IUserInteraction userInteraction,
                                                     bool isSelected,
                                                     bool allowInPlacePropertyEditing)
                : base(dataGridNumericRowDescriptor,
                       rowDescriptorIndex,
                       dataGridDescriptor,
                       registry,
                       pollingGroupProvider,
                       invalidateVisibility,
                       serviceProvider,
                       userInteraction,
                       isSelected,
                       allowInPlacePropertyEditing,
                       supportsTrendingWhileEditing: false)

        {
            _dataGridNumericRowDescriptor = dataGridNumericRowDescriptor;
            // Read-only rows get no editor, so this constructor leaves ValueEditorViewModel unset
            // for them, and Dispose checks for null.
            if (!dataGridNumericRowDescriptor.ReadOnly)
            {
                ValueEditorViewModel = new NumericEditorViewModel(dataGridNumericRowDescriptor,
                                                                  registry,
                                                                  pollingGroupProvider,
                                                                  serviceProvider,
                                                                  userInteraction,
                                                                  null);
            }
            // Runs after the editor is assigned, so initialization sees the editor when there is
            // one.
            Initialize();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Base disposal runs first. The cast relies on this constructor being where the editor
            // is created, always as a NumericEditorViewModel.
            if (ValueEditorViewModel != null) ((NumericEditorViewModel)ValueEditorViewModel).Dispose();
        }

        public override TrendServicePlotInfo TrendServicePlotInfo
        {
            get
            {
                // Built anew on every read from the row's current settings and the bound
                // parameter's descriptor, so later edits to units, enumeration or format are
                // reflected.
                return new TrendServicePlotInfo(_dataGridNumericRowDescriptor.ToolParameterName,
                                                Parameter.Descriptor,
                                                _dataGridNumericRowDescriptor.Identifier,
                                                _dataGridNumericRowDescriptor.Units,
                                                _dataGridNumericRowDescriptor.Enumeration,
                                                _dataGridNumericRowDescriptor.NumberFormat);
            }
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Accepts any data type implementing INumericDescriptor, which is broader than the
            // float, integer and fixed-real filter the descriptor offers.
            return parameter.Descriptor.DataTypeDescriptor is INumericDescriptor;
        }

        protected override string ValueAsString(IBasicOrArrayParameter parameter)
        {
            // Formats the raw value using the number format's text as the format string in the
            // current culture, then lets the enumeration turn that text into a display string. The
            // cast expects a basic parameter, and an array parameter would throw.
            return _dataGridNumericRowDescriptor.Enumeration.GetDisplayString(
                ((IBasicParameter)parameter)
                .ValueAsString(_dataGridNumericRowDescriptor.NumberFormat.ToString(), CultureInfo.CurrentCulture));
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // An enumeration change alters the display text without changing the value, so the
            // value is refreshed explicitly.
            if (e.PropertyName == "Enumeration")
            {
                RefreshValue(); 
            }
        }
    }
}
