/*
 * A user control around a device data grid. It exposes three dependency properties so callers can
 * supply the devices and the rename and delete commands, either by setting them or by binding them
 * in XAML. When the grid auto-generates its columns, the attributes on each item property decide
 * two things: whether that property gets a column at all, and what the column header reads. Those
 * attributes are read from either a PropertyDescriptor or a PropertyInfo. After generation, the
 * last column gets a cell style taken from this control's own resources.
 */
using Obtanix.ToolKit.WpfUtility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Communications;
using System.Windows.Forms;
using Obtanix.ToolKitWpf.Dialogs;
using System.ComponentModel;
using System.Reflection;
using MessageBox = System.Windows.MessageBox;
using Obtanix.ToolKit;
using System.ComponentModel.DataAnnotations;
using Button = System.Windows.Controls.Button;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using Keyboard = System.Windows.Input.Keyboard;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for MultiDeviceNetworkDataGrid.xaml
    /// </summary>
    public partial class MultiDeviceNetworkDataGrid : UserControl
    {
        #region Constants

        private const string _aliasPropertyName = "Alias";
        private const string _isCheckedPropertyName = "IsChecked";

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The property is typed as object, so any value can be assigned to it. The TCP and XCP
        /// property views assign collections of device identifiers to it.
        /// </summary>
        public static readonly DependencyProperty DeviceViewModelsProperty =
            DependencyProperty.Register("DeviceViewModels", typeof(Object), typeof(MultiDeviceNetworkDataGrid));

        public object DeviceViewModels
        {
            get { return GetValue(DeviceViewModelsProperty); }

            set { SetValue(DeviceViewModelsProperty, value); }
        }

        /// <summary>
        /// Neither command property is registered with metadata, so each one stays null until a
        /// caller sets it or binds it.
        /// </summary>
        public static readonly DependencyProperty RenameCommandProperty =
            DependencyProperty.Register("RenameCommand", typeof(ICommand), typeof(MultiDeviceNetworkDataGrid));

        public ICommand RenameCommand
        {
            get { return (ICommand)GetValue(RenameCommandProperty); }

            set { SetValue(RenameCommandProperty, value); }
        }

        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register("DeleteCommand", typeof(ICommand), typeof(MultiDeviceNetworkDataGrid));

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }

            set { SetValue(DeleteCommandProperty, value); }
        }

        #endregion

        #region Constructors

        public MultiDeviceNetworkDataGrid()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This runs for each property the grid turns into a column. If the property's
        /// AllowColumnAutoGeneration attribute is false, the column is cancelled entirely.
        /// Otherwise, a DisplayName attribute, when present, replaces the default header, which is
        /// the property name.
        /// </summary>
        private void DataGrid_AutoGeneratingColumn(object sender, System.Windows.Controls.DataGridAutoGeneratingColumnEventArgs e)
        {
            if (!IsColumnAutoGenerationAllowed(e.PropertyDescriptor))
            {
                e.Cancel = true;
                return;
            }

            string headerName = GetPropertyDisplayName(e.PropertyDescriptor);
            if (headerName != null)
            {
                e.Column.Header = headerName;
            }
        }

        /// <summary>
        /// Returns null when the property has no DisplayName attribute, and in that case the grid
        /// keeps its default header.
        /// </summary>
        private string GetPropertyDisplayName(Object descriptor)
        {
            Object displayNameProperty = GetAttriubute(descriptor, typeof(DisplayNameAttribute));
            if (displayNameProperty == null)
            {
                return null;
            }

            return (displayNameProperty as DisplayNameAttribute).DisplayName;
        }

        /// <summary>
        /// A property with no such attribute is allowed, so every property gets a column unless it
        /// explicitly opts out.
        /// </summary>
        private bool IsColumnAutoGenerationAllowed(Object descriptor)
        {
            Object allowColumnAutoGenerationProperty = GetAttriubute(descriptor, typeof(AllowColumnAutoGenerationAttribute));
            if (allowColumnAutoGenerationProperty == null)
            {
                return true;
            }

            return (allowColumnAutoGenerationProperty as AllowColumnAutoGenerationAttribute).AllowColumnAutoGeneration;
        }

        /// <summary>
        /// The grid's event can describe a property either as a PropertyDescriptor or as a
        /// PropertyInfo, so both forms are handled here. Any other kind of descriptor yields null.
        /// </summary>
        private Object GetAttriubute(Object descriptor, Type attributeType)
        {
            // Check if the descriptor is a property name descriptor
            PropertyDescriptor propertyDescriptor = descriptor as PropertyDescriptor;
            if (propertyDescriptor != null)
            {
                // Check for the requested attribute
                Attribute attribute = propertyDescriptor.Attributes[attributeType];
                // Indexing an AttributeCollection by type can return the attribute type's default
                // instance when the property declares none. For that reason, a default instance is
                // treated the same as no attribute.
                if (attribute != null && !attribute.IsDefaultAttribute())
                {
                    return attribute;
                }
            }
            // Otherwise, the descriptor is the property's PropertyInfo
            else
            {
                PropertyInfo propertyInfo = descriptor as PropertyInfo;
                if (propertyInfo != null)
                {
                    // Check the custom attributes
                    foreach (Object attribute in propertyInfo.GetCustomAttributes(attributeType, true))
                    {
                        // Inherited attributes are searched, but only an exact match of the
                        // requested type is returned, so a subclass of that attribute type is
                        // ignored.
                        if (attribute.GetType().Equals(attributeType))
                        {
                            return attribute;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This runs after all columns have been generated. Only the final column, in the order the
        /// grid generated them, receives the MultiDeviceDataGridCellStyle resource.
        /// </summary>
        private void _devicesDataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            var dataGrid = sender as DataGrid;
            dataGrid.Columns[dataGrid.Columns.Count - 1].CellStyle = (Style)Resources["MultiDeviceDataGridCellStyle"];
        }

        #endregion
    }
}
