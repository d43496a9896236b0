/*
 * Creates the parameter objects for an XCP session. Basic and array parameters get a value cache
 * tied to the session and the descriptor, while event status parameters take the session directly.
 * Logic manager and structure parameters throw NotSupportedException. The array and event status
 * builders cast the session to Session, so any other session type makes them throw
 * InvalidCastException.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Xcp
{
    /// <summary>Builds the parameters of an XCP session: basic values, arrays and event lists.</summary>
    internal class ParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new BasicParameter(new BasicParameterValueCache(session, descriptor), descriptor, paramDocument);
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new ArrayParameter(new ArrayParameterValueCache((Session)session, descriptor), descriptor, paramDocument);
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
        {
            return new EventStatusParameter((Session)session, descriptor);
        }

        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            throw new NotSupportedException("XCP devices have no logic manager parameters.");
        }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            throw new NotSupportedException("XCP devices have no structure parameters.");
        }

        public bool IsCompatibleWithSession(ISession session)
        {
            // True only for this library's Session type, the type that the casts above require.
            return session is Session;
        }
    }
}
