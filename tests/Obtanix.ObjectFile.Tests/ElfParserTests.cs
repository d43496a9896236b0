/*
 * Compiles the C program in Source with the machine's gcc under several option sets. It checks the
 * names, addresses, types and initial values ElfParser reports to a RecordingListener. Compile
 * writes Source into a fresh temporary directory and builds ctrl.elf there. Run starts a tool in
 * that directory and fails the test with the tool's error output when it exits non-zero, and
 * SymbolAddress reads a symbol's address from nm. Source, Compile, Run and Parse are internal, so
 * CoffFileParserTests reuses the same program and tools.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Obtanix.ObjectFile.ELF;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.ObjectFile.Tests
{
    /// <summary>
    /// Compiles a small C file with the machine's gcc (Debian's gcc 12 writes DWARF 5 by default)
    /// and checks what ElfParser hands to its listener.
    /// </summary>
    public class ElfParserTests
    {
        /// <summary>
        /// The program covers every case the tests assert on: an enumeration with negative and
        /// non-consecutive values, a value outside its enumeration, nested structures, a bit field,
        /// pointers, a static inside a function, a two-dimensional array, an array of structures
        /// and uninitialized data.
        /// </summary>
        internal const string Source = @"
typedef enum { MODE_OFF, MODE_ON = 5, MODE_FAULT = -1 } Mode;
enum Color { RED = 1, GREEN = 2 };
struct Inner { short s; unsigned char flags[3]; };
struct Motor { int speed; float gain; struct Inner inner; enum Color color; unsigned int bits : 3; int *ptr; };
struct Event { unsigned short id; unsigned int time; };

int Counter = -42;
static float Gain = 1.5f;
char ApplicationId[8] = ""App 1.0"";
int Matrix[2][3] = { { 1, 2, 3 }, { 4, 5, 6 } };
struct Motor Motor1 = { 1000, 0.25f, { -7, { 1, 2, 3 } }, GREEN, 5, 0 };
Mode DeviceMode = MODE_ON;
Mode UnnamedMode = (Mode)3;
unsigned long long Uninitialized;
struct Event Events[4] = { { 1, 100 } };
double Ratio = 0.125;
const unsigned short Table[3] = { 10, 20, 30 };
int *Pointer;

int Tick(void) { static int calls = 3; return ++calls; }
int main(void) { return Tick() + (int)Gain; }
";

        [Fact]
        public void ReadsTheVariablesOfAGccObject()
        {
            // -c stops at an object file, so the addresses are the unlinked ones.
            RecordingListener listener = Parse(Compile("-g -c"));

            var counter = listener.Items["Counter"];
            Assert.Equal(DataTypeEncodings.Signed, counter.Type.DataTypeEncoding);
            Assert.Equal(32, counter.Type.BitCount);
            Assert.Equal("-42", counter.Value);

            var gain = listener.Items["ctrl..c.Gain"];
            Assert.Equal(DataTypeEncodings.Float, gain.Type.DataTypeEncoding);
            Assert.Equal("1.5", gain.Value);
            Assert.Equal("3", listener.Items["ctrl..c.Tick.calls"].Value);
            Assert.Equal("0.125", listener.Items["Ratio"].Value);
            Assert.Equal(64, listener.Items["Ratio"].Type.BitCount);
            // Uninitialized has no initializer and is expected with the value 0.
            Assert.Equal("0", listener.Items["Uninitialized"].Value);
            Assert.Equal(DataTypeEncodings.Unsigned, listener.Items["Uninitialized"].Type.DataTypeEncoding);
            Assert.False(listener.Items.ContainsKey("Pointer") || listener.Items.ContainsKey("Motor1.ptr"));

            var text = listener.Arrays["ApplicationId"];
            Assert.Equal(new[] { 8 }, text.Sizes);
            Assert.Equal(8, text.Type.BitCount);
            // Each value is a character code as a decimal string. The first seven are the text
            // before the terminating zero.
            Assert.Equal("App 1.0", new string(text.Values.Take(7).Select(v => (char)int.Parse(v)).ToArray()));

            // Declaration order sizes; values with the first index fastest; C layout of addresses.
            var matrix = listener.Arrays["Matrix"];
            Assert.Equal(new[] { 2, 3 }, matrix.Sizes);
            Assert.Equal(new[] { "1", "4", "2", "5", "3", "6" }, matrix.Values);
            // Element [1][2] is 1 * 3 + 2 = 5 ints in; at 4 bytes each, that is 20 bytes after the
            // start.
            Assert.Equal(matrix.Address + 20, matrix.Type.CalculateArrayAddress(matrix.Address, new[] { 1, 2 }, matrix.Sizes));
            Assert.Equal(new[] { "10", "20", "30" }, listener.Arrays["Table"].Values);

            // Structures flattened to dotted names, bit fields and pointers left out.
            uint motor = listener.Items["Motor1.speed"].Address;
            Assert.Equal("1000", listener.Items["Motor1.speed"].Value);
            // speed is a 4-byte int, so gain follows at offset 4 and inner at 8. inner.s takes 2
            // bytes, so flags starts at 10.
            Assert.Equal(motor + 4, listener.Items["Motor1.gain"].Address);
            Assert.Equal("0.25", listener.Items["Motor1.gain"].Value);
            Assert.Equal(motor + 8, listener.Items["Motor1.inner.s"].Address);
            Assert.Equal("-7", listener.Items["Motor1.inner.s"].Value);
            Assert.Equal(16, listener.Items["Motor1.inner.s"].Type.BitCount);
            Assert.Equal(new[] { "1", "2", "3" }, listener.Arrays["Motor1.inner.flags"].Values);
            Assert.Equal(motor + 10, listener.Arrays["Motor1.inner.flags"].Address);
            Assert.DoesNotContain(listener.Items.Keys, name => name.StartsWith("Motor1.bits"));

            var color = listener.Enumerations["Motor1.color"];
            Assert.Equal("Color", color.EnumName);
            Assert.Equal("GREEN", color.Value);
            var mode = listener.Enumerations["DeviceMode"];
            Assert.Equal("Mode", mode.EnumName);
            // An enumeration's initial value is its element's name, or the number where none has it.
            Assert.Equal("MODE_ON", mode.Value);
            // 3 is not a member of Mode, so the number itself is reported.
            Assert.Equal("3", listener.Enumerations["UnnamedMode"].Value);
            // Mode is expected to be signed, since MODE_FAULT is -1.
            Assert.Equal(DataTypeEncodings.Signed, mode.Type.DataTypeEncoding);
            var modes = listener.Definitions["Mode"];
            Assert.Equal(new object[] { "MODE_OFF", "MODE_ON", "MODE_FAULT" }, modes.Keys.Cast<object>().ToArray());
            Assert.Equal(new object[] { 0, 5, -1 }, modes.Values.Cast<object>().ToArray());

            // Arrays of structures: each element flattened, and offered as an event status array.
            uint events = listener.Items["Events[0].id"].Address;
            Assert.Equal("1", listener.Items["Events[0].id"].Value);
            Assert.Equal("100", listener.Items["Events[0].time"].Value);
            // struct Event is 8 bytes: a 2-byte id padded to 4, then a 4-byte time. Events[3].time
            // is therefore at 3 * 8 + 4 = 28.
            Assert.Equal(events + 3 * 8 + 4, listener.Items["Events[3].time"].Address);
            // Only Events[0] is initialized, so the other elements read 0.
            Assert.Equal("0", listener.Items["Events[3].time"].Value);
            var eventStatus = Assert.Single(listener.EventStatus);
            Assert.Equal(new ParameterName("Events"), eventStatus.Key.Name);
            Assert.Equal(events, eventStatus.Value);
            Assert.Equal(new[] { "Name", "id", "time" }, eventStatus.Key.Attributes.Select(a => a.Name));
            // Name is the only constant attribute; id and time follow in member order.
            Assert.Equal(new[] { true, false, false }, eventStatus.Key.Attributes.Select(a => a.IsConstant));
            var id = (IntegerDescriptor)eventStatus.Key.Attributes[1].DataTypeDescriptor;
            Assert.Equal(16, id.Size);
            Assert.False(id.IsSigned);
        }

        /// <summary>
        /// DWARF 2 in a 32-bit object (relocations without addends, member offsets as expressions)
        /// and DWARF 4 in a linked program (real addresses, checked against nm).
        /// </summary>
        [Theory]
        [InlineData("-m32 -gdwarf-2 -c")]
        [InlineData("-gdwarf-4 -no-pie")]
        public void ReadsOtherDwarfVersionsAndLinkedPrograms(string options)
        {
            string file = Compile(options);
            RecordingListener listener = Parse(file);

            Assert.Equal("-42", listener.Items["Counter"].Value);
            Assert.Equal("1.5", listener.Items["ctrl..c.Gain"].Value);
            Assert.Equal(new[] { "1", "4", "2", "5", "3", "6" }, listener.Arrays["Matrix"].Values);
            Assert.Equal("MODE_ON", listener.Enumerations["DeviceMode"].Value);
            Assert.Equal(listener.Items["Motor1.speed"].Address + 8, listener.Items["Motor1.inner.s"].Address);
            // Only the linked build has final addresses to compare against nm. -gdwarf-4 -no-pie
            // contains no -c.
            if (!options.Contains("-c"))
            {
                Assert.Equal(SymbolAddress(file, "Counter"), listener.Items["Counter"].Address);
                Assert.Equal(SymbolAddress(file, "Events"), listener.Items["Events[0].id"].Address);
            }
        }

        internal static RecordingListener Parse(string path)
        {
            RecordingListener listener = new RecordingListener();
            using (Stream stream = File.OpenRead(path))
            {
                new ElfParser(stream).Parse(listener);
            }
            return listener;
        }

        internal static string Compile(string options)
        {
            // Each build gets its own directory, so the fixed names ctrl.c, ctrl.elf and
            // section.bin never clash between calls.
            string directory = Path.Combine(Path.GetTempPath(), "objectfile-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "ctrl.c"), Source);
            Run(directory, "gcc", options + " ctrl.c -o ctrl.elf");
            return Path.Combine(directory, "ctrl.elf");
        }

        private static uint SymbolAddress(string file, string symbol)
        {
            string line = Run(Path.GetDirectoryName(file), "nm", Path.GetFileName(file))
                .Split('\n').Single(l => l.EndsWith(" " + symbol));
            return Convert.ToUInt32(line.Split(' ')[0], 16);
        }

        internal static string Run(string directory, string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before standard error. The exit code is then
                // checked, with the error text as the failure message.
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, program + " " + arguments + ": " + error);
                return output;
            }
        }
    }
}
