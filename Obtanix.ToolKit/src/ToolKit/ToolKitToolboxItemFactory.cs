/*
 * Builds designer toolbox items, each of which pairs a control descriptor for a device parameter
 * with a drag cursor and the caller's service provider. Each public Create...ToolboxItem method
 * covers one control kind and usually delegates to a private Create...Descriptor helper. The
 * helpers set the UpdateContinuously and ReadOnly flags and, for most kinds, pass the descriptor
 * through ParameterGroupRow.Of. CreateToolboxItem handles a list of parameter names: it looks up
 * each name's descriptor through view.DeviceApplications, picks a control per descriptor type, and
 * relies on CreateControlDescriptor to choose among editors by data type and access. The class
 * holds no state of its own; several methods read default identifiers from
 * ApplicationProperties.Singleton.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Images;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Tool.Trending;
using RoundGaugePanelDescriptor = Obtanix.ToolKit.Tool.RoundGaugePanelDescriptor;
using Obtanix.ToolKit.Tool.Structure;

namespace Obtanix.ToolKit
{
  /// <summary>
  /// This class provides implementation of ToolKit Controls.
  /// </summary>
  public static class ToolKitToolboxItemFactory
  {
    /// <summary>
		/// Create text toolbox item
		/// </summary>
		/// <param name="toolParameterName">toolParameterName</param>
		/// <param name="paramDescriptor">paramDescriptor</param>
		/// <param name="descrPrvdr">Descriptor Provider</param>
		/// <param name="serviceProvider">Service provider</param>
		/// <returns>Textbox toolbox item</returns>
		public static ToolKitToolboxItem CreateTextFieldToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr, IServiceProvider serviceProvider)
		{
			// The descriptor comes back already passed through ParameterGroupRow.Of, so the item
			// receives the row result rather than a bare NumericViewDescriptor.
			return new ToolKitToolboxItem(CreateTextFieldDescriptor(toolParameterName, paramDescriptor, descrPrvdr), ToolKitCursors.TextCursor, serviceProvider);
		}

    /// <summary>
		/// Create text field descriptor
		/// </summary>
		/// <param name="toolParameterName">toolParameterName</param>
		/// <param name="paramDescriptor">paramDescriptor</param>
		/// <param name="descrPrvdr">Descriptor Provider</param>
		/// <returns>Text field descriptor</returns>
		private static IControlDescriptor CreateTextFieldDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
		{
			// The editable text field is a NumericViewDescriptor with both flags false, so it does
			// not refresh continuously and accepts input. CreateControlDescriptor reuses this for
			// writable integer, float and fixed-real parameters.
			return ParameterGroupRow.Of(new NumericViewDescriptor(toolParameterName, paramDescriptor, descrPrvdr) { UpdateContinuously = false, ReadOnly = false });
		}

    /// <summary>
      /// Create a number view control
      /// </summary>
      /// <param name="toolParameterName">toolParameterName</param>
      /// <param name="paramDescriptor">paramDescriptor</param>
      /// <param name="descrPrvdr">Descriptor Provider</param>
      /// <param name="serviceProvider">serviceProvider</param>
      /// <returns>Toolkit toolbox item</returns>
		public static ToolKitToolboxItem CreateNumericViewToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr, IServiceProvider serviceProvider)
		{
			// Unlike the text-field item, this one gets the bare NumericViewDescriptor without
			// ParameterGroupRow.Of, though both use the text cursor.
			return new ToolKitToolboxItem(CreateNumericViewDescriptor(toolParameterName, paramDescriptor, descrPrvdr), ToolKitCursors.TextCursor, serviceProvider);
		}

    /// <summary>
      /// Create a number View descriptor
      /// </summary>
      /// <param name="toolParameterName">toolParameterName</param>
      /// <param name="paramDescriptor">paramDescriptor</param>
      /// <param name="descrPrvdr">Descriptor Provider</param>
      /// <returns>NumericViewDescriptor</returns>
		private static NumericViewDescriptor CreateNumericViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
		{
			// Returns the concrete NumericViewDescriptor type rather than IControlDescriptor, so
			// CreateReadOnlyNumericViewToolboxItem can change its flags after creation.
			return new NumericViewDescriptor(toolParameterName, paramDescriptor, descrPrvdr) { UpdateContinuously = false, ReadOnly = false };
		}
    /// <summary>
    /// Create read only textbox toolbox item
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="descrPrvdr">Descriptor Provider</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>ReadOnly textbox toolbox item</returns>
		public static ToolKitToolboxItem CreateReadOnlyTextFieldToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr, IServiceProvider serviceProvider)
		{
			// The read-only variant uses the label cursor instead of the text cursor, which sets
			// it apart from the editable field in the toolbox.
			return new ToolKitToolboxItem(CreateReadOnlyTextFieldDescriptor(toolParameterName, paramDescriptor, descrPrvdr), ToolKitCursors.LabelCursor, serviceProvider);
		}
    /// <summary>
    /// Create Readonly textField descriptor
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="descrPrvdr">Descriptor Provider</param>
    /// <returns>ReadOnlyTextFieldDescriptor</returns>
		private static IControlDescriptor CreateReadOnlyTextFieldDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
		{
			// UpdateContinuously true with ReadOnly true gives a display that keeps refreshing but
			// takes no input. CreateControlDescriptor uses it for every read-only parameter that
			// reaches its final numeric branch, whatever that parameter's numeric type.
			return ParameterGroupRow.Of(new NumericViewDescriptor(toolParameterName, paramDescriptor, descrPrvdr) { UpdateContinuously = true, ReadOnly = true });      
		}

    /// <summary>
    /// Read-only numeric view that, unlike CreateReadOnlyTextFieldToolboxItem, is not passed
    /// through ParameterGroupRow.Of and keeps the text cursor.
    /// </summary>
    public static ToolKitToolboxItem CreateReadOnlyNumericViewToolboxItem(ToolParameterName toolParameterName,
                                                                  ParameterDescriptor paramDescriptor,
                                                                  IDescriptorProvider descrPrvdr, IServiceProvider serviceProvider)
		{
			// Starts from the editable defaults (both flags false) set in
			// CreateNumericViewDescriptor.
			NumericViewDescriptor cdescr = CreateNumericViewDescriptor(toolParameterName, paramDescriptor, descrPrvdr);
			// Overriding the flags here after construction gives the same result as setting them
			// in an object initializer. Both flags must be changed, or the view stays editable or
			// static.
			cdescr.UpdateContinuously = true;
			cdescr.ReadOnly = true;

			// The bare descriptor is handed over; nothing wraps it in a parameter group row.
			return new ToolKitToolboxItem(cdescr, ToolKitCursors.TextCursor, serviceProvider);
		}

    /// <summary>
    /// Create spin edit toolbox item
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="descrPrvdr">Descriptor Provider</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>Spin edit toolbox item</returns>
    public static ToolKitToolboxItem CreateSpinEditToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr, IServiceProvider serviceProvider)
    {
        // The spin edit differs from the text field only in its cursor and in the
        // AllowFastIncrement flag set by its descriptor helper.
        return new ToolKitToolboxItem(CreateSpinEditDescriptor(toolParameterName, paramDescriptor, descrPrvdr), ToolKitCursors.SpinEditCursor, serviceProvider);
    }
    /// <summary>
		/// Create SpinEdit descriptor
		/// </summary>
		/// <param name="toolParameterName">toolParameterName</param>
		/// <param name="paramDescriptor">paramDescriptor</param>
		/// <param name="descrPrvdr">Descriptor Provider</param>
		/// <returns>SpinEdit descriptor</returns>
		private static IControlDescriptor CreateSpinEditDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
		{
			// Same numeric view as the editable text field, plus AllowFastIncrement. This helper
			// is not chosen by CreateControlDescriptor, so spin edits come only from this explicit
			// toolbox item.
			return ParameterGroupRow.Of(new NumericViewDescriptor(toolParameterName, paramDescriptor, descrPrvdr) { UpdateContinuously = false, ReadOnly = false, AllowFastIncrement = true });
		}

    /// <summary>
		/// Create textbox toolbox item
		/// </summary>
		/// <param name="toolParameterName">toolParameterName</param>
		/// <param name="paramDescriptor">paramDescriptor</param>
		/// <param name="serviceProvider">serviceProvider</param>
		/// <returns>Textbox toolbox item</returns>
		public static ToolKitToolboxItem CreateStringToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // No descriptor provider is taken here; the string view gets its identifier from
      // ApplicationProperties instead.
      return new ToolKitToolboxItem(CreateStringDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.TextCursor, serviceProvider);
    }
    /// <summary>
		/// Create string descriptor
		/// </summary>
		/// <param name="toolParameterName">toolParameterName</param>
		/// <param name="paramDescriptor">paramDescriptor</param>
		/// <returns>String descriptor</returns>
    private static IControlDescriptor CreateStringDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // The first constructor argument is the default identifier that
      // ApplicationProperties.Singleton derives from the parameter name. It is looked up on every
      // call, so the result depends on that singleton's state at this moment.
      return ParameterGroupRow.Of(new StringViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, paramDescriptor) { UpdateContinuously = false, ReadOnly = false });
    }

    /// <summary>
    /// Create read only textbox toolbox item
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>ReadOnly textbox toolbox item</returns>
    public static ToolKitToolboxItem CreateReadOnlyStringToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The read-only string item shares the label cursor with the other read-only text and
      // enumeration items.
      return new ToolKitToolboxItem(CreateReadOnlyStringDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.LabelCursor, serviceProvider);
    }
    /// <summary>
    /// Create Readonly textField descriptor
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <returns>ReadOnlyTextFieldDescriptor</returns>
    private static IControlDescriptor CreateReadOnlyStringDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // Matches CreateStringDescriptor except that both flags are true, so the view refreshes
      // continuously and refuses edits. CreateControlDescriptor uses it for string parameters
      // whose access is ReadOnly.
      return ParameterGroupRow.Of(new StringViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, paramDescriptor) { UpdateContinuously = true, ReadOnly = true });
    }
      	/// <summary>
		/// Create DateTime toolbox item
		/// </summary>
		/// <param name="toolParameterName">toolParameterName</param>
		/// <param name="paramDescriptor">paramDescriptor</param>
		/// <param name="serviceProvider">serviceProvider</param>
		/// <returns>DateTime toolbox item</returns>
		public static ToolKitToolboxItem CreateDateTimeToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The editable date/time item has its own cursor, distinct from the read-only date/time
      // cursor.
      return new ToolKitToolboxItem(CreateDateTimeDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.DateTimeCursor, serviceProvider);
    }
    /// <summary>
    /// Create DateTime Descriptor
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <returns>DateTime Descriptor</returns>
    private static IControlDescriptor CreateDateTimeDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // Used by CreateControlDescriptor only for WgTime parameters of type DateTime that are
      // writable.
      return ParameterGroupRow.Of(new DateTimeViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, paramDescriptor) { UpdateContinuously = false, ReadOnly = false });
    }

    /// <summary>
    /// Create read only DateTime toolbox item
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>Read only DateTime toolbox item</returns>
    public static ToolKitToolboxItem CreateReadOnlyDateTimeToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The item uses ReadOnlyDateTimeCursor; the flags that make it read-only are set in the
      // descriptor helper.
      return new ToolKitToolboxItem(CreateReadOnlyDateTimeDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.ReadOnlyDateTimeCursor, serviceProvider);
    }
    /// <summary>
    /// Create ReadOnly DateTime Descriptor
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <returns>ReadOnly DateTime Descriptor</returns>
    private static IControlDescriptor CreateReadOnlyDateTimeDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // Chosen by CreateControlDescriptor for WgTime parameters of type DateTime whose access is
      // ReadOnly.
      return ParameterGroupRow.Of(new DateTimeViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, paramDescriptor) { UpdateContinuously = true, ReadOnly = true });
    }
    /// <summary>
    /// Note the parameter order: serviceProvider comes before descrPrvdr here, whereas most other
    /// factory methods take the descriptor provider first.
    /// </summary>
    public static ToolKitToolboxItem CreateReadOnlyTimeSpanToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider, IDescriptorProvider descrPrvdr)
    {
      // Time spans have only a read-only form; no editable time-span item exists in this class.
      return new ToolKitToolboxItem(CreateReadOnlyTimeSpanDescriptor(toolParameterName, paramDescriptor, descrPrvdr), ToolKitCursors.ReadOnlyTimeSpanCursor, serviceProvider);
    }

    /// <summary>
    /// Create a readonly time span descriptor
    /// </summary>
    /// <param name="toolParameterName">Tool parameter name</param>
    /// <param name="paramDescriptor">Parameter descriptor</param>
    /// <param name="descrPrvdr">Descriptor provider</param>
    /// <returns>time span descriptor</returns>
    private static IControlDescriptor CreateReadOnlyTimeSpanDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
    {
      // A time span is shown through a NumericViewDescriptor, not a dedicated time view.
      // CreateControlDescriptor sends every WgTime parameter whose type is not DateTime here, even
      // writable ones.
      return ParameterGroupRow.Of(new NumericViewDescriptor(toolParameterName, paramDescriptor, descrPrvdr) { UpdateContinuously = true, ReadOnly = true });
    }
    
    /// <summary>
    /// Create Toolbox item for RoundGauge
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="descrPrvdr">Descriptor Provider</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>Roundgage construction Item</returns>
    public static ToolKitToolboxItem CreateRoundGaugeToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr, IServiceProvider serviceProvider)
    {
      // The round gauge is built directly, with no ParameterGroupRow.Of and no read-only or
      // refresh flags set here.
      return new ToolKitToolboxItem(new RoundGaugePanelDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, paramDescriptor, descrPrvdr), ToolKitCursors.GaugeCursor, serviceProvider);
    }
    /// <summary>
    /// Create Toolbox item for Image Panel
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>Image Panel Item</returns>
    public static ToolKitToolboxItem CreateImageToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The image descriptor receives only the name and parameter descriptor; no identifier or
      // descriptor provider is passed.
      return new ToolKitToolboxItem(new SwitchableImageDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.ImageCursor, serviceProvider);
    }
    /// <summary>
    /// Create Toolbox item for Switchable Panel
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>Switchable Panel Item</returns>
    public static ToolKitToolboxItem CreateSwitchablePanelToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // Like the image item, the switchable panel is built directly from the name and parameter
      // descriptor.
      return new ToolKitToolboxItem(new SwitchablePanelViewDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.PanelsCursor, serviceProvider);
    }
	/// <summary>
    /// Create Toolbox item for DropDownListDescriptor
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>DropDownListDescriptor Panel Item</returns>
    public static ToolKitToolboxItem CreateDropDownListToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The drop-down and enumeration-view items share EnumerationCursor, but they differ in how
      // their descriptors are built.
      return new ToolKitToolboxItem(CreateDropDownListDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.EnumerationCursor, serviceProvider);
    }
    /// <summary>
    /// Create DropDownListDescriptor
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <returns>DropDownListDescriptor</returns>
    private static IControlDescriptor CreateDropDownListDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // The drop-down list is an editable EnumerationViewDescriptor passed through
      // ParameterGroupRow.Of. CreateControlDescriptor picks it for writable, non-analog enumerated
      // integers.
      return ParameterGroupRow.Of(new EnumerationViewDescriptor(toolParameterName, paramDescriptor) { UpdateContinuously = false, ReadOnly = false });
    }
    /// <summary>
    /// Create Toolbox item for Enumeration View
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>EnuerationViewItem</returns>
    public static ToolKitToolboxItem CreateEnumViewToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The same cursor as the drop-down item, but the descriptor is returned without the group
      // row.
      return new ToolKitToolboxItem(CreateEnumViewDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.EnumerationCursor, serviceProvider);
    }
    /// <summary>
    /// Create Toolbox item for Enumeration View
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <returns>EnumerationView Descriptor</returns>
    private static IControlDescriptor CreateEnumViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // Unlike CreateDropDownListDescriptor, this returns the bare EnumerationViewDescriptor, not
      // the ParameterGroupRow.Of result.
      return new EnumerationViewDescriptor(toolParameterName, paramDescriptor) { UpdateContinuously = false, ReadOnly = false };
    }
    /// <summary>
    /// Create read only enum view toolbox item
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>Readonly Enum View descriptor</returns>
    public static ToolKitToolboxItem CreateReadOnlyEnumViewToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The read-only enumeration view uses the label cursor, like the other read-only displays.
      return new ToolKitToolboxItem(CreateReadOnlyEnumViewDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.LabelCursor, serviceProvider);
    }
    /// <summary>
    /// Create a readyonly Enum view descriptor
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <returns>Readonly Enum View descriptor</returns>
    private static IControlDescriptor CreateReadOnlyEnumViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // This is a bare read-only enumeration view. CreateReadOnlyEnumerationDescriptor is the
      // grouped counterpart.
      return new EnumerationViewDescriptor(toolParameterName, paramDescriptor) { UpdateContinuously = true, ReadOnly = true };
    }
    /// <summary>
    /// Create read only Enum toolbox item
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>Readonly Enum descriptor</returns>
    public static ToolKitToolboxItem CreateReadOnlyEnumerationToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // Differs from CreateReadOnlyEnumViewToolboxItem only in that its descriptor is passed
      // through ParameterGroupRow.Of.
      return new ToolKitToolboxItem(CreateReadOnlyEnumerationDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.LabelCursor, serviceProvider);
    }
    /// <summary>
    /// Create a readyonly Enum descriptor
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <returns>Readonly Enum descriptor</returns>
    private static IControlDescriptor CreateReadOnlyEnumerationDescriptor(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // CreateControlDescriptor uses this grouped form for read-only, non-analog enumerated
      // integers.
      return ParameterGroupRow.Of(new EnumerationViewDescriptor(toolParameterName, paramDescriptor) { UpdateContinuously = true, ReadOnly = true });
    }
    /// <summary>
    /// Create Toolbox item for Checkbox
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>CheckBox Panel Item</returns>
    public static ToolKitToolboxItem CreateCheckBoxToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The descriptor provider argument is null here. When CreateControlDescriptor builds a
      // checkbox, it passes view.DeviceApplications in that position instead.
      var checkBoxrDescriptor = ParameterGroupRow.Of(new CheckBoxViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, paramDescriptor, null));
      return new ToolKitToolboxItem(checkBoxrDescriptor, ToolKitCursors.CheckBoxCursor, serviceProvider);

    }
    /// <summary>
    /// Create Toolbox item for ToggleButtoon
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>ToggleButton Panel Item</returns>
    public static ToolKitToolboxItem CreateToggleButtonToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
		// The toggle button is built from the parameter name alone; paramDescriptor is not passed
		// to it.
		ToggleButtonDescriptor toggleButtonDescriptor = new ToggleButtonDescriptor(toolParameterName);
		return new ToolKitToolboxItem(toggleButtonDescriptor, ToolKitCursors.ToggleButtonCursor, serviceProvider);
	}
    /// <summary>
    /// Create Toolbox item for LedIndicator
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>LedIndValue Panel Item</returns>
    public static ToolKitToolboxItem CreateLEDToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      // The LED view takes the default identifier, name and parameter descriptor, and is passed
      // through ParameterGroupRow.Of like the checkbox.
      var ledDescriptor = ParameterGroupRow.Of(new LedViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, paramDescriptor));
      return new ToolKitToolboxItem(ledDescriptor, ToolKitCursors.LEDCursor, serviceProvider );

    }
    /// <summary>
    /// Create Toolbox item for TrendChart
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="paramDescriptor">paramDescriptor</param>
    /// <param name="toolDocument">toolDocument</param>
    /// <param name="serviceProvider">serviceProvider</param>
    /// <returns>TrendChart Panel Item</returns>
    public static ToolKitToolboxItem CreateTrendChartToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, ToolDocument toolDocument, IServiceProvider serviceProvider)
    {
      // Reads CurrentOnlineView from the tool document, so that property must be non-null when
      // this is called, or the member access throws a NullReferenceException. The trend chart gets
      // the view's data-log provider and the document's device applications.
      TrendChartDescriptor tndDescriptor = new TrendChartDescriptor(toolParameterName, paramDescriptor, toolDocument.CurrentOnlineView.DataLogProvider, toolDocument.DeviceApplications);
      return new ToolKitToolboxItem(tndDescriptor, ToolKitCursors.TrendCursor, serviceProvider );
    }

    /// <summary>
    /// The bar chart is built directly from the name, parameter descriptor and descriptor provider,
    /// with no flags or group row.
    /// </summary>
    public static ToolKitToolboxItem CreateBarGraphToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr, IServiceProvider serviceProvider)
    {
      // The descriptor is created without any further configuration before it is wrapped in the
      // item.
      BarChartDescriptor cdescr = new BarChartDescriptor(toolParameterName, paramDescriptor, descrPrvdr);
      return new ToolKitToolboxItem(cdescr, ToolKitCursors.BarChartCursor, serviceProvider);
    }

    /// <summary>
    /// Picks a 2D or 3D lookup-table control from the table's index count. CreateToolboxItem
    /// repeats the same choice when it meets a LookupTableDescriptor.
    /// </summary>
    public static ToolKitToolboxItem CreateLookupTableToolboxItem(ToolParameterName toolParameterName, LookupTableDescriptor lookupTableDescriptor, IServiceProvider serviceProvider)
    {
      // Exactly one index array gives the 2D form. Any other count, such as 2, takes the 3D
      // branch.
      if (lookupTableDescriptor.IndexCount == 1)
      {
        // The two axis labels are the last sub-names of the first index array and of the output
        // array, each wrapped in a LocalizedString. This relies on IndexArrayDescriptors having at
        // least one element, which the IndexCount check guards.
        LookupTable2DDescriptor cdescr = new LookupTable2DDescriptor(new LocalizedString(lookupTableDescriptor.IndexArrayDescriptors[0].Name.LastSubName), new LocalizedString(lookupTableDescriptor.OutputArrayDescriptor.Name.LastSubName), toolParameterName, lookupTableDescriptor);
        return new ToolKitToolboxItem(cdescr, ToolKitCursors.LookupTable2dCursor, serviceProvider);
      }
      else
      {
        // The 3D descriptor receives the whole table descriptor and works out its axes itself; no
        // labels are passed here.
        LookupTable3DDescriptor cdescr = new LookupTable3DDescriptor(toolParameterName, lookupTableDescriptor);
        return new ToolKitToolboxItem(cdescr, ToolKitCursors.LookupTable3dCursor, serviceProvider);
      }
    }
    /// <summary>
    /// Create Toolbox item for EventStatus Control
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="eventStatusDescriptor">eventStatusDescriptor</param>
    /// <returns>EventStatus Control Item</returns>
    public static ToolKitToolboxItem CreateEventStatusToolboxItem(ToolParameterName toolParameterName, EventStatusDescriptor eventStatusDescriptor, IServiceProvider serviceProvider)
    {
      // The event-status control wraps the EventStatusDescriptor directly, with no default
      // identifier.
      EventStatusControlDescriptor cdescr = new EventStatusControlDescriptor(toolParameterName, eventStatusDescriptor);
      return new ToolKitToolboxItem(cdescr, ToolKitCursors.EventStatusCursor, serviceProvider);
    }
    /// <summary>
    /// Create Toolbox item for LogicManager Control
    /// </summary>
    /// <param name="toolParameterName">toolParameterName</param>
    /// <param name="logicManagerDescriptor">logicManagerDescriptor</param>
    /// <returns>LogicManager Control Item</returns>
    public static ToolKitToolboxItem CreateLogicManagerToolboxItem(ToolParameterName toolParameterName, LogicManagerDescriptor logicManagerDescriptor, IServiceProvider serviceProvider)
    {
      // Unlike the event-status control, the logic-manager control also receives the default
      // identifier from ApplicationProperties.
      LogicManagerControlDescriptor cdescr = new LogicManagerControlDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, logicManagerDescriptor);
      return new ToolKitToolboxItem(cdescr, ToolKitCursors.LogicManagerCursor, serviceProvider);
    }

    /// <summary>
    /// Builds one structure control whose child controls come from the structure's fields; see
    /// CreateStructureControlDescriptor.
    /// </summary>
    public static ToolKitToolboxItem CreateStructureToolboxItem(ToolParameterName toolParameterName, StructureParameterDescriptor structureParameterDescriptor, IView view, IServiceProvider serviceProvider)
    {
      return new ToolKitToolboxItem(CreateStructureControlDescriptor(toolParameterName, structureParameterDescriptor, view), ToolKitCursors.StructureCursor, serviceProvider);
    }

    /// <summary>
    /// Makes one child control per field through CreateControlDescriptor and bundles them into a
    /// StructureControlDescriptor under the structure's own name.
    /// </summary>
    private static StructureControlDescriptor CreateStructureControlDescriptor(ToolParameterName toolParameterName, StructureParameterDescriptor structureParameterDescriptor, IView view)
    {
      List<IControlDescriptor> descriptors = new List<IControlDescriptor>();
      // Fields are visited in the order FieldParameterDescriptors gives them, and that order
      // carries over to the child array.
      foreach (ParameterDescriptor fieldParameterDescriptor in structureParameterDescriptor.FieldParameterDescriptors)
      {
        // Each field gets its own ToolParameterName that keeps the parent's DeviceName but uses
        // the field's own Name. For example, a field named F on device D becomes (D, F). The child
        // is whatever CreateControlDescriptor returns, including null for a type it does not
        // handle.
        descriptors.Add(CreateControlDescriptor(fieldParameterDescriptor, new ToolParameterName(toolParameterName.DeviceName, fieldParameterDescriptor.Name), view));
      }
      // The list is copied to an array, so later changes to the list would not reach the
      // descriptor.
      return new StructureControlDescriptor(toolParameterName, descriptors.ToArray());
    }

    /// <summary>
    /// A function button gets two default-constructed SerializableColor values as its colors and
    /// uses the toggle-button cursor.
    /// </summary>
    public static ToolKitToolboxItem CreateFunctionButtonToolboxItem(ToolParameterName toolParameterName, FunctionDescriptor functionDescriptor, IServiceProvider serviceProvider)
    {
      // Every call looks up the default identifier from ApplicationProperties.Singleton, as the
      // other identifier-based factories do.
      return new ToolKitToolboxItem(new FunctionButtonDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, functionDescriptor, new SerializableColor(), new SerializableColor()), ToolKitCursors.ToggleButtonCursor, serviceProvider);
    }

    /// <summary>
    /// Same shape as the function button, but for a MomentaryFunctionDescriptor; it also uses the
    /// toggle-button cursor.
    /// </summary>
    public static ToolKitToolboxItem CreateMomentaryButtonToolboxItem(ToolParameterName toolParameterName, MomentaryFunctionDescriptor functionDescriptor, IServiceProvider serviceProvider)
    {
      return new ToolKitToolboxItem(new MomentaryButtonDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, functionDescriptor, new SerializableColor(), new SerializableColor()), ToolKitCursors.ToggleButtonCursor, serviceProvider);
    }

    /// <summary>
    /// The one-dimensional array control uses the toggle-button cursor. CreateControlDescriptor
    /// builds the same Array1DDescriptor for any ArrayDescriptor data type.
    /// </summary>
    public static ToolKitToolboxItem Create1DArrayToolboxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IServiceProvider serviceProvider)
    {
      return new ToolKitToolboxItem(new Array1DDescriptor(toolParameterName, paramDescriptor), ToolKitCursors.ToggleButtonCursor, serviceProvider);
    }

    /// <summary>
    /// Builds a single toolbox item that holds a control for each resolvable name in the list, plus
    /// a map from each name to its descriptor. This overload hands the item the control array and
    /// view.DeviceApplications, not a cursor.
    /// </summary>
    public static ToolKitToolboxItem CreateToolboxItem(List<ToolParameterName> toolParameterNames, IView view, IServiceProvider serviceProvider)
    {
      // Controls are collected in input-name order.
      List<IControlDescriptor> controlDescriptors = new List<IControlDescriptor>();
      // The map is keyed by ToolParameterName. It records every name that resolved to a
      // descriptor, including names whose descriptor type matched none of the checks below.
      Dictionary<ToolParameterName, IParameterDescriptor> dataTypeMap = new Dictionary<ToolParameterName, IParameterDescriptor>();
      // Since the descriptors can be enumerable, we can have a mixture of listed types.
      // We will be fliping through all objects and if TypeName is in the list we will create Controls
      foreach (ToolParameterName toolParameterName in toolParameterNames)
      {

        // The descriptor is looked up through the view's device applications, so the same list can
        // resolve differently in another view.
        IParameterDescriptor pdes = view.DeviceApplications.Descriptor(toolParameterName);
        // A name with no descriptor is skipped entirely: it adds no control and no map entry.
        if (pdes != null)
        {
          // Plain parameters go through CreateControlDescriptor, which chooses the editor from the
          // data type and access.
          if (pdes is ParameterDescriptor)
            controlDescriptors.Add(CreateControlDescriptor(pdes as ParameterDescriptor, toolParameterName, view));

          // Each type test is a separate if, not an else-if. A descriptor whose type satisfied
          // more than one test would add a control for each.
          if (pdes is LookupTableDescriptor)
          {
            LookupTableDescriptor tableDescriptor = pdes as LookupTableDescriptor;
            // Same rule as CreateLookupTableToolboxItem: an IndexCount of 1 gives a 2D table
            // labelled from the first index array and the output array, and any other count gives
            // a 3D table.
            if (tableDescriptor.IndexCount == 1)
              controlDescriptors.Add(new LookupTable2DDescriptor(new LocalizedString(tableDescriptor.IndexArrayDescriptors[0].Name.LastSubName), new LocalizedString(tableDescriptor.OutputArrayDescriptor.Name.LastSubName), toolParameterName, tableDescriptor));
            else
              controlDescriptors.Add(new LookupTable3DDescriptor(toolParameterName, tableDescriptor));
          }
          // Event-status and logic-manager descriptors map one-to-one to their control
          // descriptors, as in their single-item factory methods.
          if (pdes is EventStatusDescriptor)
            controlDescriptors.Add(new EventStatusControlDescriptor(toolParameterName, pdes as EventStatusDescriptor));
          if (pdes is LogicManagerDescriptor)
            controlDescriptors.Add(new LogicManagerControlDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, pdes as LogicManagerDescriptor));
          // Structures reuse CreateStructureControlDescriptor, so each field becomes a child
          // control built from the same view.
          if (pdes is StructureParameterDescriptor)
            controlDescriptors.Add(CreateStructureControlDescriptor(toolParameterName, pdes as StructureParameterDescriptor, view));
          // Function and momentary buttons get two default SerializableColor values, matching the
          // single-item factory methods.
          if (pdes is FunctionDescriptor)
            controlDescriptors.Add(new FunctionButtonDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, pdes as FunctionDescriptor, new SerializableColor(), new SerializableColor()));
          if (pdes is MomentaryFunctionDescriptor)
            controlDescriptors.Add(new MomentaryButtonDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, pdes as MomentaryFunctionDescriptor, new SerializableColor(), new SerializableColor()));

          // Dictionary.Add throws an ArgumentException if the same name appears twice in the list,
          // after that name's control has already been added.
          dataTypeMap.Add(toolParameterName, pdes);
        }

      }

      // Only the collected arrays and the view's device applications go into the item; no cursor
      // is chosen in this overload.
      return new ToolKitToolboxItem(controlDescriptors.ToArray(), dataTypeMap, view.DeviceApplications, serviceProvider);
    }
    /// <summary>
    /// Chooses an editor for a plain parameter by checking, in order, for non-analog enumerated
    /// integer, string, WgTime, array, read-only, boolean, and integer, float or fixed real. It
    /// returns null when none of the branches applies, and callers in this class add that result to
    /// their lists as it is.
    /// </summary>
    private static IControlDescriptor CreateControlDescriptor(ParameterDescriptor parameterDescriptor, ToolParameterName toolParameterName, IView view)
    {
      // Only AccessType.ReadOnly counts as read-only; any other access value is treated as
      // writable.
      bool readOnly = parameterDescriptor.Access == AccessType.ReadOnly;
      // An enumerated integer whose enumeration is analog skips the enumeration controls and is
      // handled by the later branches, like other numbers.
      if (parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor && !(parameterDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor).Enumeration.IsAnalog)
      {
        // A writable enumeration gets the grouped drop-down, and a read-only one gets the grouped
        // read-only enumeration view.
        if (!readOnly)
          return CreateDropDownListDescriptor(toolParameterName, parameterDescriptor);
        else
          return CreateReadOnlyEnumerationDescriptor(toolParameterName, parameterDescriptor);
      }
      else
      {
        // A string gets an editable or read-only string view depending on access.
        if (parameterDescriptor.DataTypeDescriptor is StringDescriptor)
        {
          if (!readOnly)
            return CreateStringDescriptor(toolParameterName, parameterDescriptor);
          else
            return CreateReadOnlyStringDescriptor(toolParameterName, parameterDescriptor);
        }
        else
        {       
		  // The inner if/else forms one statement, so the outer else below pairs with the WgTime
		  // test. A DateTime value gets an editable or read-only date/time view, while any other
		  // WgTime type gets the read-only time-span view whatever its access.
		  if (parameterDescriptor.DataTypeDescriptor is WgTimeDescriptor)
			if (((WgTimeDescriptor)parameterDescriptor.DataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.DateTime)
			{
			  // Only in the DateTime case does access decide between the editable and read-only
			  // date/time views.
			  if (!readOnly)
				return CreateDateTimeDescriptor(toolParameterName, parameterDescriptor);
			  else
				return CreateReadOnlyDateTimeDescriptor(toolParameterName, parameterDescriptor);
			}
			else
              return CreateReadOnlyTimeSpanDescriptor(toolParameterName, parameterDescriptor, view.DeviceApplications);
          else
          {

            // Arrays are checked before access, so a read-only array still gets an
            // Array1DDescriptor.
            if (parameterDescriptor.DataTypeDescriptor is ArrayDescriptor)
            {
              // This descriptor is returned as it is, without ParameterGroupRow.Of.
              return new Array1DDescriptor(toolParameterName, parameterDescriptor);
            }
            // Once the earlier branches are passed, any read-only parameter becomes a read-only
            // numeric text field, whatever its remaining type. For example, a read-only boolean
            // gets this field, not a checkbox.
            if (readOnly)
              return CreateReadOnlyTextFieldDescriptor(toolParameterName, parameterDescriptor, view.DeviceApplications);
            else if (parameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
              return ParameterGroupRow.Of(new CheckBoxViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor, view.DeviceApplications));
			// Reached only for writable, non-boolean parameters. Integer, float and fixed-real
			// types get the editable numeric text field, and any other type falls through to null.
			if ((parameterDescriptor.DataTypeDescriptor is IntegerDescriptor) ||
				(parameterDescriptor.DataTypeDescriptor is FloatDescriptor) ||
				(parameterDescriptor.DataTypeDescriptor is FixedRealDescriptor))
              return CreateTextFieldDescriptor(toolParameterName, parameterDescriptor, view.DeviceApplications);
          }
        }
      }
      // Reached when the parameter is writable and matched none of the checks above.
      return null;
    }
  }

}
