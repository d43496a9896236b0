/*
 * Base for trend services. Subclasses supply which charts exist and how plots are added, while
 * this class opens trend charts in free-floating tear-off windows and tracks them until they
 * close. Each window gets its own view model and user interaction. Closing a window disposes its
 * view model and drops it from the list, and disposing the service closes every window still open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Telemetry;

namespace Obtanix.ToolKitWpf.Tool
{
    public abstract class TrendServiceBase : ITrendService, IDisposable
    {
        public abstract bool CanAddToTrend(IEnumerable<ToolParameterName> toolParameterNames);

        public abstract IEnumerable<string> GetAvailableTrendCharts();

        public abstract void AddToTrend(IEnumerable<TrendServicePlotInfo> plots, string trendChart = null);

        public event Action AvailableTrendChartsChanged;

        /// <summary>
        /// Holds each tear-off window that has been shown and not yet closed. Entries are removed
        /// both by the Closed handler and by CloseAllWindows.
        /// </summary>
        private List<TrendChartWindow> _trendCharTearofftWindows = new List<TrendChartWindow>();

        public TrendServiceBase(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public virtual void Dispose()
        {
            CloseAllWindows();
        }

        /// <summary>
        /// Resolved from the service provider on every access rather than cached.
        /// </summary>
        protected ITelemetry Telemetry
        {
            get
            {
                return (ITelemetry)ServiceProvider.GetService(typeof(ITelemetry));
            }
        }

        protected IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// disposeDataLog defaults to false, so the caller keeps the descriptor's data log unless
        /// it asks the view model to own it.
        /// </summary>
        public void ShowInTearoffWindow(double leftWindowPosition, double topWindowPosition, TrendChartDescriptor trendChartDescriptor, bool disposeDataLog = false)
        {
            TrendChartWindow window = new TrendChartWindow
            {
                Left = leftWindowPosition,
                Top = topWindowPosition
            };
            window.DataContext = new TrendOnTheFlyViewModel(trendChartDescriptor, GetUserInteraction(window), ServiceProvider, disposeDataLog);
            window.Closed += TrendTearOffWindowClosed;
            Telemetry.TrendTearOff();
            _trendCharTearofftWindows.Add(window);
            window.Show();
            // WPF's DragMove starts a drag right after the window is shown and requires the left
            // mouse button to be held down at that moment.
            window.DragMove();
        }

        /// <summary>
        /// Builds a user interaction bound to the given window that reports through the current
        /// telemetry service.
        /// </summary>
        protected IUserInteraction GetUserInteraction(Window view)
        {
            return new WpfUserInteraction(view, "ToolKit", Telemetry);
        }

        protected void NotifyAvailableTrendChartsChanged()
        {
            // Null-conditional invoke, so raising the event with no subscribers does nothing.
            AvailableTrendChartsChanged?.Invoke();
        }

        /// <summary>
        /// Runs when a tear-off window closes: disposes its view model, unsubscribes this handler
        /// from that window, and stops tracking the window.
        /// </summary>
        private void TrendTearOffWindowClosed(object sender, EventArgs e)
        {
            var window = (TrendChartWindow)sender;
            (window.DataContext as IDisposable).Dispose();
            window.Closed -= TrendTearOffWindowClosed;
            _trendCharTearofftWindows.Remove(window);
        }

        private void CloseAllWindows()
        {
            // The window is removed from the list before it is closed, so the list shrinks on each
            // pass and the loop ends even though the Closed handler also tries to remove it.
            while (_trendCharTearofftWindows.Count > 0)
            {
                var window = _trendCharTearofftWindows[0];
                _trendCharTearofftWindows.Remove(window);
                window.Close();
                (window.DataContext as TrendOnTheFlyViewModel).Dispose();
                window.Closed -= TrendTearOffWindowClosed;
            }
        }
    }
}
