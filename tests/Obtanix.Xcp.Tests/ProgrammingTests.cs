/*
 * Programs firmware through a session connected without a SID. The slave protects its programming
 * resource, so StartProgramming fails until the seed-and-key login succeeds. After the login, the
 * image is written to flash with WriteArray and the session is reset, after which the slave
 * identifies itself by the name at the start of the image.
 */
using System;
using System.Linq;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Operation;
using Xunit;

namespace Obtanix.Xcp.Tests
{
    /// <summary>
    /// Programming runs through a session connected without interface description, the
    /// programming login of ProgrammingSecurityLoginOperationFactory and the operations that a
    /// firmware loader drives (the loader itself is not part of 005).
    /// </summary>
    public class ProgrammingTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test and calls Dispose after it, so every
        /// test gets its own slave and loop-side session.
        /// </summary>
        private readonly Device _device = new Device();

        public void Dispose()
        {
            _device.Dispose();
        }

        [Fact]
        public void ProgramsFirmwareAfterTheProgrammingLogin()
        {
            // Protection is set before connecting, so the session starts locked.
            _device.Slave.ProtectedResources = XcpSlave.XcpSlave.Pgm;
            _device.Connect(interfaceDescriptionRequired: false);
            Assert.True(_device.Await("Connected"));
            var connection = ((Session)_device.Session).Connection;
            uint flash = _device.Slave.BaseAddress;

            // Locked: the device refuses to start programming.
            Assert.False(_device.Call<bool>(done => connection.Execute(new StartProgramming(flash, op => done(op.DidSucceed)))));

            var loginFactory = new ProgrammingSecurityLoginOperationFactory(_device.Session) { SecurityDllPath = Device.SeedKeyLibraryPath };
            Assert.False(loginFactory.RequiresPassword);
            // Login reports success with null and failure with a message, so Null means the login
            // worked.
            Assert.Null(_device.Call<string>(done => loginFactory.SecurityLoginOperation.Login(() => done(null), done)));

            Assert.True(_device.Call<bool>(done => connection.Execute(new StartProgramming(flash, op => done(op.DidSucceed)))));
            // A NUL-terminated name followed by 290 bytes counting 0 to 255 and then wrapping to 0
            // to 33: 300 bytes in all.
            var firmware = Encoding.ASCII.GetBytes("MyApp_2.0\0").Concat(Enumerable.Range(0, 290).Select(i => (byte)i)).ToArray();
            var values = firmware.Select(b => new TextValue(b.ToString())).ToArray();
            // Each byte goes in as its decimal text and is written as an unsigned 8-bit integer,
            // one array element per byte.
            Assert.True(_device.Call<bool>(done => connection.Execute(new WriteArray(flash, connection.IsLittleEndian, connection.MaximumBlockSize,
                connection.MinimumBlockSeperationTime, 0, values, new IntegerDescriptor(8, false), op => done(op.DidSucceed)))));
            Assert.Equal(firmware, _device.Slave.Read(flash, firmware.Length));

            Assert.Equal(SessionRequestResult.Succeeded, _device.Call<SessionRequestResult>(done => _device.Session.Reset(done)));
            // After the reset, the identification is the image's name up to the NUL.
            Assert.Equal("MyApp_2.0", _device.Slave.Identification);
        }
    }
}
