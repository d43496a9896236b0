/*
 * Wraps one Plot for a list item and mirrors its selection into a collection of selected plots
 * shared with other items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels
{
   public class PlotListBoxItemViewModel : INotifyPropertyChanged
   {
      public PlotListBoxItemViewModel(Plot plot, ObservableCollection<Plot> selectedPlots)
      {
         Plot = plot;
         _selectedPlots = selectedPlots;
      }

      public Plot Plot { get; }

      public bool IsSelected
      {
         get
         {
            return _isSelected;
         }

         set
         {
            _isSelected = value;
            if (_isSelected)
            {
               // Prevents duplicate entries when the item is selected twice.
               if (!_selectedPlots.Contains(Plot))
               {
                  _selectedPlots.Add(Plot);
               }
            }
            else
            {
               // Deselecting a plot not in the collection leaves the collection unchanged.
               _selectedPlots.Remove(Plot);
            }

            // Raised on every set, even when the value did not change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      private readonly ObservableCollection<Plot> _selectedPlots;
      private bool _isSelected;
   }
}
