/*
 * Restores and saves the bounds of WPF windows and WinForms forms under named entries in the
 * shared application properties, keeping restored windows on the screens now present. Each window
 * given to SetWindowPosition by name is tracked in a map until it closes or is disposed. At that
 * point its last normal-state bounds and the current working-area size are saved. On restore, the
 * saved working-area size is compared with the current one, and the window moves up and left by
 * any shrinkage. A display settings change re-saves and re-applies every tracked window, and
 * bounds still stored as strings are converted to rectangles on first read.
 */
using System.Windows;
using System.Drawing;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.Tool;
using System.Collections.Generic;
using Size = System.Drawing.Size;

namespace Obtanix.ToolKitWpf
{
    public class WindowPositioner
    {
        #region SingletonAccess
        private static WindowPositioner _singleton;
        /// <summary>
        /// Created lazily on first access. The instance stays subscribed to the static
        /// display-change event from then on.
        /// </summary>
        public static WindowPositioner Singleton
        {
            get
            {
                if(_singleton == null)
                    _singleton = new WindowPositioner();
                return _singleton;
            }
        }
        #endregion
        #region Fields

        /// <summary>
        /// Fallback bounds of 800 by 600 at the origin, used when stored bounds cannot be read or
        /// no window is given.
        /// </summary>
        private readonly Rectangle _defaultSize = new Rectangle(0, 0, 800, 600);
        private readonly Dictionary<System.Windows.Forms.Form, string> _windowPropertyNameMap = new Dictionary<System.Windows.Forms.Form, string>();
        private readonly Dictionary<Window, string> _wpfWindowPropertyNameMap = new Dictionary<Window, string>();

        #endregion

