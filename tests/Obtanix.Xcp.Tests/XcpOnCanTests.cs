/*
 * Identifies, reads and writes over a loopback CAN bus: the slave's memory is preset, the session
 * must report the SID's identifier, and a 12-element array write must land as 24 bytes at Curve
 * and read back as the same values.
 */
using System;
using System.Linq;
using Obtanix.Sid;
using Xunit;

namespace Obtanix.Xcp.Tests
{
    public class XcpOnCanTests : IDisposable
    {
        private readonly Device _device = new Device();

        public void Dispose()
        {
            _device.Dispose();
        }

        [Fact]
        public void IdentifiesReadsAndWritesOverCan()
        {
            // Preset before connecting, so the first read returns 321.
            _device.Slave.Write(Device.Speed, BitConverter.GetBytes((short)321));
            _device.ConnectOverCan();
            Assert.True(_device.Await("Connected"));
            Assert.Equal("MyApp_1.0", _device.Session.ApplicationId.Identifier);

            Assert.Equal("321", _device.Read(_device.Parameter("Cal.Speed")).AsString());

            // Eight-byte frames: the 24 bytes go out in a DOWNLOAD and three DOWNLOAD_NEXTs.
            var curve = _device.ArrayParameter("Cal.Curve");
            // Values 100, 200 and so on up to 1200, two bytes each.
            var values = Enumerable.Range(1, 12).Select(i => new TextValue((i * 100).ToString())).ToArray();
            Assert.True(_device.Call<bool>(done => curve.WriteValues(0, values, ok => done(ok), null)));
            Assert.Equal(Enumerable.Range(1, 12).SelectMany(i => BitConverter.GetBytes((short)(i * 100))).ToArray(), _device.Slave.Read(Device.Curve, 24));
            // An array's text value is its elements joined by single spaces.
            Assert.Equal(string.Join(" ", values.Select(v => v.AsString())), _device.Read(curve).AsString());
        }
    }
}
