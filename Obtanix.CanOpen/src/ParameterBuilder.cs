/*
 * Creates the CANopen versions of the parameter types for a session. Each builder method casts the
 * session to the CANopen Session and fails for other session types; IsCompatibleWithSession tests
 * for that case. Basic, logic manager and structure parameters wrap a value cache that talks
 * through the session, and the logic manager and structure parameters also take the document's
 * write scheduler.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.CanOpen
{
    internal class ParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new BasicParameter(new BasicParameterValueCache((Session)session, descriptor), descriptor, paramDocument);
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The event status parameter runs its own SDO exchanges and needs no separate cache.
        /// </summary>
        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
        {
            return new EventStatusParameter((Session)session, descriptor);
        }

        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new LogicManagerParameter(new LogicManagerParameterValueCache((Session)session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);
        }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return new StructureParameter(new StructureParameterValueCache((Session)session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);
        }

        public bool IsCompatibleWithSession(ISession session)
        {
            return session is Session;
        }
    }
}
