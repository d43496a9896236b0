/*
 * Tests five independent utility classes, each in its own test class. The five are: a stream that
 * puts a format header before its payload, a data stream that encodes in a chosen byte order, a
 * priority queue, helper methods on SerializationInfo, and a timer that passes callback exceptions
 * to a handler. None of them shares state with another.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Utility.Tests
{
    public class FormattedStreamTests
    {
        [Fact]
        public void GzipPayloadWrittenBehindTheHeaderReadsBack()
        {
            // The temporary file is deleted in the finally block even when an assertion fails.
            var path = Path.GetTempFileName();
            try
            {
                // As the settings file saves: the header goes to the file, the payload through gzip.
                var file = new FileStream(path, FileMode.Create, FileAccess.Write);
                var gzip = new GZipStream(file, CompressionMode.Compress);
                // The writer gets both the raw file, for the header, and the gzip stream that the
                // payload goes through; the format type and version are read back below.
                var writer = new FormattedStream(file, gzip, FormattedStream.FormatTypes.Settings, 27);
                var payload = Encoding.UTF8.GetBytes("{\"settings\":[1,2,3]}");
                gzip.Write(payload, 0, payload.Length);
                // Only the writer is closed, and the full read that follows shows that closing it
                // completes both the gzip payload and the file.
                writer.Close();

                // The reading constructor takes the header off, so the gzip stream wrapped around
                // it starts exactly at the payload.
                using (var read = new FormattedStream(File.OpenRead(path)))
                using (var unzip = new GZipStream(read, CompressionMode.Decompress))
                using (var text = new StreamReader(unzip))
                {
                    Assert.Equal(FormattedStream.FormatTypes.Settings, read.FormatType);
                    Assert.Equal(27, read.Version);
                    Assert.Equal("{\"settings\":[1,2,3]}", text.ReadToEnd());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StreamWithoutHeaderIsRejected()
        {
            // Text without a header and an input too short to hold one are both rejected in the
            // constructor.
            Assert.Throws<FormatException>(() => new FormattedStream(new MemoryStream(Encoding.ASCII.GetBytes("<xml>not formatted</xml>"))));
            Assert.Throws<FormatException>(() => new FormattedStream(new MemoryStream(new byte[] { 0x4F, 0x58 })));
        }
    }

    public class DataStreamTests
    {
        [Theory]
        [InlineData(true, new byte[] { 0x34, 0x12, 0xFE, 0xFF, 0xFF, 0xFF })]
        [InlineData(false, new byte[] { 0x12, 0x34, 0xFF, 0xFF, 0xFF, 0xFE })]
        public void ValuesAreEncodedInTheChosenByteOrder(bool isLittleEndian, byte[] expected)
        {
            var stream = new MemoryDataStream(isLittleEndian, true);
            stream.WriteUInt16(0x1234);
            stream.WriteInt32(-2);
            Assert.Equal(expected, stream.EncodedData);

            var read = new MemoryDataStream(stream.EncodedData, isLittleEndian);
            Assert.Equal(0x1234, read.ReadUInt16());
            Assert.Equal(-2, read.ReadInt32());
            // All six bytes have been read, so reading one more throws.
            Assert.Throws<EndOfStreamException>(() => read.ReadUInt8());
        }

        [Fact]
        public void StringFieldIsPaddedAndReadToTheTerminator()
        {
            var stream = new MemoryDataStream(true);
            // AB in a 4-byte field is padded with two zero bytes; a string longer than the field
            // throws instead of being cut short.
            stream.WriteString("AB", 4, Encoding.ASCII);
            Assert.Equal(new byte[] { 0x41, 0x42, 0, 0 }, stream.EncodedData);
            Assert.Throws<ArgumentException>(() => stream.WriteString("TOOLONG", 4, Encoding.ASCII));
            // The stream is rewound to read back the field just written; ReadString stops at the
            // first zero byte.
            stream.Position = 0;
            Assert.Equal("AB", stream.ReadString(4, Encoding.ASCII));
        }
    }

    public class PriorityQueueTests
    {
        [Fact]
        public void LowestPriorityLeavesFirstAndEqualPrioritiesKeepTheirOrder()
        {
            // The lowest priority number leaves first, and items with equal priority leave in the
            // order they were added.
            var queue = new PriorityQueue<string>();
            queue.Enqueue("late", 50);
            queue.Enqueue("first", 10);
            queue.Enqueue("second", 10);
            queue.Enqueue("removed", 20);
            // Remove returns true only for the first call; the second finds nothing.
            Assert.True(queue.Remove("removed"));
            Assert.False(queue.Remove("removed"));

            Assert.Equal(3, queue.Count);
            Assert.Equal("first", queue.Dequeue());
            Assert.Equal("second", queue.Dequeue());
            Assert.Equal("late", queue.Dequeue());
            // Dequeue on an empty queue throws rather than returning a default value.
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        }
    }

    public class SerializationInfoExtensionsTests
    {
        [Fact]
        public void MissingOrMistypedValuesAreReportedInsteadOfThrown()
        {
            var info = new SerializationInfo(typeof(object), new FormatterConverter());
            info.AddValue("count", 3);
            info.AddValue("name", "pump");

            Assert.Equal(3, info.Get<int>("count"));
            Assert.True(info.Exists("name"));
            Assert.False(info.Exists("missing"));
            Assert.True(info.CanGetValue("count", typeof(int)));
            // The stored string cannot be converted to DateTime, so CanGetValue reports false
            // instead of throwing.
            Assert.False(info.CanGetValue("name", typeof(DateTime)));
            // TryGet on an absent name returns false and sets the out value to null, while Get
            // throws SerializationException.
            Assert.False(info.TryGet("missing", out string missing));
            Assert.Null(missing);
            Assert.Throws<SerializationException>(() => info.Get<int>("missing"));
        }
    }

    public class TimerTests
    {
        [Fact]
        public void CallbackRunsOnceAndItsExceptionGoesToTheHandler()
        {
            var handled = new ManualResetEventSlim();
            Exception caught = null;
            int calls = 0;
            // Timer resolves to the enclosing namespace's type because the test namespace is
            // nested in it, and that type is looked up before the imported System.Threading.
            using (var timer = new Timer(() => { Interlocked.Increment(ref calls); throw new InvalidOperationException("boom"); },
                ex => { caught = ex; handled.Set(); }, null) { Interval = 20 })
            {
                timer.Start();
                // The 30-second wait only bounds a hung test; the handler normally runs soon after
                // the first 20 ms interval.
                Assert.True(handled.Wait(30000));
                Assert.Equal(1, calls);
                // Disabled before its first callback ran: no further tick runs it.
                Assert.False(timer.Enabled);
                Assert.Equal("boom", caught.Message);
            }
        }
    }
}
