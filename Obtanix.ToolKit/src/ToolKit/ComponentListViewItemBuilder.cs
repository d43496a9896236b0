/*
 * Fills a WinForms ListView that serves as a component toolbox. Each entry gets a caption, an icon
 * index into the ComponentImageList, and a Tag holding the ToolKitToolboxItem that carries the
 * component's descriptor or factory-built settings. The constructor sets up the fixed leading
 * entries: the item already at index 0 plus seven built-in components. Build then appends entries
 * for one parameter, chosen first by descriptor type and, for plain parameters, by the read-only
 * flag and the data type descriptor. Clear trims the list back to NonTypedComponentCount entries,
 * so it depends on the constructor leaving exactly that many; calling Clear before another Build
 * drops the entries from the earlier Build, and without it Build keeps appending after them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Images;
using Obtanix.ToolKit.Tool;

#endregion

namespace Obtanix.ToolKit
{
  /// <summary>
  /// This class is responsible for building up the standard tool kit toolbox
  /// and it also builds up the parameter specific toolbox items
  /// </summary>
  public class ComponentListViewItemBuilder : IDisposable
  {
    #region Fields (5)

    /// <summary>
    /// Count of fixed entries that Clear keeps: the pre-existing item at index 0 plus the seven
    /// items the constructor adds gives 8. If the constructor gains or loses a built-in item, this
    /// value must change with it, or Clear will delete fixed entries or leave stale parameter
    /// entries behind.
    /// </summary>
    private const int NonTypedComponentCount = 8;
    /// <summary>
    /// Target of every Add and Remove in this class. Dispose sets it to null, so Build and Clear
    /// must not be called after Dispose, or they throw NullReferenceException.
    /// </summary>
    private ListView _listView;
    /// <summary>
    /// Its Images collection becomes the list view's SmallImageList, and every ImageIndex set here
    /// is a ComponentImageList.ComponentType value cast to int, so the enum order must match the
    /// image order.
    /// </summary>
    private ComponentImageList _componentImageList;
    /// <summary>
    /// Read once in the constructor for the first device application's name. Many helpers pass its
    /// DeviceApplications to the factory, and the trend chart helper passes the whole document.
    /// </summary>
    private readonly ToolDocument _toolDocument;
    /// <summary>
    /// Handed to every ToolKitToolboxItem, both the built-in ones and those made by
    /// ToolKitToolboxItemFactory.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    #endregion Fields

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentListViewItemBuilder"/> class.
    /// </summary>
    /// <param name="listView">The list view.</param>
    /// <param name="toolDocument">The tool document.</param>
    /// <param name="serviceProvider">The service provider.</param>
    public ComponentListViewItemBuilder(ListView listView, ToolDocument toolDocument, IServiceProvider serviceProvider)
    {
      _listView = listView;
      _componentImageList = new ComponentImageList();
      _toolDocument = toolDocument;
      _serviceProvider = serviceProvider;
      // The image list is attached before any ImageIndex is assigned, so every index below
      // resolves against these images.
      _listView.SmallImageList = _componentImageList.Images;

      // The list view must already hold at least one item when passed in, otherwise this indexer
      // throws. That first item only gets the Pointer icon here; no Tag is set on it.
      ListViewItem item = listView.Items[0];
      item.ImageIndex = (int)ComponentImageList.ComponentType.Pointer;

      // Each built-in entry follows the same steps: caption, icon, a ToolKitToolboxItem built from
      // a descriptor, a drag cursor and the service provider stored in Tag, then an Add at the end
      // of the list.
      ListViewItem item2 = new ListViewItem("Label");
      item2.ImageIndex  = (int)ComponentImageList.ComponentType.OrientableLabel;
      ToolKitToolboxItem toolboxItem = new ToolKitToolboxItem(new ToolLabelDescriptor(), ToolKitCursors.OrientableLabelCursor, _serviceProvider);
      item2.Tag = toolboxItem;
      _listView.Items.Add(item2);

      item2 = new ListViewItem("Navigation Button");
      item2.ImageIndex = (int)ComponentImageList.ComponentType.NavigationButton;
      ToolKitToolboxItem toolboxNavigationButton = new ToolKitToolboxItem(new NavigationButtonDescriptor(), ToolKitCursors.NavigationButtonCursor, _serviceProvider);
      item2.Tag = toolboxNavigationButton;
      _listView.Items.Add(item2);

      item2 = new ListViewItem("Static Image");
      item2.ImageIndex = (int)ComponentImageList.ComponentType.StaticImage;
      ToolKitToolboxItem toolboxImage = new ToolKitToolboxItem(new StaticImageDescriptor(), ToolKitCursors.ImageCursor, _serviceProvider);
      item2.Tag = toolboxImage;
      _listView.Items.Add(item2);

      item2 = new ListViewItem("Offline Editor Button");
      item2.ImageIndex = (int)ComponentImageList.ComponentType.OfflineEditorButton;
      // Takes the name of the first device application, so the document must have at least one
      // entry in DeviceApplications when this builder is created.
      ToolKitToolboxItem toolboxOfflineEditorButton = new ToolKitToolboxItem(new OfflineEditorButtonDescriptor(_toolDocument.DeviceApplications[0].Name), ToolKitCursors.OfflineEditorButtonCursor, _serviceProvider);
      item2.Tag = toolboxOfflineEditorButton;
      _listView.Items.Add(item2);

      item2 = new ListViewItem("Run Button");
      item2.ImageIndex = (int)ComponentImageList.ComponentType.RunButton;
      ToolKitToolboxItem toolboxRunButton = new ToolKitToolboxItem(new RunButtonDescriptor(), ToolKitCursors.RunButtonCursor, _serviceProvider);
      item2.Tag = toolboxRunButton;
      _listView.Items.Add(item2);

      item2 = new ListViewItem("X-Y Chart");
      item2.ImageIndex = (int)ComponentImageList.ComponentType.XYChart;
      // The X-Y chart descriptor is the only built-in descriptor that receives the service
      // provider. It uses the constructor argument, which is the same object stored in
      // _serviceProvider.
      ToolKitToolboxItem toolBoxXYChart = new ToolKitToolboxItem(new XYChartViewDescriptor(serviceProvider), ToolKitCursors.XYChartCursor, _serviceProvider);
      item2.Tag = toolBoxXYChart;
      _listView.Items.Add(item2);

      item2 = new ListViewItem("Buffered Editing Panel");
      item2.ImageIndex = (int)ComponentImageList.ComponentType.BufferedEditingPanel;
      ToolKitToolboxItem toolBoxBufferedEditing = new ToolKitToolboxItem(new BufferedEditingViewDescriptor(), ToolKitCursors.BufferedEditingPanelCursor, _serviceProvider);
      item2.Tag = toolBoxBufferedEditing;
      // After this Add the list holds 8 items: the original plus Label, Navigation Button, Static
      // Image, Offline Editor Button, Run Button, X-Y Chart and Buffered Editing Panel. That total
      // is what NonTypedComponentCount records.
      _listView.Items.Add(item2);
    }

    #endregion Constructors

    #region Methods (5)

    // Public Methods (3) 

    /// <summary>
    /// Cleanup.
    /// </summary>
    public void Dispose()
    {
      // Only drops the references. The items stay in the list view, and the image list is neither
      // disposed nor detached from SmallImageList.
      _componentImageList = null;
      _listView = null;
    }

    /// <summary>
    /// Creates the component items.
    /// </summary>
    public void Build(ToolParameterName toolParameterName, IParameterDescriptor descriptor, IView view)
    {      
      // Add parameter specific items
      if (descriptor is ParameterDescriptor)
      {
        // A plain parameter descriptor is split on IsReadOnly. Both paths then pick their items
        // from the data type descriptor.
        ParameterDescriptor d = descriptor as ParameterDescriptor;

        if (d.IsReadOnly)
        {
          BuildReadOnly(toolParameterName, d);
        }
        else
        {
          BuildReadWrite(toolParameterName, d);
        }
        // Returning here skips the remaining type checks. Those checks are separate ifs rather
        // than else-ifs, so a descriptor that matches more than one of them gets one entry per
        // match, and a descriptor that matches none adds nothing.
        return;
      }

      // Add lookup table parameter specific items
      if (descriptor is LookupTableDescriptor)
      {
        // A lookup table gives a single entry whose caption and icon depend on its index count
        // (see CreateLookupTableItem).
        _listView.Items.Add(CreateLookupTableItem(toolParameterName, descriptor as LookupTableDescriptor));
      }

      // Add event status parameter specific items
      if (descriptor is EventStatusDescriptor)
      {
        _listView.Items.Add(CreateEventStatusItem(toolParameterName, descriptor as EventStatusDescriptor));
      }

      // Add logic manager parameter specific items
      if (descriptor is LogicManagerDescriptor)
      {
        _listView.Items.Add(CreateLogicManagerItem(toolParameterName, descriptor as LogicManagerDescriptor));
      }

      // Add structure parameter specific items
      if (descriptor is StructureParameterDescriptor)
      {
        // Structures are the only kind that needs the IView argument; it is passed on to the
        // factory unchanged.
        _listView.Items.Add(CreateStructurePresenterItem(toolParameterName, descriptor as StructureParameterDescriptor, view));
      }

      // Add function parameter specific items
      if (descriptor is FunctionDescriptor)
      {
        _listView.Items.Add(CreateFunctionButtonItem(toolParameterName, descriptor as FunctionDescriptor));
      }

      // Add momentary parameter specific items
      if (descriptor is MomentaryFunctionDescriptor)
      {
        // Momentary functions are checked on their own, independent of the function check above,
        // so the outcome depends only on which of these types the descriptor matches.
        _listView.Items.Add(CreateMomentaryButtonItem(toolParameterName, descriptor as MomentaryFunctionDescriptor));
      }
    }

    /// <summary>
    /// Appends read-only display entries only. The order of the type checks matters, because the
    /// first matching branch decides the whole set of entries.
    /// </summary>
    private void BuildReadOnly(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // The short-circuit && reads Enumeration only when the data type really is an
      // EnumeratedIntegerDescriptor. An analog enumeration fails this test and, unless a later
      // check matches, ends in the final else and gets the five numeric entries instead of the
      // enumeration set.
      if (paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor && !(paramDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor).Enumeration.IsAnalog)
      {
        // A discrete enumeration gets five entries: two read-only text views, an image, a
        // switchable panel and a trend chart.
        _listView.Items.Add(CreateReadOnlyEnumerationItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateReadOnlyEnumViewItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateImageItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateSwitchablePanelItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
      }
      else if (paramDescriptor.DataTypeDescriptor is WgTimeDescriptor)
      {
        // Only WgTimeType.Time gives a read-only DateTime entry. Every other WgTimeType value
        // gives a read-only TimeSpan entry.
        if ((paramDescriptor.DataTypeDescriptor as WgTimeDescriptor).Type == WgTimeDescriptor.WgTimeType.Time)
        {
        _listView.Items.Add(CreateReadOnlyDateTimeItem(toolParameterName, paramDescriptor));
      }
        else
        {
          _listView.Items.Add(CreateReadOnlyTimeSpanItem(toolParameterName, paramDescriptor));
        }
      }
      else if (paramDescriptor.DataTypeDescriptor is StringDescriptor)
      {
        _listView.Items.Add(CreateReadOnlyStringItem(toolParameterName, paramDescriptor));
      }
      else if (paramDescriptor.DataTypeDescriptor is ArrayDescriptor)
      {
        // Arrays get only the array entry, the same as on the read-write path.
        _listView.Items.Add(Create1DArrayItem(toolParameterName, paramDescriptor));
      }
      else if (paramDescriptor.DataTypeDescriptor is BooleanDescriptor)
      {
        // Booleans get six read-only entries: text, text without grouping, LED, image, switchable
        // panel and trend chart.
        _listView.Items.Add(CreateReadOnlyTextFieldItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateReadOnlyEnumViewItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateLEDItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateImageItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateSwitchablePanelItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
      }
      else
      {
        // Any data type not matched above is treated as numeric and gets five entries: text, text
        // without grouping, round gauge, trend chart and bar chart.
        _listView.Items.Add(CreateReadOnlyTextFieldItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateReadOnlyNumericViewItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateRoundGaugeItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateBarGraphItem(toolParameterName, paramDescriptor));
      }
    }

    /// <summary>
    /// Uses the same branch order as BuildReadOnly, but adds editable entries next to the read-only
    /// ones. Within each branch the Add order is the order the entries follow in the list.
    /// </summary>
    private void BuildReadWrite(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
     
      if (paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor && 
        !(paramDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor).Enumeration.IsAnalog)
      {
        // A discrete enumeration gets seven entries: the two read-only text views, the two
        // drop-down lists, then image, switchable panel and trend chart.
        _listView.Items.Add(CreateReadOnlyEnumerationItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateReadOnlyEnumViewItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateDropDownListItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateEnumViewItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateImageItem(toolParameterName, paramDescriptor));
		    _listView.Items.Add(CreateSwitchablePanelItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
      }
      else if (paramDescriptor.DataTypeDescriptor is WgTimeDescriptor)
      {
        // Only WgTimeType.Time gets an editable DateTime entry, added in front of its read-only
        // one. Other time types get just the read-only TimeSpan entry, exactly as when the
        // parameter is read-only.
        if ((paramDescriptor.DataTypeDescriptor as WgTimeDescriptor).Type == WgTimeDescriptor.WgTimeType.Time)
        {
          _listView.Items.Add(CreateDateTimeItem(toolParameterName, paramDescriptor));
          _listView.Items.Add(CreateReadOnlyDateTimeItem(toolParameterName, paramDescriptor));
        }
        else
        {
          _listView.Items.Add(CreateReadOnlyTimeSpanItem(toolParameterName, paramDescriptor));
        }
      }
      else if (paramDescriptor.DataTypeDescriptor is StringDescriptor)
      {
        // Strings get the editable entry followed by the read-only one.
        _listView.Items.Add(CreateStringItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateReadOnlyStringItem(toolParameterName, paramDescriptor));
      }
      else if (paramDescriptor.DataTypeDescriptor is ArrayDescriptor)
      {
        // Arrays get the same single array entry whether or not the parameter is writable.
        _listView.Items.Add(Create1DArrayItem(toolParameterName, paramDescriptor));
      }
      else if (paramDescriptor.DataTypeDescriptor is BooleanDescriptor)
      {
        // Booleans get eight entries: the six from the read-only path plus Check Box and Toggle
        // Button, which are inserted after the two text views.
        _listView.Items.Add(CreateReadOnlyTextFieldItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateReadOnlyEnumViewItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateCheckBoxItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateToggleButtonItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateLEDItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateImageItem(toolParameterName, paramDescriptor));
		    _listView.Items.Add(CreateSwitchablePanelItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
      }
      else
      {
        // The numeric default gets eight entries, editable text forms first, then read-only text,
        // spin edit, gauge, trend and bar chart.
        _listView.Items.Add(CreateTextFieldItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateNumericViewItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateReadOnlyTextFieldItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateReadOnlyNumericViewItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateSpinEditItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateRoundGaugeItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
        _listView.Items.Add(CreateBarGraphItem(toolParameterName, paramDescriptor));
      }
    }

    /// <summary>
    /// Removes entries from the end until only the fixed ones remain. For example, after a
    /// read-write Boolean Build the count is 8 + 8 = 16, so the loop runs eight times. If the count
    /// is already 8 or less, nothing is removed.
    /// </summary>
    public void Clear()
    {
      while (_listView.Items.Count > NonTypedComponentCount)
      {
        // Taking the last item on each pass leaves the indices of the fixed entries at the front
        // unchanged.
        _listView.Items.Remove(_listView.Items[_listView.Items.Count - 1]);
      }
    }

    #endregion

    #region Helper Methods
    /// <summary>
    /// creates the single text entry box
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateTextFieldItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // Each helper below follows one pattern: a caption, an icon index from ComponentType, and a
      // Tag set to the toolbox item returned by the matching ToolKitToolboxItemFactory method.
      // Nothing is added to the list here; the callers do the Add.
      var item = new ListViewItem("Text") { ImageIndex = (int)ComponentImageList.ComponentType.Text };
      // The numeric-style factories (text, numeric view, spin edit, gauge, bar chart and their
      // read-only forms) also receive the document's DeviceApplications. The string, date,
      // enumeration and Boolean factories do not.
      var listItem = ToolKitToolboxItemFactory.CreateTextFieldToolboxItem(toolParameterName, paramDescriptor, _toolDocument.DeviceApplications, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a numeric view
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateNumericViewItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // Shares the Text icon with CreateTextFieldItem, so only the caption and the factory method
      // tell the two entries apart.
      var item = new ListViewItem("Text (No Grouping)") { ImageIndex = (int)ComponentImageList.ComponentType.Text };
      var listItem = ToolKitToolboxItemFactory.CreateNumericViewToolboxItem(toolParameterName, paramDescriptor, _toolDocument.DeviceApplications, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a label
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateReadOnlyTextFieldItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      // Has the same caption and icon as CreateReadOnlyEnumerationItem. No Build path adds both,
      // so each list shows at most one "Text - Read Only" entry.
      ListViewItem item = new ListViewItem("Text - Read Only");
      item.ImageIndex = (int)ComponentImageList.ComponentType.ReadOnlyText;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateReadOnlyTextFieldToolboxItem(toolParameterName, paramDescriptor, _toolDocument.DeviceApplications, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a numeric label
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateReadOnlyNumericViewItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Text - Read Only (No Grouping)");
      // The ReadOnlyText icon is shared by four helpers: read-only text, read-only numeric view,
      // read-only enumeration and read-only enumeration view.
      item.ImageIndex = (int)ComponentImageList.ComponentType.ReadOnlyText;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateReadOnlyNumericViewToolboxItem(toolParameterName, paramDescriptor, _toolDocument.DeviceApplications, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a numeric spin edit
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateSpinEditItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Text with Up/Down Buttons");
      item.ImageIndex = (int)ComponentImageList.ComponentType.TextWithUpDown;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateSpinEditToolboxItem(toolParameterName, paramDescriptor, _toolDocument.DeviceApplications, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// created a string entry box
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateStringItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("String");
      item.ImageIndex = (int)ComponentImageList.ComponentType.String;
      // Unlike the numeric helpers, this factory takes no DeviceApplications argument.
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateStringToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// create a read only string
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateReadOnlyStringItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("String - Read Only");
      item.ImageIndex  = (int)ComponentImageList.ComponentType.ReadOnlyString;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateReadOnlyStringToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// create a DateTime entry box
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateDateTimeItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("DateTime");
      item.ImageIndex = (int)ComponentImageList.ComponentType.DateTime;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateDateTimeToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// create a read only DateTime
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateReadOnlyDateTimeItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("DateTime - Read Only");
      item.ImageIndex = (int)ComponentImageList.ComponentType.ReadOnlyDateTime;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateReadOnlyDateTimeToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// create a read only TimeSpan
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateReadOnlyTimeSpanItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("TimeSpan - Read Only");
      item.ImageIndex = (int)ComponentImageList.ComponentType.ReadOnlyTimeSpan;
      // This factory takes its arguments in a different order: the service provider comes before
      // DeviceApplications.
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateReadOnlyTimeSpanToolboxItem(toolParameterName, paramDescriptor, _serviceProvider, _toolDocument.DeviceApplications);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// create a round gauge view
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateRoundGaugeItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Round Gauge");
      item.ImageIndex = (int)ComponentImageList.ComponentType.RoundGauge;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateRoundGaugeToolboxItem(toolParameterName, paramDescriptor, _toolDocument.DeviceApplications, _serviceProvider);
      item.Tag = listItem;
      return item;
    }
    /// <summary>
    /// creates an image that is switched depending
    /// on the value
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateImageItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Image");
      item.ImageIndex = (int)ComponentImageList.ComponentType.Image;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateImageToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

	/// <summary>
    /// creates a switchable panel, that displays a panel depending
    /// on the value
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
	private ListViewItem CreateSwitchablePanelItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
		  ListViewItem item = new ListViewItem("Switchable Panel");
		  item.ImageIndex = (int)ComponentImageList.ComponentType.SwitchablePanel;
		  ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateSwitchablePanelToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
		  item.Tag = listItem;
		  return item;
    }

    /// <summary>
    /// creates a drop-down list
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateDropDownListItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Drop-Down List");
      item.ImageIndex = (int)ComponentImageList.ComponentType.DropDownList;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateDropDownListToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates an enumeration view
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateEnumViewItem(ToolParameterName toolParameterName,
                                                     ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Drop-Down List (No Grouping)");
      // Reuses the DropDownList icon; the "(No Grouping)" caption and the enum-view factory are
      // what set it apart from CreateDropDownListItem.
      item.ImageIndex = (int)ComponentImageList.ComponentType.DropDownList;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateEnumViewToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a read only enumeration
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateReadOnlyEnumerationItem(ToolParameterName toolParameterName,
                                                    ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Text - Read Only");
      item.ImageIndex = (int)ComponentImageList.ComponentType.ReadOnlyText;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateReadOnlyEnumerationToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a read only enumeration view
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateReadOnlyEnumViewItem(ToolParameterName toolParameterName,
                                                    ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Text - Read Only (No Grouping)");
      item.ImageIndex = (int)ComponentImageList.ComponentType.ReadOnlyText;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateReadOnlyEnumViewToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a check box
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateCheckBoxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Check Box");
      item.ImageIndex = (int)ComponentImageList.ComponentType.CheckBox;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateCheckBoxToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a toggle button
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateToggleButtonItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Toggle Button");
      item.ImageIndex = (int)ComponentImageList.ComponentType.ToggleButton;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateToggleButtonToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a led
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateLEDItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("LED");
      item.ImageIndex = (int)ComponentImageList.ComponentType.LED;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateLEDToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a trend chart
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateTrendChartItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Trend Chart");
      item.ImageIndex = (int)ComponentImageList.ComponentType.TrendChart;
      // The trend chart is the only helper that hands the whole ToolDocument to its factory rather
      // than just its DeviceApplications.
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateTrendChartToolboxItem(toolParameterName, paramDescriptor, _toolDocument, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a bar graph
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateBarGraphItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Bar Chart");
      item.ImageIndex = (int)ComponentImageList.ComponentType.BarChart;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateBarGraphToolboxItem(toolParameterName, paramDescriptor, _toolDocument.DeviceApplications, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a lookup table
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="lookupTableDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateLookupTableItem(ToolParameterName toolParameterName, LookupTableDescriptor lookupTableDescriptor)
    {
      ListViewItem item = null;
      // Only an index count of exactly 1 gives the "2D Table" caption and icon. Any other value,
      // for example 2, or 0, gives "3D Table".
      if (lookupTableDescriptor.IndexCount == 1)
      {
        item = new ListViewItem("2D Table");
        item.ImageIndex = (int)ComponentImageList.ComponentType.LookupTable2d;

      }
      else
      {
        item = new ListViewItem("3D Table");
        item.ImageIndex = (int)ComponentImageList.ComponentType.LookupTable3d;

      }
      // The same factory call is made in both cases; only the caption and icon above depend on
      // IndexCount.
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateLookupTableToolboxItem(toolParameterName, lookupTableDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// createsan event status control
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="eventStatusDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateEventStatusItem(ToolParameterName toolParameterName, EventStatusDescriptor eventStatusDescriptor)
    {
      ListViewItem item = new ListViewItem("Event Status");
      item.ImageIndex = (int)ComponentImageList.ComponentType.EventStatus;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateEventStatusToolboxItem(toolParameterName, eventStatusDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a logic manager control
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="logicManagerDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateLogicManagerItem(ToolParameterName toolParameterName, LogicManagerDescriptor logicManagerDescriptor)
    {
      ListViewItem item = new ListViewItem("Logic Manager");
      item.ImageIndex = (int)ComponentImageList.ComponentType.LogicManager;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateLogicManagerToolboxItem(toolParameterName, logicManagerDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a structure presenter
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="structureItemDescriptor"></param>
    /// <param name="view"></param>
    /// <returns></returns>
    private ListViewItem CreateStructurePresenterItem(ToolParameterName toolParameterName, StructureParameterDescriptor structureItemDescriptor, IView view)
    {
      ListViewItem item = new ListViewItem("Structure");
      item.ImageIndex = (int)ComponentImageList.ComponentType.Structure;
      // The view from Build is passed straight through, which is why only this helper takes an
      // IView.
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateStructureToolboxItem(toolParameterName, structureItemDescriptor, view, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// creates a function button
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="functionDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateFunctionButtonItem(ToolParameterName toolParameterName, FunctionDescriptor functionDescriptor)
    {
      ListViewItem item = new ListViewItem("Function Button");
      // Function buttons reuse the ToggleButton icon; the caption and the factory method tell them
      // apart from toggle buttons.
      item.ImageIndex = (int)ComponentImageList.ComponentType.ToggleButton;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateFunctionButtonToolboxItem(toolParameterName, functionDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    /// <summary>
    /// create a momentary function button
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="functionDescriptor"></param>
    /// <returns></returns>
    private ListViewItem CreateMomentaryButtonItem(ToolParameterName toolParameterName, MomentaryFunctionDescriptor functionDescriptor)
    {
      ListViewItem item = new ListViewItem("Momentary Button");
      // Momentary buttons also use the ToggleButton icon, so three different entries can show the
      // same image.
      item.ImageIndex = (int)ComponentImageList.ComponentType.ToggleButton;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.CreateMomentaryButtonToolboxItem(toolParameterName, functionDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }


    /// <summary>
    /// creates a 1D array
    /// </summary>
    /// <param name="toolParameterName"></param>
    /// <param name="paramDescriptor"></param>
    /// <returns></returns>
    private ListViewItem Create1DArrayItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
    {
      ListViewItem item = new ListViewItem("Array");
      // Used for every ArrayDescriptor on both the read-only and read-write paths, with the
      // Array1D icon regardless of the array's shape.
      item.ImageIndex = (int)ComponentImageList.ComponentType.Array1D;
      ToolKitToolboxItem listItem = ToolKitToolboxItemFactory.Create1DArrayToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
      item.Tag = listItem;
      return item;
    }

    #endregion
  }
}
