/*
 * Shows the function descriptors of a SidSpecDocument in a list box and edits the selected one in
 * a property grid. Users create functions by dropping writable integer or boolean parameter
 * descriptors, passed as an ArrayList, onto the list. Dropping one parameter onto the grid rebinds
 * the selected function's invoke parameter. When the document's non-volatile protocol changes, the
 * SaveValues and PrepareValues functions are removed and rebuilt from parameters looked up in the
 * ISidDocument. The panel also serves as the grid's site and service provider, handing out both
 * documents, so Initialize must run before any handler fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using ParameterName = Obtanix.Sid.Descriptors.ParameterName;
using IFunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.IFunctionDescriptor;
using AccessType = Obtanix.SidBuilder.Specification.AccessType;
using FunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.FunctionDescriptor;
using MomentaryFunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.MomentaryFunctionDescriptor;
using LegacyFunction1Descriptor = Obtanix.SidBuilder.Specification.Descriptors.LegacyFunction1Descriptor;
using LegacyFunction2Descriptor = Obtanix.SidBuilder.Specification.Descriptors.LegacyFunction2Descriptor;

namespace Obtanix.SidBuilder {
	/// <summary>
	/// Implements ISite and IServiceProvider so it can be assigned as the property grid's Site, and
	/// GetService can then answer requests for the two documents it holds.
	/// </summary>
	internal class FunctionsPanel : UserControl, ISite, IServiceProvider {
		public FunctionsPanel() : base() {
			InitializeComponent();
			// Siting the grid on this panel is what makes the GetService below reachable from the
			// grid's site.
			this._itemPropertyGrid.Site = this;
		}

		/// <summary>
		/// Releases the component container only on an explicit Dispose of a control that is not
		/// yet disposed, then lets the base class tear down the child controls.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( !this.IsDisposed && disposing )
				if( this._components != null )
					this._components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this._headerLabel = new System.Windows.Forms.Label();
			this._centerPanel = new System.Windows.Forms.Panel();
			this._removeButton = new System.Windows.Forms.Button();
			this._functionsListBox = new System.Windows.Forms.ListBox();
			this._splitter1 = new System.Windows.Forms.Splitter();
			this._centerPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _itemPropertyGrid
			// 
			this._itemPropertyGrid.AllowDrop = true;
			this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
			this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this._itemPropertyGrid.Location = new System.Drawing.Point(285, 25);
			this._itemPropertyGrid.Name = "_itemPropertyGrid";
			this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this._itemPropertyGrid.Size = new System.Drawing.Size(199, 339);
			this._itemPropertyGrid.TabIndex = 30;
			this._itemPropertyGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this._itemPropertyGrid_DragDrop);
			this._itemPropertyGrid.DragEnter += new System.Windows.Forms.DragEventHandler(this._itemPropertyGrid_DragEnter);
			this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
			// 
			// _headerLabel
			// 
			this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
			this._headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
			this._headerLabel.Location = new System.Drawing.Point(0, 0);
			this._headerLabel.Name = "_headerLabel";
			this._headerLabel.Size = new System.Drawing.Size(484, 25);
			this._headerLabel.TabIndex = 29;
			this._headerLabel.Text = "Functions";
			// 
			// _centerPanel
			// 
			this._centerPanel.Controls.Add(this._removeButton);
			this._centerPanel.Controls.Add(this._functionsListBox);
			this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._centerPanel.Location = new System.Drawing.Point(0, 25);
			this._centerPanel.Name = "_centerPanel";
			this._centerPanel.Size = new System.Drawing.Size(285, 339);
			this._centerPanel.TabIndex = 31;
			// 
			// _removeButton
			// 
			this._removeButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._removeButton.Enabled = false;
			this._removeButton.Location = new System.Drawing.Point(4, 310);
			this._removeButton.Name = "_removeButton";
			this._removeButton.Size = new System.Drawing.Size(90, 24);
			this._removeButton.TabIndex = 35;
			this._removeButton.Text = "Remove";
			this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
			// 
			// _functionsListBox
			// 
			this._functionsListBox.AllowDrop = true;
			this._functionsListBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._functionsListBox.Location = new System.Drawing.Point(0, 1);
			this._functionsListBox.Name = "_functionsListBox";
			this._functionsListBox.Size = new System.Drawing.Size(284, 303);
			this._functionsListBox.TabIndex = 36;
			this._functionsListBox.DragEnter += new System.Windows.Forms.DragEventHandler(this._functionsListBox_DragEnter);
			this._functionsListBox.DragDrop += new System.Windows.Forms.DragEventHandler(this._functionsListBox_DragDrop);
			this._functionsListBox.SelectedIndexChanged += new System.EventHandler(this._functionsListBox_SelectedIndexChanged);
			this._functionsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._functionsListBox_KeyDown);
			// 
			// _splitter1
			// 
			this._splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this._splitter1.Location = new System.Drawing.Point(282, 25);
			this._splitter1.Name = "splitter1";
			this._splitter1.Size = new System.Drawing.Size(3, 339);
			this._splitter1.TabIndex = 32;
			this._splitter1.TabStop = false;
			// 
			// FunctionsPanel
			// 
			this.Controls.Add(this._splitter1);
			this.Controls.Add(this._centerPanel);
			this.Controls.Add(this._itemPropertyGrid);
			this.Controls.Add(this._headerLabel);
			this.Name = "FunctionsPanel";
			this.Size = new System.Drawing.Size(484, 364);
			this._centerPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Stores both documents, fills the list and subscribes to NonVolatileChangeListener, so
		/// later protocol changes rebuild the generated save functions through
		/// OnNonVolatileChanged.
		/// </summary>
		public void Initialize( SidSpecDocument sidSpecDocument, ISidDocument sidDocument ) {
			this._sidSpecDocument = sidSpecDocument;
			this._sidDocument = sidDocument;
			this.PopulateListBoxItems();
			this._sidSpecDocument.NonVolatileChangeListener += new Action(this.OnNonVolatileChanged);
			this.PopulateListBoxItems();
		}

		/// <summary>
		/// Returns true for every name, so no caller is ever refused.
		/// </summary>
		public bool IsOkToRemoveItem( ParameterName itemName ) {
			return true;
		}

		/// <summary>
		/// Rebuilds the list from the document's FunctionDescriptors values in their enumeration
		/// order. Clearing the grid first keeps it from showing a descriptor that may no longer be
		/// listed. Selecting index 0 makes the SelectedIndexChanged handler load that function into
		/// the grid.
		/// </summary>
		private void PopulateListBoxItems() {
			this._functionsListBox.Items.Clear();
			this._itemPropertyGrid.SelectedObject = null;
			foreach( IFunctionDescriptor functionDesc in this._sidSpecDocument.FunctionDescriptors.Values ) {
				this._functionsListBox.Items.Add(functionDesc.Name);
			}
			if( this._functionsListBox.Items.Count > 0 ) {
				this._functionsListBox.SelectedIndex = 0;
			}
		}

		private void NotifyDataChanged() {
			this._sidSpecDocument.HasChanged = true;
		}

		/// <summary>
		/// Both generated functions are removed before anything else, so switching protocols never
		/// leaves functions built for the previous one. None and IntegratedInToolCommunication end
		/// with no generated functions. Any protocol value not matched below also just refreshes
		/// the list.
		/// </summary>
		private void OnNonVolatileChanged() {
			this._sidSpecDocument.FunctionDescriptors.Remove(new ParameterName("SaveValues"));
			this._sidSpecDocument.FunctionDescriptors.Remove(new ParameterName("PrepareValues"));

			if( (this._sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.None)
					|| (this._sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.IntegratedInToolCommunication) ) {
				this.PopulateListBoxItems();
				return;
			}
			if( this._sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.NonVolatile ) {
				this.CreateNonVolatileGroupFunctions();
			} else if( this._sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.NonVolatile1Group ) {
				this.CreateLegacyNonVolatile1GroupFunctions();
			} else if( this._sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.NonVolatile2Group ) {
				this.CreateLegacyNonVolatile2GroupFunctions();
			} else if( this._sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.NonVolatile3Group ) {
				this.CreateLegacyNonVolatile3GroupFunctions();
			}
			this.PopulateListBoxItems();
		}

		/// <summary>
		/// Builds SaveValues with value 1 and PrepareValues with value 3. Both invoke the request
		/// parameter and share a one-element group id list. If either parameter cannot be found,
		/// neither function is added.
		/// </summary>
		private void CreateNonVolatileGroupFunctions() {
			SpecItemDescriptor toolCmdNonVolatileRequestDesc = this.FindDescriptor("ToolCmdNonVolatileRequest");
			if( toolCmdNonVolatileRequestDesc == null )
				return;
			toolCmdNonVolatileRequestDesc.Access = AccessType.DeviceOnlyWrite;
			SpecItemDescriptor toolCmdNonVolatileGroupIdDesc = this.FindDescriptor("ToolCmdNonVolatileGroupId");
			if( toolCmdNonVolatileGroupIdDesc == null )
				return;
			toolCmdNonVolatileGroupIdDesc.Access = AccessType.DeviceOnlyWrite;
			List<SpecItemDescriptor> groupIdDescList = new List<SpecItemDescriptor>();
			groupIdDescList.Add(toolCmdNonVolatileGroupIdDesc);
			// Adding is skipped when a function of that name is already present.
			if( !this._sidSpecDocument.FunctionDescriptors.Contains(new ParameterName("SaveValues")) ) {
				this._sidSpecDocument.FunctionDescriptors.Add(new ParameterName("SaveValues"),
					new FunctionDescriptor("SaveValues", toolCmdNonVolatileRequestDesc, 1, groupIdDescList));
			}
			if( !this._sidSpecDocument.FunctionDescriptors.Contains(new ParameterName("PrepareValues")) ) {
				this._sidSpecDocument.FunctionDescriptors.Add(new ParameterName("PrepareValues"),
					new FunctionDescriptor("PrepareValues", toolCmdNonVolatileRequestDesc, 3, groupIdDescList));
			}
		}

		/// <summary>
		/// Needs all three parameters; if any is missing, no SaveValues function is made. The group
		/// number parameter goes into the migration table keyed by its own name. Unlike the
		/// non-volatile case there is no Contains check, so this relies on the removal done first
		/// in OnNonVolatileChanged.
		/// </summary>
		private void CreateLegacyNonVolatile1GroupFunctions() {
			SpecItemDescriptor updateRequestDesc = this.FindDescriptor("UpdateRequest");
			if( updateRequestDesc == null )
				return;
			updateRequestDesc.Access = AccessType.DeviceOnlyWrite;
			SpecItemDescriptor updateResultDesc = this.FindDescriptor("UpdateResult");
			if( updateResultDesc == null )
				return;
			updateResultDesc.Access = AccessType.DeviceOnlyWrite;
			SpecItemDescriptor blockSelectParamDesc = this.FindDescriptor("UpdateRequestGroupNumber");
			if( blockSelectParamDesc == null )
				return;
			blockSelectParamDesc.Access = AccessType.DeviceOnlyWrite;
			Hashtable migrationTable = new Hashtable();
			migrationTable.Add(blockSelectParamDesc.Name, blockSelectParamDesc);
			this._sidSpecDocument.FunctionDescriptors.Add(new ParameterName("SaveValues"),
				new LegacyFunction1Descriptor("SaveValues", updateRequestDesc, updateResultDesc, migrationTable));
		}

		/// <summary>
		/// Uses WRITE_OK, falling back to ParameterBlockSaveRequest when WRITE_OK is absent, and
		/// produces only a SaveValues function.
		/// </summary>
		private void CreateLegacyNonVolatile2GroupFunctions() {
			SpecItemDescriptor writeOkDesc = this.FindDescriptor("WRITE_OK");
			if( writeOkDesc == null ) {
				writeOkDesc = this.FindDescriptor("ParameterBlockSaveRequest");
				if( writeOkDesc == null )
					return;
			}
			writeOkDesc.Access = AccessType.DeviceOnlyWrite;
			this._sidSpecDocument.FunctionDescriptors.Add(new ParameterName("SaveValues"),
				new LegacyFunction2Descriptor("SaveValues", writeOkDesc));
		}

		/// <summary>
		/// Uses the same parameter lookup as the 2-group case but wraps it in a
		/// LegacyFunction3Descriptor.
		/// </summary>
		private void CreateLegacyNonVolatile3GroupFunctions() {
			SpecItemDescriptor writeOkDesc = this.FindDescriptor("WRITE_OK");
			if( writeOkDesc == null ) {
				writeOkDesc = this.FindDescriptor("ParameterBlockSaveRequest");
				if( writeOkDesc == null )
					return;
			}
			writeOkDesc.Access = AccessType.DeviceOnlyWrite;
			this._sidSpecDocument.FunctionDescriptors.Add(new ParameterName("SaveValues"),
				new LegacyFunction3Descriptor("SaveValues", writeOkDesc));
		}

		/// <summary>
		/// Tries the plain name and then the underscore-prefixed form, for example "UpdateRequest"
		/// and then "_UpdateRequest". It returns null if neither exists. Each call returns a new
		/// SpecItemDescriptor wrapping the found parameter for the spec document.
		/// </summary>
		private SpecItemDescriptor FindDescriptor( string name ) {
			ParameterDescriptor paramDesc = (ParameterDescriptor) this._sidDocument.ParameterDescriptors[new ParameterName(name)];
			if( paramDesc == null ) {
				paramDesc = (ParameterDescriptor) this._sidDocument.ParameterDescriptors[new ParameterName("_" + name)];
			}
			if( paramDesc == null ) {
				return null;
			}
			return new SpecItemDescriptor(paramDesc, this._sidSpecDocument);
		}

		/// <summary>
		/// Removes the name from the document, but the list entry removed is whatever is currently
		/// selected, so callers pass the selected function's name.
		/// </summary>
		private void Remove( ParameterName functionName ) {
			if( functionName == null ) {
				return;
			}
			this._sidSpecDocument.FunctionDescriptors.Remove(functionName);
			this._functionsListBox.Items.Remove(this._functionsListBox.SelectedItem);
			// With an empty list this sets -1, which clears the selection.
			this._functionsListBox.SelectedIndex = this._functionsListBox.Items.Count - 1;
			this._functionsListBox.Select();
			this.NotifyDataChanged();
		}

		/// <summary>
		/// Reuses a SpecItemDescriptor already registered in FunctionParameterDescriptors for this
		/// parameter name, so functions invoking the same parameter share one descriptor. Otherwise
		/// it creates and registers a new one. In both cases it forces the access to
		/// DeviceOnlyWrite.
		/// </summary>
		private void SetupFunctionDescriptor( IFunctionDescriptor functionDescriptor,
				ParameterDescriptor paramDescriptor ) {

			SpecItemDescriptor itemDescriptor;
			if( this._sidSpecDocument.FunctionParameterDescriptors.ContainsKey(paramDescriptor.Name) ) {
				itemDescriptor = this._sidSpecDocument.FunctionParameterDescriptors[paramDescriptor.Name];
			} else {
				itemDescriptor = new SpecItemDescriptor(paramDescriptor, this._sidSpecDocument);
				this._sidSpecDocument.FunctionParameterDescriptors.Add(itemDescriptor.Name, itemDescriptor);
			}
			functionDescriptor.InvokeParameterDescriptor = itemDescriptor;
			functionDescriptor.InvokeParameterDescriptor.Access = AccessType.DeviceOnlyWrite;
		}

		/// <summary>
		/// An integer parameter yields a FunctionDescriptor invoked with value 1 and no group list.
		/// A boolean parameter yields a momentary function with the False/True strings and 1.0f.
		/// The drop handlers' DragEnter checks admit only these two types.
		/// </summary>
		private IFunctionDescriptor GetFunctionDescriptor( ParameterDescriptor paramDescriptor ) {
			IFunctionDescriptor functionDescriptor = null;
			if( paramDescriptor.DataTypeDescriptor is IntegerDescriptor ) {
				functionDescriptor = new FunctionDescriptor(this.GetNextFunctionName(),
					null, 1, null);
			} else if( paramDescriptor.DataTypeDescriptor is BooleanDescriptor ) {
				functionDescriptor = new MomentaryFunctionDescriptor(this.GetNextFunctionName(),
					null, bool.FalseString, bool.TrueString, 1.0f);
			}
			this.SetupFunctionDescriptor(functionDescriptor, paramDescriptor);
			return functionDescriptor;
		}

		/// <summary>
		/// Starts at _functionNumber, skips names already used, and leaves the counter one past the
		/// name returned. Example: with the counter at 1 and "Function 1" and "Function 2" taken,
		/// it returns "Function 3" and the counter ends at 4.
		/// </summary>
		private string GetNextFunctionName() {
			string nameTemplate = "Function " + this._functionNumber.ToString();
			while( this._sidSpecDocument.FunctionDescriptors[nameTemplate] != null ) {
				this._functionNumber++;
				nameTemplate = "Function " + this._functionNumber.ToString();
			}
			this._functionNumber++;
			return nameTemplate;
		}

		/// <summary>
		/// Accepts only non-computed ParameterDescriptors with an integer or boolean data type that
		/// are not read-only; any other object, including null, is rejected.
		/// </summary>
		private bool IsValidFunctionParameterDescriptor( object obj ) {
			bool result = !(obj is ComputedParameterDescriptor);
			if( result ) {
				Obtanix.Sid.Descriptors.ParameterDescriptor paramDesc = obj as Obtanix.Sid.Descriptors.ParameterDescriptor;
				result = (paramDesc != null)
					&& ((paramDesc.DataTypeDescriptor is IntegerDescriptor)
					|| (paramDesc.DataTypeDescriptor is BooleanDescriptor))
					&& !paramDesc.IsReadOnly;
			}
			return result;
		}

		/// <summary>
		/// With nothing selected the cast yields null and Remove returns at once.
		/// </summary>
		private void _removeButton_Click( object sender, EventArgs e ) {
			this.Remove((ParameterName) this._functionsListBox.SelectedItem);
		}

		/// <summary>
		/// By this point the grid has already written the new name into the descriptor, but the
		/// dictionary still keys it by the old name, so the descriptor is looked up by e.OldValue.
		/// A clash with an existing key reverts the name. Otherwise the entry is re-keyed under the
		/// new name and reselected.
		/// </summary>
		private void _itemPropertyGrid_PropertyValueChanged( object s, PropertyValueChangedEventArgs e ) {
			if( e.ChangedItem.Label.Equals("Name") ) {
				IFunctionDescriptor funcDesc = (IFunctionDescriptor)
					this._sidSpecDocument.FunctionDescriptors[(ParameterName)e.OldValue];
				if( this._sidSpecDocument.FunctionDescriptors.Contains(funcDesc.Name) ) {
					MessageBox.Show(this, "Function name already exists.", "Information",
						MessageBoxButtons.OK, MessageBoxIcon.Information);
					funcDesc.Name = (ParameterName) e.OldValue;
					this._itemPropertyGrid.Refresh();
				} else {
					// Deletes the old key and the selected list entry, which is the renamed
					// function.
					this.Remove((ParameterName) e.OldValue);
					this._sidSpecDocument.FunctionDescriptors.Add(funcDesc.Name, funcDesc);
					this.PopulateListBoxItems();
					this._functionsListBox.SelectedItem = funcDesc.Name;
					this.NotifyDataChanged();
				}
			}
		}

		/// <summary>
		/// The grid accepts only a single valid parameter, because it rebinds one function.
		/// </summary>
		private void _itemPropertyGrid_DragEnter( object sender, DragEventArgs e ) {
			if( !e.Data.GetDataPresent(typeof(ArrayList)) ) {
				e.Effect = DragDropEffects.None;
				return;
			}
			ArrayList items = (ArrayList) e.Data.GetData(typeof(ArrayList));
			if( (items.Count != 1) || !this.IsValidFunctionParameterDescriptor(items[0]) ) {
				e.Effect = DragDropEffects.None;
				return;
			}
			e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Replaces the selected function's invoke parameter with the dropped one, relying on
		/// DragEnter having validated the item.
		/// </summary>
		private void _itemPropertyGrid_DragDrop( object sender, DragEventArgs e ) {
			ArrayList data = (ArrayList) e.Data.GetData(typeof(ArrayList));
			if( data.Count != 1) {
				return;
			}
			if (this._functionsListBox.SelectedItem == null) {
				return;
			}
			ParameterDescriptor paramDescriptor = (ParameterDescriptor) data[0];
			IFunctionDescriptor functionDesc = (IFunctionDescriptor) 
				this._sidSpecDocument.FunctionDescriptors[(ParameterName)this._functionsListBox.SelectedItem];

			this.SetupFunctionDescriptor(functionDesc, paramDescriptor);

			this._itemPropertyGrid.Refresh();
			this.NotifyDataChanged();
		}

		/// <summary>
		/// Every dragged item must be valid. An empty ArrayList passes the loop, and its drop adds
		/// nothing.
		/// </summary>
		private void _functionsListBox_DragEnter( object sender, DragEventArgs e ) {
			if( !e.Data.GetDataPresent(typeof(ArrayList)) ) {
				e.Effect = DragDropEffects.None;
				return;
			}
			ArrayList items = (ArrayList) e.Data.GetData(typeof(ArrayList));
			foreach( Object obj in items ) {
				if( !this.IsValidFunctionParameterDescriptor(obj) ) {
					e.Effect = DragDropEffects.None;
					return;
				}
			}
			e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Each dropped parameter becomes a new function with a generated name. The last one added
		/// is then selected and shown in the grid.
		/// </summary>
		private void _functionsListBox_DragDrop( object sender, DragEventArgs e ) {
			ArrayList items = (ArrayList) e.Data.GetData(typeof(ArrayList));
			foreach( ParameterDescriptor paramDescriptor in items ) {
				IFunctionDescriptor functionDesc = this.GetFunctionDescriptor(paramDescriptor);

				this._sidSpecDocument.FunctionDescriptors.Add(functionDesc.Name, functionDesc);
				this._functionsListBox.Items.Add(functionDesc.Name);
			}
			this._functionsListBox.SelectedIndex = this._functionsListBox.Items.Count - 1;
			this._functionsListBox.Select();
			this.NotifyDataChanged();
		}

		/// <summary>
		/// After the removal the list is rebuilt, which moves the selection to the first function.
		/// </summary>
		private void _functionsListBox_KeyDown( object sender, KeyEventArgs e ) {
			if( (e.KeyCode == Keys.Delete) && (this._functionsListBox.SelectedItem != null) ) {
				this.Remove((ParameterName) this._functionsListBox.SelectedItem);
				this.PopulateListBoxItems();
			}
		}

		/// <summary>
		/// Enables the Remove button only while a function is selected and shows the descriptor
		/// keyed by the selected name.
		/// </summary>
		private void _functionsListBox_SelectedIndexChanged( object sender, EventArgs e ) {
			this._removeButton.Enabled = this._functionsListBox.SelectedItem != null;
			if( this._functionsListBox.SelectedItem == null ) {
				this._itemPropertyGrid.SelectedObject = null;
				return;
			}
			this._itemPropertyGrid.SelectedObject =
				this._sidSpecDocument.FunctionDescriptors[(ParameterName)
				this._functionsListBox.SelectedItem];
		}

		/// <summary>
		/// The component sited on this panel is the property grid.
		/// </summary>
		IComponent ISite.Component {
			get {
				return this._itemPropertyGrid;
			}
		}

		/// <summary>
		/// Reports run-time mode to anything sited here.
		/// </summary>
		bool ISite.DesignMode {
			get {
				return false;
			}
		}

		/// <summary>
		/// Answers only for the two document types; any other service request gets null.
		/// </summary>
		object IServiceProvider.GetService( Type serviceType ) {
			if( serviceType == typeof(Obtanix.Sid.ISidDocument) ) {
				return this._sidDocument;
			} else if( serviceType == typeof(SidSpecDocument) ) {
				return this._sidSpecDocument;
			} else {
				return null;
			}
		}

		IContainer ISite.Container {
			get {
				return this.Container;
			}
		}

		string ISite.Name {
			get {
				return this.Name;
			}
			set {
				this.Name = value;
			}
		}

		private SidSpecDocument _sidSpecDocument;
		private ISidDocument _sidDocument;
		/// <summary>
		/// Seed for generated "Function N" names; it only increases and is not lowered when
		/// functions are removed.
		/// </summary>
		private int _functionNumber = 1;
		private System.ComponentModel.IContainer _components;
		private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
		private System.Windows.Forms.Label _headerLabel;
		private System.Windows.Forms.Panel _centerPanel;
		private System.Windows.Forms.Button _removeButton;
		private System.Windows.Forms.ListBox _functionsListBox;
		private System.Windows.Forms.Splitter _splitter1;
	}
}
