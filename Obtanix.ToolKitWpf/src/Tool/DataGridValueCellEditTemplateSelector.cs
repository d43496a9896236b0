/*
 * Chooses the value-cell template that a data grid row shows while it is being edited. The
 * template dictionary is loaded lazily from the DataGrid XAML resource on first use and is then
 * reused by every later call on the same selector. The row view model is reached through the
 * presenter's parent DataGridCell and that cell's DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
   public class DataGridValueCellEditTemplateSelector : DataTemplateSelector
   {
      private ResourceDictionary _dataTemplatesDictionary;
      /// <summary>
      /// Loads the dictionary on the first access only; later calls return the cached instance.
      /// </summary>
      private ResourceDictionary DataTemplatesDictionary
      {
         get
         {
            if(_dataTemplatesDictionary == null)
            {
               _dataTemplatesDictionary = new ResourceDictionary()
               {
                  Source = new Uri("/ToolKitWin;component/Tool/DataGrid/DataGridDataTemplates.xaml",
                                   UriKind.Relative)
               };
            }
            return _dataTemplatesDictionary;
         }
      }

      /// <summary>
      /// The checks run in order: array, function button, momentary button and composite types are
      /// matched before ReadOnly is consulted, so they get the same template whether or not the row
      /// is read-only. Editable numeric, string, enumeration and date-time rows get their own
      /// editor templates. Anything else falls through to the read-only template, including
      /// read-only simple rows, containers that are not a presenter inside a DataGridCell, and
      /// cells without a row view model. For example, a read-only numeric row returns
      /// ReadOnlySingleParameterValueCellTemplate.
      /// </summary>
      public override DataTemplate SelectTemplate(object item, DependencyObject container)
      {
         if(container is ContentPresenter presenter)
         {
            var cell = presenter.Parent as DataGridCell;
            if(cell != null)
            {
               var viewModel = cell.DataContext as DataGridRowDescriptorViewModel;
               if(viewModel != null)
               {
                  if (viewModel.Descriptor is DataGridArrayRowDescriptor) 
                  {
                     return (DataTemplate)DataTemplatesDictionary["ArrayParameterValueCellTemplate"];
                  }
                  else if(viewModel.Descriptor is DataGridFunctionButtonRowDescriptor)
                  {
                     return (DataTemplate)DataTemplatesDictionary["FunctionButtonValueCellTemplate"];
                  }
                  else if (viewModel.Descriptor is DataGridMomentaryButtonRowDescriptor)
                  {
                     return (DataTemplate)DataTemplatesDictionary["MomentaryButtonValueCellTemplate"];
                  }
                  else if (viewModel.Descriptor is DataGridLookupTable2DRowDescriptor ||
                      viewModel.Descriptor is DataGridLookupTable3DRowDescriptor ||
                      viewModel.Descriptor is DataGridLogicManagerRowDescriptor ||
                      viewModel.Descriptor is DataGridStructureRowDescriptor)
                  {
                     return (DataTemplate)DataTemplatesDictionary["CompositeValueCellTemplate"];
                  }
                  else if(!viewModel.ReadOnly)
                  {
                     if (viewModel.Descriptor is DataGridNumericRowDescriptor)
                     {
                        return (DataTemplate)DataTemplatesDictionary["NumericValueCellEditorTemplate"];
                     }
                     else if (viewModel.Descriptor is DataGridStringRowDescriptor)
                     {
                        return (DataTemplate)DataTemplatesDictionary["StringValueCellEditorTemplate"];
                     }
                     else if (viewModel.Descriptor is DataGridEnumerationRowDescriptor)
                     {
                        return (DataTemplate)DataTemplatesDictionary["ReadWriteEnumerationParameterValueCellTemplate"];
                     }
                     else if (viewModel.Descriptor is DataGridDateTimeRowDescriptor)
                     {
                        return (DataTemplate)DataTemplatesDictionary["DateTimeParameterValueCellEditorTemplate"];
                     }
                  }
               }
            }
         }
         // Shared fallback for every unmatched case, so this method always returns a template from
         // the dictionary.
         return (DataTemplate)DataTemplatesDictionary["ReadOnlySingleParameterValueCellTemplate"];
      }
   }
}
