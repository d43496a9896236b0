using Obtanix.Utility;

namespace Obtanix.Servlink.Request.Programming
{
    /// <summary>Reads the seed the programming login's key is computed from; an empty seed: programming is not protected.</summary>
    public class GetProgrammingSeed : Request
    {
        public GetProgrammingSeed(FinishedDelegate finished)
            : base(Directives.GetProgrammingSeed, finished)
        {
            Seed = new byte[0];
        }

        public byte[] Seed { get; private set; }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            Seed = dataStream.ReadBytes(dataStream.ReadUInt16());
        }
    }
}
