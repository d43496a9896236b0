/*
 * Presents a string-typed parameter in a tool view, exposing the descriptor's layout settings and
 * a nested string editor view model built from the same constructor arguments. Base-class hooks
 * re-raise change notifications when a parameter is assigned or unassigned, or when descriptor
 * properties change. Only parameters whose data type descriptor is a string descriptor are
 * accepted, and disposal releases the editor before the base.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// String view model class
    /// </summary>
    public class StringViewModel
        : SingleParameterComponentViewModel
    {
        #region [ Members ]

        // Fields
        private readonly StringViewDescriptor m_descriptor;

        #endregion
        #region [ Constructors ]

        public StringViewModel(StringViewDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            m_descriptor = descriptor;
            StringEditorViewModel = new StringEditorViewModel(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            // Initialize runs after m_descriptor and StringEditorViewModel are set, so both are
            // available to it.
            Initialize();
        }

        #endregion
        #region [ Properties ]

        public LocalizedString Identifier => m_descriptor.Identifier;

        /// <summary>
        /// Yields matches only when the descriptor's highlighted property names Identifier; a
        /// highlight on any other property gives null.
        /// </summary>
        public MatchCollection HighlightedIdentifierText =>
            (m_descriptor.HighlightedProperty?.PropertyName == nameof(Identifier)) 
                ? m_descriptor.HighlightedProperty.MatchingTextValues
                : null;

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition => m_descriptor.IdentifierPosition;
        public int MaxCharacterCount => m_descriptor.MaxCharacterCount;
        public bool AutoSizeValue => m_descriptor.AutoSizeValue;
        /// <summary>
        /// Falls back to -1 when the service provider supplies no ILayoutVersionProvider.
        /// </summary>
        public int LayoutVersion => GetService(typeof(ILayoutVersionProvider)) is ILayoutVersionProvider layoutVersionProvider ? layoutVersionProvider.LayoutVersion : -1;
        /// <summary>
        /// Asks the parameter for its constraint text with both arguments null.
        /// </summary>
        protected override string GetWriteConstraintString(IBasicOrArrayParameter parameter) => parameter.GetWriteConstraintString(null, null);
        /// <summary>
        /// True when the descriptor sits under a ParameterGroupDescriptor.
        /// </summary>
        public bool IsRowLayout => m_descriptor.IsParentedBy(typeof(ParameterGroupDescriptor));
        public StringEditorViewModel StringEditorViewModel { get; }

        #endregion
        #region [ Methods ]

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            // The bound value changes with the parameter, so the UI is told to re-read
            // ParameterValue.
            SignalPropertyChanged(nameof(ParameterValue));
        }

        protected override void ParameterUnassigned()
        {
            SignalPropertyChanged(nameof(ParameterValue));
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return parameter.Descriptor.DataTypeDescriptor is Sid.Descriptors.StringDescriptor;
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            return new HelpInformationDescriptorViewModel(m_descriptor.HelpInformation, ServiceProvider, () =>
            {
                // Evaluated on each request; with UseSidDescription the assigned parameter's
                // description is passed, or null when no parameter is assigned.
                return m_descriptor.HelpInformation.UseSidDescription
                    ? m_descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description)
                    : m_descriptor.HelpInformation.Description;
            });
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            if (e.PropertyName == "ParameterName")
            {
                // A ParameterName change only re-notifies AutoSizeValue, and only when auto-sizing
                // is on; the return skips the highlight check.
                if (AutoSizeValue)
                    SignalPropertyChanged(nameof(AutoSizeValue));
                return;
            }

            if (e.PropertyName == "HighlightedProperty")
                SignalPropertyChanged(nameof(HighlightedIdentifierText));
        }

        public override void Dispose()
        {
            // The editor is released before the base view model.
            StringEditorViewModel?.Dispose();
            base.Dispose();
        }

        #endregion
    }
}
