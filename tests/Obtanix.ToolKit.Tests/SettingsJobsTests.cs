/*
 * Saves sample pump settings to files, reopens them through a SettingsManagerService that runs
 * with mocked user interaction and a mocked view factory, and checks the three settings jobs
 * against the result. The constructor makes the view factory record every view model it is asked
 * to show and answer each with one shared mocked window, so a test can see which editor was opened
 * and how often Show ran. xUnit builds a fresh instance for every test and calls Dispose
 * afterwards, so each test gets its own files, mocks and recorded view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Settings.Tests;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit.Settings;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The settings jobs the WPF application starts through 015: a partial settings file made of
    /// the settings the user ticks in the tree of a file, opened in the generic editor; and a
    /// composite setting of two compared files shown in the differences window.
    /// </summary>
    public class SettingsJobsTests : IDisposable
    {
        /// <summary>
        /// Supplies the sample device descriptions and the file paths the tests save to; Dispose
        /// releases it after each test.
        /// </summary>
        private readonly TestFiles _files = new TestFiles();
        private readonly Mock<IUserInteraction> _userInteraction = new Mock<IUserInteraction>();
        private readonly Mock<ISettingsViewFactory> _viewFactory = new Mock<ISettingsViewFactory>();
        private readonly Mock<IWindowView> _view = new Mock<IWindowView>();
        /// <summary>
        /// Every view model passed to GetView, in call order; tests use Single on it to prove
        /// exactly one view was requested.
        /// </summary>
        private readonly List<object> _shownViewModels = new List<object>();
        private readonly SettingsManagerService _manager;

        public SettingsJobsTests()
        {
            // Matches any arguments; the typed Returns overload hands the callback the view model
            // so it can be recorded before the shared window is returned.
            _viewFactory.Setup(factory => factory.GetView(It.IsAny<object>(), It.IsAny<object>()))
                .Returns<object, object>((viewModel, owner) =>
                {
                    _shownViewModels.Add(viewModel);
                    return _view.Object;
                });
            var services = new Mock<IServiceProvider>();
            // Only the view factory is registered; any other GetService call on this loose mock
            // returns null.
            services.Setup(provider => provider.GetService(typeof(ISettingsViewFactory))).Returns(_viewFactory.Object);
            _manager = new SettingsManagerService(_userInteraction.Object, services.Object, null);
        }

        public void Dispose()
        {
            _files.Dispose();
        }

        [Fact]
        public void TheTickedSettingsOfAFileMakeAPartialFileThatOpensInTheGenericEditor()
        {
            // Saving and reopening puts the file through disk, so the tree is built from the
            // settings as the manager reads them back.
            var settingsFile = Open(SaveNew(new SettingsFile(_files.PumpSid(1)), "pump.wset"));
            var tree = new DelimitedNameTree(new CheckableFolderTreeNodeFactory(), settingsFile.ApplicationDescription);
            int changes = 0;
            tree.TreeNodePropertyChanged += (sender, e) => changes++;
            foreach (IParameter parameter in settingsFile)
            {
                // Hidden settings are left out of the tree, so they can never be ticked into the
                // partial file.
                if (!parameter.IsHidden)
                {
                    tree.AddNode(parameter.Name, new CheckableParameterTreeNodeFactory(parameter));
                }
            }

            // All dotted names hang under a single root node.
            var root = Assert.Single(tree);
            var motor = (CheckableFolderTreeNode)root.Nodes.Single(node => node.Name == "Motor");
            Assert.All(motor.Nodes, node => Assert.False(((ICheckableTreeNode)node).IsChecked));

            // Ticking a name space ticks every setting in it, and each tick is reported.
            motor.IsChecked = true;

            // Strictly more reports than Motor has children, so at least one report comes on top
            // of one per ticked child.
            Assert.True(changes > motor.Nodes.Count);
            var picked = tree.AllNodes.OfType<CheckableParameterTreeNode>().Where(node => node.IsChecked).Select(node => node.Parameter).ToList();
            // Sorting first makes the check independent of the order in which the tree is walked.
            Assert.Equal(new[] { "Motor.Gain", "Motor.Mode", "Motor.Speed", "Motor.Status", "Motor.Status-Fault", "Motor.Status-Ready" },
                picked.Select(setting => setting.Name.DisplayName).OrderBy(name => name));
            // Limits sits outside Motor and stays unticked.
            Assert.DoesNotContain(picked, setting => setting.Name.DisplayName == "Limits");

            // The two-argument SettingsFile constructor builds the partial file from the original
            // and the picked settings only.
            new SettingsEditorFactory(_manager).BuildSettingsEditorFromPartial(new SettingsFile(settingsFile, picked), null);

            // Exactly one view model was requested, and it is the generic editor rather than any
            // other editor type.
            var editor = Assert.IsType<GenericSettingsEditorViewModel>(_shownViewModels.Single());
            _view.Verify(view => view.Show(), Times.Once);
            Assert.True(editor.SettingsFile.IsPartial);
            Assert.NotNull(editor.SettingsFile.GetIParameter(new ParameterName("Motor.Speed")));
            Assert.Null(editor.SettingsFile.GetIParameter(new ParameterName("Limits")));

            // A setting taken out of the tree takes its emptied name space with it.
            var speed = tree.RemoveNode(new ParameterName("Motor.Speed"));
            Assert.Equal("Speed", speed.Name);
            // Removing a name that is no longer in the tree returns null instead of throwing.
            Assert.Null(tree.RemoveNode(new ParameterName("Motor.Speed")));
            // ToList takes a snapshot because each removal changes motor.Nodes while the loop
            // runs.
            foreach (var name in motor.Nodes.Select(node => node.Name).ToList())
            {
                tree.RemoveNode(new ParameterName("Motor." + name));
            }
            Assert.DoesNotContain(motor, root.Nodes);
        }

        [Fact]
        public void ACompositeSettingOfTwoComparedFilesIsShownInTheDifferencesWindow()
        {
            var edited = new SettingsFile(_files.PumpSid(1));
            // Changing only the element at index 1 of Limits to 20 leaves the two saved files
            // differing in that one setting.
            edited.GetArrayParameter(new ParameterName("Limits")).WriteValues(1, new[] { new TextValue("20") }, null, null);
            var file1 = Open(SaveNew(edited, "edited.wset"));
            var file2 = Open(SaveNew(new SettingsFile(_files.PumpSid(1)), "reference.wset"));
            var difference = _manager.BuildSettingsDifferences(file1, file2);
            // Single proves Limits is the only difference, and because Limits is an array it is
            // reported as a CompositeValueDifference.
            var limits = Assert.IsType<CompositeValueDifference>(Assert.Single(difference.ValueDifferences));

            // The two values compare element by element: arrays of one size, not of another.
            Assert.True(limits.Parameter1.IsComparableTo(limits.Parameter2));
            Assert.False(limits.Parameter1.IsComparableTo(file2.GetIParameter(new ParameterName("CurveX"))));
            Assert.False(limits.Parameter1.IsComparableTo(file2.GetIParameter(new ParameterName("CurveY"))));

            var window = new Mock<IWindowView>();
            // The window is returned only for exactly these arguments, including the owner read
            // from the user interaction; for any other call the loose mock returns null, so the
            // Show check proves the manager passed everything through.
            _viewFactory.Setup(factory => factory.GetCompositeDifferencesView(limits, file1, "edited", file2, "reference", "owner")).Returns(window.Object);
            _userInteraction.Setup(ui => ui.Owner).Returns("owner");

            _manager.ShowCompositeDifferences(limits, file1, "edited", file2, "reference", _userInteraction.Object);

            window.Verify(view => view.Show(), Times.Once);
        }

        [Fact]
        public void TheParameterTreeOfADeviceIsSearchedByTheTermsOfADottedNameAndSelectsAParameter()
        {
            var sid = _files.PumpSid(1);
            // The tree is built from the descriptors of the sample device alone, with no settings
            // file involved.
            var tree = new ParameterDescriptorTree(sid.ParameterDescriptors.Values.OfType<IParameterDescriptor>());
            var motor = tree.Single(node => node.Name == "Motor");
            var speed = (ParameterDescriptorTreeNode)motor.Nodes.Single(node => node.Name == "Speed");
            var gain = motor.Nodes.Single(node => node.Name == "Gain");

            // Speed matches even though SP is written in a different case, Gain does not, and
            // Motor matches and is expanded as the folder of a match.
            tree.FilterUsingCriteria(new[] { "mot", "SP" });

            Assert.True(speed.MatchesCriteria);
            Assert.True(motor.MatchesCriteria && motor.IsExpanded);
            Assert.False(gain.MatchesCriteria);
            // No name under Motor contains ramp, so both the folder and its setting stop matching.
            tree.FilterUsingCriteria(new[] { "ramp" });
            Assert.False(motor.MatchesCriteria || speed.MatchesCriteria);
            // Removing the filter makes every node match again.
            tree.RemoveFilter();
            Assert.True(gain.MatchesCriteria && motor.MatchesCriteria);

            int selectionChanges = 0;
            tree.SelectedItemChanged += () => selectionChanges++;
            gain.IsSelected = true;
            // The three reports counted below come from selecting Gain and then moving the
            // selection to Speed; SelectedItems holding only Speed shows that Gain was unselected.
            tree.SetSelectedItem(speed.ParameterDescriptor);

            Assert.Same(speed, tree.SelectedItem);
            Assert.Equal(new[] { speed }, tree.SelectedItems);
            Assert.Equal(3, selectionChanges);
            // A parameter the tree holds is not added twice.
            tree.AddParameters(new[] { speed.ParameterDescriptor });
            Assert.Single(motor.Nodes, node => node.Name == "Speed");
        }

        private string SaveNew(SettingsFile settings, string fileName)
        {
            // Save reports a problem through the callback instead of throwing, so the captured
            // message must stay null.
            settings.FilePath = _files.PathOf(fileName);
            string failure = null;
            settings.Save(null, f => failure = f);
            Assert.Null(failure);
            return settings.FilePath;
        }

        private SettingsFile Open(string path)
        {
            // Runs the asynchronous open on a thread-pool thread and blocks until it finishes, so
            // the tests stay synchronous; GetAwaiter().GetResult() rethrows the original exception
            // rather than an AggregateException.
            return Task.Run(() => _manager.OpenSettingsFileAsync(_userInteraction.Object, path)).GetAwaiter().GetResult();
        }
    }
}
