namespace Obtanix.Can
{
    /// <summary>A frame that passed the channel's receive filter.</summary>
    public delegate void CanMessageReceived(ICanChannel channel, ReceivedFrameInfo canFrameInfo);
}
