using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows;

using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.BarChart
{
    public partial class ThresholdCollectionEditorForm : Form
    {
        /// <summary>
        /// Only the threshold constructor sets this. It is passed only to thresholds created by
        /// Add.
        /// </summary>
        Threshold.ThresholdDisplayType _thresholdDisplayType;

        [DllImport("user32.dll")]
        private extern static int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Sets the parent of the Windows Form, should always be the WPF control
        /// </summary>
        /// <param name="form">Form that is being parented</param>
        /// <param name="owner">Owner (should be the WPF control) that the form should be a child of</param>
        static void SetOwner(Form form, Window owner)
        {
            WindowInteropHelper helper = new WindowInteropHelper(owner);

            SetWindowLong(new HandleRef(form, form.Handle), -8, helper.Handle.ToInt32());
        }

        #region Constructors
        /// <summary>
        /// Both public constructors chain here. The title defaults to "Reference Lines" and the
        /// caption becomes "Reference Lines List".
        /// </summary>
        private ThresholdCollectionEditorForm()
        {
            InitializeComponent();
            this.Icon = Resources.PropertiesIcon;
            this.Text = "Reference Lines";
            _listTitle.Text = this.Text + " List";
        }

        public ThresholdCollectionEditorForm(ReferenceLine.ReferenceLineCollection data) : this()
        {
            // The list box keeps this same collection object, so adds and removes in the dialog
            // change the caller's collection directly, even though Close returns Cancel.
            _referenceLineListBox.Items = data;
            // Both list boxes sit at the same spot. Exactly one must be visible, because
            // DataPointListBox and the button handlers choose by visibility.
            _referenceLineListBox.Visible = true;
            _thresholdListBox.Visible = false;
        }

        public ThresholdCollectionEditorForm(ThresholdCollection data, Threshold.ThresholdDisplayType thresholdDisplayType) : this()
        {
            _thresholdListBox.Items = data;
            _referenceLineListBox.Visible = false;
            _thresholdListBox.Visible = true;
            _thresholdDisplayType = thresholdDisplayType;
            // Only the threshold-line display type retitles the dialog, to "Thresholds" and
            // "Thresholds List".
            if (_thresholdDisplayType.Equals(Threshold.ThresholdDisplayType.ThresholdLine))
            {
                this.Text = "Thresholds";
                _listTitle.Text = this.Text + " List";
            }
        }
        #endregion

        ListBox DataPointListBox
        {
            get
            {
                if (_thresholdListBox.Visible) return _thresholdListBox;
                else return _referenceLineListBox;
            }
        }

        /// <summary>
        /// Enables the remove ability when datapoint is selected
        /// </summary>
        private void DataPointList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DataPointListBox.SelectedItem == null)
            {
                _removeButton.Enabled = false;
            }
            else
            {
                _removeButton.Enabled = true;
                _thresholdProperties.SelectedObject = DataPointListBox.SelectedItem;
            }
        }
        
        /// <summary>
        /// Adds a new datapoint to the list
        /// </summary>
        private void AddButtonClicked(object sender, EventArgs e)
        {
            if (_referenceLineListBox.Visible == true)
            {
                // Adding raises ItemAdded. The list box then appends and selects the new line, and
                // that selection loads it into the property grid.
                _referenceLineListBox.Items.Add(new ReferenceLine.ReferenceLine());
            }
            else
            {
                // Names come from the current count: with two entries the new one is "Data Point
                // 3". After a removal a name can repeat.
                _thresholdListBox.Items.Add(new Threshold("Data Point " + (DataPointListBox.Items.Count + 1).ToString(), _thresholdDisplayType));
            }
        }

        /// <summary>
        /// Removes the selected datapoints from the list if any are selected
        /// </summary>
        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            // With nothing selected there is nothing to remove. The button is disabled then as
            // well.
            if (DataPointListBox.SelectedItem == null) return;
            if (_referenceLineListBox.Visible == true)
            {
                _referenceLineListBox.Items.Remove((ReferenceLine.ReferenceLine)DataPointListBox.SelectedItem);
            }
            else
            {
                _thresholdListBox.Items.Remove((Threshold)DataPointListBox.SelectedItem);
            }
        }

        // Need to update the listbox to match properties.
        private void ThresholdProperties_Enter(object sender, EventArgs e)
        {
            DataPointListBox.Invalidate();
        }

        private void ThresholdProperties_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Repaint so the swatch and label show the edited value at once.
            DataPointListBox.Invalidate();
        }

        public override System.ComponentModel.ISite Site
        {
            get
            {
                return base.Site;
            }
            set
            {
                base.Site = value;

                // Hands the form's site to the grid so its editors resolve services from the same
                // container.
                _thresholdProperties.Site = Site;
            }
        }

        /// <summary>
        /// Clean all the resources that are being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
