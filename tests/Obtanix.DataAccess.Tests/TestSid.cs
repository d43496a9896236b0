/*
 * Builds a fresh NullSidDocument for the test device on each call, so a test can add descriptors
 * without affecting others. It holds three 32-bit settings, a four-element curve, a lookup table,
 * a logic manager and an event list. The address constants are public so tests can inspect and
 * seed device memory directly through TestDevice.Store and Load.
 */
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Tests
{
    /// <summary>The interface description of the test device, with one parameter of each kind.</summary>
    static class TestSid
    {
        /// <summary>
        /// Each address is its own key in TestDevice.Memory, so values never overlap whatever the
        /// spacing. The 4-byte steps match the 32-bit settings.
        /// </summary>
        public const uint SpeedAddress = 0x100;
        public const uint LimitAddress = 0x104;
        public const uint SecretAddress = 0x108;
        public const uint CurveAddress = 0x200;
        public const uint MapXAddress = 0x300;
        public const uint MapYAddress = 0x310;
        public const uint LogicAddress = 0x400;

        public static readonly IntegerDescriptor Int32 = new IntegerDescriptor(32, true);
        public static readonly IntegerDescriptor Int16 = new IntegerDescriptor(16, true);
        public static readonly EnumerationDescriptor Inputs = new EnumerationDescriptor("Inputs", new[]
        {
            new EnumerationDescriptor.EnumerationElement("Start", 1),
            new EnumerationDescriptor.EnumerationElement("Stop", 2),
            new EnumerationDescriptor.EnumerationElement("Alarm", 3)
        });

        /// <summary>
        /// The address is passed both as the XCP address, which the test caches read, and as a
        /// separate constructor argument. Every descriptor built here is ReadWrite and marked as a
        /// setting.
        /// </summary>
        public static ParameterDescriptor Basic(string name, uint address, IDataTypeDescriptor type, int readLevel = 0)
        {
            return new ParameterDescriptor(new ParameterName(name), new CommunicationProperties(null, address, null), address,
                AccessType.ReadWrite, false, type) { ReadSecurityLevel = readLevel, IsSetting = true };
        }

        public static NullSidDocument Create()
        {
            var sid = new NullSidDocument(new ApplicationIdentifier("TestApp_1.0", ".sid"));
            foreach (var descriptor in new[]
            {
                Basic("Speed", SpeedAddress, Int32),
                Basic("Limit", LimitAddress, Int32),
                Basic("Secret", SecretAddress, Int32, readLevel: 5)
            })
            {
                sid.ParameterDescriptors.Add(descriptor.Name, descriptor);
            }
            // Registered among array descriptors, so the document builds it through
            // TestArrayCache.
            var curve = Basic("Curve", CurveAddress, new ArrayDescriptor(Int16, 4));
            sid.ArrayDescriptors.Add(curve.Name, curve);

            // The table values sit at 0x310 and its single axis at 0x300, both three 16-bit
            // elements.
            var map = new LookupTableDescriptor(Basic("Map", MapYAddress, new ArrayDescriptor(Int16, 3)),
                new[] { Basic("MapAxis", MapXAddress, new ArrayDescriptor(Int16, 3)) }, new ParameterName[0]);
            sid.LookupTableDescriptors.Add(map.Name, map);

            // Three inputs, each chosen from the Start, Stop and Alarm enumeration. Reads and
            // writes go to LogicAddress.
            var logic = new LogicManagerDescriptor(new ParameterName("Logic1"), new CommunicationProperties(null, LogicAddress, null),
                new[] { Inputs, Inputs, Inputs }, "Delay on", "Delay off", "ms", null);
            sid.LogicManagerDescriptors.Add(logic.Name, logic);

            // Each device event is matched against these three attributes. Event 7 is described as
            // "Overspeed", and the two commands carry the values 1 and 2.
            var alarms = new EventStatusDescriptor(new ParameterName("Alarms"),
                new List<EventStatusDescriptor.AttributeDescriptor>
                {
                    new EventStatusDescriptor.AttributeDescriptor("Id", false, Int32, "Event number"),
                    new EventStatusDescriptor.AttributeDescriptor("Count", false, Int32, "Occurrences"),
                    new EventStatusDescriptor.AttributeDescriptor("Text", true, new StringDescriptor(System.Text.Encoding.ASCII, 32), "Description")
                },
                new List<EventStatusDescriptor.EventDescriptor>
                {
                    new EventStatusDescriptor.EventDescriptor(7, new List<TextValue> { new TextValue("Overspeed") }, "Overspeed")
                },
                new List<EventStatusDescriptor.CommandDescriptor>
                {
                    new EventStatusDescriptor.CommandDescriptor("Acknowledge", false, new TextValue("1"), Int32),
                    new EventStatusDescriptor.CommandDescriptor("ClearAll", true, new TextValue("2"), Int32)
                });
            sid.EventStatusDescriptors.Add(alarms.Name, alarms);
            return sid;
        }
    }
}
