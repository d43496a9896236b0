using Obtanix.DataAccess;
using Obtanix.Servlink.Parameter;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink
{
    /// <summary>
    /// Builds the parameters of a Servlink session: basic and array parameters whose caches read and
    /// write the device by handle, basic ones with the write constraint WriteConstraintBuilder gives.
    /// Servlink offers no event lists, logic managers or structures.
    /// </summary>
    internal class ParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return new BasicParameter(new BasicParameterValueCache((ISession)session, descriptor), descriptor, paramDocument,
                WriteConstraintBuilder.Build(descriptor, paramDocument));
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return new ArrayParameter(new ArrayParameterValueCache((ISession)session, descriptor), descriptor, paramDocument);
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, DataAccess.ISession session)
        {
            return null;
        }

        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return null;
        }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, DataAccess.ISession session, IParameterDocument paramDocument)
        {
            return null;
        }

        public bool IsCompatibleWithSession(DataAccess.ISession session)
        {
            return session is Session;
        }
    }
}
