/*
 * Holds a shared SID helper and the tests of the options support classes. PumpSid writes a
 * one-device SID to a temporary file and opens it. OptionsTests makes a fresh temporary folder per
 * test, builds CAN network properties, and tests properties files plus the fingerprint and
 * seed-key login view models. PropertiesFile is exercised through TestProperties, which fixes the
 * file path and type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Moq;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Tests;
using Obtanix.ToolKit.Tool;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// A SID file of one device with a read-write and a read-only parameter, written to a
    /// temporary file for the tests that build a tool.
    /// </summary>
    internal sealed class PumpSid : IDisposable
    {
        /// <summary>
        /// Motor.Speed is read-write and starts at 100, and Motor.Temperature is read-only and
        /// starts at 20. The update-option validation test relies on this difference in access.
        /// </summary>
        private const string SidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-2"" Identifier=""PUMP-1"" ApplicationDescription=""Pump control"">
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite"">
      <Integer Size=""16"" IsSigned=""true"" />
      <CommunicationProperties Handle=""33751089"" />
      <Units>rpm</Units>
      <InitialValue>100</InitialValue>
    </DataItem>
    <DataItem Name=""Temperature"" Access=""ReadOnly"">
      <Integer Size=""16"" IsSigned=""true"" />
      <CommunicationProperties Handle=""33751090"" />
      <Units>C</Units>
      <InitialValue>20</InitialValue>
    </DataItem>
  </Namespace>
</ServiceInterfaceDefinition>";

        /// <summary>
        /// A GUID in the name keeps separate PumpSid instances from sharing one file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "toolkit-tests-" + Guid.NewGuid().ToString("N") + ".sid");

        public PumpSid()
        {
            // The SID is written compressed, and SidDocument then opens it from that path.
            FormattedFile.Write(_path, SidXml, FormattedStream.FormatTypes.Compress);
            Document = new SidDocument(_path);
        }

        public ISidDocument Document { get; }

        public void Dispose()
        {
            Document.Dispose();
            File.Delete(_path);
        }
    }

    public partial class OptionsTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, and Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "toolkit-options-" + Guid.NewGuid().ToString("N"));

        public OptionsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Only the baud rate varies. The 750 ms CANopen timeout is what the user-options test
        /// reads back after loading.
        /// </summary>
        private static CanNetwork.NetworkProperties CanProperties(BaudRateMode baudRate)
        {
            return new CanNetwork.NetworkProperties(baudRate, ArbitrationBaudRateMode.AutoDetection, DataBaudRateMode.Baud_2MBit,
                new IProtocolProperties[] { new CanOpenProtocolProperties(TimeSpan.FromMilliseconds(750)) });
        }

        /// <summary>
        /// Points PropertiesFile at a chosen file, with the type name "Test".
        /// </summary>
        private sealed class TestProperties : PropertiesFile
        {
            private readonly string _path;

            public TestProperties(string path)
            {
                _path = path;
            }

            protected override string GetFilePath() => _path;

            protected override string GetPropertiesType() => "Test";
        }

        [Fact]
        public void PropertiesFilesOfTheBinaryFormatAreReadAndUnreadableOnesGiveNoProperties()
        {
            var legacyPath = Path.Combine(_folder, "Legacy.properties");
            using (var file = new FileStream(legacyPath, FileMode.Create, FileAccess.Write))
            {
                // Wraps the file in the parameter-file format and stores a Hashtable through
                // BinaryFormatter, the binary form Load must still read. Closing the formatted
                // stream finishes it before the file stream is closed.
                var formatted = new FormattedStream(file, FormattedStream.FormatTypes.ObtanixParameterFileFormat, 8);
                new BinaryFormatter().Serialize(formatted, new Hashtable { { "LastUsedNetworkName", "TCP" } });
                formatted.Close();
            }
            var legacy = new TestProperties(legacyPath);
            legacy.Load();
            Assert.Equal("TCP", legacy.GetProperty("LastUsedNetworkName"));

            var brokenPath = Path.Combine(_folder, "Broken.properties");
            // Cut off in the middle of a property, this JSON cannot be parsed. Load does not
            // throw, and no property is read.
            File.WriteAllText(brokenPath, "{ \"Version\": 9, \"Properties\": [ { \"Name\": ");
            var broken = new TestProperties(brokenPath);
            broken.Load();
            Assert.Null(broken.GetProperty("LastUsedNetworkName"));
        }

        /// <summary>
        /// Reading Value throws, so any attempt to write this object out fails.
        /// </summary>
        private sealed class Unwritable
        {
            public string Value => throw new InvalidOperationException("not writable");
        }

        [Fact]
        public void APropertyThatFailsToSaveLosesNoSavedProperties()
        {
            var path = Path.Combine(_folder, "Kept.properties");
            var properties = new TestProperties(path);
            // SetProperty stores the value in the file right away, as the reload below shows. The
            // failing second call neither throws out of the test nor removes TCP from the file.
            properties.SetProperty("LastUsedNetworkName", "TCP");
            properties.SetProperty("Broken", new Unwritable());
            Assert.Equal("TCP", properties.GetProperty("LastUsedNetworkName"));

            var reloaded = new TestProperties(path);
            reloaded.Load();
            Assert.Equal("TCP", reloaded.GetProperty("LastUsedNetworkName"));
        }

        [Fact]
        public void AFingerprintIsTrustedOrRejectedThroughItsViewModel()
        {
            // The fingerprint starts with neither trust nor caching, so the view model cannot
            // accept it.
            var fingerPrint = new Obtanix.DataAccess.Security.FingerPrint(new byte[] { 0x12, 0xAB }, "ssh-rsa", 2048, "127.0.0.1")
            {
                Message = "Unknown host key",
                HelpMessage = "Compare the key with the device's",
            };
            var viewModel = new Security.FingerPrintViewModel(fingerPrint);
            Assert.Equal("Compare the key with the device's", viewModel.HelpMessage);
            Assert.False(viewModel.CanAccept());

            // Both flags pass through the view model to the fingerprint.
            viewModel.CanTrust = true;
            viewModel.CanCache = true;
            Assert.True(viewModel.CanAccept());
            Assert.True(fingerPrint.CanCache);

            // A key no longer trusted is not remembered either.
            viewModel.CanTrust = false;
            Assert.False(fingerPrint.CanCache);
            // Reject returns true and clears both trust and caching on the fingerprint.
            viewModel.CanTrust = true;
            viewModel.CanCache = true;
            Assert.True(viewModel.Reject());
            Assert.False(fingerPrint.CanTrust);
            Assert.False(fingerPrint.CanCache);
        }

        [Fact]
        public void ASeedKeyLoginWithoutAConnectionFails()
        {
            // The mocked session reports no support for security login, and the login attempt
            // below fails.
            var session = Mock.Of<Obtanix.Servlink.ISession>(s => s.SupportsSecurityLogIn == false);
            var factory = new Obtanix.Servlink.ProgrammingSecurityLoginOperationFactory(session, new byte[] { 0x0F, 0xA0 });
            using (var viewModel = new Security.SeedKeySecurityLoginViewModel(factory))
            {
                // The seed bytes given to the factory appear as the hexadecimal text asserted
                // here.
                Assert.Equal("0FA0", viewModel.Seed);
                var canLogin = new List<bool>();
                // Setting Key raises CredentialsChanging twice, first with false and then with
                // true, and leaves the state at EnteringCredentials.
                viewModel.CredentialsChanging += canLogin.Add;
                Assert.False(viewModel.CanLogin);

                viewModel.Key = "1234";
                Assert.Equal(Security.SecurityLoginViewModelBase.LoginState.EnteringCredentials, viewModel.State);
                Assert.Equal(new[] { false, true }, canLogin);

                bool? succeeded = null;
                viewModel.LogInAttemptCompleted += result => succeeded = result;
                // The result arrives before LogIn returns, as false, and the state becomes
                // LoginFailed.
                viewModel.LogIn();
                Assert.Equal(false, succeeded);
                Assert.Equal(Security.SecurityLoginViewModelBase.LoginState.LoginFailed, viewModel.State);
            }
        }
    }
}
