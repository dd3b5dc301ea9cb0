/*
 * Tests the middleware layer beneath the gateway client: endpoints and their threads, compressors
 * and BMS framing, rational, date and text field types, generic messages, the message validator, a
 * throttler, a bit set and a deque. Most tests build data with MessageBuilder or an encoder and
 * read it back with MessageValidator or the matching decoder, so each checks a round trip rather
 * than a fixed byte layout. Endpoint tests go through the RalmeLio singleton. The socket test
 * starts an echo server on a background thread and runs SocketTest.dll against it as a child
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BriroVio.Middleware;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Compressors;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.GenericMessage;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.Protocols;
using BriroVio.Middleware.System;
using Xunit;
using DateTime = BriroVio.Middleware.FieldTypes.DateTime;

namespace BriroVio.Tests
{
    public class MiddlewareTests
    {
        /// <summary>
        /// Answers each request by setting the response attribute on its request id and posting the
        /// same message back to the sender's endpoint, so the type and body return unchanged.
        /// </summary>
        private class Echo : ComponentAdapter
        {
            public override StatusCode OnRequest(HeapMessage message)
            {
                message.RequestId.Attributes |= RequestId.AttributeResponse;
                RalmeLio.Instance.GetEndPoint(message.RequestId.EndPointAddress).PostMessage(message);
                return StatusCode.StatusCodeSuccess;
            }
        }

        /// <summary>
        /// Signals Started, sleeps one second, then sets Ended, so a test can check whether
        /// shutdown waits for the message being handled.
        /// </summary>
        private class Slow : ComponentAdapter
        {
            public readonly ManualResetEvent Started = new ManualResetEvent(false);
            public volatile bool Ended;

            public override StatusCode OnMessage(HeapMessage message)
            {
                Started.Set();
                Thread.Sleep(1000);
                Ended = true;
                return StatusCode.StatusCodeSuccess;
            }
        }

        [Fact]
        public void EndPointAnswersSyncRequest()
        {
            ManagedEndPoint server = RalmeLio.Instance.CreateManagedEndPoint(new Echo(), true, 77);
            SyncRequestId syncRequestId = new SyncRequestId();
            // SyncRequestId supplies the request id, and its GetResponse blocks up to 5000 ms for
            // the echoed reply.
            server.EndPoint.PostMessage(new HeapMessage(new byte[] { 1, 2, 3 }, 3, syncRequestId.RequestId, 5, false));
            HeapMessage response = syncRequestId.GetResponse(5000);
            Assert.Equal(5, response.MessageType);
            Assert.Equal(new byte[] { 1, 2, 3 }, response.Message);
            server.Terminate();

            TalraLin application = new TalraLin(new Settings());
            Slow slow = new Slow();
            // The endpoint is created under the application's id, so PostDiesToThreads and
            // WaitForThreadsToExit cover it; Ended being true shows that the wait outlasted the
            // one-second handler.
            RalmeLio.Instance.CreateManagedEndPoint(slow, true, application.ApplicationId).EndPoint.PostMessage(new HeapMessage());
            Assert.True(slow.Started.WaitOne(5000));
            application.PostDiesToThreads();
            application.WaitForThreadsToExit();
            Assert.True(slow.Ended);
        }

        [Theory]
        [InlineData(CompressionType.CompressionTypeNull)]
        [InlineData(CompressionType.CompressionTypeRdc)]
        public void CompressorsRoundTrip(CompressionType type)
        {
            // Forty repeats of a short phrase make an input that a real compressor must shrink.
            byte[] source = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("price 100.25 volume 300 ", 40)));
            ICompressor compressor = CompressorFactory.Instance.Create(type);
            // The output buffer is twice the source, so output that is no smaller than the input
            // still fits.
            byte[] compressed = new byte[source.Length * 2];
            int compressedLength = 0;
            Assert.Equal(StatusCode.StatusCodeSuccess, compressor.Compress(compressed, 0, compressed.Length, source, 0, source.Length, ref compressedLength));
            // The null compressor is not expected to shrink anything, so the size check applies
            // only to the others.
            if (type != CompressionType.CompressionTypeNull)
            {
                Assert.True(compressedLength < source.Length);
            }
            byte[] result = new byte[source.Length];
            int resultLength = 0;
            Assert.Equal(StatusCode.StatusCodeSuccess, compressor.Decompress(result, 0, result.Length, compressed, 0, compressedLength, ref resultLength));
            // Only the first resultLength bytes count; the rest of the buffer is left out of the
            // comparison.
            Assert.Equal(source, result[..resultLength]);
        }

        private class ProtocolCallback : IProtocolCallback
        {
            /// <summary>
            /// BMSProtocol only needs a callback, and this one ignores NoDelay.
            /// </summary>
            public int NoDelay { set { } }
        }

        [Fact]
        public void BmsLinkCompressedWithZlib()
        {
            BMSProtocol sender = new BMSProtocol(new ProtocolCallback());
            // The two protocols mirror each other: the sender compresses outgoing data with Zlib
            // and the receiver inflates incoming data.
            sender.Initialize(new ProtocolParams { OutgoingCompression = "Zlib", IncomingCompression = "" });
            BMSProtocol receiver = new BMSProtocol(new ProtocolCallback());
            receiver.Initialize(new ProtocolParams { OutgoingCompression = "", IncomingCompression = "Zlib" });
            byte[] body = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("SYM1 last 100.25 bid 100.00 ", 30)));
            HeapMessage message = new HeapMessage(body, body.Length, new RequestId(7), 8448, false);
            List<byte[]> buffers = new List<byte[]>();
            sender.ConstructTxBuffers(message, buffers);

            // The compressed frame is the single buffer whose first byte has both top bits set,
            // and bits 4 and 5 of that byte must hold the Zlib compression type.
            byte[] frame = buffers.Single(b => b[0] >> 6 == 3);
            Assert.Equal((int)CompressionType.CompressionTypeZlib, (frame[0] >> 4) & 3);
            MemoryStream layer = new MemoryStream();
            // Skips the frame's two leading bytes and inflates the rest. The inflated layer must
            // end with the body and be longer than the frame, so compression really shrank it.
            new ZLibStream(new MemoryStream(frame, 2, frame.Length - 2), CompressionMode.Decompress).CopyTo(layer);
            Assert.EndsWith(Encoding.ASCII.GetString(body), Encoding.ASCII.GetString(layer.ToArray()));
            Assert.True(frame.Length < layer.Length);

            // Every buffer is fed in order, so the receiver can rebuild exactly one message with
            // type 8448 and the original body.
            foreach (byte[] buffer in buffers)
            {
                receiver.OnRxBuffer(buffer, buffer.Length);
            }
            List<HeapMessage> received = new List<HeapMessage>();
            receiver.GetProcessedMessages(received);
            Assert.Equal(8448, received.Single().MessageType);
            Assert.Equal(body, received[0].Message[..received[0].Length]);
        }

        [Fact]
        public void ZlibCompressorErrors()
        {
            ICompressor zlib = CompressorFactory.Instance.Create(CompressionType.CompressionTypeZlib);
            byte[] source = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("abc", 100)));
            byte[] compressed = new byte[400];
            int compressedLength = 0;
            zlib.Compress(compressed, 0, compressed.Length, source, 0, source.Length, ref compressedLength);
            byte[] result = new byte[400];
            int resultLength = 0;
            // The 300 decoded bytes do not fit a 100-byte limit, which gives BufferOverflow.
            Assert.Equal(StatusCode.StatusCodeBufferOverflow, zlib.Decompress(result, 0, 100, compressed, 0, compressedLength, ref resultLength));
            // Dropping the last three bytes gives InvalidFormat, as does flipping bytes 3 and 4;
            // compressing into 4 bytes gives BufferOverflow.
            Assert.Equal(StatusCode.StatusCodeInvalidFormat, zlib.Decompress(result, 0, result.Length, compressed, 0, compressedLength - 3, ref resultLength));
            compressed[3] ^= 0xff;
            compressed[4] ^= 0xff;
            Assert.Equal(StatusCode.StatusCodeInvalidFormat, zlib.Decompress(result, 0, result.Length, compressed, 0, compressedLength, ref resultLength));
            Assert.Equal(StatusCode.StatusCodeBufferOverflow, zlib.Compress(compressed, 0, 4, source, 0, source.Length, ref compressedLength));
        }

        [Fact]
        public void RationalArithmeticAndText()
        {
            Rational price = new Rational(10025, Denominator.Denominator2DP);
            price.Add(new Rational(75, Denominator.Denominator2DP));
            // 100.25 + 0.75 equals the whole Rational 101, so equality is by value across
            // denominators.
            Assert.Equal(new Rational(101), price);
            // 3 halves is 1.5, and 101 × 1.5 = 151.5; then 151.5 − 1.5 = 150 and 150 ÷ 3 = 50.
            price.Multiply(new Rational(3, Denominator.DenominatorHalf));
            Assert.Equal(151.5, price.Double, 6);
            price.Subtract(new Rational(3, Denominator.DenominatorHalf));
            price.Divide(new Rational(3));
            Assert.Equal(new Rational(50), price);
            // 9200000000000000000 ten-thousandths is 920000000000000, and 500000000000000
            // hundredths is 5000000000000, so the sum is 925000000000000.
            Rational large = new Rational(9200000000000000000, Denominator.Denominator4DP);
            large.Add(new Rational(500000000000000, Denominator.Denominator2DP), false);
            Assert.Equal(new Rational(925000000000000), large);
            Rational parsed = new Rational();
            parsed.FromString("-12.5");
            Assert.Equal(-12.5, parsed.Double, 6);
            Assert.Equal("-12.5", parsed.ToString());
            TRational trational = new TRational();
            trational.FromString("100.25");
            Assert.Equal(Tick.TickUndefined, trational.Tick);
            // Plain "100.25" leaves the tick undefined, while the longer string round-trips
            // through ToString exactly as given.
            trational.FromString("100.25<=+->");
            Assert.Equal("100.25<=+->", trational.ToString());
        }

        [Fact]
        public void RationalErrors()
        {
            Assert.Throws<MiddlewareException>(() => new Rational().FromString("12.x5"));
            // A stray letter among the digits throws, and so does dividing 1 by 7, although 150 ÷
            // 3 succeeded above.
            Assert.Throws<MiddlewareException>(() => new Rational(1).Divide(new Rational(7)));
        }

        [Fact]
        public void DateTimeArithmetic()
        {
            DateTime dateTime = new DateTime(2024, 2, 28, 23, 30, 0);
            // One hour past 23:30 rolls into the leap day at 00:30. The next day, 45 minutes, 30
            // seconds and 250 ms give 01:15:30.250 on the first of March, and removing the small
            // parts and two hours lands at 22:30 on the leap day.
            dateTime.Add(new Hours(1));
            Assert.Equal(new DateTime(2024, 2, 29, 0, 30, 0), dateTime);
            dateTime.Add(new Days(1));
            dateTime.Add(new Minutes(45));
            dateTime.Add(new Seconds(30));
            dateTime.Add(new Milliseconds(250));
            Assert.Equal(new DateTime(2024, 3, 1, 1, 15, 30, 250), dateTime);
            dateTime.Subtract(new Milliseconds(250));
            dateTime.Subtract(new Seconds(30));
            dateTime.Subtract(new Minutes(45));
            dateTime.Subtract(new Hours(2));
            Assert.Equal(new DateTime(2024, 2, 29, 22, 30, 0), dateTime);
            Date date = new Date(2023, 12, 31);
            // Sixty days after the year's last day is 31 days of January plus 29 of February,
            // landing on the leap day. Because that span holds the leap day, 365 days back lands
            // on the first of March.
            date.Add(new Days(60));
            Assert.Equal(new Date(2024, 2, 29), date);
            date.Subtract(new Days(365));
            Assert.Equal(new Date(2023, 3, 1), date);
        }

        [Fact]
        public void TextArrayRoundTrip()
        {
            TextArray text = new TextArray();
            byte[] bytes = Encoding.UTF8.GetBytes("BRIRO VIO");
            text.Set(bytes, 0, bytes.Length);
            MessageBuilder messageBuilder = new MessageBuilder();
            // Writes a length followed by the bytes; the copy reads both back and equals the
            // original by content.
            text.SerializeLengthAndBody(messageBuilder);
            TextArray copy = new TextArray();
            copy.DeserializeLengthAndBody(new MessageValidator(messageBuilder.Message, messageBuilder.Length));
            Assert.Equal(text, copy);
            Assert.Equal("BRIRO VIO", copy.ToString());
        }

        [Fact]
        public void BitSetAndDeque()
        {
            BitSet bits = new BitSet();
            bits.Set(3);
            bits.Set(70);
            BitSet other = (BitSet)bits.Clone();
            // The clone is independent, so flipping bits 0 to 4 clears bit 3 and sets bit 4 only
            // in the copy. And with the original then keeps 70 and drops 4, and Or brings back 3.
            other.Flip(0, 5);
            Assert.False(other.Get(3));
            Assert.True(other.Get(4));
            other.And(bits);
            Assert.True(other.Get(70));
            Assert.False(other.Get(4));
            other.Or(bits);
            Assert.True(other.Get(3));
            bits.Clear(70);
            Assert.False(bits.Get(70));

            Deque<string> deque = new Deque<string>();
            deque.AddLast("b");
            deque.AddFirst("a");
            // The deque holds a, b, c, so index 1 is b; after RemoveFirst it holds b, c and index
            // 1 is c.
            deque.AddLast("c");
            Assert.Equal("b", deque[1]);
            deque.RemoveFirst();
            Assert.Equal("c", deque[1]);
        }

        [Fact]
        public void ThrottlerHoldsBackAfterQuota()
        {
            CompartmentalizedMessageRateThrottler throttler = new CompartmentalizedMessageRateThrottler(100, 100);
            Assert.Equal(0, throttler.InactivityPeriod);
            for (int i = 0; i < 10; i++)
            {
                throttler.Complete();
            }
            long inactivity = throttler.InactivityPeriod;
            // A fresh throttler has no inactivity period; after ten completions its period,
            // converted, falls between 1 and 100 ms. The arguments 100 and 30 are rejected at
            // construction.
            Assert.InRange(throttler.ConvertPeriodToMilliseconds(inactivity), 1, 100);
            Assert.Throws<MiddlewareException>(() => new CompartmentalizedMessageRateThrottler(100, 30));
        }

        [Fact]
        public void GenericMessageWithSequences()
        {
            // Each field pairs a byte id with a type, and the dictionary given to Deserialize maps
            // wire ids back to fields.
            Field<uint> id = new Field<uint>(1, FieldType.UInt32, FieldTraits.MandatoryTraits);
            Field<string> name = new Field<string>(2, FieldType.String, FieldTraits.MandatoryTraits);
            Field<IList<ushort>> list = new Field<IList<ushort>>(3, new SequenceContentTypeHelper<ushort>(FieldType.UInt16), FieldTraits.MandatoryTraits);
            Field<IDictionary<string, uint>> map = new Field<IDictionary<string, uint>>(4,
                new AssociatedSequenceContentTypeHelper<string, uint>(FieldType.String, new Field<uint>(0, FieldType.UInt32, FieldTraits.MandatoryTraits).ContentTypeHelper), FieldTraits.MandatoryTraits);
            Field<bool> flag = new Field<bool>(5, FieldType.Boolean, FieldTraits.OptionalTraits);
            MessageBuilder messageBuilder = new MessageBuilder();
            // The values sit at edges: 4000000000 exceeds int, 65535 is the ushort maximum, and
            // 70000 exceeds ushort.
            MessageReference.Serialize(messageBuilder, new Reference<uint>(id, 4000000000), new Reference<string>(name, "feed"),
                new Reference<IList<ushort>>(list, new List<ushort> { 1, 65535 }),
                new Reference<IDictionary<string, uint>>(map, new Dictionary<string, uint> { { "a", 1 }, { "b", 70000 } }),
                new Reference<bool>(flag, true));

            MessageStorage storage = new MessageStorage();
            storage.Deserialize(new MessageValidator(messageBuilder.Message, messageBuilder.Length),
                new Dictionary<byte, IGenericField> { { 1, id }, { 2, name }, { 3, list }, { 4, map }, { 5, flag } });
            Assert.Equal(4000000000, storage.Get(id));
            Assert.Equal("feed", storage.Get(name));
            Assert.Equal(new ushort[] { 1, 65535 }, storage.Get(list));
            Assert.Equal(70000u, storage.Get(map)["b"]);
            Assert.True(storage.Get(flag));
        }

        [Fact]
        public void ValidatorErrors()
        {
            MessageBuilder messageBuilder = new MessageBuilder();
            messageBuilder.AppendUShort(513, Endian.EndianBig);
            MessageValidator validator = new MessageValidator(messageBuilder.Message, messageBuilder.Length);
            // 513 is written as two big-endian bytes and read back. Reading an int next throws
            // because too few bytes remain, a fresh validator with a 0 to 100 range rejects 513,
            // and ASCII "1F" reads as 0x1F.
            Assert.Equal(513, validator.ValidateUnsignedBinaryIntegralShort(Endian.EndianBig));
            Assert.Throws<MiddlewareException>(() => validator.ValidateUnsignedBinaryIntegralInt(Endian.EndianBig));
            validator = new MessageValidator(messageBuilder.Message, messageBuilder.Length);
            Assert.Throws<MiddlewareException>(() => validator.ValidateUnsignedBinaryIntegralShort(0, 100, Endian.EndianBig));
            Assert.Equal(0x1F, new MessageValidator(Encoding.ASCII.GetBytes("1F"), 2).ValidateAsciiHexadecimalByte(Endian.EndianBig, null));
        }

        [Fact]
        public void SocketTestEchoes()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread echo = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[4096];
                    int read;
                    try
                    {
                        // The echo ends when the client closes and Read returns 0; an IOException,
                        // such as when the child process is killed, is swallowed.
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, read);
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            });
            // A background thread, so a stuck echo cannot keep the test process alive.
            echo.IsBackground = true;
            echo.Start();
            // The path climbs from the test output folder to the SocketTest project's build
            // output; the child process gets the host and port as arguments.
            string dll = Path.Combine(AppContext.BaseDirectory, "../../../../../BriroVio.Middleware/SocketTest/bin/Debug/net10.0/SocketTest.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + dll + "\" 127.0.0.1 " + port) { RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                char[] output = new char[2048];
                int length = 0;
                // Reads up to 2048 characters or until the output ends, then kills the process.
                // The text must start with the connect line and contain test0test0 after talking
                // to the echo thread.
                while (length < output.Length)
                {
                    int read = process.StandardOutput.Read(output, length, output.Length - length);
                    if (read <= 0) break;
                    length += read;
                }
                process.Kill();
                string text = new string(output, 0, length);
                Assert.StartsWith("Nio client on connect", text);
                Assert.Contains("test0test0", text);
            }
            listener.Stop();
        }
    }
}
