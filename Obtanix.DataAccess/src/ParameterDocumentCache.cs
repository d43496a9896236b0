/*
 * Maps each session to one parameter document, which is created through the builder on the first
 * request and disposed when the session is removed. A repeated request only refreshes the
 * document's device map, and only when a non-null map is given, so the same document instance
 * stays with its session while it is cached.
 */
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    /// <summary>The parameter documents a network has built, one per session, made with its document builder.</summary>
    public partial class ParameterDocumentCache
    {
        private readonly Dictionary<ISession, IParameterDocument> _documents = new Dictionary<ISession, IParameterDocument>();

        public ParameterDocumentCache(IParameterDocumentBuilder parameterDocumentBuilder)
        {
            ParameterDocumentBuilder = parameterDocumentBuilder;
        }

        public IParameterDocumentBuilder ParameterDocumentBuilder { get; }

        public IEnumerable<IParameterDocument> Documents => _documents.Values;

        /// <summary>The session's document, built on first use.</summary>
        public IParameterDocument GetParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            IParameterDocument document;
            // Sessions are dictionary keys, so a null session throws ArgumentNullException.
            if (!_documents.TryGetValue(session, out document))
            {
                document = ParameterDocumentBuilder.CreateParameterDocument(session, toolDeviceToSpecificationsMap);
                _documents.Add(session, document);
            }
            else if (toolDeviceToSpecificationsMap != null)
            {
                document.ToolDeviceToSidSpecificationsMap = toolDeviceToSpecificationsMap;
            }
            return document;
        }

        public void Remove(ISession session)
        {
            IParameterDocument document;
            if (_documents.TryGetValue(session, out document))
            {
                // Removed before Dispose, so the cache never hands out a document that is being
                // disposed.
                _documents.Remove(session);
                document.Dispose();
            }
        }
    }
}
