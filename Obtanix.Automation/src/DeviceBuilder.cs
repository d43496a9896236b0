/*
 * Drives the wizard device builder without a user, answering each request it raises from values
 * given to the constructor. The constructor stores the network, device id, SID provider,
 * credentials and fingerprint choice, subscribes to the builder's requests and starts Build at
 * once. Device selection picks a session, and the SID request checks that session's identifier and
 * supplies a SID. When the credentials are valid, security login runs on the shared
 * synchronization context before the build continues. Failures reach the failed delegate as
 * exceptions, while success goes to the finished delegate handed straight to the inner builder.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.ToolKit.Wizard;
using System.Collections.Generic;

namespace Obtanix.Automation
{
    internal class DeviceBuilder : IDisposable
    {
        private Obtanix.ToolKit.Wizard.DeviceBuilder _deviceBuilder;
        private Action<Exception> _failed;
        private Action<ISession> _sessionSelected;
        private readonly string _deviceId;
        private readonly ISidDocumentProvider _sidDoucmentProvider;
        private readonly object _securityCredentials;
        private readonly INetwork _network;
        private readonly bool _trustUnrecognizedFingerprint;

        /// <param name="network">network to build a device with</param>
        /// <param name="deviceId">device network id to look for ; for serial networks this should always be an empty string</param>
        /// <param name="sidDoucmentProvider">object to provide a sid; if null, the device's sid is assumed</param>
        /// <param name="securityCredentials">object containing a password or an account name and password</param>
        /// <param name="finished">finished delegate to call when the device is built</param>
        /// <param name="failed">delegate to call when the device builder fails</param>
        /// <param name="sessionSelected">delegate to call when the session is selected</param>
        /// <param name="trustUnrecognizedFingerprint">true to trust an unrecognized fingerprint</param>
        internal DeviceBuilder(INetwork network, string deviceId, ISidDocumentProvider sidDoucmentProvider, object securityCredentials, 
            Obtanix.ToolKit.Wizard.DeviceBuilder.DeviceBuilderFinishedDelegate finished, Action<Exception> failed, Action<ISession> sessionSelected, IServiceProvider serviceProvider, 
            bool trustUnrecognizedFingerprint)
        {
            _trustUnrecognizedFingerprint = trustUnrecognizedFingerprint;
            _deviceId = deviceId;
            _sidDoucmentProvider = sidDoucmentProvider;
            _securityCredentials = securityCredentials;
            _sessionSelected = sessionSelected;
            _failed = failed;
            _network = network;

            // The boolean says whether a SID provider was supplied; builder failures go through
            // DeviceBuilderFailed, which wraps the reason in an exception.
            _deviceBuilder = new Obtanix.ToolKit.Wizard.DeviceBuilder(network, _sidDoucmentProvider != null, finished, DeviceBuilderFailed, serviceProvider);
            _deviceBuilder.CredentialsRequested += CredentialsRequested;
            _deviceBuilder.FingerPrintConfirmationRequested += FingerPrintConfirmationRequested;
            _deviceBuilder.RequestForSidDocument += RequestForSidDocument;
            _deviceBuilder.RequestToSelectDevice += RequestToSelectDevice;
            _deviceBuilder.RequestForSecurityLogin += RequestForSecurityLogin;

            Trace("StartingBuilder");
            // Build is called last, after every handler is attached, so no request goes
            // unanswered.
            _deviceBuilder.Build();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // After the first call the inner builder is null, so later calls only clear
            // _sessionSelected.
            if (_deviceBuilder != null)
            {
                _deviceBuilder.CredentialsRequested -= CredentialsRequested;
                _deviceBuilder.FingerPrintConfirmationRequested -= FingerPrintConfirmationRequested;
                _deviceBuilder.RequestForSidDocument -= RequestForSidDocument;
                _deviceBuilder.RequestToSelectDevice -= RequestToSelectDevice;
                _deviceBuilder.RequestForSecurityLogin -= RequestForSecurityLogin;
                _deviceBuilder.Dispose();
                _deviceBuilder = null;
            }

            _sessionSelected = null;
        }

        #endregion

        public string PreviouslyUsedDeviceNetworkId
        {
            get
            {
                // Forwards to the inner builder, which is null after Dispose.
                return _deviceBuilder.PreviouslyUsedDeviceNetworkId;
            }
            set
            {
                _deviceBuilder.PreviouslyUsedDeviceNetworkId = value;
            }
        }

        private void DeviceBuilderFailed(string reason)
        {
            _failed(new Exception("Failed to connect: " + reason));
        }

        private void CredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> CredentialsSupplied)
        {
            // The stored credentials are cast to the account-based type; any other type throws
            // InvalidCastException here, while null is passed on as null.
            CredentialsSupplied((AccountBasedSecurityCredentials)_securityCredentials);
        }

        private void RequestForSidDocument(ISession session)
        {
            try
            {
                // An empty _deviceId accepts any session; otherwise a session with a different
                // identifier gets no reply. Example: with _deviceId "7" and a session identified
                // as "3" on a single-device network, the failure reads "DeviceID's do not match:
                // 7, 3".
                if (!string.IsNullOrEmpty(_deviceId) && !_deviceId.Equals(session.Identifier))
                {
                    Trace("Detected and skipped device - " + session.DeviceNetworkId);
                    // we have found a session with an id that doesn't match what we are looking for
                    // if this is a single device network, we should bail so we don't try other sessions
                    if (_network.IsSingleDeviceNetwork)
                    {
                        _failed(new Exception(string.Format("DeviceID's do not match: {0}, {1}", _deviceId, session.Identifier)));
                    }
                    return;
                }

                // Looks the SID up by the session's application id; a null result is reported as a
                // failure rather than continuing without a SID.
                ISidDocument sidDocument = _sidDoucmentProvider.GetSidDocument(session.ApplicationId);
                if (sidDocument != null)
                {
                    Trace("Connected to device - " + session.DeviceNetworkId);
                    _deviceBuilder.ContinueWithSidDocument(sidDocument);
                }
                else
                {
                    _failed(new Exception("Failed to find SID: " + session.ApplicationId));
                }
            }
            catch (FormatException e)
            {
                // Only FormatException is turned into a failure here; other exceptions leave this
                // handler unchanged.
                _failed(new Exception("Failed to open interface to device (SID).", e));
            }
        }

        private void RequestToSelectDevice(INetwork network)
        {
            ISession session;
            // With no device id, the first session in the network's list is taken. Otherwise the
            // session is looked up by id, and a null result fails with that id in the message.
            if (string.IsNullOrEmpty(_deviceId))
            {
                session = network.Sessions[0];
            }
            else
            {
                session = network.GetSession(_deviceId);
            }

            if (session == null)
            {
                _failed(new ArgumentException("Failed to find device: " + _deviceId));
                return;
            }

            // The caller learns the chosen session before the build continues. The SID mapping
            // uses the fixed name "toolDeviceName" and the session's own SID document.
            _sessionSelected(session);
            DeviceName name = new DeviceName("toolDeviceName");
            ToolDeviceToSidSpecificationsMap toolMap = new ToolDeviceToSidSpecificationsMap(name, session.SidDocument);
            _deviceBuilder.ContinueWithDevice(new DeviceBinding(session, toolMap));
        }

        private void RequestForSecurityLogin(Device device)
        {
            // Credentials that the device's security rejects as invalid skip the login and let the
            // build continue without it, instead of failing.
            if (!device.Security.IsValidCredentials(_securityCredentials))
            {
                Trace("Skipping security login due to invalid security argument values.");
                _deviceBuilder.ContinueWithSecurity();
                return;
            }

            Trace("Security login required; logging in");
            // Queues the login on the shared synchronization context. The credentials go in a
            // dictionary keyed by this device's id and SID specification, and the result continues
            // through LogInSucceeded or LogInFailed. Exceptions thrown while starting the login
            // are reported as failures.
            SynchronizationContextProvider.Singleton.Context.Post(delegate(object state)
            {
                try
                {
                    Dictionary<DeviceIdAndSidSpecification, object> securityCredentialsDictionary = new Dictionary<DeviceIdAndSidSpecification, object>();
                    DeviceIdAndSidSpecification key = new DeviceIdAndSidSpecification(device.Identifier, device.Session.SidDocument.Specification);
                    securityCredentialsDictionary.Add(key, _securityCredentials);
                    device.Security.LogIn(securityCredentialsDictionary, LogInSucceeded, LogInFailed, false);
                }
                catch (Exception e)
                {
                    _failed(new Exception("Security login failed", e));
                }
            }, null);
        }

        private void FingerPrintConfirmationRequested(FingerPrint fingerPrint, Action<FingerPrint> FingerPrintConfirmed)
        {
            // With the flag set, the fingerprint is marked trusted before it is confirmed; without
            // it, an unrecognized fingerprint ends the build with a failure.
            if (_trustUnrecognizedFingerprint)
            {
                fingerPrint.CanTrust = true;
                FingerPrintConfirmed(fingerPrint);
            }
            else
            {
                _failed(new Exception("Falied to connect. Unrecognized device fingerprint detected."));
            }
        }

        private void LogInFailed(string failure)
        {
            _failed(new Exception("Security login failed : " + failure));
        }

        private void LogInSucceeded()
        {
            Trace("Security login succeeded");
            _deviceBuilder.ContinueWithSecurity();
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
