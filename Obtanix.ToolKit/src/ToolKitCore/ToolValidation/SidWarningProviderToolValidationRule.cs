/*
 * After every SidChanged this layer checks whether each device map of the document has all sids
 * assigned. It raises WarningAdded if not and WarningRemoved otherwise, always with the single
 * warning built from the derived rule's message. Dispose detaches this check before the base
 * removes its document subscriptions.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public abstract class SidWarningProviderToolValidationRule : SidChangeListenerToolValidationRule, IToolValidationWarningsProvider
    {
        public event Action<ToolValidationWarning> WarningAdded;
        public event Action<ToolValidationWarning> WarningRemoved;

        private ToolValidationWarning _validationWarning;

        protected SidWarningProviderToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults, string validationWarningMessage) : base(toolDocument, isSelected, showResults)
        {
            _validationWarning = new ToolValidationWarning(validationWarningMessage);
            SidChanged += CheckToolValidationWarnings;
        }

        public override void Dispose()
        {
            SidChanged -= CheckToolValidationWarnings;

            base.Dispose();
        }

        private void CheckToolValidationWarnings()
        {
            // Runs on every change without tracking the previous state, so subscribers can receive
            // the same Added or Removed notification repeatedly.
            if (!AllSidsFound)
                WarningAdded?.Invoke(ToolValidationWarning);
            else
                WarningRemoved?.Invoke(ToolValidationWarning);
        }

        /// <summary>
        /// With no device maps at all, All returns true and the warning is removed.
        /// </summary>
        private bool AllSidsFound => _toolDocument.ToolDeviceToSidSpecificationsMaps.All(toolDeviceToSpecificationsMap => toolDeviceToSpecificationsMap.AllSidsAssigned);

        public ToolValidationWarning ToolValidationWarning => _validationWarning;
    }
}
