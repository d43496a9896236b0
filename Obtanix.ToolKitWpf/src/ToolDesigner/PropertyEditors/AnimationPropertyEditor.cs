/*
 * Edits an Animation property in the property grid through a modal dialog. The button command
 * reads the property model's target, which is either one object or an array from a
 * multi-selection, and takes the current animation from the first object. It then opens a picker
 * through the design tools' user interaction, and on confirmation writes the chosen animation to
 * every selected object that has the property. The view model field exists only while the dialog
 * runs, because SetImage reads it before it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Input;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Design;
using System.Reflection;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class AnimationPropertyEditor : DialogPropertyEditor
    {
        #region Fields

        private AnimationPropertyEditorViewModel _animatedImagePropertyEditorViewModel;

        #endregion

        #region Constructors

        public AnimationPropertyEditor()
        {
            InitializeDialog();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets a property by reflection after Convert.ChangeType turns the value into the
        /// property's declared type, so a value of a compatible runtime type is accepted. For
        /// example, the string "5" becomes 5 for an int property.
        /// </summary>
        public static void SetValue(object inputObject, string propertyName, object propertyVal)
        {
            //find out the type
            PropertyInfo propertyInfo = inputObject.GetType().GetProperty(propertyName);
            Type type = propertyInfo.PropertyType;

            //get the value from the property
            propertyVal = Convert.ChangeType(propertyVal, type);

            //assign the value back to the property
            propertyInfo.SetValue(inputObject, propertyVal);
        }

        private void InitializeDialog()
        {
            // The command parameter must be an IPropertyModel, and any other parameter does
            // nothing. Any exception in the flow goes to ShowErrorMessage instead of propagating
            // out of the command.
            ButtonCommand = new DelegateCommand<object>(p =>
            {
                try
                {
                    IServiceProvider selectedObject = null;
                    List<object> selectedObjects = new List<object>();

                    IPropertyModel pm = p as IPropertyModel;
                    if (pm != null)
                    {
                        object target = pm.Target;
                        string propertyName = pm.Name;

                        // For a multi-selection the first element supplies the services and the
                        // initial value, while all elements are collected to receive the result.
                        if (target.GetType().IsArray)
                        {
                            selectedObjects.AddRange((object[])target);
                            object first = ((object[])target)[0];
                            if (first is IServiceProvider)
                                selectedObject = (IServiceProvider)first;
                        }
                        else if (target is IServiceProvider)
                        {
                            selectedObject = (IServiceProvider)pm.Target;
                            selectedObjects.Add(selectedObject);
                        }

                        // The dialog host is reached through the selected object's DesignToolsView
                        // service, whose DataContext exposes UserInteraction.
                        DesignToolsViewModel designToolsViewModel = (DesignToolsViewModel)((DesignToolsView)selectedObject.GetService(typeof(DesignToolsView))).DataContext;

                        Animation value = null;

                        // If the selected object is itself an Animation, it is the initial value.
                        // Otherwise the named property is read by reflection, and a missing or
                        // non-Animation property leaves the value null.
                        if (selectedObject is Animation)
                        {
                            value = selectedObject as Animation;
                        }
                        else
                        {
                            PropertyInfo propertyInfo = selectedObject.GetType().GetProperty(propertyName);
                            if (propertyInfo != null)
                                value = propertyInfo.GetValue(selectedObject) as Animation;
                        }

                        _animatedImagePropertyEditorViewModel = new AnimationPropertyEditorViewModel(value, ToolDocument.AnimationRepository);

                        // The result is written back only when ShowDialog returns true, so
                        // cancelling leaves every property unchanged.
                        if (designToolsViewModel.UserInteraction.ShowDialog(_animatedImagePropertyEditorViewModel))
                        {
                            SetImage(selectedObjects, propertyName);
                        }

                        // Runs after either dialog outcome, so the field is null again before the
                        // next click.
                        _animatedImagePropertyEditorViewModel.Dispose();
                        _animatedImagePropertyEditorViewModel = null;
                    }
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(ex);
                }
            });
        }
        private void SetImage(IEnumerable<object> selectedObjects, string propertyName)
        {
            // Objects without the property are skipped. When no animation view model is selected,
            // null is written.
            foreach (object selectedObject in selectedObjects.Where(c => c.GetType().GetProperty(propertyName) != null))
            {
                SetValue(selectedObject, propertyName, _animatedImagePropertyEditorViewModel.SelectedAnimationViewModel?.Animation);
            }
        }

        #endregion
    }
}
