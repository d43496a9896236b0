/*
 * Exercises several tool-kit features against small tools and local servers: the validation rules
 * for navigation buttons and update options, changing a device account's password, the designed
 * settings editor opened through the settings manager, and choosing a localization add-in. Each
 * test class builds a ToolDocument from a SID and adds pages or components through small helpers.
 * It then drives the feature and checks the messages, state or files it leaves behind. Two classes
 * join the "SynchronizationContext" collection, so xUnit runs them one at a time with the other
 * members of that collection.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitCore.ToolValidation;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The navigation-button and update-option validation
    /// rules on a tool of the pump SID (Motor.Speed read-write, Motor.Temperature read-only).
    /// </summary>
    public class NavigationAndUpdateOptionValidationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test works on its own SID file and
        /// its own tool.
        /// </summary>
        private readonly PumpSid _sid = new PumpSid();
        private readonly ToolDocument _tool;
        private readonly OnlineView _view;
        private readonly Page _first;
        private readonly Page _last;

        /// <summary>
        /// The tool starts from the pump SID. Its current online view then gets two pages, First at
        /// index 0 and Last at index 1, which give the navigation rule a first and a last page to
        /// judge buttons on.
        /// </summary>
        public NavigationAndUpdateOptionValidationTests()
        {
            _tool = new ToolDocument(_sid.Document);
            _view = _tool.CurrentOnlineView;
            _first = _view.Pages.InsertNewPageAt(0);
            _first.Name = new LocalizedString("First");
            _last = _view.Pages.InsertNewPageAt(1);
            _last.Name = new LocalizedString("Last");
        }

        public void Dispose()
        {
            // The tool is disposed before the SID document it was built from.
            _tool.Dispose();
            _sid.Dispose();
        }

        /// <summary>
        /// Builds the name by which components refer to a parameter of the view's device. In the
        /// messages below that device appears as 'Device', so Parameter("Motor.Speed") shows up as
        /// 'Device:Motor.Speed'.
        /// </summary>
        private ToolParameterName Parameter(string name)
        {
            return new ToolParameterName(_view.GetDeviceName(string.Empty), new ParameterName(name));
        }

        /// <summary>
        /// The button text is the name the navigation rule quotes in its messages.
        /// </summary>
        private NavigationButtonDescriptor AddNavigationButton(Page page, string text, PageNavigationAction action)
        {
            var button = new NavigationButtonDescriptor { ButtonText = new LocalizedString(text), NavigationAction = action };
            page.AddChild(button);
            return button;
        }

        /// <summary>
        /// Every toggle button goes on the first page. Its TrueText is the component name the
        /// update-option rules quote, and updateContinuously sets the option those rules judge
        /// against the parameter's access.
        /// </summary>
        private ToggleButtonDescriptor AddToggleButton(string parameter, string text, bool updateContinuously)
        {
            var button = new ToggleButtonDescriptor(Parameter(parameter)) { TrueText = new LocalizedString(text), UpdateContinuously = updateContinuously };
            _first.AddChild(button);
            return button;
        }

        [Fact]
        public void NavigationButtonsThatCannotMoveOrGoToAMissingPageAreFound()
        {
            // Traced through the rule: On has Last after it and To first names an existing page,
            // so both pass. Beyond goes to the next page from the last page and Nowhere names a
            // fresh random guid that no page has, so those two are reported. Back is taken up
            // further down.
            AddNavigationButton(_first, "Back", PageNavigationAction.Previous);
            AddNavigationButton(_first, "On", PageNavigationAction.Next);
            AddNavigationButton(_last, "Beyond", PageNavigationAction.Next);
            AddNavigationButton(_last, "To first", PageNavigationAction.Page).SetPageGuid(_view, _first.Guid);
            AddNavigationButton(_last, "Nowhere", PageNavigationAction.Page).SetPageGuid(_view, Guid.NewGuid());

            // The same rule object is validated twice. Each Validate call reads the tool as it is
            // at that moment, so the later HideHomePage change is seen.
            var rule = new NavigationButtonToolValidationRule(_tool, true, true);
            var messages = rule.Validate().Select(result => result.ValidationMessage).ToList();

            // Messages are matched by prefix, so any text the rule appends after these words does
            // not affect the test.
            Assert.Equal(2, messages.Count);
            Assert.Contains(messages, m => m.StartsWith("Navigation Button 'Beyond' is navigating to next page while button is on the last page"));
            Assert.Contains(messages, m => m.StartsWith("Navigation Button 'Nowhere' is navigating to page that not exists"));

            // Going back from the first page is a fault only when there is no home page to go back to.
            _tool.HideHomePage = true;
            messages = rule.Validate().Select(result => result.ValidationMessage).ToList();
            // Hiding the home page adds the Back message to the two earlier ones, giving three.
            Assert.Equal(3, messages.Count);
            Assert.Contains(messages, m => m.StartsWith("Navigation Button 'Back' is navigating to previous page while button is on the first page"));
        }

        [Fact]
        public void ComponentsWhoseUpdateOptionDoesNotSuitTheAccessOfTheirParameterAreFound()
        {
            // Of the four buttons, only two break a rule: Hot has a read-only parameter and is not
            // updated continuously, and Fast has a read-write parameter and is updated
            // continuously. Warm and Slow have the option that suits their parameter's access.
            AddToggleButton("Motor.Temperature", "Hot", false);
            AddToggleButton("Motor.Temperature", "Warm", true);
            AddToggleButton("Motor.Speed", "Fast", true);
            AddToggleButton("Motor.Speed", "Slow", false);

            // Each rule reports only its own kind of parameter, so each list holds exactly one
            // result.
            var readOnly = new ReadOnlyUpdateContinuouslyToolValidationRule(_tool, true, true).Validate().ToList();
            var readWrite = new ReadWriteUpdateContinuouslyToolValidationRule(_tool, true, true).Validate().ToList();

            var notUpdated = Assert.Single(readOnly);
            Assert.Equal("Component 'Hot' associated with ReadOnly parameter 'Device:Motor.Temperature' is not set to Update Continuously.", notUpdated.ValidationMessage);
            // RuleType names the rule that produced the result.
            Assert.Equal(typeof(ReadOnlyUpdateContinuouslyToolValidationRule), notUpdated.RuleType);
            var updated = Assert.Single(readWrite);
            Assert.Equal("Component 'Fast' associated with ReadWrite parameter 'Device:Motor.Speed' is set to Update Continuously.", updated.ValidationMessage);
            Assert.True(updated.CanNavigate);
        }
    }
}

namespace Obtanix.ToolKit.Tests
{
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using Moq;
    using Obtanix.DataAccess.Security;

    /// <summary>
    /// Changing the password of the account a Servlink device is logged in with, through the
    /// change-password view model and the device's VxService (stand-ins of both on 127.0.0.1).
    /// </summary>
    public partial class CommunicationsTests
    {
        [Fact]
        public void ThePasswordOfTheLoggedInAccountIsChangedOnTheDevice()
        {
            // A device whose SID asks for account logins.
            string sid = Path.Combine(_sidFolder, "secure.sid.xml");
            // The SID declares an Account security protocol. Its single data item, Trip, is the
            // parameter updated after the connections are dropped.
            File.WriteAllText(sid, @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Secure Version-1"" Identifier=""Secure-1"">
  <SecurityProtocol Type=""Account"" />
  <DataItem Name=""Trip""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties Handle=""257"" /></DataItem>
</ServiceInterfaceDefinition>");
            // Its Servlink side and its VxService share the device's one account table.
            string accounts = Path.Combine(_sidFolder, "accounts");
            // One line per account, with fields split by tabs: the name service, the password old
            // pass, and 5, the value AuthorizedAt is checked with after the later login.
            File.WriteAllText(accounts, "service\told pass\t5\n");
            // Port 0 lets the operating system pick a free port. device.Port gives the chosen port
            // to the network built below.
            var device = new ServlinkDevice.ServlinkDevice(sid, IPAddress.Loopback, 0) { AccountsFile = accounts };
            _cleanUp.Add(device);
            device.Start();
            var vxService = new VxServiceServer.VxServiceServer(IPAddress.Loopback) { AccountsFile = accounts };
            _cleanUp.Add(vxService);
            vxService.Start();
            // Logged in with the account, as the application's device selector logs in with known credentials.
            var result = Build(TcpNetwork(typeof(Obtanix.Servlink.Tcp.ApplicationProtocolFactory), device.Port), true, builder =>
                builder.RequestForSecurityLogin += d => d.Security.LogIn(new AccountBasedSecurityLoginOperation(d.Session,
                    new AccountBasedSecurityCredentials("service", "old pass")), builder.ContinueWithSecurity, failure => builder.ContinueWithSecurity()));
            var security = (Obtanix.Servlink.AccountBasedSecurity)result.Session.Security;
            Assert.True(_loop.Run(() => security.IsLoggedInWithCredentials));

            // ready completes the first time CanEnterPassword changes to true. Until then
            // ErrorMessage holds the waiting text checked below.
            var ready = new TaskCompletionSource<bool>();
            var userInteraction = new Mock<IUserInteraction>();
            // The view model is built on the loop and released through Disposal, which turns its
            // Dispose method into an IDisposable for _cleanUp.
            var viewModel = _loop.Run(() => new ChangePasswordViewModel(result.Network, result.Session, security, userInteraction.Object));
            _cleanUp.Add(new Disposal(viewModel.Dispose));
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ChangePasswordViewModel.CanEnterPassword) && viewModel.CanEnterPassword)
                    ready.TrySetResult(true);
            };
            Assert.Equal("Waiting for change password service.", _loop.Run(() => viewModel.ErrorMessage));
            Wait(ready.Task);

            // A confirmation that differs and the current password again are refused before anything is sent.
            _loop.Run(() =>
            {
                // "new past" differs from "new pass" by one letter, so the commit stops at the
                // confirmation check.
                viewModel.NewPassword = "new pass";
                viewModel.PasswordConfirmation = "new past";
                viewModel.CommitPassword();
            });
            Assert.Equal("Password must match confirmation.", _loop.Run(() => viewModel.ErrorMessage));
            _loop.Run(() =>
            {
                // The chained assignment sets both fields to the current password. That passes the
                // match check but fails the check that the password must differ.
                viewModel.NewPassword = viewModel.PasswordConfirmation = "old pass";
                viewModel.CommitPassword();
            });
            Assert.Equal("The new password must differ from the current password.", _loop.Run(() => viewModel.ErrorMessage));
            // Neither refused commit reached the device: the VxService table still holds the old
            // password.
            Assert.Equal("old pass", vxService.Accounts["service"]);

            // Subscribed before the valid commit so the FinishedOrCancelled change cannot be
            // missed.
            var finished = new TaskCompletionSource<bool>();
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ChangePasswordViewModel.FinishedOrCancelled))
                    finished.TrySetResult(true);
            };
            _loop.Run(() =>
            {
                viewModel.NewPassword = viewModel.PasswordConfirmation = "new pass";
                viewModel.CommitPassword();
            });
            Wait(finished.Task);

            Assert.Equal(true, _loop.Run(() => viewModel.FinishedOrCancelled));
            // The change reached both the account table and the security object's stored login
            // credentials, which the later automatic login uses.
            Assert.Equal("new pass", vxService.Accounts["service"]);
            Assert.Equal("new pass", security.LastLoginCredentials.Password);

            // A reconnect (noticed at the next request) logs in again over Servlink with the new password; the old one is refused.
            var loggedInAgain = new TaskCompletionSource<bool>();
            // The LogIn count before the connections drop is the baseline. Only a LogIn request
            // beyond it completes loggedInAgain, with the result of AuthorizedAt(5).
            int logins = device.RequestCount("LogIn");
            security.StateChanged += () =>
            {
                if (device.RequestCount("LogIn") > logins)
                    loggedInAgain.TrySetResult(security.AuthorizedAt(5));
            };
            // The dropped connections are only noticed at the next request, so updating Trip
            // forces the reconnect and the new login.
            device.DropConnections();
            _loop.Run(() => result.Document.Parameter(new ParameterName("Trip")).UpdateValue());
            Assert.True(Wait(loggedInAgain.Task));
            var oldLogin = new TaskCompletionSource<string>();
            // Either callback completes the task: success with null, failure with its message. The
            // assertion therefore tells which one happened.
            _loop.Run(() => security.LogIn(new AccountBasedSecurityCredentials("service", "old pass"), () => oldLogin.TrySetResult(null), failure => oldLogin.TrySetResult(failure)));
            Assert.Equal("The account name or password is not valid.", Wait(oldLogin.Task));
        }

        [Fact]
        public void ChangingThePasswordWithoutAnAccountLoginIsRefused()
        {
            // This device gets no accounts file and is never logged in to with an account.
            var device = new ServlinkDevice.ServlinkDevice(Path.Combine(OutputFolder, "Demo.sid.xml"), IPAddress.Loopback, 0);
            _cleanUp.Add(device);
            device.Start();
            var result = Build(TcpNetwork(typeof(Obtanix.Servlink.Tcp.ApplicationProtocolFactory), device.Port), true);

            // The security object here is a new AccountBasedSecurity over a session that has made
            // no login, so the view model must refuse to take a password.
            var viewModel = _loop.Run(() => new ChangePasswordViewModel(result.Network, result.Session,
                new Obtanix.Servlink.AccountBasedSecurity((Obtanix.Servlink.ISession)result.Session), new Mock<IUserInteraction>().Object));
            _cleanUp.Add(new Disposal(viewModel.Dispose));
            _loop.Run(() => { });

            Assert.Equal("Log in to the device with an account before changing its password.", _loop.Run(() => viewModel.ErrorMessage));
            Assert.False(_loop.Run(() => viewModel.CanEnterPassword));
        }

        /// <summary>
        /// Adapts any Action to IDisposable, so a view model's Dispose method can sit in _cleanUp
        /// beside the devices and servers.
        /// </summary>
        private sealed class Disposal : IDisposable
        {
            private readonly Action _dispose;

            public Disposal(Action dispose)
            {
                _dispose = dispose;
            }

            public void Dispose() => _dispose();
        }
    }
}

namespace Obtanix.ToolKit.Tests
{
    using System.Collections.Generic;
    using Moq;
    using Obtanix.DataAccess.Formatters;
    using Obtanix.Settings;
    using Obtanix.Sid;
    using Obtanix.ToolKit.Settings;
    using Obtanix.ToolKit.Tool.NumericView;

    /// <summary>
    /// The designed settings editor of a tool's settings view, as the designer brings it up
    /// through the settings manager: opened once per view, moved to the page asked for, and its
    /// report written page by page.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class DesignedSettingsEditorTests : IDisposable
    {
        /// <summary>
        /// Supplies the pump SID and is disposed last, after the tool and the SID it gave.
        /// </summary>
        private readonly Obtanix.Settings.Tests.TestFiles _files = new Obtanix.Settings.Tests.TestFiles();
        private readonly ISidDocument _sid;
        private readonly ToolDocument _tool;
        private readonly SettingsView _view;
        /// <summary>
        /// Every view model the settings view factory is asked to show, in order. A single entry
        /// means a single editor was opened.
        /// </summary>
        private readonly List<object> _shown = new List<object>();
        private readonly SettingsManagerService _manager;

        public DesignedSettingsEditorTests()
        {
            _sid = _files.PumpSid(1);
            _tool = new ToolDocument(_sid);
            _view = _tool.SettingsViews.Single();
            // The factory mock records the view model and returns a fresh mock window, so no real
            // window is shown.
            var viewFactory = new Mock<ISettingsViewFactory>();
            viewFactory.Setup(factory => factory.GetView(It.IsAny<object>(), It.IsAny<object>()))
                .Returns<object, object>((viewModel, owner) =>
                {
                    _shown.Add(viewModel);
                    return new Mock<IWindowView>().Object;
                });
            // The tool document provider and the view factory are both served through the mocked
            // service provider, keyed by their interface type.
            var toolDocumentProvider = new Mock<IToolDocumentProvider>();
            toolDocumentProvider.Setup(provider => provider.ToolDocument).Returns(_tool);
            var services = new Mock<IServiceProvider>();
            services.Setup(provider => provider.GetService(typeof(ISettingsViewFactory))).Returns(viewFactory.Object);
            services.Setup(provider => provider.GetService(typeof(IToolDocumentProvider))).Returns(toolDocumentProvider.Object);
            _manager = new SettingsManagerService(new Mock<IUserInteraction>().Object, services.Object, null);
        }

        public void Dispose()
        {
            _tool.Dispose();
            _sid.Dispose();
            _files.Dispose();
        }

        [Fact]
        public void TheDesignedEditorOfAViewOpensOnceGoesToThePageAskedAndExportsItsPages()
        {
            // Limits stays empty, and Motor holds one numeric view of Motor.Speed on the view's
            // only device.
            var limits = _view.Pages.InsertNewPageAt(0);
            limits.Name = new LocalizedString("Limits");
            var motor = _view.Pages.InsertNewPageAt(1);
            motor.Name = new LocalizedString("Motor");
            var speed = new ToolParameterName(_view.ToolDeviceToSidSpecificationsMaps.Single().Name, new ParameterName("Motor.Speed"));
            motor.AddChild(new NumericViewDescriptor(new LocalizedString("Speed"), speed, null, null));
            IComponentSelectionService activated = null;

            // The first call opens the editor at Motor and hands it to the callback as the
            // selection service. The second call finds it open and only moves it to Limits, so
            // _shown gets a single entry.
            _manager.ActivateDesignedSettingsEditorToPage(_view, motor, selection => activated = selection);
            _manager.ActivateDesignedSettingsEditorToPage(_view, limits);

            var editor = Assert.IsType<DesignedSettingsEditorViewModel>(Assert.Single(_shown));
            Assert.Same(editor, activated);
            // ActivateDesignedSettingsEditorIfOpen returns the editor already open for the view,
            // and the current page is the one asked for last.
            Assert.Same(editor, _manager.ActivateDesignedSettingsEditorIfOpen(_view));
            Assert.Same(limits, _manager.GetCurrentSettingsEditorPage(_view));
            Assert.Equal("Settings Editor - Settings View", editor.EditorTitle);

            var exported = new List<string>();
            // Each RenderBasicParameter call is recorded as "name = value"; the units are dropped.
            var formatter = new Mock<IExportFormatter>();
            formatter.Setup(f => f.RenderBasicParameter(It.IsAny<ParameterName>(), It.IsAny<string>(), It.IsAny<string>()))
                .Callback<ParameterName, string, string>((name, value, units) => exported.Add(name.DisplayName + " = " + value));
            // The settings file is built from the same SID and disposed right after the export.
            using (var settings = new SettingsFile(_sid))
            {
                editor.Export(settings, formatter.Object);
            }
            // Only the Speed component yields a line, so the empty Limits page adds nothing, and
            // Close is called once for the whole report.
            Assert.Equal(new[] { "Motor.Speed = 100" }, exported);
            formatter.Verify(f => f.Close(), Times.Once);
        }
    }
}

namespace Obtanix.ToolKit.Tests
{
    using System.Globalization;
    using System.IO;
    using Moq;
    using Obtanix.LocalizationAddIn;

    /// <summary>
    /// Choosing the localization add-in of a tool in the localization dialog, among the add-ins
    /// of the add-in folder (a copy of this test assembly, which holds TranslatorAddIn).
    /// </summary>
    [Collection("SynchronizationContext")]
    public class LocalizationAddInTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary folder, so the two tests never see each
        /// other's copies.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "toolkit-addins-" + Guid.NewGuid().ToString("N"));
        private readonly PumpSid _sid = new PumpSid();
        private readonly ToolDocument _tool;
        private readonly Mock<IUserInteraction> _userInteraction = new Mock<IUserInteraction>();

        public LocalizationAddInTests()
        {
            // The folder gets one file that holds an add-in type and one that holds none. Setting
            // LocalizationAddInFolderPath then points the static provider at this folder.
            Directory.CreateDirectory(_folder);
            File.Copy(typeof(TranslatorAddIn).Assembly.Location, Path.Combine(_folder, "Translator.dll"));
            File.Copy(typeof(ParameterName).Assembly.Location, Path.Combine(_folder, "NoAddIn.dll"));
            LocalizationProvider.LocalizationAddInFolderPath = _folder;
            _tool = new ToolDocument(_sid.Document);
        }

        public void Dispose()
        {
            // LocalizationProvider is static, so the add-in it loaded is cleared and unset here
            // and does not carry over into the next test.
            LocalizationProvider.Clear();
            LocalizationProvider.CreateLocalizationAddIn(null);
            _tool.Dispose();
            _sid.Dispose();
        }

        /// <summary>
        /// Wires the mock user interaction so that the add-in dialog opened by AddInBrowse gets its
        /// SelectedAddIn from choice and returns true, as if the user had confirmed. The view model
        /// is returned after the choice has been applied.
        /// </summary>
        private LocalizationViewModel Choose(Func<LocalizationAddInSelectionViewModel, LocalizationAddInSelectionViewModel.AddIn> choice)
        {
            var viewModel = new LocalizationViewModel(_tool);
            viewModel.SetUserInteraction(_userInteraction.Object);
            _userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<object>()))
                .Callback<object>(dialog => ((LocalizationAddInSelectionViewModel)dialog).SelectedAddIn = choice((LocalizationAddInSelectionViewModel)dialog))
                .Returns(true);
            viewModel.AddInBrowse();
            return viewModel;
        }

        [Fact]
        public void TheAddInChosenIsLoadedForTheToolAndEnablesTheLocalizationCommands()
        {
            // offered captures the names the dialog listed, before the first one is chosen.
            string[] offered = null;
            var viewModel = Choose(dialog =>
            {
                offered = dialog.AddIns.Select(addIn => addIn.Name).ToArray();
                return dialog.AddIns.First();
            });

            // NoAddIn.dll lies in the folder too but is not offered, so the list holds only files
            // with an add-in in them.
            Assert.Equal(new[] { "Translator.dll" }, offered);
            Assert.Equal("Translator.dll", _tool.LocalizationAddInName);
            Assert.Equal("Translator.dll", viewModel.LocalizationAddInName);
            Assert.True(LocalizationProvider.AddInAssigned);
            // With an add-in assigned, creating resources, setting indices automatically and
            // deleting the localization all become available.
            Assert.True(viewModel.CanCreateResources() && viewModel.CanAutoSetIndices() && viewModel.CanDeleteLocalization());
        }

        [Fact]
        public void AFileThatHoldsNoAddInIsRefusedAndTheToolKeepsItsAddIn()
        {
            // The choice bypasses the list and names NoAddIn.dll directly, which the dialog itself
            // does not offer.
            var viewModel = Choose(dialog => new LocalizationAddInSelectionViewModel.AddIn("NoAddIn.dll"));

            // Loading fails with exactly one error shown. The tool's add-in name stays null and
            // the commands stay disabled.
            _userInteraction.Verify(ui => ui.DisplayError("Invalid Language Translator", It.IsAny<string>()), Times.Once);
            Assert.Null(_tool.LocalizationAddInName);
            Assert.False(viewModel.CanCreateResources());
        }
    }

    /// <summary>Test helper: the localization add-in of LocalizationAddInTests' add-in folder.</summary>
    public class TranslatorAddIn : ILocalizationAddInLibrary1
    {
        public CultureInfo[] Locales => new[] { CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("de-DE") };

        /// <summary>
        /// Joins the name parts with dots and appends the default text after a bar: ["Motor",
        /// "Speed"] with "Speed" gives "Motor.Speed|Speed".
        /// </summary>
        public string GetLocalizationIndex(string[] parameterName, string defaultText) => string.Join(".", parameterName) + "|" + defaultText;

        /// <summary>
        /// Returns null for every index and locale.
        /// </summary>
        public string LocalizedText(string localizationIndex, CultureInfo locale) => null;
    }
}
