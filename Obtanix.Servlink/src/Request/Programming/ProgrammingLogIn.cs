/*
 * Sends the key as its only argument, a single string. This class reads none of the reply's
 * arguments, so success shows only in the request's result.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request.Programming
{
    /// <summary>Unlocks programming with the key computed from the device's seed.</summary>
    public class ProgrammingLogIn : Request
    {
        public ProgrammingLogIn(string key, FinishedDelegate finished)
            : base(Directives.ProgrammingLogIn, finished)
        {
            Key = key;
        }

        public string Key { get; }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteString(Key);
        }
    }
}
