using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.ToolKit.Mru
{
    /// <summary>
    /// A most-recently-used file menu over a stored list of paths, newest first. The list is the
    /// application property itself, so what is added here is kept with the properties.
    /// </summary>
    /// <typeparam name="T">The kind of entry; built from a path by its (string) constructor.</typeparam>
    public class MruMenuViewModel<T> : INotifyPropertyChanged where T : FileMruItem
    {
        private ObservableCollection<string> _mruList;
        private int? _displayableCount;

        /// <param name="mruList">The stored paths, newest first.</param>
        /// <param name="mruCount">How many paths are kept; null for no limit.</param>
        /// <param name="serviceProvider">The application's services.</param>
        public MruMenuViewModel(ObservableCollection<string> mruList, int? mruCount, IServiceProvider serviceProvider)
        {
            _mruList = mruList ?? new ObservableCollection<string>();
            MruCount = mruCount;
            _displayableCount = mruCount;
            ServiceProvider = serviceProvider;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// How many paths the list keeps; null for no limit.
        /// </summary>
        public int? MruCount { get; set; }

        public ObservableCollection<string> MruList
        {
            get { return _mruList; }
            set
            {
                _mruList = value ?? new ObservableCollection<string>();
                SignalItemsChanged();
            }
        }

        /// <summary>
        /// How many entries the menu shows; 0 hides them all without forgetting them, null shows
        /// every one.
        /// </summary>
        public int? DisplayableCount
        {
            get { return _displayableCount; }
            set
            {
                _displayableCount = value;
                SignalItemsChanged();
            }
        }

        /// <summary>
        /// The entries shown, newest first.
        /// </summary>
        public IEnumerable<T> Items
        {
            get
            {
                IEnumerable<string> paths = _displayableCount.HasValue ? _mruList.Take(_displayableCount.Value) : _mruList;
                return paths.Select(path => (T)Activator.CreateInstance(typeof(T), path)).ToList();
            }
        }

        /// <summary>
        /// Puts the file first (moving it up if it is already listed) and drops the oldest beyond
        /// MruCount, e.g. with a count of 3, [A, B, C] plus B gives [B, A, C], plus D gives
        /// [D, B, A]. Paths are compared case-sensitively. The menu shows MruCount entries again.
        /// </summary>
        public void AddFile(string filePath)
        {
            if (_mruList.Contains(filePath))
            {
                _mruList.Remove(filePath);
            }

            _mruList.Insert(0, filePath);

            while (MruCount.HasValue && _mruList.Count > Math.Max(MruCount.Value, 0))
            {
                _mruList.RemoveAt(_mruList.Count - 1);
            }

            _displayableCount = MruCount;
            SignalItemsChanged();
        }

        private void SignalItemsChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MruList)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayableCount)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Items)));
        }
    }
}
