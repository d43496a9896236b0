/*
 * Watches Windows through WMI for devices being added or removed and raises one parameterless
 * event for either change. The constructor starts a background thread that creates and starts one
 * watcher per event type. Each arriving event is posted to a shared synchronization context, where
 * DeviceAddedOrRemoved runs. Dispose stops both watchers and then waits for that thread.
 * Exceptions are swallowed, so a failed setup leaves monitoring off without notice.
 */
using System;
using System.Threading;
using System.Windows;
using System.Management;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class DeviceMonitorService : IDisposable
    {
        // Event to notify when a device is plugged in or removed
        public event Action DeviceAddedOrRemoved;
        /// <summary>
        /// The event type number is appended as text, giving "... WHERE EventType = 2" for added
        /// devices.
        /// </summary>
        private const string DeviceChangeBaseQuery = "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = ";
        private const int DeviceAddedEventType = 2;
        private const int DeviceRemovedEventType = 3;

        private ManagementEventWatcher _deviceAddedWatcher;
        private ManagementEventWatcher _deviceRemovedWatcher;
        /// <summary>
        /// The thread ends once both watchers are started, and the watchers go on delivering events
        /// on their own.
        /// </summary>
        private Thread _deviceMonitorThread;

        // Constructor initializes the device monitoring thread
        public DeviceMonitorService()
        {
            try
            {
                _deviceMonitorThread = new Thread(MonitorDevices)
                {
                    IsBackground = true
                };
                _deviceMonitorThread.Start();
            }
            catch { }
        }

        // Method to monitor device changes using ManagementEventWatcher
        private void MonitorDevices()
        {
            try
            {
                _deviceAddedWatcher = new ManagementEventWatcher(DeviceChangeBaseQuery + DeviceAddedEventType.ToString());
                _deviceAddedWatcher.EventArrived += DeviceChangeEventArrived;
                _deviceAddedWatcher.Start();

                _deviceRemovedWatcher = new ManagementEventWatcher(DeviceChangeBaseQuery + DeviceRemovedEventType.ToString());
                _deviceRemovedWatcher.EventArrived += DeviceChangeEventArrived;
                _deviceRemovedWatcher.Start();
            }
            catch { }
        }

        // Event handler for device change events
        private void DeviceChangeEventArrived(object sender, EventArrivedEventArgs e)
        {
            // Posting runs the event on the provider's context instead of the watcher's thread,
            // and this method returns without waiting.
            DataAccess.SynchronizationContextProvider.Singleton.Context.Post(_ =>
            {
                // Both watchers share this handler, so subscribers cannot tell an addition from a
                // removal.
                DeviceAddedOrRemoved?.Invoke();
            }, null);
        }

        // Dispose method to stop the ManagementEventWatcher instances
        public void Dispose()
        {
            try
            {
                _deviceAddedWatcher?.Stop();
                _deviceAddedWatcher?.Dispose();

                _deviceRemovedWatcher?.Stop();
                _deviceRemovedWatcher?.Dispose();
                if(_deviceMonitorThread != null && _deviceMonitorThread.IsAlive)
                {
                    // Waits for MonitorDevices if it is still setting up the watchers.
                    _deviceMonitorThread.Join();
                }
            }
            catch { }
        }
    }
}
