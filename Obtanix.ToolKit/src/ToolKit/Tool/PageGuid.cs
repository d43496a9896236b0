namespace Obtanix.ToolKit.Tool
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    using Obtanix.ToolKit.Settings;

    #endregion

    #region PageGuidTypeConverter

    /// <summary>
    /// Type converter for PageGuid object
    /// </summary>
    internal class PageGuidTypeConverter : TypeConverter
    {
        #region Methods
        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, 
        /// using the specified context
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context</param>
        /// <param name="sourceType">A Type that represents the type you wish to convert from</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertFrom(
            ITypeDescriptorContext context,
            Type sourceType)
        {
            // No conversion from any type, including string, is offered. The grid shows the text
            // from ConvertTo, and a new value can come only from an editor.
            return false;
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context</param>
        /// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The Object to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to. </param>
        /// <returns>An Object that represents the converted value.</returns>
        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType)
        {
            if (typeof(string) == destinationType)
            {
                // Requires a non-null context whose Container is an IDesignerHost; otherwise the
                // cast or dereference throws.
                ISettingsPagesService service = 
                    ((IDesignerHost)context.Container).GetService(typeof(ISettingsPagesService)) as ISettingsPagesService;

                if (service != null)
                {
                    // The value must be a boxed Guid; unboxing null or another type throws.
                    Page page =
                        service.GetSettingsPage((Guid)value);

                    if (page != null)
                    {
                        return page.Name.ToString();
                    }
                }

                // Shows blank text when the service is unavailable or no page matches the Guid.
                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
        #endregion
    }
    #endregion

    #region PageGuidEditor

    /// <summary>
    /// Editior for PageGuid object
    /// </summary>
    public class PageGuidEditor : System.Drawing.Design.UITypeEditor
    {
        #region Data Members
        /// <summary>
        /// _editorService and _value are kept in fields so SelectedValueChanged can set the result
        /// and close the drop-down that EditValue opened.
        /// </summary>
        private IWindowsFormsEditorService _editorService;
        private object _value;
        #endregion

        #region Methods
        /// <summary>
        /// Edits the specified object's value using the specified service and context.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that can be used to gain additional context information.</param>
        /// <param name="provider">An IServiceProvider that this editor can use to obtain services. </param>
        /// <param name="value">The object to edit.</param>
        /// <returns>The new value of the object.</returns>
        public override object EditValue(
            ITypeDescriptorContext context,
            IServiceProvider provider,
            object value)
        {
            this._editorService =
                provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            ISettingsPagesService pagesService =
                provider.GetService(typeof(ISettingsPagesService)) as ISettingsPagesService;

            // Starts as the incoming value, so closing the drop-down without choosing returns the
            // original value unchanged.
            this._value = value;

            if (this._editorService != null && pagesService != null)
            {
                ListBox pageSelector = new ListBox();
                Guid[] pageGuids = null;

                // When the instance is neither type, pageGuids stays null and is passed to
                // GetSettingsPages as is.
                if (context.Instance is OfflineEditorButton)
                {
                    pageGuids = ((OfflineEditorButton)context.Instance).PageGuids;
                }
                else if (context.Instance is OfflineEditorButtonDesigner.OfflineEditorButtonActionList)
                {
                    pageGuids = ((OfflineEditorButtonDesigner.OfflineEditorButtonActionList)context.Instance).Pages;
                }

                PageCollection settingsPages = pagesService.GetSettingsPages(pageGuids);
                
                // The list box holds its own references to the pages it was given, so clearing the
                // collection in finally leaves the selector filled.
                try
                {
                    foreach (Page page in settingsPages)
                    {
                        pageSelector.Items.Add(page);

                        // Guid equality is by value, so the boxed current value pre-selects its
                        // page. A null value pre-selects nothing.
                        if (value != null && value.Equals(page.Guid))
                        {
                            pageSelector.SelectedItem = page;
                        }
                    }
                }
                finally
                {
                    settingsPages.Clear();
                }

                // Attached only after pre-selection, so setting SelectedItem in the loop neither
                // overwrites _value nor closes the drop-down.
                pageSelector.SelectedValueChanged += new System.EventHandler(this.SelectedValueChanged);

                // display the child window
                this._editorService.DropDownControl(pageSelector);
            }

            // DropDownControl returns once the drop-down closes. By then _value is the chosen
            // page's Guid, or the original value.
            return this._value;
        }

        /// <summary>
        /// Handler for selecvted value changed event
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Events Arguments</param>
        private void SelectedValueChanged(object sender, System.EventArgs e)
        {
            // Only Page objects are added to the list box, so the cast holds.
            this._value =
                ((Page)((ListBox)sender).SelectedItem).Guid;

            this._editorService.CloseDropDown();
        }

        /// <summary>
        /// Gets the editor style used by the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)" /> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that can be used to gain additional context information.</param>
        /// <returns>
        /// A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle" /> value that indicates the style of editor used by the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)" /> method. If the <see cref="T:System.Drawing.Design.UITypeEditor" /> does not support this method, then <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle()" /> will return <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None" />.
        /// </returns>
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // DropDown makes the grid show an arrow button and host the control passed to
            // DropDownControl.
            return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
        }
        #endregion
    }
    #endregion

    #region PageGuidsTypeConverter

    /// <summary>
    /// Type converter for PageGuids object
    /// </summary>
    internal class PageGuidsTypeConverter : TypeConverter
    {
        #region Methods
        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, 
        /// using the specified context
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context</param>
        /// <param name="sourceType">A Type that represents the type you wish to convert from</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertFrom(
            ITypeDescriptorContext context,
            Type sourceType)
        {
            return false;
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context</param>
        /// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The Object to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to. </param>
        /// <returns>An Object that represents the converted value.</returns>
        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType)
        {
            if (typeof(string) == destinationType)
            {
                // The value must be a Guid[]; for example, three Guids display as "3 Pages".
                return ((Guid[])value).Length + " Pages";
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
        #endregion
    }
    #endregion
}
