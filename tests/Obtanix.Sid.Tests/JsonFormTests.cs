/*
 * Round-trips two parameter descriptors through Json.NET with the serializer settings shown. It
 * checks that names, communication properties, enumerations, range limits, expressions and array
 * initial values survive.
 */
using Newtonsoft.Json;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.Sid.Tests
{
    public class JsonFormTests
    {
        /// <summary>
        /// With the settings the ToolKit's options files are written with (type names where a
        /// field holds an interface, shared objects written once).
        /// </summary>
        [Fact]
        public void DescriptorsComeBackWholeFromJson()
        {
            var modes = new EnumerationDescriptor("ctrl..c.Modes", new[]
            {
                new EnumerationDescriptor.EnumerationElement("Off", 0), new EnumerationDescriptor.EnumerationElement("On", 1)
            }, "Other");
            // The name's first segment itself contains a dot, so the check on AsArray shows
            // segments are kept as given rather than re-split. The maximum refers to another
            // parameter by name instead of a constant.
            var mode = new ParameterDescriptor(new ParameterName(new[] { "ctrl.c", "Mode" }), new CommunicationProperties(null, 0x40, 0x200001), 0x40,
                AccessType.ReadOnly, false, new EnumeratedIntegerDescriptor(8, modes, false),
                new RangeLimitDescriptor(false, new TextValue("0")), new RangeLimitDescriptor(true, null, new ParameterName("ctrl..c.Max")))
            {
                ExpressionDescriptor = new ExpressionDescriptor(new ParameterName("Raw"), 0.5, 1)
            };
            var curve = new ParameterDescriptor("Curve", null, 0x80, AccessType.ReadWrite, false, new ArrayDescriptor(new IntegerDescriptor(16, true), 3),
                initialValue: new TextValue(new[] { "1", "2", "3" }));
            // TypeNameHandling.Auto writes a $type only where the runtime type differs from the
            // declared one, such as a data type held in an interface-typed member.
            // PreserveReferencesHandling.Objects writes repeated objects once with $id and refers
            // to them by $ref.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, PreserveReferencesHandling = PreserveReferencesHandling.Objects };

            var read = JsonConvert.DeserializeObject<ParameterDescriptor[]>(JsonConvert.SerializeObject(new[] { mode, curve }, settings), settings);

            Assert.Equal(new[] { "ctrl.c", "Mode" }, read[0].Name.AsArray);
            Assert.Equal(AccessType.ReadOnly, read[0].Access);
            Assert.Equal(0x200001u, read[0].CommunicationProperties.CANopenMultiplexor);
            var enumeration = ((EnumeratedIntegerDescriptor)read[0].DataTypeDescriptor).Enumeration;
            Assert.Equal(modes, enumeration);
            // 5 is not an element value, so the enumeration falls back to its "Other" name. This
            // shows the fallback name survives serialization.
            Assert.Equal("Other", enumeration.GetName(5));
            Assert.Equal(mode.Minimum, read[0].Minimum);
            Assert.Equal(mode.Maximum, read[0].Maximum);
            // The computed base name comes from the expression descriptor's parameter, Raw, with
            // multiplier 0.5.
            Assert.Equal("Raw", read[0].ComputedBaseParameterName.DisplayName);
            Assert.Equal(0.5, read[0].ExpressionDescriptor.Multiplier);
            Assert.Equal(curve.InitialValue, read[1].InitialValue);
            Assert.Equal(3, ((ArrayDescriptor)read[1].DataTypeDescriptor).Size);
        }
    }
}
