/*
 * Builds each kind of parameter for one session. Event status parameters are built without a
 * parameter document, unlike the other four kinds, and IsCompatibleWithSession tells whether this
 * builder can serve a given session.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>Builds parameters whose value caches speak the protocol of a session.</summary>
    public partial interface IParameterBuilder
    {
        IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);

        IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);

        IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session);

        ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument);

        /// <summary>
        /// Returns the concrete StructureParameter class rather than an interface.
        /// </summary>
        StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);

        bool IsCompatibleWithSession(ISession session);
    }
}
