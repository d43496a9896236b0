namespace Obtanix.VxService.Tcp
{
    /// <summary>Takes the lines a Reader reads, on the reader's thread.</summary>
    public interface IReaderListener
    {
        /// <summary>One line of text, without its line end.</summary>
        void AcceptString(string str);
    }
}
