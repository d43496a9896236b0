/*
 * Holds a tool parameter's help, which can take its description from the parameter's SID
 * specification. A flag says whether to use that description, and a localized copy of it is kept
 * with a localization index. AssignLocalizationIndices fills that copy by looking the description
 * up through a ToolDeviceToSidSpecificationsMaps service; ClearLocalizationIndices drops it.
 * GetSidDescription hands the copy out only while its text still equals the current default. The
 * state is written both through ISerializable keys and through opt-in JSON names, so both sets of
 * names must stay stable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SidHelpInformationDescriptor : HelpInformationDescriptor
    {
        [JsonProperty(PropertyName = "UseSidDescription")]
        private bool _useSidDescription;
        [JsonProperty(PropertyName = "SidDescription")]
        private LocalizedString _sidDescription;

        public SidHelpInformationDescriptor(ToolParameterName toolParameterName)
        {
            ToolParameterName = toolParameterName;
        }

        /// <summary>
        /// The localized description is copied rather than shared, so later edits to one descriptor
        /// do not change the other; the parameter name is taken from the argument, not from the
        /// source.
        /// </summary>
        public SidHelpInformationDescriptor(SidHelpInformationDescriptor other, ToolParameterName toolParameterName)
            : base(other)
        {
            _useSidDescription = other._useSidDescription;
            _sidDescription = other._sidDescription == null ? null : new LocalizedString(other._sidDescription);
            ToolParameterName = toolParameterName;
        }

        [JsonConstructor]
        public SidHelpInformationDescriptor()
        { }

        /// <summary>
        /// The keys read here must match those written in GetObjectData, which differ from the JSON
        /// property names.
        /// </summary>
        protected SidHelpInformationDescriptor(SerializationInfo info, StreamingContext context)
            :base(info,context)
        {
            _useSidDescription = info.GetBoolean("_useSidDescription");
            _sidDescription = info.Get<LocalizedString>("_sidDescription");
            ToolParameterName = info.Get<ToolParameterName>("ToolParameterName");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_useSidDescription", _useSidDescription);
            info.AddValue("_sidDescription", _sidDescription);
            info.AddValue("ToolParameterName", ToolParameterName);
        }

        public bool UseSidDescription
        {
            get
            {
                return _useSidDescription;
            }
            set
            {
                // The operation records the old and new values before the field changes, so undo
                // can restore the previous state.
                var undoRedo = new EditOperation<bool>(this, "UseSidDescription", _useSidDescription, value);
                _useSidDescription = value;
                if (!_useSidDescription)
                {
                    // Turning the flag off drops the stored description; turning it back on
                    // restores none until AssignLocalizationIndices runs again.
                    _sidDescription = null;
                }
                SignalPropertyChanged(undoRedo);
            }
        }

        [JsonProperty(PropertyName = "ToolParameterName")]
        public ToolParameterName ToolParameterName { get; set; }

        public override bool IncludeInSerialization
        {
            get
            {
                // The descriptor is written out if the base needs it, if the flag is set, or if a
                // stored description with non-empty text exists.
                return (base.IncludeInSerialization || _useSidDescription || (_sidDescription != null && !string.IsNullOrEmpty(_sidDescription.DefaultText)));
            }
        }

        public LocalizedString GetSidDescription(string defaultSidDescription)
        {
            // Example: with "Speed in rpm" stored and "Speed" passed in, the texts differ, so a
            // fresh LocalizedString("Speed") with no index is returned instead of the stale stored
            // one.
            if (_sidDescription != null && _sidDescription.DefaultText.Equals(defaultSidDescription))
            {
                return _sidDescription;
            }
            return new LocalizedString(defaultSidDescription);
        }

        public override void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            base.AddLocalizationIndicesTo(indices);
            if (_sidDescription != null)
            {
                indices.Add(_sidDescription.LocalizationIndex);
            }
        }

        public override void AssignLocalizationIndices()
        {
            base.AssignLocalizationIndices();
            if(!_useSidDescription)
            {
                return;
            }

            string description = GetDefaultSidDescription();
            // An empty or missing default leaves the stored description as it was.
            if (!string.IsNullOrEmpty(description))
            {
                _sidDescription = new LocalizedString(description, LocalizationProvider.GetLocalizationIndex(null, description));
            }
        }

        public override void ClearLocalizationIndices()
        {
            base.ClearLocalizationIndices();
            _sidDescription = null;
        }

        protected virtual string GetDefaultSidDescription()
        {
            // The parameter specification is tried first and the array specification second; if
            // neither exists, null is returned.
            var parameterDescriptor = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
            var parameterSidDescription = parameterDescriptor.ParameterDescriptor(ToolParameterName);
            if (parameterSidDescription == null)
            {
                var arraySidDescription = parameterDescriptor.ArrayDescriptor(ToolParameterName);
                return arraySidDescription?.Description;
            }
            return parameterSidDescription.Description;
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderSidHelpInformationDescriptor(this);
        }
    }
}
