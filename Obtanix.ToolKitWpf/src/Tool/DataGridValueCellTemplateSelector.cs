/*
 * Chooses the value-cell template a data grid row shows when not editing, using the same lazily
 * loaded template dictionary and the same route from presenter to DataGridCell to row view model
 * as the edit selector. Editable simple rows share one read-write template instead of one editor
 * per type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
   public class DataGridValueCellTemplateSelector : DataTemplateSelector
   {
      private ResourceDictionary _dataTemplatesDictionary;
      /// <summary>
      /// Created on the first access and cached for every later call on this selector.
      /// </summary>
      private ResourceDictionary DataTemplatesDictionary
      {
         get
         {
            if (_dataTemplatesDictionary == null)
            {
               _dataTemplatesDictionary = new ResourceDictionary
               {
                  Source = new Uri("/ToolKitWin;component/Tool/DataGrid/DataGridDataTemplates.xaml",
                                   UriKind.Relative)
               };
            }
            return _dataTemplatesDictionary;
         }
      }

      /// <summary>
      /// Array, button and composite rows are matched before ReadOnly is checked, so read-only
      /// state does not change their template. Editable numeric, string, date-time and enumeration
      /// rows share ReadWriteSingleParameterValueCellTemplate.
      /// </summary>
      public override DataTemplate SelectTemplate(object item, DependencyObject container)
      {
         if (container is ContentPresenter presenter)
         {
            var cell = presenter.Parent as DataGridCell;
            if (cell != null)
            {
               var viewModel = cell.DataContext as DataGridRowDescriptorViewModel;
               if (viewModel != null)
               {
                  if (viewModel.Descriptor is DataGridArrayRowDescriptor)
                  {
                     return (DataTemplate)DataTemplatesDictionary["ArrayParameterValueCellTemplate"];
                  }
                  else if (viewModel.Descriptor is DataGridFunctionButtonRowDescriptor)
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
                  else if (!viewModel.ReadOnly)
                  {
                     if(viewModel.Descriptor is DataGridNumericRowDescriptor ||
                           viewModel.Descriptor is DataGridStringRowDescriptor ||
                           viewModel.Descriptor is DataGridDateTimeRowDescriptor ||
                         viewModel.Descriptor is DataGridEnumerationRowDescriptor)
                     {
                        return (DataTemplate)DataTemplatesDictionary["ReadWriteSingleParameterValueCellTemplate"];
                     }

                  }
                  // Any row view model not matched above, including every read-only simple row,
                  // gets the read-only template.
                  return (DataTemplate)DataTemplatesDictionary["ReadOnlySingleParameterValueCellTemplate"];
               }
            }
         }

         // Reached only when the container is not a presenter inside a DataGridCell with a row
         // view model; this selector then returns null rather than a template.
         return null;
      }
   }
}
