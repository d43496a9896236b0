/*
 * Checks settings that exist without a device. A bit field reads and writes its bits inside a base
 * setting held only in memory. A computed parameter maps its base device value through an
 * expression both ways. ParameterWriter copies a list of settings to a connected test device. Each
 * test installs its own pump context as the singleton synchronization context, so test-session
 * requests only run when the test calls Pump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Xunit;

namespace Obtanix.DataAccess.Tests
{
    /// <summary>Settings held without a device, and their transfer to a device document.</summary>
    public class SettingParametersTests : IDisposable
    {
        /// <summary>
        /// Receives every request the test session posts. Those requests stay queued until Pump is
        /// called, which makes each device round trip explicit in the tests.
        /// </summary>
        private readonly PumpContext _context = new PumpContext();

        public SettingParametersTests()
        {
            // Must be set before any session request is posted, because TestSession.Request reads
            // the singleton context at call time.
            SynchronizationContextProvider.Singleton.Context = _context;
        }

        public void Dispose()
        {
            // Cleared so the next test class cannot post into this instance's context.
            SynchronizationContextProvider.Singleton.Context = null;
        }

        [Fact]
        public void BitFieldWritesOnlyItsBitsOfTheBase()
        {
            var flags = TestSid.Basic("Flags", 0x500, new IntegerDescriptor(16, false));
            // Session is null here, so the value lives only in the parameter. 240 is binary 1111
            // 0000.
            var baseParameter = (BasicParameter)ParameterBuilder.CreateSettingParameter(flags, null, new TextValue("240"));
            // With offset 2 and width 4, the field reads (240 >> 2) & 15 = 60 & 15 = 12.
            var bits = TestSid.Basic("Flags.Mode", 0x500, new BitFieldIntegerDescriptor(2, 4));
            // Links the field to its base by name; without this the builder has no base to read
            // from.
            bits.BitFieldBaseParameterName = flags.Name;
            var mode = ParameterBuilder.CreateBitFieldParameter(bits, baseParameter);

            Assert.Equal("12", mode.TextValue.ToString());
            bool? written = null;
            mode.WriteValue(new TextValue("5"), ok => written = ok, null);
            Assert.True(written);
            // Bits 2 to 5 are cleared and 5 is put in their place: 240 & ~60 = 192, and 192 | (5
            // << 2) = 212.
            Assert.Equal("212", baseParameter.TextValue.ToString());

            // 16 needs a fifth bit, so the write is refused and the base keeps 212.
            mode.WriteValue(new TextValue("16"), ok => written = ok, null);
            Assert.False(written);
            Assert.Equal("212", baseParameter.TextValue.ToString());

            baseParameter.WriteValue(new TextValue("not a number"), ok => written = ok, null);
            Assert.False(written);
        }

        [Fact]
        public void ComputedParameterReadsAndWritesItsBaseThroughTheExpression()
        {
            var device = new TestDevice();
            var sid = TestSid.Create();
            var rpm = TestSid.Basic("SpeedRpm", 0x600, new FloatDescriptor(FloatDescriptor.PrecisionEnum.Double));
            // Device 100 gives 100 * 10 + 5 = 1005. Writing 2005 stores (2005 - 5) / 10 = 200 back
            // to Speed.
            rpm.ExpressionDescriptor = new ExpressionDescriptor(new ParameterName("Speed"), 10, 5);
            sid.ParameterDescriptors.Add(rpm.Name, rpm);
            var session = new TestSession(device, sid);
            session.Connect();
            var document = new ParameterDocument(null, session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
            // Stored after the document is built but before the first pump, so the first read sees
            // 100.
            device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("100"));

            var computed = document.Parameter(rpm.Name);
            Assert.IsType<ComputedParameter>(computed);
            computed.UpdateValue();
            _context.Pump();
            Assert.Equal(1005.0, computed.TextValue.AsDouble());

            bool? written = null;
            computed.WriteValue(new TextValue("2005"), ok => written = ok, null);
            _context.Pump();
            Assert.True(written);
            Assert.Equal("200", device.Load(TestSid.SpeedAddress, TestSid.Int32).ToString());
        }

        [Fact]
        public void ParameterWriterCopiesSettingsToTheDeviceAndStopsAtARefusal()
        {
            var device = new TestDevice();
            var session = new TestSession(device, TestSid.Create());
            session.Connect();
            var document = new ParameterDocument(null, session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
            var sid = session.SidDocument;
            var speed = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Speed")];
            var limit = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Limit")];
            var curve = (ParameterDescriptor)sid.ArrayDescriptors[new ParameterName("Curve")];
            var settings = new List<IParameter>
            {
                ParameterBuilder.CreateSettingParameter(speed, null, new TextValue("900")),
                ParameterBuilder.CreateSettingParameter(curve, null, new TextValue(new[] { "1", "2", "3", "4" })),
                ParameterBuilder.CreateSettingParameter(limit, null, new TextValue("77"))
            };
            // The array cache writes by read-modify-write on device memory. Device.Load throws if
            // the curve address was never stored, so it is seeded here.
            device.Store(TestSid.CurveAddress, curve.DataTypeDescriptor, new TextValue(new[] { "0", "0", "0", "0" }));

            bool finished = false;
            new ParameterWriter(settings, document, () => finished = true, f => Assert.Fail(f));
            _context.Pump();
            Assert.True(finished);
            Assert.Equal("900", device.Load(TestSid.SpeedAddress, TestSid.Int32).ToString());
            Assert.Equal("4", device.Load(TestSid.CurveAddress, curve.DataTypeDescriptor)[3].ToString());
            Assert.Equal("77", device.Load(TestSid.LimitAddress, TestSid.Int32).ToString());

            device.WriteProtected.Add(TestSid.SpeedAddress);
            string failure = null;
            // The order becomes Limit, Curve, Speed, so Limit is written before the
            // write-protected Speed is reached.
            settings.Reverse();
            ((IBasicParameter)settings[0]).WriteValue(new TextValue("78"), null, null);
            new ParameterWriter(settings, document, () => Assert.Fail("finished"), f => failure = f);
            _context.Pump();
            Assert.Contains("Speed", failure);
            // Shows that Limit reached the device even though the Speed write later failed.
            Assert.Equal("78", device.Load(TestSid.LimitAddress, TestSid.Int32).ToString());
        }
    }
}
