/*
 * Gives a property grid a prebuilt list of property descriptors for a tool control, in place of
 * the ones reflection would find. A subclass constructor first registers displayed names with
 * AddPropertyNameMapping, then creates descriptors through the Create* helpers, which look those
 * names up at creation time, and finally passes the collection to InitializePropertyDescriptors.
 * Each helper packs category, displayed name, description, default, converter, editor, read-only
 * and refresh flags into attributes through BuildAttributes and wraps them in a
 * ControlPropertyDescriptor. That descriptor reads and writes the named property by reflection on
 * the object the grid passes, falling back to a control stored with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The property-grid description of a tool control (or of a part of one): the list of the
    /// properties the grid offers, each with its category, displayed name, description, editor and
    /// converter. Subclasses register their displayed names, then build their list with the
    /// Create* helpers and hand it to <see cref="InitializePropertyDescriptors"/>.
    /// </summary>
    public abstract class ControlDescriptorTypeDescriptor : CustomTypeDescriptor, IToolKitTypeDescriptor
    {
        /// <summary>
        /// Whether the control is described for the designer (all properties) or for run mode
        /// (the properties a user may change on a running tool).
        /// </summary>
        public enum Mode
        {
            Run,
            Design
        }

        /// <summary>
        /// These strings become CategoryAttribute values. Two properties share a group in the grid
        /// only when their category strings match exactly.
        /// </summary>
        protected const string AppearanceCategoryName = "Appearance";
        protected const string BehaviorCategoryName = "Behavior";
        protected const string DataCategoryName = "Data";
        protected const string LayoutCategoryName = "Layout";
        protected const string HelpCategoryName = "Help";

        /// <summary>
        /// Maps a property name to its displayed name. Keys compare case-sensitively, and
        /// registering the same name again replaces the earlier entry because the indexer is used.
        /// </summary>
        private readonly Dictionary<string, string> _propertyNameMappings = new Dictionary<string, string>();
        /// <summary>
        /// Stays null when the parameterless constructor is used; GetPropertyOwner then defers to
        /// the base class.
        /// </summary>
        private readonly object _control;
        /// <summary>
        /// Starts as the empty collection rather than null, so both GetProperties overloads work
        /// before InitializePropertyDescriptors has been called.
        /// </summary>
        private PropertyDescriptorCollection _propertyDescriptors = PropertyDescriptorCollection.Empty;

        protected ControlDescriptorTypeDescriptor()
        {
        }

        /// <param name="control">The control described: the owner of the properties when the grid asks for it.</param>
        protected ControlDescriptorTypeDescriptor(object control)
        {
            _control = control;
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            // With a stored control, the grid binds edits to that control rather than to this
            // descriptor object. Without one, the base CustomTypeDescriptor answer is used.
            return _control ?? base.GetPropertyOwner(pd);
        }

        /// <summary>
        /// The name shown for a property: the one registered by <see cref="AddPropertyNameMapping"/>,
        /// else the property name itself.
        /// </summary>
        public virtual string GetDisplayablePropertyName(string propertyName)
        {
            string displayName;
            // A null name is returned as null without a lookup, because a Dictionary lookup throws
            // on a null key. An unmapped name passes through unchanged: "Size" stays "Size", while
            // "ReverseLogic", once mapped, becomes "Reverse Logic".
            return propertyName != null && _propertyNameMappings.TryGetValue(propertyName, out displayName) ? displayName : propertyName;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            // Returns the same instance on every call. Nothing here rebuilds the list when the
            // control changes.
            return _propertyDescriptors;
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var properties = GetProperties();
            // A null array and an empty array both mean no filter, so every property is returned.
            if (attributes == null || attributes.Length == 0)
            {
                return properties;
            }

            // A property is kept only when it carries every requested attribute, an AND rather
            // than an OR. For example, passing ReadOnlyAttribute.Yes keeps only the descriptors
            // created with readOnly true, because only those had that attribute added. A new
            // collection is built on each call.
            return new PropertyDescriptorCollection(properties.Cast<PropertyDescriptor>()
                .Where(property => attributes.All(attribute => property.Attributes.Contains(attribute)))
                .ToArray());
        }

        protected void AddPropertyNameMapping(string propertyName, string displayName)
        {
            // Must run before the Create* helper for that property. The helpers read the displayed
            // name once, so a later mapping leaves descriptors that already exist unchanged.
            _propertyNameMappings[propertyName] = displayName;
        }

        protected void InitializePropertyDescriptors(PropertyDescriptorCollection propertyDescriptors)
        {
            // Null is stored as the empty collection so that GetProperties never returns null.
            // Each call replaces the whole list.
            _propertyDescriptors = propertyDescriptors ?? PropertyDescriptorCollection.Empty;
        }

        #region General property descriptors

        /// <param name="control">The control whose property this is, read and written when the grid hands no component.</param>
        protected PropertyDescriptor CreatePropertyDescriptor(Type componentType, Type propertyType, string category, string propertyName,
            string visibleName, string description = null, object defaultValue = null, Type typeConverterType = null, bool readOnly = false,
            bool refreshAllProperties = false, object control = null)
        {
            // This is the only factory that forwards a control to the descriptor. Descriptors from
            // the other helpers act only on the component the grid hands them.
            return new ControlPropertyDescriptor(componentType, propertyType, propertyName, readOnly,
                BuildAttributes(category, visibleName, description, defaultValue, typeConverterType, null, null, readOnly, refreshAllProperties), control);
        }

        protected PropertyDescriptor CreatePropertyDescriptorDefaultDisplayName(Type componentType, Type propertyType, string category,
            string propertyName, string description, object defaultValue = null)
        {
            // The default value reaches BuildAttributes from here. A non-null default makes the
            // property resettable, and it is not serialized while its value equals that default.
            return CreatePropertyDescriptor(componentType, propertyType, category, propertyName, GetDisplayablePropertyName(propertyName),
                description, defaultValue);
        }

        protected PropertyDescriptor CreatePropertyDescriptorCustomEditor(Type componentType, Type propertyType, Type editorType,
            Type editorBaseType, string category, string propertyName, string displayName, string description, Type typeConverterType = null,
            bool readOnly = false, bool refreshAllProperties = false)
        {
            // No default value is passed, so properties made this way can never be reset and are
            // always serialized.
            return new ControlPropertyDescriptor(componentType, propertyType, propertyName, readOnly,
                BuildAttributes(category, displayName, description, null, typeConverterType, editorType, editorBaseType, readOnly, refreshAllProperties));
        }

        protected PropertyDescriptor CreateColoredPropertyDescriptor(Type componentType, string category, string propertyName,
            string displayName, string description, KnownColor? defaultColor = null)
        {
            // A DefaultValueAttribute is added only when a KnownColor is given, wrapped as a
            // SerializableColor. The two button colour helpers below pass none.
            return new ControlPropertyDescriptor(componentType, typeof(SerializableColor), propertyName, false,
                BuildAttributes(category, displayName, description, defaultColor.HasValue ? new SerializableColor(Color.FromKnownColor(defaultColor.Value)) : null,
                    typeof(SerializableColorConverter), typeof(SerializableColorEditor), typeof(PropertyEditor), false, false));
        }

        protected PropertyDescriptor CreateGradientPropertyDescriptor(Type componentType, string category, string propertyName,
            string displayName, string description)
        {
            // Neither a converter nor a default is added, only the gradient editor with
            // PropertyEditor as its base type.
            return new ControlPropertyDescriptor(componentType, typeof(SerializableGradient), propertyName, false,
                BuildAttributes(category, displayName, description, null, null, typeof(SerializableGradientEditor), typeof(PropertyEditor), false, false));
        }

        #endregion

        #region Properties shared by the controls

        protected PropertyDescriptor CreateIdentifierPropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptor(componentType, typeof(LocalizedString), AppearanceCategoryName, "Identifier",
                GetDisplayablePropertyName("Identifier"), "The text that identifies the component.");
        }

        protected PropertyDescriptor CreateIdentifierPositionPropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptor(componentType, typeof(ToolControlViewModelBase.IdentifierPosition), LayoutCategoryName,
                "IdentifierPosition", GetDisplayablePropertyName("IdentifierPosition"), "Specifies the position of the Identifier text.");
        }

        protected PropertyDescriptor CreateUnitsPropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptor(componentType, typeof(LocalizedString), AppearanceCategoryName, "Units",
                GetDisplayablePropertyName("Units"), "The units of the parameter value.");
        }

        protected PropertyDescriptor CreateNumberFormatPropertyDescriptor(Type componentType)
        {
            // ExpandableObjectConverter lets the grid expand the number format into its own
            // sub-properties rather than show it as a single text value.
            return CreatePropertyDescriptor(componentType, typeof(NumberFormat), AppearanceCategoryName, "NumberFormat",
                GetDisplayablePropertyName("NumberFormat"), "The format used to display the value.", null, typeof(ExpandableObjectConverter));
        }

        protected PropertyDescriptor CreateUpdateContinuouslyPropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptor(componentType, typeof(bool), BehaviorCategoryName, "UpdateContinuously",
                GetDisplayablePropertyName("UpdateContinuously"), "If set to True, causes the parameter value to be updated at a predefined rate.");
        }

        protected PropertyDescriptor CreateUpdatePriorityPropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptor(componentType, typeof(Priority), BehaviorCategoryName, "UpdatePriority",
                GetDisplayablePropertyName("UpdatePriority"),
                "Sets the rate that the parameter updates when set to update continuously. Default = 250 ms, Low = 1 second.");
        }

        protected PropertyDescriptor CreateDevicePropertyDescriptor(Type componentType)
        {
            // Routes editing through DeviceNameEditor rather than a text box; the same pattern is
            // used for ParameterName and Animation.
            return CreatePropertyDescriptorCustomEditor(componentType, typeof(DeviceName), typeof(DeviceNameEditor), typeof(PropertyEditor),
                DataCategoryName, "DeviceName", GetDisplayablePropertyName("DeviceName"), "The name of the device that provides the parameter.");
        }

        protected PropertyDescriptor CreateParameterNamePropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptorCustomEditor(componentType, typeof(ParameterName), typeof(FilteredParameterDescriptorEditor),
                typeof(PropertyEditor), DataCategoryName, "ParameterName", GetDisplayablePropertyName("ParameterName"),
                "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are " +
                "separated with a period ('.'). Periods within a name are represented with two periods ('..'). Parameter names " +
                "are defined by the device application.");
        }

        protected PropertyDescriptor CreateHelpInformationPropertyDescriptor(Type componentType)
        {
            // The trailing true is readOnly. The value itself can't be replaced from the grid,
            // while the converter still lets its members be shown expanded.
            return CreatePropertyDescriptor(componentType, typeof(HelpInformationDescriptor), HelpCategoryName, "HelpInformation",
                GetDisplayablePropertyName("HelpInformation"), "Help that is available from the context menu of the component.",
                null, typeof(ExpandableObjectConverter), true);
        }

        protected PropertyDescriptor CreateSidHelpInformationPropertyDescriptor(Type componentType)
        {
            // Passes the standard HelpInformation name, displayed name and description to the
            // overload below. Subclasses can call that overload directly with another property
            // name.
            return CreateSidHelpInformationPropertyDescriptor(componentType, "HelpInformation", GetDisplayablePropertyName("HelpInformation"),
                "Help that is available from the context menu of the component.");
        }

        protected PropertyDescriptor CreateSidHelpInformationPropertyDescriptor(Type componentType, string propertyName, string displayName,
            string description)
        {
            // Always read-only and expandable, the same as the plain help information property but
            // with a SID help type.
            return CreatePropertyDescriptor(componentType, typeof(SidHelpInformationDescriptor), HelpCategoryName, propertyName, displayName,
                description, null, typeof(ExpandableObjectConverter), true);
        }

        protected PropertyDescriptor CreateSizePropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptor(componentType, typeof(SerializableSize), LayoutCategoryName, "Size",
                GetDisplayablePropertyName("Size"), "The size of the control in pixels.", null, typeof(ExpandableObjectConverter));
        }

        protected PropertyDescriptor CreateLocationPropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptor(componentType, typeof(SerializablePoint), LayoutCategoryName, "Location",
                GetDisplayablePropertyName("Location"), "The coordinates of the upper-left corner of the control relative to its container.",
                null, typeof(ExpandableObjectConverter));
        }

        protected PropertyDescriptor CreateRotationAnglePropertyDescriptor(Type componentType)
        {
            // The default is written as 0d rather than 0 so Equals compares it with the boxed
            // double the getter returns. An int 0 would never compare equal to 0.0, so reset and
            // serialization would always see a change.
            return CreatePropertyDescriptor(componentType, typeof(double), AppearanceCategoryName, "RotationAngle",
                GetDisplayablePropertyName("RotationAngle"), "The angle, in degrees, by which the control is rotated.", 0d);
        }

        #endregion

        #region Button properties

        protected PropertyDescriptor CreateButtonTextPropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptor(componentType, typeof(LocalizedString), AppearanceCategoryName, "ButtonText",
                GetDisplayablePropertyName("ButtonText"), "The text shown on the button.");
        }

        protected PropertyDescriptor CreateButtonTextColorPropertyDescriptor(Type componentType)
        {
            return CreateColoredPropertyDescriptor(componentType, AppearanceCategoryName, "TextColor", GetDisplayablePropertyName("TextColor"),
                "The color of the button text.");
        }

        protected PropertyDescriptor CreateButtonColorPropertyDescriptor(Type componentType)
        {
            return CreateColoredPropertyDescriptor(componentType, AppearanceCategoryName, "ButtonColor", GetDisplayablePropertyName("ButtonColor"),
                "The color of the button.");
        }

        protected PropertyDescriptor CreateButtonFontSizePropertyDescriptor(Type componentType)
        {
            // The converter handles how the font size is shown and parsed as text in the grid. No
            // default is given, so the value is always serialized.
            return CreatePropertyDescriptor(componentType, typeof(SerializableFontSize), AppearanceCategoryName, "FontSize",
                GetDisplayablePropertyName("FontSize"), "The size of the button text.", null, typeof(SerializableFontSizeConverter));
        }

        protected PropertyDescriptor CreateAnimationPropertyDescriptor(Type componentType)
        {
            return CreatePropertyDescriptorCustomEditor(componentType, typeof(Animation), typeof(AnimationPropertyEditor), typeof(PropertyEditor),
                AppearanceCategoryName, "Animation", GetDisplayablePropertyName("Animation"), "The images shown on the button.");
        }

        #endregion

        private static Attribute[] BuildAttributes(string category, string displayName, string description, object defaultValue,
            Type typeConverterType, Type editorType, Type editorBaseType, bool readOnly, bool refreshAllProperties)
        {
            // Category, displayed name and description are always present. A null description
            // becomes an empty string.
            var attributes = new List<Attribute>
            {
                new CategoryAttribute(category),
                new DisplayNameAttribute(displayName),
                new DescriptionAttribute(description ?? string.Empty)
            };
            // A null default means no default. A property whose intended default is null therefore
            // can't be expressed here and is never resettable.
            if (defaultValue != null)
            {
                attributes.Add(new DefaultValueAttribute(defaultValue));
            }
            if (typeConverterType != null)
            {
                attributes.Add(new TypeConverterAttribute(typeConverterType));
            }
            if (editorType != null)
            {
                // An editor given without a base type falls back to PropertyEditor.
                attributes.Add(new EditorAttribute(editorType, editorBaseType ?? typeof(PropertyEditor)));
            }
            if (readOnly)
            {
                // Read-only is added as an attribute as well as passed to the descriptor's
                // constructor. Both the grid and the attribute filter in
                // GetProperties(Attribute[]) can then see it.
                attributes.Add(ReadOnlyAttribute.Yes);
            }
            if (refreshAllProperties)
            {
                // Makes the grid requery every property after this one changes. Only
                // CreatePropertyDescriptor and CreatePropertyDescriptorCustomEditor callers that
                // pass true get it.
                attributes.Add(new RefreshPropertiesAttribute(RefreshProperties.All));
            }
            return attributes.ToArray();
        }

        /// <summary>
        /// A property of the control read and written by reflection on the control's own type, so a
        /// property declared by a subclass of the described type is reached as well.
        /// </summary>
        private sealed class ControlPropertyDescriptor : PropertyDescriptor
        {
            /// <summary>
            /// Serves ComponentType and IsReadOnly's check for a setter. Reads and writes instead
            /// use the runtime type of the component.
            /// </summary>
            private readonly Type _componentType;
            private readonly Type _propertyType;
            private readonly bool _readOnly;

            /// <summary>
            /// The object used by GetValue and SetValue when the grid passes a null component.
            /// </summary>
            private readonly object _control;

            public ControlPropertyDescriptor(Type componentType, Type propertyType, string propertyName, bool readOnly, Attribute[] attributes,
                object control = null)
                : base(propertyName, attributes)
            {
                _control = control;
                _componentType = componentType;
                _propertyType = propertyType;
                _readOnly = readOnly;
            }

            public override Type ComponentType => _componentType;

            public override Type PropertyType => _propertyType;

            /// <summary>
            /// Read-only when declared so, or when the declared type's property has no setter. A
            /// property missing from the declared type yields null, which is not false, so it
            /// counts as writable even though SetValue may then throw.
            /// </summary>
            public override bool IsReadOnly => _readOnly || (PropertyInfoOf(_componentType)?.CanWrite == false);

            public override object GetValue(object component)
            {
                component = component ?? _control;
                // The property is looked up on the runtime type on every call, so a same-named
                // property of a subclass is read. A missing component or property gives null
                // instead of throwing.
                return component == null ? null : PropertyInfoOf(component.GetType())?.GetValue(component, null);
            }

            public override void SetValue(object component, object value)
            {
                component = component ?? _control;
                var propertyInfo = component == null ? null : PropertyInfoOf(component.GetType());
                // Unlike GetValue, writing to a missing or getter-only property throws. The
                // message names the property and the component's type, or "null" when there is no
                // component.
                if (propertyInfo == null || !propertyInfo.CanWrite)
                {
                    throw new InvalidOperationException("The property " + Name + " cannot be written on " + (component?.GetType().Name ?? "null") + ".");
                }
                propertyInfo.SetValue(component, value, null);
                // Raised after the write so handlers added through AddValueChanged see the new
                // value.
                OnValueChanged(component, EventArgs.Empty);
            }

            public override bool CanResetValue(object component)
            {
                var defaultValue = Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
                // Resettable only when the property is writable, has a default and its current
                // value differs from it by Equals. For example, RotationAngle at 0.0 can't be
                // reset, while at 45.0 it can.
                return !IsReadOnly && defaultValue != null && !Equals(GetValue(component), defaultValue.Value);
            }

            public override void ResetValue(object component)
            {
                var defaultValue = Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
                if (defaultValue != null)
                {
                    // The reset goes through SetValue, so it raises ValueChanged and throws like
                    // any other write when the property can't be written.
                    SetValue(component, defaultValue.Value);
                }
            }

            public override bool ShouldSerializeValue(object component)
            {
                var defaultValue = Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
                // A property without a default is always serialized. One with a default is
                // serialized only while its value differs from it.
                return defaultValue == null || !Equals(GetValue(component), defaultValue.Value);
            }

            /// <summary>
            /// Indexers are skipped because GetValue and SetValue pass no index arguments. Names
            /// match case-sensitively against the descriptor's Name.
            /// </summary>
            private PropertyInfo PropertyInfoOf(Type type)
            {
                // The most derived declaration wins where a subclass hides a property with 'new'.
                return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(property => property.Name == Name && property.GetIndexParameters().Length == 0)
                    .OrderByDescending(property => Depth(property.DeclaringType))
                    .FirstOrDefault();
            }

            private static int Depth(Type type)
            {
                // Counts the type and each of its base classes up to and including object. A class
                // deriving directly from object has depth 2 and its subclass depth 3, so the
                // subclass's declaration sorts first.
                int depth = 0;
                for (var t = type; t != null; t = t.BaseType)
                {
                    depth++;
                }
                return depth;
            }
        }
    }
}