        #region Constructor
        public WindowPositioner()
        {
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Default bounds are the window's Width and Height at the origin, or 800 by 600 with no
        /// window. When GetBounds returns those defaults (nothing stored, or no stored working-area
        /// size), the startup location is set to defaultPosition so WPF places the window. Any
        /// exception while reading falls back to 800 by 600.
        /// </summary>
        public Rectangle GetWindowDefaultSizeAndPosition(Window window, string windowPositionPropertyName, WindowStartupLocation defaultPosition)
        {
            Rectangle defaultBounds = (window == null) ? _defaultSize : new Rectangle(0, 0, (int)window.Width, (int)window.Height);
            Rectangle bounds;
            try
            {
                bounds = GetBounds(windowPositionPropertyName, defaultBounds);
                
            }
            catch
            {
                bounds = _defaultSize;
            }
            if(bounds == defaultBounds && window != null)
                window.WindowStartupLocation = defaultPosition;

            return EnsureBoundsWithinScreen(bounds);
        }

        public void SetWindowPosition(Window window, string windowPositionPropertyName, WindowStartupLocation defaultPosition = WindowStartupLocation.Manual)
        {
            // Registered once per window. Its Closed handler saves the bounds and drops the entry.
            if(!_wpfWindowPropertyNameMap.ContainsKey(window))
            {
                _wpfWindowPropertyNameMap.Add(window, windowPositionPropertyName);
                window.Closed += WindowClosed;
            }

            Rectangle bounds = GetWindowDefaultSizeAndPosition(window, windowPositionPropertyName, defaultPosition);
            window.Left = bounds.X;
            window.Top = bounds.Y;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
        }

        /// <summary>
        /// Applies the given bounds after the same on-screen adjustment but does not track the
        /// window, so nothing is saved when it closes.
        /// </summary>
        public void SetWindowPosition(Window window, Rectangle bounds)
        {
            Rectangle windowBounds = EnsureBoundsWithinScreen(bounds);
            window.Left = windowBounds.X;
            window.Top = windowBounds.Y;
            window.Width = windowBounds.Width;
            window.Height = windowBounds.Height;
        }

        public void SetWindowPosition(System.Windows.Forms.Form form, string windowPositionPropertyName)
        {
            if(!_windowPropertyNameMap.ContainsKey(form))
            {
                _windowPropertyNameMap.Add(form, windowPositionPropertyName);
                form.Disposed += FormDisposed;
            }

            try
            {
                // The stored width and height are the client size, matching the form save routine,
                // and the form's current bounds serve as the default.
                Rectangle bounds = GetBounds(windowPositionPropertyName, form.Bounds);
                form.Location = new System.Drawing.Point(bounds.X, bounds.Y);
                form.ClientSize = new Size(bounds.Width, bounds.Height);
            }
            catch
            {
                form.Bounds = _defaultSize;
            }
        }

        public void SaveWindowPosition(Window window, string windowPositionPropertyName)
        {
            // Only a window in the normal state is saved, so a maximized or minimized window keeps
            // its last normal bounds. The working-area size saved with it is what
            // EnsureBoundsWithinScreen later compares against.
            if(window.WindowState == WindowState.Normal)
            {
                var bounds = new Rectangle((int)window.Left, (int)window.Top, (int)window.ActualWidth, (int)window.ActualHeight);
                ApplicationProperties.Singleton.SetProperty(windowPositionPropertyName, bounds);
                WpfApplicationProperties.Singleton.WorkingAreaSize = System.Windows.Forms.SystemInformation.WorkingArea.Size;
            }
        }
        #endregion

        private Rectangle GetBounds(string windowPositionPropertyName, Rectangle defaultBounds)
        {
            // A string value is the older "x,y,width,height" form. ConvertType rewrites it as a
            // Rectangle before the typed read below, whose cast would otherwise throw.
            var coordString = ApplicationProperties.Singleton.GetProperty(windowPositionPropertyName, Rectangle.Empty) as string;
            if(coordString != null)
               ConvertType(coordString, windowPositionPropertyName);

            var bounds = (Rectangle)ApplicationProperties.Singleton.GetProperty(windowPositionPropertyName, Rectangle.Empty);
            
            // An empty working-area size means it was never saved or was cleared by ConvertType,
            // and then the stored bounds are not used.
            if(bounds.IsEmpty || WpfApplicationProperties.Singleton.WorkingAreaSize.IsEmpty)
                return defaultBounds;
            return EnsureBoundsWithinScreen(bounds);
        }

        private static Rectangle EnsureBoundsWithinScreen(Rectangle windowBounds)
        {
            // _ThinkVision displaying a second monitor creates an offset that stops
            // the window from being visible on the screen. Move the boundary to the left 
            // if this situation occurs. 
            int totalWidth = 0;
            foreach(var screen in System.Windows.Forms.Screen.AllScreens)
            {
                totalWidth += screen.WorkingArea.Width;
            }
            // An X beyond the summed working widths of all screens, or a Y beyond the primary
            // screen's working height, is reset to 0.
            if(windowBounds.X > totalWidth)
                windowBounds.X = 0;
            if(windowBounds.Y > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                windowBounds.Y = 0;

            // If the working area has shrunk since the bounds were saved, the window moves left
            // and up by that amount. Saved 1920x1040 and now 1280x984 gives deltaX 640 and deltaY
            // 56, so (1000,200) becomes (360,144) and (300,20) becomes (0,0).
            int deltaX = System.Math.Max(0, WpfApplicationProperties.Singleton.WorkingAreaSize.Width - System.Windows.Forms.SystemInformation.WorkingArea.Width);
            int deltaY = System.Math.Max(0, WpfApplicationProperties.Singleton.WorkingAreaSize.Height - System.Windows.Forms.SystemInformation.WorkingArea.Height);
            windowBounds.X = System.Math.Max(0, windowBounds.X - deltaX); // avoid creating a negative X location.
            windowBounds.Y = System.Math.Max(0, windowBounds.Y - deltaY); // avoid creating a negative Y location.
            return windowBounds;
        }

        private void ConvertType(string coordinateString, string windowPositionPropertyName)
        {
            try
            {
                // An empty string clears both entries, which makes GetBounds use the defaults.
                if(string.IsNullOrEmpty(coordinateString))
                {
                    ApplicationProperties.Singleton.SetProperty(windowPositionPropertyName, Rectangle.Empty);
                    WpfApplicationProperties.Singleton.WorkingAreaSize = Size.Empty;
                    return;
                }

                char[] delimiter = { ',' };
                // "10,20,800,600" becomes Rectangle(10,20,800,600). Fewer than four parts or a
                // non-number throws, and the catch clears both entries.
                var coordinateStringSplit = coordinateString.Split(delimiter);
                var x = int.Parse(coordinateStringSplit[0]);
                var y = int.Parse(coordinateStringSplit[1]);
                var width = int.Parse(coordinateStringSplit[2]);
                var height = int.Parse(coordinateStringSplit[3]);
                Rectangle bounds = new Rectangle(x, y, width, height);

                ApplicationProperties.Singleton.SetProperty(windowPositionPropertyName, bounds);

                // While WorkingAreaSize is still stored as a string, the working-area size is set
                // from the width and height parsed from the window string, 800 by 600 in the
                // example above.
                if(ApplicationProperties.Singleton.GetProperty("WorkingAreaSize", Rectangle.Empty) is string)
                {
                    width = int.Parse(coordinateStringSplit[2]);
                    height = int.Parse(coordinateStringSplit[3]);
                    Size workingAreaSize = new Size(width, height);

                    WpfApplicationProperties.Singleton.WorkingAreaSize = workingAreaSize;
                }
            }
            catch
            {
                ApplicationProperties.Singleton.SetProperty(windowPositionPropertyName, Rectangle.Empty);
                WpfApplicationProperties.Singleton.WorkingAreaSize = Size.Empty;
            }
        }

        private void SaveWindowPosition(System.Windows.Forms.Form form, string windowPositionPropertyName)
        {
            if(form.WindowState == System.Windows.Forms.FormWindowState.Normal)
            {
                // Location plus ClientSize, the same pair that SetWindowPosition for forms
                // restores.
                var bounds = new Rectangle(form.Location, form.ClientSize);
                ApplicationProperties.Singleton.SetProperty(windowPositionPropertyName, bounds);
                WpfApplicationProperties.Singleton.WorkingAreaSize = System.Windows.Forms.SystemInformation.WorkingArea.Size;
            }
        }

        #region Events
        /// <summary>
        /// Each tracked window is saved first, which records the new working area. The re-apply
        /// then finds zero shrinkage, so only the off-screen X and Y checks can move the window.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
        {
            foreach(KeyValuePair<System.Windows.Forms.Form, string> kvp in _windowPropertyNameMap)
            {
                SaveWindowPosition(kvp.Key, kvp.Value);
                SetWindowPosition(kvp.Key, kvp.Value);
            }
            foreach(KeyValuePair<Window, string> kvp in _wpfWindowPropertyNameMap)
            {
                SaveWindowPosition(kvp.Key, kvp.Value);
                SetWindowPosition(kvp.Key, kvp.Value);
            }
        }

        private void WindowClosed(object sender, System.EventArgs e)
        {
            Window window = sender as Window;
            if(window == null)
                return;
            // Saves the last bounds, then drops the entry and the handler so the map no longer
            // holds the closed window.
            var windowPositionPropertyName = _wpfWindowPropertyNameMap[window];
            if(windowPositionPropertyName != null)
                SaveWindowPosition(window, windowPositionPropertyName);
            _wpfWindowPropertyNameMap.Remove(window);
            window.Closed -= WindowClosed;
        }

        private void FormDisposed(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Form form = sender as System.Windows.Forms.Form;
            if(form == null)
                return;
            // Same sequence for forms, run when the form is disposed rather than closed.
            var windowPositionPropertyName = _windowPropertyNameMap[form];
            if(windowPositionPropertyName != null)
                SaveWindowPosition(form, windowPositionPropertyName);
            _windowPropertyNameMap.Remove(form);
            form.Disposed -= FormDisposed;
        }
        #endregion
    }
}
