/*
 * Ties a parameter-item document (ISidDocument, from an object file or supplied by the caller) to
 * a SidSpecDocument that holds the project's specification settings. The two Create overloads
 * choose one of four private constructors, depending on whether a project path is given and
 * whether the items come as a document or as an object file path. Each constructor subscribes to
 * the spec's OnChanged so that spec edits are raised again through this class's OnChanged. Save
 * writes the project file through SidProjectWriter, and WriteToSidFile writes the definition file
 * next to it; both first copy any existing target to a ".backup" file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Obtanix.Sid;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.SidWriter;
using System.Xml;

namespace Obtanix.SidBuilder
{
    public class SidProjectDocument
    {
        public event Action OnChanged;

        private ISidDocument _sidDocument;
        private readonly SidSpecDocument _sidSpecDocument;

        /// <summary>
        /// A null or empty projectFilePath starts a new spec around the given document; any other
        /// path opens that spec and merges the document into it, with discrepancies added to
        /// messageList.
        /// </summary>
        public static SidProjectDocument Create(string projectFilePath, ISidDocument sidDocument, List<string> messageList)
        {
            var document = string.IsNullOrEmpty(projectFilePath)
                               ? new SidProjectDocument(sidDocument, messageList)
                               : new SidProjectDocument(projectFilePath, sidDocument, messageList);
            return document;
        }

        /// <summary>
        /// Same choice as the overload above, except that the items are read from objectFilePath.
        /// </summary>
        public static SidProjectDocument Create(string projectFilePath, string objectFilePath, List<string> messageList)
        {
            SidProjectDocument document = string.IsNullOrEmpty(projectFilePath)
                                              ? new SidProjectDocument(objectFilePath, messageList)
                                              : new SidProjectDocument(projectFilePath, objectFilePath, messageList);
            return document;
        }

        private SidProjectDocument(ISidDocument sidDocument, List<string> messageList)
        {
            _sidDocument = sidDocument;
            // The spec starts with HandleFormat.Unspecified, unlike the object-file path below,
            // which defaults to Format2.
            _sidSpecDocument = new SidSpecDocument("Sid Spec ", ServlinkHandleBuilder.HandleFormat.Unspecified);
            _sidSpecDocument.OnChanged += SidSpecDocChanged;
        }

        private SidProjectDocument(string projectFilePath, ISidDocument sidDocument, List<string> messageList)
        {
            _sidDocument = sidDocument;
            _sidSpecDocument = SidSpecDocument.Open(projectFilePath);
            // No one can subscribe to OnChanged before the constructor returns, so any change
            // raised during the setup and Merge below is forwarded to no listener.
            _sidSpecDocument.OnChanged += SidSpecDocChanged;
            _sidSpecDocument.ServlinkHandleFormat = ServlinkHandleBuilder.HandleFormat.Unspecified;
            _sidSpecDocument.Merge(_sidDocument, messageList);
        }

        private SidProjectDocument(string objectFilePath, List<string> messageList)
        {
            _sidDocument = new ObjectSidDocument(objectFilePath, false);
            _sidSpecDocument = new SidSpecDocument("SidProject", ServlinkHandleBuilder.HandleFormat.Format2); // All new specs will use handle format 2.
            _sidSpecDocument.OnChanged += SidSpecDocChanged;
        }

        private SidProjectDocument(string projectFilePath, string objectFilePath, List<string> messageList)
        {
            // The specification must be opened first, because its
            // ParameterNamesStartWithUnderscore setting is passed to the object file reader. A
            // zipped legacy .sid_spec is not a project file, so it is read as legacy instead.
            try
            {
                _sidSpecDocument = SidSpecDocument.Open(projectFilePath);
            }
            catch (Exception)
            {
                _sidSpecDocument = SidSpecDocument.OpenLegacySidSpec(projectFilePath);
            }
            // Only Unspecified is replaced; a format stored in the spec file is kept.
            if (_sidSpecDocument.ServlinkHandleFormat == ServlinkHandleBuilder.HandleFormat.Unspecified)
            {
                _sidSpecDocument.ServlinkHandleFormat = ServlinkHandleBuilder.HandleFormat.Format2; // The default value used for legacy spec files.
            }
            _sidDocument = new ObjectSidDocument(objectFilePath, _sidSpecDocument.ParameterNamesStartWithUnderscore);
            _sidSpecDocument.OnChanged += SidSpecDocChanged;

            // If merging fails, the spec is reopened as a legacy file and the merge is tried once
            // more. The handler is moved to the new spec so that only the spec in use forwards
            // changes. If the second attempt also fails, the original exception is discarded and a
            // plain Exception naming the file is thrown instead.
            try
            {
                _sidSpecDocument.Merge(_sidDocument, messageList);
            }
            catch (Exception)
            {
                try
                {
                    if (_sidSpecDocument != null) _sidSpecDocument.OnChanged -= SidSpecDocChanged;
                    _sidSpecDocument = SidSpecDocument.OpenLegacySidSpec(projectFilePath);
                    _sidSpecDocument.OnChanged += SidSpecDocChanged;
                    _sidSpecDocument.Merge(_sidDocument, messageList);
                }
                catch (Exception)
                {
                    var errMessage = String.Format("The file {0} is an invalid SID_SPEC file.", projectFilePath);
                    Trace.WriteLine(errMessage);
                    throw new Exception(errMessage);
                }
            }
        }

        /// <summary>
        /// Returns true only when the whole file parses as XML. An XmlException is logged and turns
        /// into false; any other exception, such as a missing file, reaches the caller.
        /// </summary>
        private bool SidSpecInTextFormat(string specFileName)
        {
            var sidSpecInTextFormat = true;
            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(specFileName);
            }
            catch (XmlException xe)
            {
                Trace.WriteLine(String.Format("A .sid_spec extension file as selected that is not in text format, which means it is probably a sid spec file in a zipped format.  Exception:  {0}", xe.ToString()));
                sidSpecInTextFormat = false;
            }
            return sidSpecInTextFormat;
        }

        public ISidDocument AllItemsSidDocument { get { return _sidDocument; } }

        internal SidSpecDocument SidSpecDocument { get { return _sidSpecDocument; } }

        /// <summary>
        /// The only one of these pass-through properties that guards against a null spec; the
        /// others read _sidSpecDocument directly.
        /// </summary>
        public bool HasChanged { get { return _sidSpecDocument != null && _sidSpecDocument.HasChanged; } }
        public string FileName { get { return _sidSpecDocument.FileName; } }
        public bool IsNewSpec { get { return _sidSpecDocument.IsNewSpec; } }
        public int SidSpecVersion { get { return _sidSpecDocument.SidSpecVersion; } }

        /// <summary>
        /// A null FileName is only traced, and nothing is written. Otherwise the current file is
        /// backed up, project data from both documents is written, and the spec is then told
        /// through OnSaved that the save finished.
        /// </summary>
        public void Save()
        {
            if (_sidSpecDocument.FileName == null)
            {
                Trace.WriteLine(ToString() + ":Save - File name is null.");
                return;
            }
            BackupFile(_sidSpecDocument.FileName);
            var sidProjectWriter = new SidProjectWriter(_sidSpecDocument);
            sidProjectWriter.Write(_sidDocument);
            _sidSpecDocument.OnSaved();
        }

        /// <summary>
        /// The backup overwrites any earlier backup, so only the state from before the latest save
        /// is kept. For example, "x.sid_spec" is copied to "x.sid_spec.backup". Nothing happens if
        /// the file does not exist.
        /// </summary>
        private void BackupFile(string oldFileName)
        {
            var oldFile = new FileInfo(oldFileName);
            if (oldFile.Exists)
            {
                File.Copy(oldFile.FullName, oldFile.FullName + ".backup", true);
            }
        }

        /// <summary>
        /// Backs up the old file under its old name, then Save backs up the new target if it
        /// already exists. Saving a.sid_spec as b.sid_spec can therefore leave both
        /// a.sid_spec.backup and b.sid_spec.backup.
        /// </summary>
        public void SaveAs(string fileName)
        {
            if (!string.IsNullOrEmpty(_sidSpecDocument.FileName)) BackupFile(_sidSpecDocument.FileName);
            _sidSpecDocument.FileName = fileName;
            Save();
        }

        /// <summary>
        /// Unlike Save, a missing file name throws here, because the output directory comes from
        /// that name. Returns the full path of the written definition file.
        /// </summary>
        public string WriteToSidFile()
        {
            if (_sidSpecDocument.FileName == null)
            {
                Trace.WriteLine(ToString() + ":WriteToSidFile - File name is null.");
                throw new InvalidOperationException(ToString() + ":WriteToSidFile - File name is null.");
            }
            // The definition file goes in the specification's directory. For example,
            // "C:\proj\x.sid_spec" keeps "C:\proj\" and appends Identifier.AsFilename. With no directory
            // separator in the path, LastIndexOf gives -1, so the prefix is empty.
            string fileName = _sidSpecDocument.FileName.Substring(0, _sidSpecDocument.FileName.LastIndexOf(Path.DirectorySeparatorChar) + 1) +
                              _sidDocument.Identifier.AsFilename;
            BackupFile(fileName);
            // The handle builder uses the spec's ServlinkHandleFormat, which the constructors may
            // have set to Unspecified or Format2.
            var sidFileWriter = new SidFileWriter(fileName, _sidSpecDocument, new ServlinkHandleBuilder(_sidSpecDocument.ServlinkHandleFormat));
            sidFileWriter.Write(_sidDocument);
            return fileName;
        }

        public bool IsValid(IUserMessages messages)
        {
            return _sidSpecDocument.IsValid(messages, _sidDocument);
        }

        public void IncrementSidSpecVersion()
        {
            _sidSpecDocument.IncrementSidSpecVersion();
        }

        /// <summary>
        /// Copies the event to a local variable neither here nor elsewhere; the forward does
        /// nothing while OnChanged has no subscribers.
        /// </summary>
        private void SidSpecDocChanged()
        {
            if (OnChanged != null) OnChanged();
        }
    }
}
