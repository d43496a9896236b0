/*
 * Provides a property-grid editor whose button opens the Windows Forms font dialog for a
 * SerializableFont value. The constructor builds the button command and selects the custom-dialog
 * behavior; the command seeds the dialog from the current value, using GetWinFormsFontStyle for
 * the style flags, and writes a new SerializableFont back only when the user confirms.
 */
using System;
using System.Drawing;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Input;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary> A font editor property editor that edits a <see cref="SerializableFont"/>. </summary>
    public class SerializableFontEditor : DialogPropertyEditor
    {
        /// <summary> Initializes a new instance of the <see cref="SerializableFontEditor" /> class. </summary>
        public SerializableFontEditor()
        {
            InitializeDialog();
            Behavior = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.ExtendedStringPropertyEditorBehavior.CustomDialog;
        }

        private void InitializeDialog()
        {
            ButtonCommand = new DelegateCommand<object>(
                p =>
                {
                    try
                    {
                        // A null parameter does nothing, and a parameter of any other type throws
                        // InvalidCastException, which the catch reports.
                        IPropertyModel model = (IPropertyModel)p;
                        if (model != null)
                        {
                            var dialog = new System.Windows.Forms.FontDialog()
                            {
                                AllowVerticalFonts = false,
                                AllowScriptChange = false
                            };

                            // With no current value the dialog opens on its own default font;
                            // otherwise the size is given in points together with
                            // GraphicsUnit.Point.
                            if (model.Value != null)
                            {
                                SerializableFont serializableFont = (SerializableFont)model.Value;

                                dialog.Font = new Font(serializableFont.FontFamily, serializableFont.FontSize.AsPoints, GetWinFormsFontStyle(serializableFont), GraphicsUnit.Point, serializableFont.GdiCharSet);
                            }

                            // Cancel leaves model.Value untouched; on OK the size is read with
                            // SizeInPoints, so it is stored in points.
                            if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                model.Value = new SerializableFont(
                                    new SerializableFontSize(dialog.Font.SizeInPoints, SerializableFontSize.Units.Points),
                                    dialog.Font.FontFamily.Name,
                                    dialog.Font.Italic,
                                    dialog.Font.Strikeout,
                                    dialog.Font.Bold,
                                    dialog.Font.Underline,
                                    dialog.Font.GdiCharSet);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from reading the value, building the Font or assigning the result
                        // are shown to the user instead of leaving the command.
                        ShowErrorMessage(ex);
                    }
                });
        }

        /// <summary>
        /// ORs one flag per set property onto Regular; Bold and Underline give Bold | Underline,
        /// and none gives Regular.
        /// </summary>
        private FontStyle GetWinFormsFontStyle(SerializableFont font)
        {
            FontStyle style = FontStyle.Regular;

            if (font.Bold)
                style |= FontStyle.Bold;
            if (font.Italic)
                style |= FontStyle.Italic;
            if (font.Strikethrough)
                style |= FontStyle.Strikeout;
            if (font.Underline)
                style |= FontStyle.Underline;

            return style;
        }
    }
}
