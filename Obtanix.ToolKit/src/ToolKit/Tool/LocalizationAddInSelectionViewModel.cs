using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The choice of a localization add-in among those found in the add-in folder
    /// (<see cref="Obtanix.Localize.LocalizationProvider.GetAvailableAddInNames"/>); the one in use
    /// is selected at first.
    /// </summary>
    public class LocalizationAddInSelectionViewModel : INotifyPropertyChanged
    {
        private AddIn _selectedAddIn;

        public LocalizationAddInSelectionViewModel(string currentAddInName, string[] addInNames)
        {
            AddIns = addInNames.Select(name => new AddIn(name)).ToList();
            _selectedAddIn = AddIns.FirstOrDefault(addIn => string.Equals(addIn.Name, currentAddInName, StringComparison.OrdinalIgnoreCase));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<AddIn> AddIns { get; }

        public AddIn SelectedAddIn
        {
            get { return _selectedAddIn; }
            set
            {
                _selectedAddIn = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedAddIn)));
            }
        }

        /// <summary>An add-in file of the add-in folder.</summary>
        public class AddIn
        {
            public AddIn(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
