/*
 * A WinForms user control split into two panes: the upper one holds a device combo box above a
 * dotted-path tree view, and the lower one holds a list of available components.
 * UpdateDevicesComboBox rebuilds the combo items from a device list, tags each with an image key
 * chosen by whether the device has a SidDocument, and keeps the previous selection when that
 * device is still present. Changing the combo selection raises DeviceSelectionChanged with the
 * selected device. Clicking a single list item raises ToolboxItemSelected with a new copy of that
 * item's template.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public class ComponentsPanel : UserControl
    {
        #region Constants
        
        /// <summary>
        /// Each text here serves as both a key in _imageList and the image key of a ComboBoxItem,
        /// so the two uses must stay equal.
        /// </summary>
        private const String SidFoundText = "SID found";
        private const String SidNotFoundText = "SID not found";
        
        #endregion

        private IContainer components;
        private SplitContainer splitContainer1;
        private ColorizableGroupPanel colorizableGroupPanel1;
        private ColorizableGroupPanel colorizableGroupPanel2;
        private ImageComboBox _devicesComboBox;
        private Label _deviceLabel;
        private ListView _availableComponentsListView;
        private DelimitedNameTreeView _treeView;
        private ImageList _imageList;

        public event Action<DesignedDeviceApplication> DeviceSelectionChanged;
        public event Action<ToolboxItem> ToolboxItemSelected;

        public ComponentsPanel()
        {
            InitializeComponent();

            // These keys must be registered before UpdateDevicesComboBox creates items that refer
            // to them.
            _imageList.Images.Add(SidFoundText, Resources.DocumentOk);
            _imageList.Images.Add(SidNotFoundText, Resources.DocumentError);
        }

        public DelimitedNameTreeView TreeView
        {
            get { return _treeView; }
        }

        public DesignedDeviceApplication SelectedDevice
        {
            get
            {
                // Returns null when nothing is selected, so DeviceSelectionChanged handlers must
                // accept null.
                ComboBoxItem item = _devicesComboBox.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    return item.Device;
                }
                return null;
            }
        }

        private void _devicesComboBox_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (DeviceSelectionChanged != null)
            {
                DeviceSelectionChanged(SelectedDevice);
            }
        }

        public void UpdateDevicesComboBox(List<DesignedDeviceApplication> devices)
        {
            // Read before clearing, because clearing the items drops the current selection.
            DesignedDeviceApplication previousDevice = SelectedDevice;

            _devicesComboBox.Items.Clear();
            _devicesComboBox.SelectedItem = null;
            _devicesComboBox.Text = String.Empty;

            // With no devices, the combo is left empty with no selection and blank text.
            if (devices.Count == 0)
            {
                return;
            }

            foreach (DesignedDeviceApplication device in devices)
            {
                ComboBoxItem item = new ComboBoxItem(device, device.SidDocument == null ? SidNotFoundText : SidFoundText);
                _devicesComboBox.Items.Add(item);
            }

            // Devices are matched with ==. If the previous device was B and the new list is [A, B,
            // C], B stays selected; if B is gone, the first item, A, is selected.
            if (previousDevice != null && GetComboBoxItem(previousDevice) != null)
            {
                _devicesComboBox.SelectedItem = GetComboBoxItem(previousDevice);
                return;
            }

            _devicesComboBox.SelectedItem = _devicesComboBox.Items[0];
        }

        private ComboBoxItem GetComboBoxItem(DesignedDeviceApplication device)
        {
            foreach (ComboBoxItem item in _devicesComboBox.Items)
            {
                if (item.Device == device)
                {
                    return item;
                }
            }
            return null;
        }

        public ListView AvailableComponentsListView
        {
            get { return _availableComponentsListView; }
        }

        public ListView.ListViewItemCollection AvailableComponents
        {
            get { return _availableComponentsListView.Items; }
        }

        private void _availableComponentsListView_MouseClick(Object sender, MouseEventArgs e)
        {
            // MultiSelect is off, so this checks that one item is selected. The handler can
            // receive null when the item's Tag is not a ToolKitToolboxItem, such as the "Pointer"
            // item added in InitializeComponent, which has no Tag.
            if (_availableComponentsListView.SelectedItems.Count == 1 && ToolboxItemSelected != null)
            {
                ToolboxItemSelected(CreateToolboxItem());
            }
        }

        private ToolKitToolboxItem CreateToolboxItem()
        {
            // A new instance is built from the Tag template on each click, so the template in the
            // list is never handed out.
            ToolKitToolboxItem template = _availableComponentsListView.SelectedItems[0].Tag as ToolKitToolboxItem;
            if (template != null)
            {
                return new ToolKitToolboxItem(template);
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns _imageList, so disposing it also releases the images added in the
            // constructor.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ComponentsPanel));
            ListViewItem pointerItem = new ListViewItem("Pointer", 0);
            splitContainer1 = new SplitContainer();
            _treeView = new DelimitedNameTreeView();
            _devicesComboBox = new ImageComboBox();
            _imageList = new ImageList(components);
            _deviceLabel = new Label();
            colorizableGroupPanel1 = new ColorizableGroupPanel();
            _availableComponentsListView = new ListView();
            colorizableGroupPanel2 = new ColorizableGroupPanel();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new Point(0, 3);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = Orientation.Horizontal;
            splitContainer1.Panel1.Controls.Add(_treeView);
            splitContainer1.Panel1.Controls.Add(_devicesComboBox);
            splitContainer1.Panel1.Controls.Add(_deviceLabel);
            splitContainer1.Panel1.Controls.Add(colorizableGroupPanel1);
            splitContainer1.Panel1MinSize = 100;
            splitContainer1.Panel2.Controls.Add(_availableComponentsListView);
            splitContainer1.Panel2.Controls.Add(colorizableGroupPanel2);
            splitContainer1.Panel2MinSize = 100;
            splitContainer1.Size = new Size(310, 664);
            splitContainer1.SplitterDistance = 471;
            splitContainer1.TabIndex = 35;
            // 
            // _treeView
            // 
            _treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _treeView.BorderStyle = BorderStyle.None;
            _treeView.HideSelection = false;
            _treeView.ImageIndex = 0;
            _treeView.Indent = 19;
            _treeView.ItemHeight = 18;
            _treeView.Location = new Point(14, 79);
            _treeView.Name = "_treeView";
            _treeView.PathSeparator = ".";
            _treeView.SelectedImageIndex = 0;
            _treeView.SelectedNodes = (List<TreeNode>)resources.GetObject("_treeView.SelectedNodes");
            _treeView.Size = new Size(284, 374);
            _treeView.Sorted = true;
            _treeView.TabIndex = 40;
            // 
            // _devicesComboBox
            // 
            _devicesComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _devicesComboBox.FormattingEnabled = true;
            _devicesComboBox.ImageList = _imageList;
            _devicesComboBox.ItemHeight = 16;
            _devicesComboBox.Location = new Point(14, 52);
            _devicesComboBox.MaxDropDownItems = 16;
            _devicesComboBox.Name = "_devicesComboBox";
            _devicesComboBox.Size = new Size(284, 22);
            _devicesComboBox.TabIndex = 38;
            _devicesComboBox.SelectedIndexChanged += _devicesComboBox_SelectedIndexChanged;
            // 
            // _imageList
            // 
            _imageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.ImageSize = new Size(16, 16);
            _imageList.TransparentColor = Color.Transparent;
            // 
            // _deviceLabel
            // 
            _deviceLabel.AutoSize = true;
            _deviceLabel.BackColor = SystemColors.Window;
            _deviceLabel.Location = new Point(12, 36);
            _deviceLabel.Name = "_deviceLabel";
            _deviceLabel.Size = new Size(44, 13);
            _deviceLabel.TabIndex = 39;
            _deviceLabel.Text = "Device:";
            // 
            // colorizableGroupPanel1
            // 
            colorizableGroupPanel1.BorderColor = SystemColors.ActiveCaption;
            colorizableGroupPanel1.Dock = DockStyle.Fill;
            colorizableGroupPanel1.FillColor = SystemColors.Window;
            colorizableGroupPanel1.GradientFillHeader = true;
            colorizableGroupPanel1.HeaderBorderColor = Color.Transparent;
            colorizableGroupPanel1.HeaderColor = SystemColors.ActiveCaption;
            colorizableGroupPanel1.HeaderText = "Parameter Explorer";
            colorizableGroupPanel1.HeaderTextColor = SystemColors.Window;
            colorizableGroupPanel1.HeaderTextFont = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            colorizableGroupPanel1.Location = new Point(0, 0);
            colorizableGroupPanel1.Name = "colorizableGroupPanel1";
            colorizableGroupPanel1.Size = new Size(310, 471);
            colorizableGroupPanel1.TabIndex = 35;
            // 
            // _availableComponentsListView
            // 
            _availableComponentsListView.Activation = ItemActivation.OneClick;
            _availableComponentsListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _availableComponentsListView.AutoArrange = false;
            _availableComponentsListView.BorderStyle = BorderStyle.None;
            _availableComponentsListView.HeaderStyle = ColumnHeaderStyle.None;
            _availableComponentsListView.Items.AddRange(new ListViewItem[] { pointerItem });
            _availableComponentsListView.LabelWrap = false;
            _availableComponentsListView.Location = new Point(14, 40);
            _availableComponentsListView.MultiSelect = false;
            _availableComponentsListView.Name = "_availableComponentsListView";
            _availableComponentsListView.ShowGroups = false;
            _availableComponentsListView.Size = new Size(282, 135);
            _availableComponentsListView.TabIndex = 37;
            _availableComponentsListView.UseCompatibleStateImageBehavior = false;
            _availableComponentsListView.View = View.List;
            _availableComponentsListView.MouseClick += _availableComponentsListView_MouseClick;
            // 
            // colorizableGroupPanel2
            // 
            colorizableGroupPanel2.BorderColor = SystemColors.ActiveCaption;
            colorizableGroupPanel2.Dock = DockStyle.Fill;
            colorizableGroupPanel2.FillColor = SystemColors.Window;
            colorizableGroupPanel2.GradientFillHeader = true;
            colorizableGroupPanel2.HeaderBorderColor = Color.Transparent;
            colorizableGroupPanel2.HeaderColor = SystemColors.ActiveCaption;
            colorizableGroupPanel2.HeaderText = "Components";
            colorizableGroupPanel2.HeaderTextColor = SystemColors.Window;
            colorizableGroupPanel2.HeaderTextFont = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            colorizableGroupPanel2.Location = new Point(0, 0);
            colorizableGroupPanel2.Name = "colorizableGroupPanel2";
            colorizableGroupPanel2.Size = new Size(310, 189);
            colorizableGroupPanel2.TabIndex = 0;
            // 
            // ComponentsPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            Controls.Add(splitContainer1);
            Name = "ComponentsPanel";
            Padding = new Padding(0, 3, 0, 0);
            Size = new Size(310, 667);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Pairs a device with its status image key, and shows the device's own ToString text in
        /// the combo.
        /// </summary>
        private class ComboBoxItem : ImageComboBoxItem
        {
            private readonly DesignedDeviceApplication _device;

            internal ComboBoxItem(DesignedDeviceApplication device, String imageKey)
                : base(imageKey)
            {
                _device = device;
            }

            public DesignedDeviceApplication Device
            {
                get { return _device; }
            }

            public override String ToString()
            {
                return _device.ToString();
            }
        }
    }
}
