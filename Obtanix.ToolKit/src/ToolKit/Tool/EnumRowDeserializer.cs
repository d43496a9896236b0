/*
 * Reads one enumeration parameter row of a saved tool layout from SerializationInfo, reconciling
 * several stored formats by document version. The constructor reads the bounds, parameter name,
 * update settings, control type, units flag and texts. For versions 30 to 56 it parks a
 * ParameterDescriptor in the context, and OnDeserialized must then be called with the same context
 * to derive IsUnitsSetBySid from it. Enumeration is resolved from an old-format descriptor when
 * one was read.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    public class EnumRowDeserializer : IParameterRowDeserializer
    {
        /// <summary>
        /// Control shown for the row: Label means read-only and ComboBox means editable, as mapped
        /// by IsReadOnly.
        /// </summary>
        public enum ControlType
        {
            Label,
            ComboBox
        }

        private ToolParameterName _toolParameterName;
        /// <summary>
        /// This default stays in place when the stored data holds no _updatePriority entry.
        /// </summary>
        private Priority _updatePriority = Priority.ParameterExecuteAnyStatus;
        private EnumerationDescriptor _enumDescriptor;
        private LocalizedEnumeration _enumeration;
        private ControlType _visibleControlType;

        public EnumRowDeserializer()
        {
            // Empty constructor for serialization.
        }

        public EnumRowDeserializer(
            SerializationInfo info,
            [CanBeNull] DocumentSerializationContext toolContext,
            Action<LocalizedEnumeration> enumChanged)
        {
            // The cast throws if a non-null context is not a ToolKitDocumentSerializationContext;
            // a null context reads the bounds as stored by the newest format.
            var toolKitContext = (ToolKitDocumentSerializationContext)toolContext;
            Bounds = toolKitContext == null
                ? info.Get<SerializableBounds>("Bounds")
                : toolKitContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");

            // Get the _paramName or create a ToolParameterName
            if (!info.TryGet(nameof(_toolParameterName), out _toolParameterName))
            {
                // Older data stores only a parameter name, which is wrapped here with a null
                // device name.
                _toolParameterName = new ToolParameterName((DeviceName)null, info.Get<ParameterName>("_paramName"));
            }
            UpdateContinuously = info.GetBoolean("_updateContinuously");

            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }

            // Get the control types
            _visibleControlType = info.Get<ControlType>("VisibleControlType");

            // Get the UnitsSetBySid value
            if (toolContext == null || toolContext.Version >= 57)
            {
                // Version 57 and later, and data read without a context, store the flag directly.
                IsUnitsSetBySid = info.GetBoolean("_isUnitsSetBySid");
            }
            else if (toolContext.Version > 29)
            {
                // Get the ParameterDescriptor (from version 30 to 56)
                var paramDescriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");
                // The descriptor is parked in the context under this object and the field name,
                // and OnDeserialized removes it. Versions 29 and below store neither, so the flag
                // stays false.
                toolContext.StoreTemporary(paramDescriptor, this, "_parameterDescriptor");
            }

            // Set localized objects
            if (toolContext == null || toolContext.Version > 30)
            {
                // Version 31 and later store localized objects.
                Identifier = info.Get<LocalizedString>("_identifier");
                Units = info.Get<LocalizedString>("_units");
                Enumeration = info.Get<LocalizedEnumeration>("_enumeration");
            }
            else  // pre-localization
            {
                // Version 30 and earlier held plain strings and an enumeration descriptor. The
                // descriptor is kept in _enumDescriptor, and Enumeration turns it into a
                // LocalizedEnumeration when read.
                Identifier = new LocalizedString(info.GetString("_identifierLabel.Text"));
                Units = new LocalizedString(info.GetString(nameof(Units)));
                _enumDescriptor = info.Get<EnumerationDescriptor>("_enumDescriptor");
            }
        }

        public void OnDeserialized(DocumentSerializationContext toolContext)
        {
            // Covers the same versions 30 to 56 as the constructor, so RemoveTemporary only runs
            // when something was stored.
            if (toolContext != null && toolContext.Version > 29 && toolContext.Version < 57)
            {
                var paramDescriptor = toolContext.RemoveTemporary<ParameterDescriptor>(this, "_parameterDescriptor");
                if (paramDescriptor != null)
                {
                    // Example: descriptor Units "V" gives true, and a null or "" value gives
                    // false.
                    IsUnitsSetBySid = !string.IsNullOrEmpty(paramDescriptor.Units);
                }
            }
        }

        public SerializableBounds Bounds { get; internal set; }

        public ToolParameterName ToolParameterName
        {
            get => _toolParameterName;
            internal set => _toolParameterName = value;
        }

        public bool UpdateContinuously { get; internal set; }

        public Priority UpdatePriority
        {
            get => _updatePriority;
            internal set => _updatePriority = value;
        }

        public bool IsUnitsSetBySid { get; internal set; }

        public LocalizedString Identifier { get; internal set; }

        public LocalizedString Units { get; internal set; }

        public LocalizedEnumeration Enumeration
        {
            // An old-format descriptor takes precedence over _enumeration, and
            // LocalizedEnumeration.Get is called again on every read.
            get => _enumDescriptor != null ? LocalizedEnumeration.Get(_enumDescriptor) : _enumeration;
            internal set => _enumeration = value;
        }

        public bool IsReadOnly
        {
            get => _visibleControlType == ControlType.Label;
            // True selects Label and false selects ComboBox, so this setter can produce no other
            // control type.
            set => _visibleControlType = value ? ControlType.Label : ControlType.ComboBox;
        }

        public SerializablePoint Location { get => Bounds.Location; }

        public SerializableSize Size { get => Bounds.Size; }
    }
}
