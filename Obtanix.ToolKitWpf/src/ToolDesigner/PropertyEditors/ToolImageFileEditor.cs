/*
 * A property grid editor for the tool's image. The text is read-only, and the button loads an
 * image file through the design view's user interaction and writes it to the property.
 */
using System;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using ActiproSoftware.Windows.Input;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Edits the tool's image: the button opens an image file, which becomes the image (the text
    /// shows the image's name and is not edited).
    /// </summary>
    public class ToolImageFileEditor : DialogPropertyEditor
    {
        public ToolImageFileEditor()
        {
            // Read-only text means the value changes only through the button.
            Behavior = ExtendedStringPropertyEditorBehavior.ReadOnly;
            ButtonCommand = new DelegateCommand<object>(parameter =>
            {
                try
                {
                    // Every link must hold: the target is a Node that supplies the DesignToolsView
                    // service, and its data context is a DesignToolsViewModel. If any link fails,
                    // the button does nothing.
                    if (parameter is IPropertyModel propertyModel && propertyModel.Target is Node node &&
                        node.GetService(typeof(DesignToolsView)) is DesignToolsView designToolsView &&
                        designToolsView.DataContext is DesignToolsViewModel designToolsViewModel)
                    {
                        // Only the first chosen file is used. A null or empty result leaves the
                        // value unchanged.
                        var image = designToolsViewModel.UserInteraction.OpenImageFiles()?.FirstOrDefault();
                        if (image != null)
                        {
                            propertyModel.Value = image;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Errors from opening the file or setting the value are shown to the user and
                    // not passed on.
                    ShowErrorMessage(exception);
                }
            });
        }
    }
}
