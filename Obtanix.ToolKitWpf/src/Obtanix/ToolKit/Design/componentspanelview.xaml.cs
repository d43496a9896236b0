using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;

namespace Obtanix.ToolKit.Design
{
  /// <summary>
  /// Interaction logic for ComponentsPanelView.xaml
  /// </summary>
  public partial class ComponentsPanelView : UserControl
  {
      /// <summary>
      /// The drag of each shown component and parameter node: the element's data (an IDragSource)
      /// gives what is dropped on the page.
      /// </summary>
      private readonly Dictionary<FrameworkElement, DragSourceAdapter> _dragSourceAdapters = new Dictionary<FrameworkElement, DragSourceAdapter>();

      public ComponentsPanelView()
      {
          InitializeComponent();
      }

      /// <summary>
      /// Releases the drags of the shown items; DesignToolsView calls this when its window closes.
      /// </summary>
      public void Dispose()
      {
          foreach (var dragSourceAdapter in _dragSourceAdapters.Values)
          {
              dragSourceAdapter.Dispose();
          }
          _dragSourceAdapters.Clear();
      }

      private void DragSourceElement_Loaded(object sender, RoutedEventArgs e)
      {
          var element = (FrameworkElement)sender;
          if (element.DataContext is IDragSource dragSource && !_dragSourceAdapters.ContainsKey(element))
          {
              _dragSourceAdapters.Add(element, new DragSourceAdapter(element, dragSource));
          }
      }

      private void DragSourceElement_Unloaded(object sender, RoutedEventArgs e)
      {
          var element = (FrameworkElement)sender;
          if (_dragSourceAdapters.TryGetValue(element, out var dragSourceAdapter))
          {
              dragSourceAdapter.Dispose();
              _dragSourceAdapters.Remove(element);
          }
      }
  }
}
