/*
 * Tracks the registered users with their polling group delegates, the available documents in
 * arrival order, and the security object subscribed for each document. A user's document is found
 * afresh each time by asking every available document, in order, whether it is associated with the
 * user's device name; the first match wins, so a user is served by at most one document at a time.
 * Every notification invokes the user's delegate again to get a provider, and falls back to the
 * null-object provider when the delegate or its result is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess.Security;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Joins the users of a page (controls, logs) to the parameter documents that come and go:
    /// a user registered while a document for its device is available is told at once, and every
    /// user is told when a document for its device becomes available or unavailable, and when the
    /// security of the document's session changes. Each user gets the polling group provider its
    /// delegate returns. Built with a network provider, the registry also drops all documents
    /// when the application changes networks.
    /// </summary>
    public partial class ParameterDocumentUserRegistry : IDisposable
    {
        public delegate IParameterPollingGroupProvider PollingGroupProviderDelegate();

        private readonly Dictionary<IParameterDocumentUser, PollingGroupProviderDelegate> _users = new Dictionary<IParameterDocumentUser, PollingGroupProviderDelegate>();
        private readonly List<IParameterDocument> _documents = new List<IParameterDocument>();
        /// <summary>
        /// Holds only documents whose session had a Security object, so the handler can be detached
        /// when the document is removed.
        /// </summary>
        private readonly Dictionary<IParameterDocument, ISecurity> _securities = new Dictionary<IParameterDocument, ISecurity>();
        private readonly INetworkProvider _networkProvider;
        private bool _isDisposed;

        /// <summary>
        /// Without a network provider, documents are dropped only through ParametersUnavailable or
        /// Dispose.
        /// </summary>
        public ParameterDocumentUserRegistry()
        {
        }

        public ParameterDocumentUserRegistry(INetworkProvider networkProvider)
        {
            _networkProvider = networkProvider;
            if (_networkProvider != null)
            {
                _networkProvider.NetworkChanged += NetworkChanged;
            }
        }

        public IEnumerable<IParameterDocument> AvailableDocuments => _documents.ToArray();

        public void RegisterParameterDocumentUser(IParameterDocumentUser user, PollingGroupProviderDelegate pollingGroupProvider)
        {
            // A user already registered keeps its first delegate, and a second registration is
            // ignored.
            if (_isDisposed || _users.ContainsKey(user))
            {
                return;
            }
            _users.Add(user, pollingGroupProvider);
            var document = DocumentFor(user);
            if (document != null)
            {
                user.ParametersAvailable(document, Provider(pollingGroupProvider));
            }
        }

        public void UnregisterParameterDocumentUser(IParameterDocumentUser user)
        {
            PollingGroupProviderDelegate pollingGroupProvider;
            if (!_users.TryGetValue(user, out pollingGroupProvider))
            {
                return;
            }
            _users.Remove(user);
            // The user is told only if a document was serving it, and this happens after it has
            // been removed from _users.
            if (DocumentFor(user) != null)
            {
                user.ParametersUnavailable(Provider(pollingGroupProvider));
            }
        }

        public bool IsRegistered(IParameterDocumentUser user)
        {
            return _users.ContainsKey(user);
        }

        public void ParametersAvailable(IParameterDocument parameterDocument)
        {
            if (_isDisposed || parameterDocument == null || _documents.Contains(parameterDocument))
            {
                return;
            }
            _documents.Add(parameterDocument);
            var security = parameterDocument.Session?.Security;
            if (security != null)
            {
                _securities.Add(parameterDocument, security);
                security.StateChanged += SecurityStateChanged;
            }
            // A copy is walked because a user's callback may register or unregister users; the
            // ContainsKey check skips users that an earlier callback in this loop removed.
            foreach (var entry in _users.ToArray())
            {
                // ReferenceEquals means only users whose first matching document is the new one
                // are told; users already served by an earlier document stay with it.
                if (_users.ContainsKey(entry.Key) && ReferenceEquals(DocumentFor(entry.Key), parameterDocument))
                {
                    entry.Key.ParametersAvailable(parameterDocument, Provider(entry.Value));
                }
            }
        }

        public void ParametersUnavailable(IParameterDocument parameterDocument)
        {
            if (parameterDocument == null || !_documents.Contains(parameterDocument))
            {
                return;
            }
            // Affected users are collected before the document is removed, because afterwards
            // DocumentFor could return another document or null.
            var users = _users.Where(entry => ReferenceEquals(DocumentFor(entry.Key), parameterDocument)).ToArray();
            _documents.Remove(parameterDocument);
            ISecurity security;
            if (_securities.TryGetValue(parameterDocument, out security))
            {
                security.StateChanged -= SecurityStateChanged;
                _securities.Remove(parameterDocument);
            }
            foreach (var entry in users)
            {
                entry.Key.ParametersUnavailable(Provider(entry.Value));
            }
        }

        /// <summary>Every document becomes unavailable to its users, and the registry takes no more.</summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            // Documents are released before the flag is set and the users are cleared, so users
            // still receive their unavailable calls.
            foreach (var document in _documents.ToArray())
            {
                ParametersUnavailable(document);
            }
            _isDisposed = true;
            if (_networkProvider != null)
            {
                _networkProvider.NetworkChanged -= NetworkChanged;
            }
            _users.Clear();
        }

        private IParameterDocument DocumentFor(IParameterDocumentUser user)
        {
            return _documents.FirstOrDefault(document => document.IsAssociatedWithDevice(user.DeviceName));
        }

        private static IParameterPollingGroupProvider Provider(PollingGroupProviderDelegate pollingGroupProvider)
        {
            return pollingGroupProvider?.Invoke() ?? NullParameterPollingGroupProvider.Singleton;
        }

        /// <summary>
        /// A change of any document's security notifies every user that currently has a document,
        /// not only the users of that document's session.
        /// </summary>
        private void SecurityStateChanged()
        {
            foreach (var entry in _users.ToArray())
            {
                if (DocumentFor(entry.Key) != null)
                {
                    entry.Key.SecurityLevelChanged(Provider(entry.Value));
                }
            }
        }

        /// <summary>
        /// The new network is not inspected; all current documents are dropped and their users are
        /// told.
        /// </summary>
        private void NetworkChanged(INetwork network)
        {
            foreach (var document in _documents.ToArray())
            {
                ParametersUnavailable(document);
            }
        }
    }
}
