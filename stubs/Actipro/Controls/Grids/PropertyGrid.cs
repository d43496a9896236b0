// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyGrid (not served): an ItemsControl whose
// items are the property models of the object(s) selected in it (SelectedObject, or SelectedObjects,
// which win when they hold any). Each browsable property (TypeDescriptor) of one object gets a
// PropertyDescriptorPropertyModel; the properties that several objects share get a MergedPropertyModel.
// An expandable property (its converter has properties) gets the models of its value's properties as
// children, one level deep. The editor named by the property's EditorAttribute is the model's value
// editor and may make it read-only. A value set through a model is handed to OnPropertyValueChanged.
// Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class PropertyGrid : ItemsControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            "SelectedObject", typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, SelectionChanged));

        public static readonly DependencyProperty SelectedObjectsProperty = DependencyProperty.Register(
            "SelectedObjects", typeof(IEnumerable), typeof(PropertyGrid), new PropertyMetadata(null, SelectionChanged));

        private static readonly Attribute[] BrowsableProperties = { BrowsableAttribute.Yes };

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        public IEnumerable SelectedObjects
        {
            get { return (IEnumerable)GetValue(SelectedObjectsProperty); }
            set { SetValue(SelectedObjectsProperty, value); }
        }

        protected virtual void OnPropertyValueChanged(PropertyModelValueChangeEventArgs e)
        {
        }

        /// <summary>
        /// The objects whose properties are shown.
        /// </summary>
        private object[] ShownObjects()
        {
            object[] selectedObjects = SelectedObjects?.Cast<object>().Where(item => item != null).ToArray();
            if (selectedObjects != null && selectedObjects.Length > 0)
            {
                return selectedObjects;
            }

            return SelectedObject == null ? new object[0] : new[] { SelectedObject };
        }

        private static void SelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyGrid)d).BuildPropertyModels();
        }

        private void BuildPropertyModels()
        {
            foreach (PropertyModelBase model in Items.OfType<PropertyModelBase>())
            {
                Unwatch(model);
            }

            Items.Clear();
            foreach (PropertyModelBase model in CreatePropertyModels(ShownObjects(), true))
            {
                Watch(model);
                Items.Add(model);
            }
        }

        /// <summary>
        /// The models of the properties of the objects: of each property of a single object, or of
        /// each property (by name and type) that every object has and that may be merged.
        /// </summary>
        private static List<PropertyModelBase> CreatePropertyModels(object[] objects, bool withChildren)
        {
            var models = new List<PropertyModelBase>();
            if (objects.Length == 0)
            {
                return models;
            }

            var propertiesOfEach = objects.Select(item => TypeDescriptor.GetProperties(item, BrowsableProperties)).ToArray();
            foreach (PropertyDescriptor property in propertiesOfEach[0])
            {
                if (objects.Length == 1)
                {
                    models.Add(CreatePropertyModel(objects[0], property, withChildren));
                    continue;
                }

                if (!property.Attributes.OfType<MergablePropertyAttribute>().All(attribute => attribute.AllowMerge))
                {
                    continue;
                }

                var sameProperties = propertiesOfEach.Select(properties => properties.Find(property.Name, false)).ToArray();
                if (sameProperties.Any(other => other == null || other.PropertyType != property.PropertyType))
                {
                    continue;
                }

                var perObject = objects.Select((item, index) => (IPropertyModel)CreatePropertyModel(item, sameProperties[index], withChildren)).ToList();
                var merged = new MergedPropertyModel(perObject) { ValuePropertyEditor = ((PropertyModelBase)perObject[0]).ValuePropertyEditor };
                if (withChildren)
                {
                    // The children of the merged property merge the same children of each object.
                    foreach (var childName in perObject[0].Children.Select(child => child.Name).ToList())
                    {
                        var sameChildren = perObject.Select(model => model.Children[childName]).OfType<IPropertyModel>().ToList();
                        if (sameChildren.Count == perObject.Count)
                        {
                            merged.Children.Add(new MergedPropertyModel(sameChildren) { ValuePropertyEditor = ((PropertyModelBase)sameChildren[0]).ValuePropertyEditor });
                        }
                    }
                }

                models.Add(merged);
            }

            if (withChildren)
            {
                foreach (var model in models)
                {
                    ApplyReadOnly(model);
                }
            }

            return models;
        }

        private static PropertyDescriptorPropertyModel CreatePropertyModel(object target, PropertyDescriptor property, bool withChildren)
        {
            var model = new PropertyDescriptorPropertyModel(target, property)
            {
                ValuePropertyEditor = property.GetEditor(typeof(PropertyEditor)) as PropertyEditor,
                IsValueReadOnly = property.IsReadOnly
            };

            if (withChildren && property.Converter != null && property.Converter.GetPropertiesSupported())
            {
                object value = property.GetValue(target);
                if (value != null)
                {
                    foreach (var child in CreatePropertyModels(new[] { value }, false))
                    {
                        model.Children.Add(child);
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// The editor of a property may make it read-only, once its siblings stand.
        /// </summary>
        private static void ApplyReadOnly(PropertyModelBase model)
        {
            foreach (var child in model.Children.OfType<PropertyModelBase>())
            {
                ApplyReadOnly(child);
            }

            bool? isReadOnly = model.ValuePropertyEditor?.IsReadOnlyFor(model);
            if (isReadOnly.HasValue && model is CachedPropertyModelBase cachedModel)
            {
                cachedModel.IsValueReadOnly = isReadOnly.Value;
            }
        }

        private void Watch(PropertyModelBase model)
        {
            model.ValueChanged += PropertyModelValueChanged;
            foreach (var child in model.Children.OfType<PropertyModelBase>())
            {
                Watch(child);
            }
        }

        private void Unwatch(PropertyModelBase model)
        {
            model.ValueChanged -= PropertyModelValueChanged;
            foreach (var child in model.Children.OfType<PropertyModelBase>())
            {
                Unwatch(child);
            }
        }

        private void PropertyModelValueChanged(object sender, EventArgs e)
        {
            OnPropertyValueChanged(new PropertyModelValueChangeEventArgs((IPropertyModel)sender));
        }
    }
}
