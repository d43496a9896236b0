/*
 * Turns cursor files embedded in the assembly into Cursor objects. Each property calls GetCursor,
 * which copies the named resource to a file in the startup folder, has user32 LoadCursorFromFile
 * read it, deletes the file and wraps the returned handle. It returns null when a step inside the
 * try throws or the load gives a zero handle. Every property read repeats this work, so each read
 * yields a new Cursor.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Images
{
    public class ToolKitCursors
    {
        #region Extern Stuff

        /// <summary>
        /// CharSet.Auto selects the Unicode entry point on current Windows. The function returns a
        /// zero handle on failure, which GetCursor turns into null.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadCursorFromFile(string lpFileName);

        #endregion Extern Stuff

        /// <summary>
        /// These strings are resource file names, not paths; GetCursor prefixes each one with this
        /// class's namespace.
        /// </summary>
        public static Cursor LabelCursor { get { return GetCursor("Label.cur"); } }
        public static Cursor OrientableLabelCursor { get { return GetCursor("OrientableLabel.cur"); } }
        public static Cursor TextCursor { get { return GetCursor("Text.cur"); } }
        public static Cursor CheckBoxCursor { get { return GetCursor("CheckBox.cur"); } }
        public static Cursor LEDCursor { get { return GetCursor("LED.cur"); } }
        public static Cursor TrendCursor { get { return GetCursor("Trend.cur"); } }
        public static Cursor BarChartCursor { get { return GetCursor("BarChart.cur"); } }
        public static Cursor SpinEditCursor { get { return GetCursor("SpinEdit.cur"); } }
        public static Cursor GaugeCursor { get { return GetCursor("Gauge.cur"); } }
        public static Cursor EnumerationCursor { get { return GetCursor("Enumeration.cur"); } }
        public static Cursor ImageCursor { get { return GetCursor("Image.cur"); } }
        public static Cursor NavigationButtonCursor { get { return GetCursor("NavigationButton.cur"); } }
        public static Cursor ToggleButtonCursor { get { return GetCursor("ToggleButton.cur"); } }
        public static Cursor LookupTable2dCursor { get { return GetCursor("Table2D.cur"); } }
        public static Cursor LookupTable3dCursor { get { return GetCursor("Table3D.cur"); } }
        public static Cursor EventStatusCursor { get { return GetCursor("Bell.cur"); } }
        public static Cursor LogicManagerCursor { get { return GetCursor("LogicMgr.cur"); } }
        public static Cursor PanelsCursor { get { return GetCursor("Panels.cur"); } }
        public static Cursor OfflineEditorButtonCursor { get { return GetCursor("OfflineEditorButton.cur"); } }
        public static Cursor RunButtonCursor { get { return GetCursor("RunButton.cur"); } }
        public static Cursor XYChartCursor { get { return GetCursor("XYChart.cur"); } }
        public static Cursor StructureCursor { get { return GetCursor("Structure.cur"); } }
        public static Cursor BufferedEditingPanelCursor { get { return GetCursor("BufferedEditingPanel.cur"); } }
        public static Cursor DateTimeCursor { get { return GetCursor("DateTime.cur"); } }
        public static Cursor ReadOnlyDateTimeCursor { get { return GetCursor("ReadOnlyDateTime.cur"); } }
        public static Cursor ReadOnlyTimeSpanCursor { get { return GetCursor("ReadOnlyTimeSpan.cur"); } }

        /// <summary>
        /// The resource is looked up as the namespace, a dot and the file name, so "Label.cur"
        /// becomes Obtanix.ToolKit.Images.Label.cur. A missing resource gives a null stream, whose
        /// Length throws; the exception is caught and the method returns null.
        /// </summary>
        public static Cursor GetCursor(string cursorResourceName)
        {
            Type type;
            string ns;
            Stream resourceStream;
            byte[] cursorData;
            FileStream cursorStream = null;
            // StartupPath has no trailing separator, so the file name is joined with Path.Combine
            // to place it inside the folder.
            string tempCursor = Path.Combine(Application.StartupPath, cursorResourceName);

            IntPtr cursorPtr = IntPtr.Zero;

            try
            {
                // Equivalent to typeof(ToolKitCursors); it fixes both the namespace prefix and the
                // assembly that is searched.
                type = new ToolKitCursors().GetType();
                ns = type.Namespace;

                // create temporary file stream of the file we are extracting from the manifest.
                cursorStream = File.Create(tempCursor);
                resourceStream = type.Assembly.GetManifestResourceStream(ns + "." + cursorResourceName);
                cursorData = new byte[resourceStream.Length];
                resourceStream.Read(cursorData, 0, (int)resourceStream.Length);
                cursorStream.Write(cursorData, 0, cursorData.Length);
                cursorStream.Flush();
                // File.Create opens the file without sharing, so it has to be closed before
                // LoadCursorFromFile can open it.
                cursorStream.Close();

                //now that we've created the resource file, we can load it as a cursor.  We cannot
                //load it directly from memory.
                cursorPtr = ToolKitCursors.LoadCursorFromFile(cursorStream.Name);
            }
            catch(Exception)
            {
                // On failure the stream may still be open; closing it here, before the finally
                // block runs, frees the file so it can be deleted.
                if (cursorStream != null)
                {
                    cursorStream.Close();
                }
            }
            finally
            {
                // This also runs on success, because by then the cursor has been loaded into
                // memory. An exception from File.Delete is not caught and leaves the method.
                if (File.Exists(tempCursor))
                {
                    File.Delete(tempCursor);
                }
            }

            // A zero handle means the load failed or was never reached.
            if (!cursorPtr.Equals(IntPtr.Zero))
            {
                return new Cursor(cursorPtr);
            }

            return null;
        }
    }
}
