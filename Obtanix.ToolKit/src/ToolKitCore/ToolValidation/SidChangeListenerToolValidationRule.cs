/*
 * Collapses changes to a tool document into one parameterless SidChanged callback for derived
 * validation rules. The changes are views or offline editor buttons added or removed,
 * device-to-specification maps changing, and sids being assigned. The constructor subscribes to
 * the document's add/remove events and walks the views present at that moment to hook their map
 * collections and each map entry's SidAssigned. Dispose detaches the same set, walking the views
 * present when it runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public abstract class SidChangeListenerToolValidationRule : ToolValidationRule, IDisposable
    {
        /// <summary>
        /// A protected delegate field rather than an event, so derived classes attach with += and
        /// may invoke it. It stays null until something attaches, hence every handler uses
        /// ?.Invoke.
        /// </summary>
        protected Action SidChanged;

        protected SidChangeListenerToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults) : base(toolDocument, isSelected, showResults)
        {
            // Added and removed share one handler per kind, because either direction only needs to
            // report that something changed.
            _toolDocument.OnlineViewAdded += OnlineViewAddedOrRemoved;
            _toolDocument.OnlineViewRemoved += OnlineViewAddedOrRemoved;

            _toolDocument.SettingsViewAdded += SettingsViewAddedOrRemoved;
            _toolDocument.SettingsViewRemoved += SettingsViewAddedOrRemoved;

            _toolDocument.OfflineEditorButtonAdded += OfflineEditorAddedOrRemoved;
            _toolDocument.OfflineEditorButtonRemoved += OfflineEditorAddedOrRemoved;

            // Only views in AllViews at construction get these per-view and per-map handlers. A
            // view added later triggers SidChanged through OnlineViewAdded but is not itself
            // hooked here.
            foreach (var view in _toolDocument.AllViews)
                view.ToolDeviceToSidSpecificationsMaps.Changed += ToolDeviceToSidSpecificationsMapsChanged;
            foreach (var view in _toolDocument.AllViews)
                foreach (ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in view.ToolDeviceToSidSpecificationsMaps)
                foreach (var sidDescriptionToSidSpecificationMap in toolDeviceToSidSpecificationsMap.SidDescriptionToSidDocumentMaps)
                    sidDescriptionToSidSpecificationMap.SidAssigned += OnSidAssigned;
        }

        /// <summary>
        /// Virtual so a derived rule can detach its own SidChanged handlers before calling this
        /// base cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            _toolDocument.OnlineViewAdded -= OnlineViewAddedOrRemoved;
            _toolDocument.OnlineViewRemoved -= OnlineViewAddedOrRemoved;

            _toolDocument.SettingsViewAdded -= SettingsViewAddedOrRemoved;
            _toolDocument.SettingsViewRemoved -= SettingsViewAddedOrRemoved;

            _toolDocument.OfflineEditorButtonAdded -= OfflineEditorAddedOrRemoved;
            _toolDocument.OfflineEditorButtonRemoved -= OfflineEditorAddedOrRemoved;

            foreach (var view in _toolDocument.AllViews)
                view.ToolDeviceToSidSpecificationsMaps.Changed -= ToolDeviceToSidSpecificationsMapsChanged;
            foreach (var view in _toolDocument.AllViews)
                foreach (ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in view.ToolDeviceToSidSpecificationsMaps)
                foreach (var sidDescriptionToSidSpecificationMap in toolDeviceToSidSpecificationsMap.SidDescriptionToSidDocumentMaps)
                    sidDescriptionToSidSpecificationMap.SidAssigned -= OnSidAssigned;
        }

        /// <summary>
        /// Each handler discards its argument and just forwards, since listeners only need to know
        /// that sid-related state may have changed.
        /// </summary>
        private void ToolDeviceToSidSpecificationsMapsChanged()
        {
            SidChanged?.Invoke();
        }

        private void OfflineEditorAddedOrRemoved(OfflineEditorButtonDescriptor obj)
        {
            SidChanged?.Invoke();
        }

        private void SettingsViewAddedOrRemoved(SettingsView obj)
        {
            SidChanged?.Invoke();
        }

        private void OnlineViewAddedOrRemoved(OnlineView obj)
        {
            SidChanged?.Invoke();
        }

        private void OnSidAssigned()
        {
            SidChanged?.Invoke();
        }
    }
}
