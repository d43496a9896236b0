/*
 * Checks that LegacyFunction1Write assigns its inputs to a legacy function's parameters in the
 * order the SID lists them. The test writes a SID with one function, Assign, to a temporary file
 * and serves it from a Rig. It then compares the device's function log after the write.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Obtanix.Servlink.Parameter;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Xunit;

namespace Obtanix.Servlink.Tests
{
    public class LegacyFunctionInputTests
    {
        [Fact]
        public void WritesTheInputsOfALegacyFunctionInTheOrderOfTheSid()
        {
            string sid = Path.Combine(Path.GetTempPath(), "zones-" + Guid.NewGuid().ToString("N") + ".sid.xml");
            // Handles 769 to 773 belong to the invoke item, the result item and three parameters,
            // listed in the order Gain, Zone, Level.
            File.WriteAllText(sid, @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Zones Version-1"" Identifier=""Zones-1"">
  <LegacyFunction1 Name=""Assign"">
    <InvokeDataItem Name=""Assign.Invoke"" Access=""ReadWrite""><Integer Size=""8"" IsSigned=""false"" /><CommunicationProperties Handle=""769"" /></InvokeDataItem>
    <ResultDataItem Name=""Assign.Result"" Access=""ReadWrite""><Integer Size=""8"" IsSigned=""false"" /><CommunicationProperties Handle=""770"" /></ResultDataItem>
    <ParameterDataItem Name=""Assign.Gain"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties Handle=""771"" /></ParameterDataItem>
    <ParameterDataItem Name=""Assign.Zone"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties Handle=""772"" /></ParameterDataItem>
    <ParameterDataItem Name=""Assign.Level"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties Handle=""773"" /></ParameterDataItem>
  </LegacyFunction1>
</ServiceInterfaceDefinition>");
            // finally removes the SID file whether the test passes or fails.
            try
            {
                using (var rig = new Rig(sidPath: sid))
                {
                    var document = rig.WaitForDocument();
                    // The descriptor is looked up in the device's parameter document, on the loop.
                    var assign = (LegacyFunction1Descriptor)Loop.Instance.Run(() => document.FunctionDescriptor(new ParameterName("Assign")));
                    var finished = new TaskCompletionSource<string>();

                    // The inputs are positional: 45, 3 and 9 are expected to go to Gain, Zone and
                    // Level. Both callbacks complete the same source, so on failure the assertion
                    // below shows the error text instead of "finished".
                    Loop.Instance.Run(() => new LegacyFunction1Write(assign, new[] { new TextValue("45"), new TextValue("3"), new TextValue("9") },
                        () => finished.TrySetResult("finished"), error => finished.TrySetResult(error), document, null));

                    Assert.Equal("finished", Loop.Wait(finished.Task));
                    Assert.Equal(new[] { "Assign(1) Assign.Gain=45 Assign.Zone=3 Assign.Level=9" }, rig.Device.FunctionLog);
                }
            }
            finally
            {
                File.Delete(sid);
            }
        }
    }
}
