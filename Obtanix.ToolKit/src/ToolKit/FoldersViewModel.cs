/*
 * Backs an ordered, editable list of directory paths. The caller assigns Directories; this class
 * then adds a folder picked through a prompt, deletes the selected entry, and moves the selection
 * one place up or down. Each Can method guards its command: deletion needs more than one entry,
 * and a move needs a selection that is not already at that end of the list. Directories must be
 * set before any command runs, and SetUserInteraction must be called before Add.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit
{
    public class FoldersViewModel : INotifyPropertyChanged
    {
        private readonly IServiceProvider _serviceProvider;
        private string _title;
        private string _descriptionText;
        private string _selectedDirectory;
        private IUserInteraction _userInteraction;

        public FoldersViewModel(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                SignalPropertyChanged();
            }
        }

        public string DescriptionText
        {
            get { return _descriptionText; }
            set
            {
                _descriptionText = value;
                SignalPropertyChanged();
            }
        }

        public ObservableCollection<string> Directories
        {
            get { return _directories; }
            set
            {
                _directories = value;
                SignalPropertyChanged();
            }
        }

        public string SelectedDirectory
        {
            get { return _selectedDirectory; }
            set
            {
                _selectedDirectory = value;
                SignalPropertyChanged();
            }
        }

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }
        
        public bool CanDelete()
        {
            // Keeps at least one entry, which Delete relies on when it selects the first remaining
            // item.
            return Directories.Count > 1;
        }

				public void Delete()
				{
					// After removal the selection jumps to the first entry: deleting "B" from [A,
					// B, C] selects "A".
					Directories.Remove(SelectedDirectory);
					SelectedDirectory = Directories[0];
				}

        public void Add()
        {
            string path = null;
            // The prompt starts at the application's default file path; a false return means
            // nothing was chosen, and the list stays unchanged.
            if (_userInteraction.PromptForFolderPath(out path, ApplicationProperties.DefaultFilePath))
            {
                // A duplicate path is ignored without a message, and the selection does not
                // change.
                if (Directories.Contains(path))
                {
                    return;
                }
                Directories.Add(path);
                SelectedDirectory = path;
            }
        }

        public bool CanMoveUp()
        {
            return SelectedDirectory != null && Directories.IndexOf(SelectedDirectory) > 0;
        }

        public void MoveUp()
        {
            var index = Directories.IndexOf(SelectedDirectory);
            // ObservableCollection.Move raises a single move notification and the selected string
            // stays selected: moving "C" up in [A, B, C] gives [A, C, B].
            Directories.Move(index, index - 1);
        }

        public bool CanMoveDown()
        {
            // Comparing with Count - 1 keeps the last entry from moving down.
            return SelectedDirectory != null && Directories.IndexOf(SelectedDirectory) < (Directories.Count - 1);
        }

        public void MoveDown()
        {
            var index = Directories.IndexOf(SelectedDirectory);
            Directories.Move(index, index + 1);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<string> _directories;

        private void SignalPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
