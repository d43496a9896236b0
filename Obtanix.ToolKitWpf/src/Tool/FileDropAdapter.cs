/*
 * Decides whether a drag carries data log files and, on drop, opens them through a
 * FileManagementService. A file counts as a data log by its extension alone. AllowDrop and
 * GetDragDropEffects accept a drop when at least one dropped file matches, and ExtractDataLogFiles
 * keeps only the matching files, so a mixed drop opens just the log files. The user interaction
 * service is used only to ask how several files should be opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Tool
{
    public class FileDropAdapter
    {
        private IUserInteraction _userInteraction;

        public FileDropAdapter( IUserInteraction userInteraction )
        {
            _userInteraction = userInteraction;
        }

        public DragDropEffects GetDragDropEffects( IDataObject dataObject )
        {
            // Copy is offered only for a DataObject carrying a file drop list with at least one
            // log file; anything else gets None.
            if ( dataObject is DataObject && dataObject.GetDataPresent( DataFormats.FileDrop ) && AllowDrop( dataObject ) )
            {
                return DragDropEffects.Copy;
            }
            else
            {
                return DragDropEffects.None;
            }
        }

        public bool AllowDrop( IDataObject dataObject )
        {
            DataObject data = dataObject as DataObject;

            // Returns false for a non-DataObject, a missing FileDrop format, or an empty list.
            if ( data != null && data.GetDataPresent( DataFormats.FileDrop ) )
            {
                if ( data.ContainsFileDropList() )
                {
                    // Returns on the first matching file, so a single log file among many is
                    // enough to allow the drop.
                    foreach ( string file in data.GetFileDropList() )
                    {
                        if(IsDataLogFile(file))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private bool IsDataLogFile( string file )
        {
            // The comparison ignores case: "Run1.CSV" gives ".CSV", which matches. A name with no
            // extension matches none of the five.
            string extension = Path.GetExtension( file );
            if ( extension.Equals( ".wdlop", StringComparison.InvariantCultureIgnoreCase ) ||
                   extension.Equals( ".wlog", StringComparison.InvariantCultureIgnoreCase ) ||
                  extension.Equals( ".log", StringComparison.InvariantCultureIgnoreCase ) ||
                  extension.Equals( ".csv", StringComparison.InvariantCultureIgnoreCase ) ||
                  extension.Equals( ".tmd", StringComparison.InvariantCultureIgnoreCase ) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public string[] ExtractDataLogFiles( IDataObject dataObject )
        {
            // Expects a DataObject with a file drop list, which the caller is expected to have
            // confirmed through AllowDrop first.
            StringCollection filesCollection = (dataObject as DataObject).GetFileDropList();

            List<string> files = new List<string>();
            foreach(string file in filesCollection)
            {
                if(IsDataLogFile(file))
                {
                    files.Add( file );
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// Opens the dropped data log files using the default open method. Open method can be changed in options.
        /// </summary>
        /// <param name="dataObject">The dropped data holding the data log files.</param>
        /// <param name="fileManagementService">The service that opens the data log views.</param>
        public void DropOnToolKitWindow( IDataObject dataObject,  FileManagementService fileManagementService )
        {
            string[] files = ExtractDataLogFiles( dataObject );

            // A single file is opened merged at once, with no look at the default setting and no
            // prompt.
            if ( files.Length == 1 )
            {
                fileManagementService.OpenDataLogView( files, DataLogFileOpenAction.OpenMerged );
                return;
            }

            // For zero or several files the option's default applies, and a default of Prompt
            // passes the choice to the user.
            DataLogFileOpenAction openAction = WpfApplicationProperties.Singleton.DefaultDataLogFileOpenAction;
            if ( openAction == DataLogFileOpenAction.Prompt )
            {
                openAction = _userInteraction.PromptForDataLogFileOpenAction(false);
            }

            // Only the merged and individual actions open anything; any other resulting action
            // opens no files.
            if ( openAction == DataLogFileOpenAction.OpenMerged ||
                 openAction == DataLogFileOpenAction.OpenIndividually )
            {
                fileManagementService.OpenDataLogView( files, openAction );
            }
        }

    }
}
