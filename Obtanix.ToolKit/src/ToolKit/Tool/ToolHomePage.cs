/*
 * The fixed "Home" page of a tool, which keeps a tool properties panel among its children in step
 * with the ShowPropertiesOnHomePage setting. A change to the setting adds or removes the panel,
 * and removing the panel clears the setting. Only the panel descriptor is serialized; the tool
 * properties are not serialized and must be assigned through the ToolProperties setter afterwards
 * before the panel can be synced. The page accepts only four child types and cannot be shared or
 * have pages inserted before it.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ToolHomePage : Page, IDisposable
    {
        public const string RenameError = "You cannot change the name of the home page.";
        public const string DefaultHomePageName = "Home";

        [JsonProperty(PropertyName = "ToolPropertiesDescriptor")]
        ToolPropertiesPanelDescriptor _toolPropertiesDescriptor;
        /// <summary>
        /// This field is not serialized; after deserialization it stays null until the
        /// ToolProperties setter runs.
        /// </summary>
        ToolProperties _toolProperties;

        [JsonConstructor]
        public ToolHomePage() : base(DefaultHomePageName)
        {
        }

        public ToolHomePage(ToolProperties toolProperties) : base(DefaultHomePageName)
        {
            // The same panel instance is added and removed for the life of the page.
            _toolPropertiesDescriptor = new ToolPropertiesPanelDescriptor();
            _toolProperties = toolProperties;
            _toolProperties.PropertyChanged += ToolPropertiesPropertyChanged;
            AddRemoveToolPropertiesPanelFromChildren();
        }

        public override void Dispose()
        {
            if (_toolProperties != null)
            {
                _toolProperties.PropertyChanged -= ToolPropertiesPropertyChanged;
                // Clearing the field stops a second Dispose from detaching again.
                _toolProperties = null;
            }
            base.Dispose();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_toolPropertiesDescriptor", _toolPropertiesDescriptor);
        }

        protected ToolHomePage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolPropertiesDescriptor = info.Get<ToolPropertiesPanelDescriptor>("_toolPropertiesDescriptor");
        }

        public ToolProperties ToolProperties
        {
            set
            {
                _toolProperties = value;
                // Assigning subscribes to changes and syncs the panel with the current setting
                // straight away.
                _toolProperties.PropertyChanged += ToolPropertiesPropertyChanged;
                AddRemoveToolPropertiesPanelFromChildren();
            }
        }

        private void ToolPropertiesPropertyChanged(string property)
        {
            if (property.Equals("ShowPropertiesOnHomePage"))
            {
                AddRemoveToolPropertiesPanelFromChildren();
            }
        }

        /// <summary>
        /// Hiding goes through RemoveChild, whose setting check is already false at that point, so
        /// nothing runs twice; showing adds the panel only if it is not already a child.
        /// </summary>
        private void AddRemoveToolPropertiesPanelFromChildren()
        {
            if (!_toolProperties.ShowPropertiesOnHomePage)
            {
                RemoveChild(_toolPropertiesDescriptor);
            }
            else if (!Children.Contains(_toolPropertiesDescriptor))
            {
                AddChild(_toolPropertiesDescriptor);
            }
        }

        public override bool CanParent(Type type)
        {
            // Types must match exactly, so subclasses are rejected, and the properties panel type
            // is not accepted here.
            return type.Equals(typeof(ToolLabelDescriptor))
                || type.Equals(typeof(StaticImageDescriptor))
                || type.Equals(typeof(RunButtonDescriptor))
                || type.Equals(typeof(HelpButtonDescriptor));
        }

        public override bool CanParent(IToolGraphNode node)
        {
            return CanParent(node.GetType());
        }

        public override bool CanShare
        {
            get { return false; }
        }

        public override bool CanInsertBefore
        {
            get { return false; }
        }

        public override void RemoveChild(IToolGraphNode child)
        {
            // Removing the panel from the page also clears the setting, so the page and the
            // properties stay in agreement. A setting already cleared is left alone: clearing it
            // again would come back here through the settings' change notice.
            if ((child is ToolPropertiesPanelDescriptor) && Children.Contains(child))
            {
                if (_toolProperties != null && _toolProperties.ShowPropertiesOnHomePage)
                {
                    _toolProperties.ShowPropertiesOnHomePage = false;
                }
            }
            base.RemoveChild(child);
        }
    }
}
