/*
 * Wraps a connection to one device in a blocking API. Each public read, write, settings or
 * application call posts its work to the device synchronization context. It then blocks the caller
 * with a polling wait until a completion callback, a Cancel from the tray menu, a failure or
 * disposal clears _operationRunning. The constructor uses the same pattern to wait until
 * DeviceBuilt has run; a failed connection, or a later loss of it, disposes the whole session. A
 * tray icon driven through a second context shows the running operation and offers Cancel, and
 * Close Session otherwise. Calls share Exception, the cancel flag and the operation number, and
 * each call resets them, so a call started while another waits changes state the first still
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using H.NotifyIcon;
using Obtanix.Automation.Properties;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Wizard;
using MessageBox = System.Windows.MessageBox;

namespace Obtanix.Automation
{
    /// <summary>
    /// Owns the device builder, the device, the document provider and the tray icon context, and
    /// releases all of them in Dispose.
    /// </summary>
    public class Session : IDisposable
    {
        /// <summary>
        /// Prefix of the operation and error tooltips. When a message is too long, SetTaskbarText
        /// drops the text before the first dash and the space after it.
        /// </summary>
        private const string DefaultMessage = "ToolKit Automation";
        private const string ConnectedText = "Connected";
        private const string ConnectingText = "Connecting";
        private const string ReadingText = "Reading Values";
        private const string ReadingArraysText = "Reading Arrays";
        private const string ReadingEventText = "Reading Events";
        private const string WritingText = "Writing Values";
        private const string LoadSettingsText = "Loading Settings";
        private const string SaveSettingsText = "Saving Settings";
        private const string CompareSettingsText = "Matching Device Settings";
        private const string LoadApplicationText = "Loading Application";
        private const string SaveToNonvolatileText = "Saving To Nonvolatile Memory";
        /// <summary>
        /// Upper bound for the tooltip text that SetTaskbarText sets. Longer text is cut to this
        /// many characters.
        /// </summary>
        private const int MaxNotifyIconTextLength = 63;

        /// <summary>
        /// Context on which the device builder and every operation's work are created. Dispose sets
        /// it to null, and ValidateDispatcher treats null as disposed.
        /// </summary>
        private SynchronizationContext _dispatcher;
        /// <summary>
        /// Second context that runs all tray icon and menu work, so that work is posted rather than
        /// done on the caller's thread or the device context.
        /// </summary>
        private readonly AutomationSynchronizationContext _taskBarIconDispatcher = new AutomationSynchronizationContext();
        
        private string _deviceId;
        /// <summary>
        /// Disposed together with the session.
        /// </summary>
        private ISidDocumentProvider _sidDocumentProvider;
        private IServiceProvider _serviceProvider;
        private INetwork _network;
        /// <summary>
        /// Connected session handed over by DeviceBuilt, and null before that. ValidateConnection,
        /// ActiveText and the application loads all read it.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// Device the network returns for the session. Its ParameterDocument feeds every reader and
        /// writer.
        /// </summary>
        private Device _device;
        /// <summary>
        /// Kept only so that Dispose can release it.
        /// </summary>
        private DeviceBuilder _deviceBuilder;
        /// <summary>
        /// Culture handed to the writers for converting values. It starts as the culture that is
        /// current when the session is created.
        /// </summary>
        private CultureInfo _cultureInfo = CultureInfo.CurrentCulture;

        // The tray icon and its menus (TaskbarIcon, ContextMenu, MenuItem) are held as object and
        // cast only inside the work posted to _taskBarIconDispatcher, so that Session loads where
        // WPF is absent (Mono): there only that posted work fails, and the device calls run.
        private object _taskbarIcon;
        private object _closeContextMenu;
        private object _cancelContextMenu;
        private object _cancelMenuItem;
        private object _closeMenuItem;

        /// <summary>
        /// Handed unchanged to DeviceBuilder. Only its type name is ever traced.
        /// </summary>
        private object _securityCredentials;
        /// <summary>
        /// Set to true just before each operation posts its work. Completion, Cancel, a failure,
        /// Dispose, ValidateConnection or DeviceBuilt clear it. The constructor and the first wait
        /// of every operation poll it.
        /// </summary>
        private bool _operationRunning;
        /// <summary>
        /// Set by Cancel for the running operation and cleared when the next one starts. While
        /// set, ErrorStatus reports the cancellation in preference to any exception message.
        /// </summary>
        private bool _userCancelled;
        /// <summary>
        /// Numbers the operations, so that the completion of a cancelled one, which runs on and
        /// may complete while a later one runs, does not release that later caller.
        /// </summary>
        private int _operation;

        /// <summary>
        /// Same as the next constructor, with trustUnrecognizedFingerprint false.
        /// </summary>
        internal Session(INetwork network, string deviceId, ISidDocumentProvider sidDocumentProvider, object securityCredentials, IServiceProvider serviceProvider, SynchronizationContext synchronizationContext)
            : this(network, deviceId, sidDocumentProvider, securityCredentials, serviceProvider, false, synchronizationContext)
        {
        }

        /// <summary>
        /// Blocks until the device is connected or connecting fails. On failure the session has
        /// already been disposed by Abort when the recorded exception is thrown.
        /// </summary>
        internal Session(INetwork network, string deviceId, ISidDocumentProvider sidDocumentProvider, object securityCredentials, IServiceProvider serviceProvider, bool trustUnrecognizedFingerprint, SynchronizationContext synchronizationContext)
        {
            _dispatcher = synchronizationContext;

            Initialize(network, deviceId, sidDocumentProvider, securityCredentials, serviceProvider);
            
            try
            {
                // Set before the post so that DeviceBuilt or Abort clearing it cannot be
                // overwritten afterwards. If it were set after the post, an early callback would
                // leave the wait below spinning.
                _operationRunning = true;
                _dispatcher.Post(state => CreateDeviceBuilder(trustUnrecognizedFingerprint), null);

                // Polls every millisecond on a pool thread while the calling thread waits on that
                // task. DeviceBuilt, ConnectFailed, or a failure inside CreateDeviceBuilder ends
                // the wait.
                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();
            }
            catch (Exception exception)
            {
                // Covers a failure of the post itself. The exception is logged and kept, the
                // session is disposed and the wait is released.
                Abort(exception);
            }
            
            // Set only through LogException on a failed connection. The constructor then throws
            // instead of returning a session that is already disposed.
            if (Exception != null)
            {
                throw Exception;
            }
        }

        /// <summary>
        /// Checks the network and queues creation of the two tray menus on the icon context. It
        /// also stores the arguments that CreateDeviceBuilder later reads on the device context.
        /// </summary>
        private void Initialize(INetwork network, string deviceId, ISidDocumentProvider sidDocumentProvider, object securityCredentials, IServiceProvider serviceProvider)
        {
            // Rejected before anything is queued or stored.
            if (network == null)
            {
                throw new ArgumentException("Network cannot be null.");
            }

            // Logs the network, the device id, and only the type name of the credentials, or an
            // empty string when there are none.
            Trace($"network={network}; device={deviceId}; {(securityCredentials == null ? "" : securityCredentials.GetType().Name)}");

            // Both menus are built once here. SetupTaskbarIcon and ResetContextMenu swap them onto
            // each new icon, and later only the cancel item's header changes.
            _taskBarIconDispatcher.Post(
                state =>
                {
                    _closeContextMenu = new ContextMenu();

                    // Close Session disposes the whole session, and that also releases any caller
                    // blocked in an operation.
                    _closeMenuItem = new MenuItem {Header = "&Close Session"};
                    ((MenuItem)_closeMenuItem).Click += (sender, e) => Dispose();
                    ((ContextMenu)_closeContextMenu).Items.Add(_closeMenuItem);

                    _cancelContextMenu = new ContextMenu();

                    // Cancel releases the waiting caller but does not stop the device operation
                    // that is under way.
                    _cancelMenuItem = new MenuItem {Header = "&Cancel"};
                    ((MenuItem)_cancelMenuItem).Click += CancelMenuClick;
                    ((ContextMenu)_cancelContextMenu).Items.Add(_cancelMenuItem);
                }, 
                null);
            
            _network = network;
            _sidDocumentProvider = sidDocumentProvider;
            _serviceProvider = serviceProvider;
            _deviceId = deviceId;
            _securityCredentials = securityCredentials;
        }

        /// <summary>
        /// A second call returns at once, because the first sets _dispatcher to null.
        /// </summary>
        public void Dispose()
        {
            if (_dispatcher == null)
            {
                return;
            }

            // Posted to the icon context before that context is disposed below.
            DisposeTaskbarIcon();

            // Releases any caller blocked in an operation or in the constructor. From here on,
            // ValidateDispatcher rejects new calls.
            _operationRunning = false;
            _dispatcher = null;

            // Null-checked because Dispose can run from a failed constructor, before the builder
            // or the device exists.
            _deviceBuilder?.Dispose();
            _device?.Dispose();
            _sidDocumentProvider?.Dispose();
            _taskBarIconDispatcher.Dispose();

            // Invoked once with this session and then cleared, so a later Dispose cannot raise it
            // again.
            if (Disposed != null)
            {
                Disposed(this);
                Disposed = null;
            }
        }

        /// <summary>
        /// Callback that Dispose calls with this session.
        /// </summary>
        internal Action<Session> Disposed { get; set; }
        
        private void Connect()
        {
        }

        /// <summary>
        /// Runs on the device context. DeviceBuilder reports back through DeviceBuilt on success,
        /// ConnectFailed on failure, and SelectDevice, which does nothing.
        /// </summary>
        private void CreateDeviceBuilder(bool trustUnrecognizedFingerprint)
        {
            try
            {
                _deviceBuilder = new DeviceBuilder(
                    _network, 
                    _deviceId, 
                    _sidDocumentProvider,
                    _securityCredentials, 
                    DeviceBuilt, 
                    ConnectFailed, 
                    SelectDevice, 
                    _serviceProvider,
                    trustUnrecognizedFingerprint);
            }
            catch (Exception exception)
            {
                // A constructor that throws is handled like a failed connection: the session is
                // disposed and the constructor's wait ends.
                Abort(exception);
            }
        }

        /// <summary>
        /// Failure of the current call. Each operation resets it to null before starting. The waits
        /// that follow the first one also stop as soon as it is set.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Tooltip after connecting: "Connected - " followed by the session's network id. It needs
        /// _session to be set.
        /// </summary>
        private string ActiveText => $"{ConnectedText} - {_session.DeviceNetworkId}";

        /// <summary>
        /// Text used for every padded result and error message. Cancellation wins, so a cancelled
        /// call that also recorded a failure reports "User cancelled.". With neither, the fallback
        /// marks results the operation simply did not return.
        /// </summary>
        private string ErrorStatus
        {
            get
            {
                if (_userCancelled)
                {
                    return "User cancelled.";
                }

                if (Exception != null)
                {
                    return Exception.Message;
                }

                return "Operation failed.";
            }
        }
        
        /// <summary>
        /// Same as Dispose.
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Read on the device context each time a writer is created. A change therefore affects
        /// writers built after it.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                return _cultureInfo;
            }

            set
            {
                _cultureInfo = value;
            }
        }

        /// <summary>
        /// Returns one Value per requested name. The reader's values come first, followed by error
        /// values for any names it gave no result for.
        /// </summary>
        public Value[] ReadValues(string[] parameterNames)
        {
            // Throws ObjectDisposedException after Dispose, before any state changes.
            ValidateDispatcher();

            ValueReader valueReader = null;
            // Cleared so that the failure of an earlier call does not end this call's waits at
            // once.
            Exception = null;
            
            try
            {
                // Raised before the post, so a completion that comes early cannot be overwritten
                // by this assignment.
                _operationRunning = true;
                // Also gives the operation a new number and clears the cancel flag. This happens
                // before the posted work reads OperationComplete, so the callback gets the new
                // number.
                SetupTaskbarIcon(ReadingText);
                _dispatcher.Post(
                    state =>
                        {
                            try
                            {
                                // On a lost connection, this clears the flag and throws; the catch
                                // then records the exception.
                                ValidateConnection();
                                // Only construction happens here. The reader reports its end
                                // through OperationComplete, whose getter captures the current
                                // operation number at this point.
                                valueReader = new BasicReader(parameterNames, _device.ParameterDocument, OperationComplete, _network.ApplicationProtocolFactory);
                            }
                            catch (Exception exception)
                            {
                                // Records the failure, removes the icon and releases the wait, so
                                // the check after the wait throws.
                                SwitchExceptionContext(exception);
                            }
                        }, null);

                // Ends on completion, Cancel, a failure in the posted work, or Dispose.
                Task.Run(
                    () =>
                        {
                            while (_operationRunning)
                            {
                                Thread.Sleep(1);
                            }
                        }).Wait();

                // Set by SwitchExceptionContext in the posted work.
                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                // Keeps the exception, restores the Close menu and shows the error in the tooltip
                // before it is thrown again.
                LogException(exception);
                throw exception;
            }

            // Cancel can clear the flag before the posted work has assigned valueReader. This
            // waits until the assignment has actually happened, or the work has failed, before
            // the reader's values are used.
            Task.Run(
                () =>
                    {
                        while (valueReader == null && Exception == null)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

            // A null reader gives only error entries. A reader with fewer values gets padding: for
            // 3 names and 1 value, the result holds that value and 2 entries built with
            // ErrorStatus.
            return ReadValues<ICollection, Value>(valueReader?.Values, parameterNames.Length);
        }

        /// <summary>
        /// Same blocking pattern as ReadValues, with ArrayReader and one ArrayValue per name.
        /// </summary>
        public ArrayValue[] ReadArrays(string[] parameterNames)
        {
            ValidateDispatcher();

            ArrayReader arrayReader = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(ReadingArraysText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            arrayReader = new ArrayReader(parameterNames, _device.ParameterDocument, OperationComplete, _network.ApplicationProtocolFactory);
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }

            // Same guard as in ReadValues, for a Cancel that came before arrayReader was assigned.
            Task.Run(
                () =>
                {
                    while (arrayReader == null && Exception == null)
                    {
                        Thread.Sleep(1);
                    }
                }).Wait();

            return ReadValues<ICollection, ArrayValue>(arrayReader?.Values, parameterNames.Length);
        }

        /// <summary>
        /// Same blocking pattern as ReadValues, with LookupTableReader and one LookupTableValue per
        /// name.
        /// </summary>
        public LookupTableValue[] ReadLookupTables(string[] parameterNames)
        {
            ValidateDispatcher();
            
            LookupTableReader tableReader = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(ReadingText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            tableReader = new LookupTableReader(parameterNames, _device.ParameterDocument, OperationComplete, _network.ApplicationProtocolFactory);
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }

            Task.Run(
                () =>
                {
                    while (tableReader == null && Exception == null)
                    {
                        Thread.Sleep(1);
                    }
                }).Wait();

            return ReadValues<ICollection, LookupTableValue>(tableReader?.Values, parameterNames.Length);
        }

        /// <summary>
        /// Same blocking pattern as ReadValues, with LogicManagerReader and one LogicManagerValue
        /// per name.
        /// </summary>
        public LogicManagerValue[] ReadLogicManagerValues(string[] parameterNames)
        {
            ValidateDispatcher();
            
            LogicManagerReader reader = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(ReadingText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            reader = new LogicManagerReader(parameterNames, _device.ParameterDocument, OperationComplete, _network.ApplicationProtocolFactory);
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }
            
            Task.Run(
                () =>
                {
                    while (reader == null && Exception == null)
                    {
                        Thread.Sleep(1);
                    }
                }).Wait();

            return ReadValues<ICollection, LogicManagerValue>(reader?.Values, parameterNames.Length);
        }

        /// <summary>
        /// Copies the returned values, then appends error values until there is one per requested
        /// name. Values beyond expectedCount are kept, not trimmed.
        /// </summary>
        private T2[] ReadValues<T1, T2>(T1 values, int expectedCount) where T1 : ICollection where T2 : IValue
        {
            List<T2> returnValues = new List<T2>();
            int count = 0;

            if (values != null)
            {
                // Relies on the collection enumerating items of type T2; the cast supplies the
                // typed sequence that the list constructor needs.
                returnValues = new List<T2>(values as IEnumerable<T2>);
                count = returnValues.Count;
            }

            if (count < expectedCount)
            {
                for (int index = count; index < expectedCount; ++index)
                {
                    // Every value type used here needs a public constructor that takes a time, a
                    // status text and a third argument, which is passed as null. The timestamp is
                    // the moment of padding.
                    T2 value = (T2)Activator.CreateInstance(typeof(T2), DateTime.Now, ErrorStatus, null);
                    returnValues.Add(value);
                }
            }

            return returnValues.ToArray();
        }

        /// <summary>
        /// Reads one event parameter. Unlike the other reads, there is no second wait, so a Cancel
        /// that came before eventReader was assigned returns the empty error value below.
        /// </summary>
        public EventValue ReadEvents(string parameterName)
        {
            ValidateDispatcher();

            EventReader eventReader = null;
            Exception = null;
            
            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(ReadingEventText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            eventReader = new EventReader(parameterName, _device.ParameterDocument, OperationComplete);
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }

            // Empty event list, with ErrorStatus as its status text.
            if (eventReader == null)
            {
                return new EventValue(DateTime.Now, ErrorStatus, new List<Event>());
            }

            // Returned whenever the reader was created, including after a Cancel that came later.
            return eventReader.Events;
        }

        /// <summary>
        /// Passes the array as IList to the general overload.
        /// </summary>
        public string[] WriteValues(string[] parameterNames, string[] values)
        {
            return WriteValues(parameterNames, (IList)values);
        }

        /// <summary>
        /// Returns one error message per name: the writer's messages, padded with ErrorStatus where
        /// it gave none.
        /// </summary>
        public string[] WriteValues(string[] parameterNames, IList values)
        {
            ValidateDispatcher();

            ValueWriter valueWriter = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(WritingText);
                _dispatcher.Post(
                    state =>
                        {
                            try
                            {
                                ValidateConnection();
                                // Values are converted with _cultureInfo as it stands when the
                                // writer is built on the device context.
                                valueWriter = new BasicWriter(parameterNames, values, _device.ParameterDocument, OperationComplete, _cultureInfo, _network.ApplicationProtocolFactory);
                            }
                            catch (Exception exception)
                            {
                                SwitchExceptionContext(exception);
                            }
                        }, null);

                Task.Run(
                    () =>
                        {
                            while (_operationRunning)
                            {
                                Thread.Sleep(1);
                            }
                        }).Wait();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }

            // Waits for the writer to be assigned, or the work to fail, even if Cancel cleared the
            // flag first.
            Task.Run(
                () =>
                    {
                        while (valueWriter == null && Exception == null)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

            return GetErrorMessages(valueWriter, parameterNames.Length);
        }

        /// <summary>
        /// Passes the jagged array as IList to the general overload.
        /// </summary>
        public string[] WriteArrays(string[] parameterNames, string[][] values)
        {
            return WriteArrays(parameterNames, (IList)values);
        }

        /// <summary>
        /// Same blocking pattern as WriteValues, with ArrayWriter.
        /// </summary>
        public string[] WriteArrays(string[] parameterNames, IList values)
        {
            ValidateDispatcher();

            ValueWriter arrayWriter = null;
            Exception = null;
            
            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(WritingText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            arrayWriter = new ArrayWriter(parameterNames, values, _device.ParameterDocument, OperationComplete, _cultureInfo, _network.ApplicationProtocolFactory);
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }
            
            Task.Run(
                () =>
                {
                    while (arrayWriter == null && Exception == null)
                    {
                        Thread.Sleep(1);
                    }
                }).Wait();

            return GetErrorMessages(arrayWriter, parameterNames.Length);
        }

        /// <summary>
        /// Passes the array as IList to the general overload.
        /// </summary>
        public string[] WriteLookupTables(string[] parameterNames, LookupTableValue[] values)
        {
            return WriteLookupTables(parameterNames, (IList)values);
        }

        /// <summary>
        /// Same blocking pattern as WriteValues, with LookupTableWriter.
        /// </summary>
        public string[] WriteLookupTables(string[] parameterNames, IList values)
        {
            ValidateDispatcher();
            
            LookupTableWriter lookupWriter = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(WritingText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            lookupWriter = new LookupTableWriter(parameterNames, values, _device.ParameterDocument, OperationComplete, _cultureInfo, _network.ApplicationProtocolFactory);
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }

            Task.Run(
                () =>
                {
                    while (lookupWriter == null && Exception == null)
                    {
                        Thread.Sleep(1);
                    }
                }).Wait();

            return GetErrorMessages(lookupWriter, parameterNames.Length);
        }

        /// <summary>
        /// Passes the array as IList to the general overload.
        /// </summary>
        public string[] WriteLogicManager(string[] parameterNames, LogicManagerValue[] values)
        {
            return WriteLogicManager(parameterNames, (IList)values);
        }

        /// <summary>
        /// Same blocking pattern as WriteValues, with LogicManagerWriter.
        /// </summary>
        public string[] WriteLogicManager(string[] parameterNames, IList values)
        {
            ValidateDispatcher();
            
            LogicManagerWriter lookupWriter = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(WritingText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            lookupWriter = new LogicManagerWriter(parameterNames, values, _device.ParameterDocument, OperationComplete, _cultureInfo, _network.ApplicationProtocolFactory);
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }

            Task.Run(
                () =>
                {
                    while (lookupWriter == null && Exception == null)
                    {
                        Thread.Sleep(1);
                    }
                }).Wait();

            return GetErrorMessages(lookupWriter, parameterNames.Length);
        }

        /// <summary>
        /// Copies the writer's messages, then appends ErrorStatus until there is one per name. For
        /// 4 names, a writer with 2 messages gets 2 more entries, and a null writer gives 4.
        /// </summary>
        private string[] GetErrorMessages(ValueWriter valueWriter, int expectedCount)
        {
            List<string> returnValues = new List<string>();
            int count = 0;

            if (valueWriter != null)
            {
                returnValues = new List<string>(valueWriter.ErrorMessages);
                count = returnValues.Count;
            }

            if (count < expectedCount)
            {
                for (int index = count; index < expectedCount; ++index)
                {
                    returnValues.Add(ErrorStatus);
                }
            }

            return returnValues.ToArray();
        }

        /// <summary>
        /// Read directly on the calling thread. It neither posts to the device context nor checks
        /// the connection, and it uses the device that DeviceBuilt obtained.
        /// </summary>
        public string ApplicationIdentifier
        {
            get
            {
                ValidateDispatcher();

                return _device.Session.ApplicationId.ToString();
            }
        }

        /// <summary>
        /// Blocks until the device reports the save done. It throws the operation's own exception
        /// first, and otherwise any failure the session recorded.
        /// </summary>
        public void SaveToNonvolatileMemory()
        {
            ValidateDispatcher();
            
            SaveToNonVolatileAsync asyncOperation = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(SaveToNonvolatileText);
                _dispatcher.Post(
                    state =>
                        {
                            try
                            {
                                ValidateConnection();
                                asyncOperation = new SaveToNonVolatileAsync(_device, OperationComplete);
                            }
                            catch (Exception exception)
                            {
                                SwitchExceptionContext(exception);
                            }
                        }, null);

                Task.Run(
                    () =>
                        {
                            while (_operationRunning)
                            {
                                Thread.Sleep(1);
                            }
                        }).Wait();

                // The operation's own failure takes precedence over the session's recorded one.
                if (asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }
            finally
            {
                // Disposed on every path, including after a Cancel or a failure.
                asyncOperation?.Dispose();
            }
        }

        /// <summary>
        /// Loads a settings file into the device. It uses the same blocking pattern and error order
        /// as SaveToNonvolatileMemory and hands both flags to LoadSettingsAsync.
        /// </summary>
        public void LoadSettings(string settingsFilePath, bool strictCompatibility, bool allowLoadOnSaveValuesDisabled)
        {
            ValidateDispatcher();
            
            LoadSettingsAsync asyncOperation = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(LoadSettingsText);
                _dispatcher.Post(
                    state =>
                        {
                            try
                            {
                                ValidateConnection();
                                asyncOperation = new LoadSettingsAsync(_device, settingsFilePath, strictCompatibility, OperationComplete, allowLoadOnSaveValuesDisabled);
                            }
                            catch (Exception exception)
                            {
                                SwitchExceptionContext(exception);
                            }
                        }, null);

                Task.Run(
                    () =>
                        {
                            while (_operationRunning)
                            {
                                Thread.Sleep(1);
                            }
                        }).Wait();

                if (asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }
            finally
            {
                asyncOperation?.Dispose();
            }
        }

        /// <summary>
        /// Same as the full overload, with allowLoadOnSaveValuesDisabled false.
        /// </summary>
        public void LoadSettings(string settingsFilePath, bool strictCompatibility)
        {
            LoadSettings(settingsFilePath, strictCompatibility, false);
        }

        /// <summary>
        /// Saves the named settings groups and the notes to a file. It uses the same blocking
        /// pattern, error order and disposal as LoadSettings.
        /// </summary>
        public void SaveSettings(string settingsFilePath, string[] settingsGroupNames, string notes)
        {
            ValidateDispatcher();
            
            SaveSettingsAsync asyncOperation = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(SaveSettingsText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            asyncOperation = new SaveSettingsAsync(_device, settingsFilePath, settingsGroupNames, notes, OperationComplete);
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                        {
                            while (_operationRunning)
                            {
                                Thread.Sleep(1);
                            }
                        }).Wait();

                if (asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }
            finally
            {
                asyncOperation?.Dispose();
            }
        }

        /// <summary>
        /// Returns whether the device's current settings equal those in the file for the given
        /// groups. Blocks until the comparison finishes; a cancelled one throws.
        /// </summary>
        public bool DeviceSettingsMatch(string settingsFilePath, string[] settingsGroupNames)
        {
            ValidateDispatcher();
        
            CompareSettingsAsync asyncCompare = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(CompareSettingsText);
                _dispatcher.Post(
                    state =>
                        {
                            try
                            {
                                ValidateConnection();
                                asyncCompare = new CompareSettingsAsync(_device, settingsFilePath, settingsGroupNames, OperationComplete);
                            }
                            catch (Exception exception)
                            {
                                SwitchExceptionContext(exception);
                            }
                        }, null);

                Task.Run(
                    () =>
                        {
                            while (_operationRunning)
                            {
                                Thread.Sleep(1);
                            }
                        }).Wait();

                // Checked before waiting below: if the posted work failed, asyncCompare stays null.
                if (Exception != null)
                {
                    throw Exception;
                }

                // Cancel can clear the flag before asyncCompare is assigned, so this waits for the
                // assignment, or the work's failure.
                Task.Run(
                    () =>
                        {
                            while (asyncCompare == null && Exception == null)
                            {
                                Thread.Sleep(1);
                            }
                        }).Wait();

                if (asyncCompare == null || asyncCompare.Exception != null)
                {
                    throw asyncCompare?.Exception ?? Exception;
                }

                // A cancelled comparison has not finished, so it gives no answer.
                if (_userCancelled)
                {
                    throw new OperationCanceledException(ErrorStatus);
                }

                return asyncCompare.SettingsMatch;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }
            finally
            {
                asyncCompare?.Dispose();
            }
        }

        /// <summary>
        /// The three overloads differ only in how the security input is given. Each defers building
        /// LoadApplicationAsync to the shared method, which uses the session rather than the
        /// device.
        /// </summary>
        internal void LoadApplication(string filePath, ISecurityPasswordProvider securityPasswordProvider, Action<Progress> progressUpdated)
        {
            LoadApplication(
                () =>
                {
                    return new LoadApplicationAsync(_network, _session, filePath, securityPasswordProvider, progressUpdated, OperationComplete);
                });
        }

        internal void LoadApplication(string filePath, string securityDllPath, Action<Progress> progressUpdated)
        {
            LoadApplication(
                () =>
                {
                    return new LoadApplicationAsync(_network, _session, filePath, securityDllPath, progressUpdated, OperationComplete);
                });
        }

        internal void LoadApplication(string filePath, string securityDllPath, string password, Action<Progress> progressUpdated)
        {
            LoadApplication(
                () =>
                {
                    return new LoadApplicationAsync(_network, _session, filePath, securityDllPath, password, progressUpdated, OperationComplete);
                });
        }

        /// <summary>
        /// Takes a factory so that the operation is built on the device context after
        /// ValidateConnection, the same point at which the other operations build theirs.
        /// </summary>
        private void LoadApplication(Func<LoadApplicationAsync> createLoadApplicationAsync)
        {
            ValidateDispatcher();

            LoadApplicationAsync asyncOperation = null;
            Exception = null;

            try
            {
                _operationRunning = true;
                SetupTaskbarIcon(LoadApplicationText);
                _dispatcher.Post(
                    state =>
                    {
                        try
                        {
                            ValidateConnection();
                            // OperationComplete is read inside the factory here, so it captures
                            // this operation's number.
                            asyncOperation = createLoadApplicationAsync();
                        }
                        catch (Exception exception)
                        {
                            SwitchExceptionContext(exception);
                        }
                    }, null);

                Task.Run(
                    () =>
                    {
                        while (_operationRunning)
                        {
                            Thread.Sleep(1);
                        }
                    }).Wait();

                // The operation's own failure takes precedence over the session's recorded one.
                if (asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw exception;
            }
            finally
            {
                asyncOperation?.Dispose();
            }
        }

        /// <summary>
        /// Callback handed to every operation, made for the operation running when the posted work
        /// builds it. Releases the waiting caller and puts the tray menu back to Close, unless its
        /// operation was cancelled or a later one has started.
        /// </summary>
        private Action OperationComplete
        {
            // Each read creates a new callback that holds the current number. If operation 5 was
            // cancelled and operation 6 has started, _operation is 6. A late callback from 5 then
            // does nothing, and the caller of 6 keeps waiting for its own.
            get
            {
                int operation = _operation;
                return () =>
                    {
                        // Only the completion of the current operation, and only when it was not
                        // cancelled, releases the caller. A cancelled operation's completion is
                        // ignored, because Cancel has already released the caller and reset the
                        // menu.
                        if (operation == _operation && !_userCancelled)
                        {
                            _operationRunning = false;
                            ResetContextMenu();
                        }
                    };
            }
        }

        /// <summary>
        /// Releases the waiting caller with the cancel flag set, so padded results read "User
        /// cancelled.". It also restores the Close menu, and the device operation continues on its
        /// own.
        /// </summary>
        private void CancelMenuClick(object sender, EventArgs e)
        {
            // Set before the flag is cleared, so a caller that resumes already sees the
            // cancellation in ErrorStatus.
            _userCancelled = true;
            _operationRunning = false;
            ResetContextMenu();
        }

        /// <summary>
        /// Puts the Close Session menu back on the icon. The null check runs on the calling thread,
        /// while the swap runs on the icon context.
        /// </summary>
        private void ResetContextMenu()
        {
            if (_taskbarIcon != null)
            {
                _taskBarIconDispatcher.Post(
                    state =>
                        {
                            ((FrameworkElement)_taskbarIcon).ContextMenu = (ContextMenu)_closeContextMenu;
                        }, null);
            }
        }

        /// <summary>
        /// A new icon is created for every operation. Its text and cancel label both name the
        /// operation, for example "&amp;Cancel Reading Values". The operation gets a new number
        /// and is not cancelled yet; the number changes first, so that a cancelled operation's
        /// completion cannot slip in between.
        /// </summary>
        private void SetupTaskbarIcon(string message)
        {
            _operation++;
            _userCancelled = false;
            _taskBarIconDispatcher.Post(
                state =>
                    {
                        var taskbarIcon = new TaskbarIcon();
                        _taskbarIcon = taskbarIcon;
                        taskbarIcon.Icon = Resources.ToolKit;
                        // An icon made in code, outside a window, shows only once created.
                        taskbarIcon.ForceCreate();
                        SetTaskbarText(DefaultMessage + " - " + message);
                        ((MenuItem)_cancelMenuItem).Header = "&Cancel " + message;
                        ((FrameworkElement)_taskbarIcon).ContextMenu = (ContextMenu)_cancelContextMenu;
                    }, null);
        }

        /// <summary>
        /// Disposes and clears the icon on the icon context. The conditional cast also covers the
        /// case where no icon was ever created.
        /// </summary>
        private void DisposeTaskbarIcon()
        {
            _taskBarIconDispatcher.Post(
                state =>
                {
                    ((IDisposable)_taskbarIcon)?.Dispose();
                    _taskbarIcon = null;
                }, null);
        }

        /// <summary>
        /// Called from the posted work when building an operation fails. Exception is set before
        /// the flag is cleared, so the released caller finds it.
        /// </summary>
        private void SwitchExceptionContext(Exception e)
        {
            Exception = e;
            DisposeTaskbarIcon();
            _operationRunning = false;
        }

        /// <summary>
        /// Traces the message, keeps the exception as the session's Exception, restores the Close
        /// menu and shows the error as the tooltip.
        /// </summary>
        private void LogException(Exception exception)
        {
            Trace(exception.Message);

            Exception = exception;

            ResetContextMenu();
            string taskbarMessage = DefaultMessage + " - Error: ";

            // Shows the inner exception's message when there is one, and otherwise the exception's
            // own message.
            if (exception.InnerException != null)
            {
                taskbarMessage += " " + exception.InnerException.Message;
            }
            else
            {
                taskbarMessage += " " + exception.Message;
            }

            SetTaskbarText(taskbarMessage);
        }

        /// <summary>
        /// Does nothing until an icon exists. The check is made on the calling thread, before the
        /// text is posted.
        /// </summary>
        private void SetTaskbarText(string message)
        {
            if (_taskbarIcon == null)
            {
                return;
            }

            _taskBarIconDispatcher.Post(
                state =>
                    {
                        int index = 0;
                        int length = message.Length;

                        // truncate and strip off default message text if message is too long for notify icon text.
                        if (message.Length > MaxNotifyIconTextLength)
                        {
                            // For example, a 100-character message that starts with "ToolKit
                            // Automation - " has its dash at index 19. The index becomes 21 and
                            // the length 79, so the tooltip is the 63 characters that follow the
                            // prefix.
                            index = message.IndexOf('-') + 2;
                            length -= index;
                        }

                        ((FrameworkElement)_taskbarIcon).ToolTip = message.Substring(index, Math.Min(length, MaxNotifyIconTextLength));
                    }, null);
        }

        /// <summary>
        /// Every public operation calls this first. After Dispose, it throws with the type name and
        /// the device id in the message.
        /// </summary>
        private void ValidateDispatcher()
        {
            if (_dispatcher == null)
            {
                throw new ObjectDisposedException(GetType().FullName + "; " + _deviceId);
            }
        }

        /// <summary>
        /// Runs on the device context at the start of each posted work. Clearing the flag here
        /// releases the waiting caller as soon as the connection is found lost.
        /// </summary>
        private void ValidateConnection()
        {
            if (!_session.IsConnected)
            {
                _operationRunning = false;
                throw new InvalidOperationException("Session is not connected.");
            }
        }

        /// <summary>
        /// DeviceBuilder's failure callback. The failure disposes the session and ends the
        /// constructor's wait.
        /// </summary>
        private void ConnectFailed(Exception exception)
        {
            Abort(exception);
        }

        /// <summary>
        /// DeviceBuilder's success callback. It keeps the session, watches it for loss of the
        /// connection, gets the device and ends the constructor's wait.
        /// </summary>
        private void DeviceBuilt(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            _session = session;
            // Lets a connection lost at any later time dispose the session.
            _session.Aborted += ConnectionAborted;
            _device = network.GetDevice(session);

            Trace(ConnectedText);
            // Cleared only after _session and _device are set, because the constructor returns as
            // soon as this flag is false.
            _operationRunning = false;
            SetTaskbarText(ActiveText);
        }

        /// <summary>
        /// Raised by the session when the connection is lost. It unsubscribes first, then disposes
        /// the whole session with an error, which also releases any waiting caller.
        /// </summary>
        private void ConnectionAborted(ISession session)
        {
            StopListeningTo(session);
            Abort(new InvalidOperationException("Connection to device was lost"));
        }

        /// <summary>
        /// DeviceBuilder's third callback. It takes no action.
        /// </summary>
        private void SelectDevice(ISession session)
        {
        }

        private void StopListeningTo(ISession session)
        {
            session.Aborted -= ConnectionAborted;
        }

        /// <summary>
        /// Shared end for connection failures: the exception is logged and kept, the session
        /// disposed, and the wait released.
        /// </summary>
        private void Abort(Exception exception)
        {
            LogException(exception);
            Dispose();
            // Dispose returns early on a session that is already disposed, without clearing the
            // flag. This line covers that case.
            _operationRunning = false;
        }

        /// <summary>
        /// Writes to System.Diagnostics.Trace, with this type's full name as the category.
        /// </summary>
        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
