/*
 * Batches parameter reads into one request. Create drains a queue of read elements while the
 * request and reply sizes stay within the connection's limits, WriteArguments sends their handles,
 * and ReadReplyArguments records a result code, plus the raw value bytes on success, for each
 * element. SignalFinished then passes every element its outcome. Elements keep their queue order,
 * so reply entries match elements by position.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.Servlink.Parameter;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// Reads the values of several parameters in one request. Each value comes with its own result;
    /// SignalFinished hands every element its value (or its failure).
    /// </summary>
    public class ReadMultipleValues : Request
    {
        /// <summary>
        /// The bytes before the handles: 1, plus the 2-byte element count that WriteArguments
        /// writes.
        /// </summary>
        private const int RequestHeaderByteCount = 1 + 2;
        private const int HandleByteCount = 4;
        private const int ReplyArgumentsHeaderByteCount = 2;
        private const int ElementResultByteCount = 1;

        private readonly List<MultiReadElement> _elements;
        private readonly List<KeyValuePair<ResultCodes, byte[]>> _elementReplies = new List<KeyValuePair<ResultCodes, byte[]>>();

        private ReadMultipleValues(List<MultiReadElement> elements, FinishedDelegate finished)
            : base(Directives.ReadMultipleValues, finished)
        {
            _elements = elements;
        }

        /// <summary>
        /// Takes elements from the queue, at least one, for as long as both the request and its
        /// reply stay within the connection's limits.
        /// </summary>
        internal static ReadMultipleValues Create(Queue<MultiReadElement> elements, IConnection connection, FinishedDelegate finished)
        {
            // The first element is taken without a size check, so a request is made even when its
            // value alone exceeds the reply limit; an empty queue makes Dequeue throw.
            var taken = new List<MultiReadElement> { elements.Dequeue() };
            int requestBytes = RequestHeaderByteCount + HandleByteCount;
            int replyBytes = ReplyHeaderByteCount + ReplyArgumentsHeaderByteCount + ElementResultByteCount + taken[0].ValueByteCount;
            // Capped at ushort.MaxValue because the count is written as 16 bits.
            while (elements.Count > 0 && taken.Count < ushort.MaxValue)
            {
                var next = elements.Peek();
                // With a request limit of 15, the 3 header bytes and the first 4-byte handle make
                // 7. A second handle gives 11 and a third 15, while a fourth would reach 19 and
                // stops the loop, unless the reply limit stops it first.
                if (requestBytes + HandleByteCount > connection.RequestByteCountLimit ||
                    replyBytes + ElementResultByteCount + next.ValueByteCount > connection.ReplyByteCountLimit)
                {
                    break;
                }
                requestBytes += HandleByteCount;
                replyBytes += ElementResultByteCount + next.ValueByteCount;
                taken.Add(elements.Dequeue());
            }
            return new ReadMultipleValues(taken, finished);
        }

        internal IList<MultiReadElement> Elements => _elements.AsReadOnly();

        /// <summary>Delivers each element's value; after a failed request every element reads as failed.</summary>
        public void SignalFinished()
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                // A reply with fewer entries than elements leaves the remaining elements failed,
                // and a failed element gets null bytes.
                bool succeeded = DidSucceed && i < _elementReplies.Count && _elementReplies[i].Key == ResultCodes.Success;
                _elements[i].ReadFinished(succeeded, succeeded ? _elementReplies[i].Value : null);
            }
        }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteUInt16((ushort)_elements.Count);
            foreach (var element in _elements)
            {
                dataStream.WriteUInt32(element.Handle);
            }
        }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            int count = dataStream.ReadUInt16();
            // Entries beyond the known elements are not read, because no element gives their value
            // size.
            for (int i = 0; i < count && i < _elements.Count; i++)
            {
                var result = (ResultCodes)dataStream.ReadUInt8();
                // A failed entry carries no value bytes, so the stream goes straight on to the
                // next result code.
                var value = result == ResultCodes.Success ? dataStream.ReadBytes(_elements[i].ValueByteCount) : null;
                _elementReplies.Add(new KeyValuePair<ResultCodes, byte[]>(result, value));
            }
        }

        public override string ToString()
        {
            return base.ToString() + " (" + string.Join(", ", _elements.Select(e => e.Handle)) + ")";
        }
    }
}
