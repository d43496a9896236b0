/*
 * A parameter builder that builds nothing: each factory method returns null whatever descriptor,
 * session or document it gets, and it reports itself compatible with no session.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>For a protocol with no parameters (e.g. a firmware service): builds none.</summary>
    public partial class NullParameterBuilder : IParameterBuilder
    {
        /// <summary>
        /// Callers receive null rather than a parameter, so code using this builder must handle a
        /// null result from each method.
        /// </summary>
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return null;
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return null;
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
        {
            return null;
        }

        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return null;
        }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            return null;
        }

        /// <summary>
        /// Gives the same false answer for every session.
        /// </summary>
        public bool IsCompatibleWithSession(ISession session)
        {
            return false;
        }
    }
}
