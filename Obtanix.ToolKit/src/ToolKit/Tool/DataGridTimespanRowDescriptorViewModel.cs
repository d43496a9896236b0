/*
 * Row view model for a data grid row bound to a DataGridTimespanRowDescriptor. It hands all of its
 * settings to the base row view model, with trending while editing turned off, and decides which
 * parameters the row accepts by the descriptor's own compatibility filter.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a data grid row of a duration (a time parameter that is not a date); the row
    /// shows and edits the duration as its text.
    /// </summary>
    public class DataGridTimespanRowDescriptorViewModel : DataGridRowDescriptorViewModel
    {
        /// <summary>
        /// Kept so that ParameterIsCompatible can reach the descriptor's
        /// CompatibleDescriptorFilter.
        /// </summary>
        private readonly DataGridTimespanRowDescriptor _descriptor;

        public DataGridTimespanRowDescriptorViewModel(DataGridTimespanRowDescriptor dataGridTimespanRowDescriptor,
                                                      int rowDescriptorIndex,
                                                      DataGridDescriptor dataGridDescriptor,
                                                      ParameterDocumentUserRegistry registry,
                                                      Action invalidateVisibility,
                                                      ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                                                      IServiceProvider serviceProvider,
                                                      IUserInteraction userInteraction,
                                                      bool isSelected,
                                                      bool allowInPlacePropertyEditing)
            : base(dataGridTimespanRowDescriptor, rowDescriptorIndex, dataGridDescriptor, registry, pollingGroupProvider, invalidateVisibility,
                   serviceProvider, userInteraction, isSelected, allowInPlacePropertyEditing, supportsTrendingWhileEditing: false)
        {
            // Assigned before Initialize, because ParameterIsCompatible reads this field and would
            // find it null if initialization checked a parameter first.
            _descriptor = dataGridTimespanRowDescriptor;
            Initialize();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // The row accepts a parameter exactly when the descriptor's filter accepts that
            // parameter's descriptor.
            return _descriptor.CompatibleDescriptorFilter(parameter.Descriptor);
        }
    }
}
