/*
 * A tool window with two tabs that, while its view model reports design mode, hides instead of
 * closing when asked to close, so it can be shown again with its state. Its position is restored
 * from a stored setting on construction and saved on every close request. The tab last chosen is
 * kept in the developer options and selected again on load. Only a real close releases the
 * components panel's drags. Help opens the product's help file at the topic of the selected tab.
 */
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.ToolDesigner;
using Wpf=System.Windows;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.Design
{
  /// <summary>
  /// Interaction logic for DesignToolsView.xaml
  /// </summary>
  public partial class DesignToolsView : CustomWindow
  {
    public DesignToolsView()
    {
      InitializeComponent();
      WindowPositioner.Singleton.SetWindowPosition(this, WpfApplicationProperties.PropertiesWindowPosition, System.Windows.WindowStartupLocation.Manual);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // Saved before the cancel decision, so a hide keeps the position too.
      WindowPositioner.Singleton.SaveWindowPosition(this, WpfApplicationProperties.PropertiesWindowPosition);
      if (this.DataContext != null && this.DataContext is DesignToolsViewModel && ((DesignToolsViewModel)this.DataContext).IsInDesignMode)
      {
        e.Cancel = true;
        this.Hide();
      }
      else
      {
        base.OnClosing(e);
      }
    }

    protected override void OnClosed(System.EventArgs e)
    {
      base.OnClosed(e);
      // Reached only on a real close, because a hidden window never gets here.
      _componentsPanel.Dispose();
    }

    private void CustomWindow_Loaded(object sender, Wpf.RoutedEventArgs e)
    {
      string selectedTab = DeveloperOptionsStore.Singleton.Options.DesignToolsWindow.SelectedTab;
      // The handler is detached so that restoring the stored tab does not write it straight back
      // to the options.
      _tabControl.SelectionChanged -= TabControl_SelectionChanged;
      // Any stored value other than the components tab's header, for example an empty string,
      // selects the explorer tab.
      _tabControl.SelectedItem = selectedTab.Equals(_componentsTabItem.Header) ? _componentsTabItem : _explorerTabItem;
      _tabControl.SelectionChanged += TabControl_SelectionChanged;
    }

    /// <summary>
    /// The application's help file stands beside the program and is named after it.
    /// </summary>
    private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      var helpFileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, ToolKitApplication.ProductName + ".chm");
      System.Windows.Forms.Help.ShowHelp(null, helpFileName, System.Windows.Forms.HelpNavigator.Topic, ((DesignToolsViewModel)DataContext).SelectedTabHelpTopic);
    }

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Selection changes made before the window has loaded are not saved, so they cannot
      // overwrite the stored tab.
      if (this.IsLoaded)
      {
        DeveloperOptionsStore.Singleton.Options.DesignToolsWindow.SelectedTab = _componentsTabItem.IsSelected ? _componentsTabItem.Header.ToString() : _explorerTabItem.Header.ToString();
      }
    }
  }
}
