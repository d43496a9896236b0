using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>Reads the identifier of the application the device runs (its SID's identifier).</summary>
    public class GetApplicationId : Request
    {
        public GetApplicationId(FinishedDelegate finished)
            : base(Directives.GetApplicationId, finished)
        {
        }

        public string Identifier { get; private set; }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            Identifier = dataStream.ReadString();
        }
    }
}
