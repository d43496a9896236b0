/*
 * Provides a property-grid editor whose button opens a dialog for editing the animation mappings
 * of one switchable image. When the button runs, the command takes the target from the property
 * model and refuses arrays. It reaches the designer's view model through the target acting as a
 * service provider. It then opens a dialog over the descriptor and the document's animation
 * repository. Mappings are written back only when the dialog returns true, and any exception is
 * shown through ShowErrorMessage.
 */
using ActiproSoftware.Windows.Input;
using System;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class AnimationsPropertyEditor : DialogPropertyEditor
    {
        #region constructors

        public AnimationsPropertyEditor()
        {
            InitializeDialog();
            Behavior = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.ExtendedStringPropertyEditorBehavior.KeyboardInput;
        }

        #endregion constructors

        #region methods

        private void InitializeDialog()
        {
            ButtonCommand = new DelegateCommand<object>(p =>
            {
                try
                {
                    var propertyModel = p as ActiproSoftware.Windows.Controls.Grids.PropertyData.IPropertyModel;
                    if (propertyModel != null)
                    {
                        var target = propertyModel.Target;

                        // An array target means several objects are selected. This check comes
                        // before any cast, so a multi-selection always ends in the error message.
                        if (target.GetType().IsArray)
                            throw new InvalidOperationException("Editing multiple switchable images is not allowed.");

                        // The target must implement IServiceProvider and supply a DesignToolsView.
                        // Otherwise a cast fails here, and the catch block reports it.
                        var designToolsViewModel = (DesignToolsViewModel)((DesignToolsView)((System.IServiceProvider)target).GetService(typeof(DesignToolsView))).DataContext;

                        var switchableImageDescriptor = target as SwitchableImageDescriptor;
                        if (switchableImageDescriptor == null)
                            throw new NotImplementedException("Images property editor does not support editing this type: " + target.GetType().ToString());

                        var animationsEditorViewModel = new AnimationsPropertyEditorViewModel(switchableImageDescriptor, ToolDocument.AnimationRepository);
                        // The dialog edits a separate list of mappings in its view model. If the
                        // dialog does not return true, the descriptor keeps its old mappings.
                        if (designToolsViewModel.UserInteraction.ShowDialog(animationsEditorViewModel))
                            switchableImageDescriptor.AnimationMappings = animationsEditorViewModel.AnimationMappings;
                    }
                }
                catch (Exception ec)
                {
                    ShowErrorMessage(ec);
                }
            });
        }

        #endregion methods
    }
}
