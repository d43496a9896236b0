/*
 * Extends the grid so that, when AutoSelectDefaultItem is true and item containers finish
 * generating, it selects the target's default property or else the first item. After each value
 * change it copies edits of a nested member back into its value-type parent property, so the
 * owning object gets the new struct and not just an edited copy, then lets the plot auto-scale
 * editor update dependent properties. Validation errors raised inside the grid are shown in a
 * warning message box.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Linq;
using System.Collections.Generic;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Controls
{
    public class ActiproPropertyGrid : PropertyGrid
    {
        /// <summary>
        /// Holds the handler registered with Validation.AddErrorHandler in the constructor.
        /// </summary>
        private event EventHandler<ValidationErrorEventArgs> _validationErrorEventHandler;

        public ActiproPropertyGrid() : base()
        {
            this._validationErrorEventHandler += new EventHandler<ValidationErrorEventArgs>(this.OnValidationError);
            Validation.AddErrorHandler(this, _validationErrorEventHandler);

            //prevent the property grid from being virtualized because is causes exceptions to be thrown
            VirtualizingPanel.SetIsVirtualizing(this, false);

            // Selection waits for this event because property items may not have containers yet
            // when Items changes.
            base.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
        }

        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Fires on every regeneration that reaches ContainersGenerated, so the default item is
            // reselected each time the grid rebuilds its rows.
            if (this.AutoSelectDefaultItem && base.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                SelectDefaultPropertyItem();
            }
        }

        private void SelectDefaultPropertyItem()
        {
            // Lazy query, enumerated again by Count, FirstOrDefault and the name search below.
            IEnumerable<IPropertyModel> propertyModels = this.Items.OfType<IPropertyModel>();

            if (propertyModels.Count() == 0)
            { 
                return; 
            }

            // Clears earlier selections first, so at most one item ends up selected by this
            // method.
            UnselectAllPropertyModels();

            // Only the first item's target decides the default name.
            object target = propertyModels.FirstOrDefault().Target;
            string defaultPropertyName = String.Empty;

            if (target != null)
            {
                if (target is IControlDescriptor controlDescriptor)
                {
                    defaultPropertyName = controlDescriptor.DefaultPropertyName;
                }
            }

            // Empty when the target is null or not an IControlDescriptor, or when the descriptor
            // returns an empty name; the first item is selected then.
            if (defaultPropertyName.Equals(String.Empty))
            {
                SelectPropertyModel(propertyModels.FirstOrDefault());
            }
            else
            {
                // If no item has that name, null is passed and every item stays unselected.
                SelectPropertyModel(propertyModels.FirstOrDefault(p => p.Name == defaultPropertyName));
            }
        }

        private void SelectPropertyModel(IPropertyModel propertyModel)
        {
            if (propertyModel != null)
            {
                propertyModel.IsSelected = true;
            }
        }

        private void UnselectAllPropertyModels()
        {
            foreach (IPropertyModel propertyModel in this.Items.OfType<IPropertyModel>())
            {
                if (propertyModel != null)
                {
                    propertyModel.IsSelected = false;
                }
            }
        }

        public bool AutoSelectDefaultItem
        {
            get => (bool)this.GetValue(AutoSelectDefaultItemProperty);
            set => this.SetValue(AutoSelectDefaultItemProperty, value);
        }

        /// <summary>
        /// Defaults to false, so auto-selection only happens when a consumer turns it on.
        /// </summary>
        public static DependencyProperty AutoSelectDefaultItemProperty = DependencyProperty.Register("AutoSelectDefaultItem", typeof(bool), typeof(ActiproPropertyGrid), new PropertyMetadata(false));

        private void OnValidationError(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            // Removed actions are ignored, so one dialog appears per error as it is added, not
            // when it clears.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                MessageBox.Show(e.Error.ErrorContent.ToString(), "Invalid Property Value", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        protected override void OnPropertyValueChanged(PropertyModelValueChangeEventArgs e)
        {
            // The write-back runs before the custom action, so the dependent-property update runs
            // after the parent value has been written back.
            base.OnPropertyValueChanged(e);
            UpdateValueTypeParent(e);
            RunEditorCustomAction(e);
        }

        private void UpdateValueTypeParent(PropertyModelValueChangeEventArgs e)
        {
            IPropertyModel propertyModel = e.PropertyModel;
            IPropertyModel parentPropertyModel = GetParentPropertyModel(e.PropertyModel);

            // Null for a top-level property, which needs no write-back.
            if (parentPropertyModel != null)
            {
                //if parent property model is a merged property data model (e.g. MergedPropertyModel) handle separately
                if (parentPropertyModel is MergedPropertyModel)
                {
                    //all value types in a merged model are copys - need to edit the parent value of each one and save it back to the property
                    if (parentPropertyModel.Values.ToList().FirstOrDefault().GetType().IsValueType)
                    {
                        // A merged model spans several selected objects, so the same nested change
                        // is written into each of them.
                        foreach (object target in parentPropertyModel.Target as IEnumerable)
                        {
                            if (target != null)
                            {
                                UpdatePropertyValue(propertyModel, parentPropertyModel, target);
                            }
                        }
                    }
                }

                //if the parent value is not a valuetype it will copy all of the parent properties
                //a normal propertyModel's value will always be a valuetype - should be getting parent
                else if (parentPropertyModel.Value.GetType().IsValueType)
                {
                    // For example, editing X inside a value-type Location property reaches only a
                    // copy; UpdatePropertyValue reads Location from this target, sets X, and
                    // assigns it back.
                    object target = parentPropertyModel.Target;

                    if (target != null)
                    {
                        UpdatePropertyValue(propertyModel, parentPropertyModel, target);
                    }
                }
            }
        }

        private void RunEditorCustomAction(PropertyModelValueChangeEventArgs e)
        {
            if (e.PropertyModel.ValuePropertyEditor is PlotAutoScalePropertyEditor)
            {
                // A fresh instance is created; the editor attached to the model is only used for
                // the type check.
                PlotAutoScalePropertyEditor plotAutoScalePropertyEditor = new PlotAutoScalePropertyEditor();
                plotAutoScalePropertyEditor.UpdateDependentProperties(e.PropertyModel);
            }
        }

        private void UpdatePropertyValue(IPropertyModel propertyModel, IPropertyModel parentPropertyModel, object target)
        {
            // Model names must match CLR property names on the target and on the parent's type;
            // otherwise nothing is written.
            PropertyInfo parentPropertyInfo = target.GetType().GetProperty(parentPropertyModel.Name);
            if (parentPropertyInfo != null)
            {
                PropertyInfo propertyInfo = parentPropertyInfo.PropertyType.GetProperty(propertyModel.Name);
                if (propertyInfo != null)
                {
                    // The struct comes back boxed, so SetValue below changes that boxed copy in
                    // place.
                    object parentPropertyValue = GetPropertyValue(target, parentPropertyModel.Name);

                    if (parentPropertyValue != null)
                    {
                        //get the value from the updated property grid item and assign to the value object
                        propertyInfo.SetValue(parentPropertyValue, propertyModel.Value);

                        //Update the new value of the grid to the actual data object
                        //Using .SetValue() on the ParentPropertyInfo.PropertyType only updates the value in the grid
                        //Use reflection to set the value on the actual object
                        parentPropertyInfo.SetValue(target, parentPropertyValue);
                    }
                }
            }
        }

        private object GetPropertyValue(object parent, string propertyName)
        {
            // Throws if the property is missing; UpdatePropertyValue only calls it after
            // confirming the property exists.
            return parent.GetType().GetProperty(propertyName).GetValue(parent, null);
        }

        private IPropertyModel GetParentPropertyModel(IPropertyModel propertyModel)
        {
            try
            {
                // A parent that is not a property model, such as a category or the root, is
                // treated as no parent.
                IDataModel dataModel = propertyModel.Parent;

                if ((dataModel != null) && (dataModel is IPropertyModel))
                {
                    return (IPropertyModel)dataModel;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
