/*
 * Runs control descriptor view models against a simulated device, reached through a parameter
 * document built on a connected test session. The constructor registers two lookup tables and a
 * function in a test SID and stores initial values at their addresses on the device. It also
 * installs a pumped synchronization context, which is why the class joins the
 * SynchronizationContext collection and clears the context in Dispose. Each test creates a view
 * model, passes the document to the registry with ParametersAvailable, then pumps the context
 * until device reads and writes show in the view model.
 */
using System;
using System.Linq;
using Moq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Control descriptors A-L at run time: lookup tables shown and edited through a parameter
    /// document, a 3-D table with swapped axes, and a function button that starts a device function.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class DescriptorsAtoLTests : IDisposable
    {
        /// <summary>
        /// Device addresses of the arrays and of the function parameter; the descriptors and the
        /// device stores below must use the same ones.
        /// </summary>
        private const uint BoostAxisAddress = 0x600;
        private const uint BoostAddress = 0x610;
        private const uint GridRowsAddress = 0x700;
        private const uint GridColumnsAddress = 0x710;
        private const uint GridAddress = 0x720;
        private const uint ResetAddress = 0x800;

        private static readonly DeviceName Engine = new DeviceName("Engine");

        /// <summary>
        /// Work posted by the view models runs only when a test pumps this context.
        /// </summary>
        private readonly PumpContext _context = new PumpContext();
        private readonly TestDevice _device = new TestDevice();
        private readonly TestSession _session;
        private readonly ParameterDocument _document;
        private readonly ParameterDocumentUserRegistry _registry = new ParameterDocumentUserRegistry();
        private readonly ParameterPollingGroupProvider _polling = new ParameterPollingGroupProvider();
        /// <summary>
        /// Answers the confirmation prompt in the function tests.
        /// </summary>
        private readonly Mock<IUserInteraction> _userInteraction = new Mock<IUserInteraction>();
        private readonly LookupTableDescriptor _boost;
        private readonly LookupTableDescriptor _grid;
        private readonly FunctionDescriptor _reset;

        public DescriptorsAtoLTests()
        {
            // Set before the session and view models are built; Dispose clears it so that later
            // tests in the collection start without it.
            SynchronizationContextProvider.Singleton.Context = _context;
            var sid = TestSid.Create();
            // A curve indexed by Speed, a 2 x 3 map, and a function started by writing 1.
            _boost = new LookupTableDescriptor(TestSid.Basic("Boost", BoostAddress, new ArrayDescriptor(TestSid.Int16, 3)),
                new[] { TestSid.Basic("BoostAxis", BoostAxisAddress, new ArrayDescriptor(TestSid.Int16, 3)) }, new[] { new ParameterName("Speed") });
            sid.LookupTableDescriptors.Add(_boost.Name, _boost);
            // The map's two index arrays have no index parameter names, unlike the curve, which is
            // indexed by Speed.
            _grid = new LookupTableDescriptor(TestSid.Basic("Grid", GridAddress, new ArrayDescriptor(TestSid.Int16, 6)),
                new[]
                {
                    TestSid.Basic("GridRows", GridRowsAddress, new ArrayDescriptor(TestSid.Int16, 2)),
                    TestSid.Basic("GridColumns", GridColumnsAddress, new ArrayDescriptor(TestSid.Int16, 3))
                }, new ParameterName[] { null, null });
            sid.LookupTableDescriptors.Add(_grid.Name, _grid);
            _reset = new FunctionDescriptor(new ParameterName("Reset"), TestSid.Basic("ResetInvoke", ResetAddress, TestSid.Int32), 1,
                null, null, "Reset the engine?");
            sid.FunctionDescriptors.Add(_reset.Name, _reset);

            _session = new TestSession(_device, sid);
            _session.Connect();
            _document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(Engine, sid), _session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);

            var axisType = new ArrayDescriptor(TestSid.Int16, 3);
            // The curve maps index values 0, 50 and 100 to outputs 10, 20 and 30. Speed is stored
            // as 60, so the operating point falls between the second and third index values.
            _device.Store(BoostAxisAddress, axisType, new TextValue(new[] { "0", "50", "100" }));
            _device.Store(BoostAddress, axisType, new TextValue(new[] { "10", "20", "30" }));
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("60"));
            _device.Store(GridRowsAddress, new ArrayDescriptor(TestSid.Int16, 2), new TextValue(new[] { "0", "1" }));
            _device.Store(GridColumnsAddress, axisType, new TextValue(new[] { "0", "1", "2" }));
            // Stored row by row: row 0 is 1, 2, 3 and row 1 is 4, 5, 6.
            _device.Store(GridAddress, new ArrayDescriptor(TestSid.Int16, 6), new TextValue(new[] { "1", "2", "3", "4", "5", "6" }));
            // An invoke value of 0 means the function is not running.
            _device.Store(ResetAddress, TestSid.Int32, new TextValue("0"));
        }

        public void Dispose()
        {
            _registry.Dispose();
            _polling.Dispose();
            SynchronizationContextProvider.Singleton.Context = null;
        }

        private ToolParameterName Name(string parameter) => new ToolParameterName(Engine, new ParameterName(parameter));

        /// <summary>
        /// Cell values in the grid's own order, row by row.
        /// </summary>
        private static string[] Values(ArrayGridViewModel grid) => grid.CellViewModels.Select(cell => cell.ParameterValue).ToArray();

        /// <summary>
        /// Indices of the highlighted cells; every other cell maps to -1, which the Where drops.
        /// </summary>
        private static int[] Highlighted(ArrayGridViewModel grid) => grid.CellViewModels
            .Select((cell, index) => cell.Background == ArrayGridCellViewModel.BackgroundState.Highlighted ? index : -1).Where(index => index >= 0).ToArray();

        [Fact]
        public void LookupTable2DShowsTheTableHighlightsTheOperatingPointAndWritesAnEditedCell()
        {
            var descriptor = new LookupTable2DDescriptor(new LocalizedString("Speed"), new LocalizedString("Boost"), Name("Boost"), _boost);
            using (var viewModel = new LookupTable2DViewModel(descriptor, null, _registry, () => _polling, _userInteraction.Object, null))
            {
                // The view model is created first and gets the document through the registry
                // afterwards.
                _registry.ParametersAvailable(_document);

                // Reads arrive asynchronously, so the test pumps until the values appear.
                Assert.True(_context.PumpUntil(() => Values(viewModel.OutputArrayGridViewModel).SequenceEqual(new[] { "10", "20", "30" })));
                Assert.Equal(new[] { "0", "50", "100" }, Values(viewModel.IndexArrayGridViewModel));
                // Speed 60 lies between the index values 50 and 100.
                Assert.True(_context.PumpUntil(() => Highlighted(viewModel.IndexArrayGridViewModel).SequenceEqual(new[] { 1, 2 })));
                // The output cells are highlighted at the same positions as the index cells.
                Assert.Equal(new[] { 1, 2 }, Highlighted(viewModel.OutputArrayGridViewModel));

                var output = viewModel.OutputArrayGridViewModel;
                // Selects the third cell, whose write is checked at element 2 below.
                output.SetSelectedRange(2, 0, 2, 0);
                Assert.False(output.CanCommitValue("fast"));
                // Text that is not a number, and 40000, which is beyond Int16, are both refused;
                // the range failure shows in Error.
                Assert.False(output.CanCommitValue("40000"));
                Assert.Contains("Range", output.Error);
                Assert.True(output.CanCommitValue("35"));
                output.CommitValue("35");
                // The device's element 2 and the grid's third cell both end at 35.
                Assert.True(_context.PumpUntil(() => _device.Load(BoostAddress, new ArrayDescriptor(TestSid.Int16, 3)).Elements[2].ToString() == "35"));
                Assert.True(_context.PumpUntil(() => Values(output)[2] == "35"));

                // Speed 20 lies between the index values 0 and 50, so the highlight moves to cells
                // 0 and 1.
                _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("20"));
                Assert.True(_context.PumpUntil(() => Highlighted(viewModel.IndexArrayGridViewModel).SequenceEqual(new[] { 0, 1 })));
            }
        }

        [Fact]
        public void LookupTable3DWithSwappedIndicesShowsTheOutputTransposedAndKeepsItsAxesInACopy()
        {
            // The vertical index format is set before the swap, so the test can see the format
            // follow its axis.
            var descriptor = new LookupTable3DDescriptor(Name("Grid"), _grid) { VerticalIndexNumberFormat = new NumberFormat(NumberFormat.NumberFormats.Fixed, 1) };
            Assert.Equal(new LocalizedString("GridRows"), descriptor.VerticalIndexLabel);
            // Before the swap, rows come from index array 0 (two values) and columns from index
            // array 1 (three values).
            Assert.Equal(2, descriptor.Rows);
            Assert.Equal(3, descriptor.Columns);

            descriptor.SwapIndices = true;
            Assert.Equal("GridColumns", descriptor.VerticalIndexLabel.DefaultText);
            Assert.Equal("GridRows", descriptor.HorizontalIndexLabel.DefaultText);
            Assert.Equal(NumberFormat.NumberFormats.Fixed, descriptor.HorizontalIndexNumberFormat.NumberFormatType);
            Assert.Equal(3, descriptor.Rows);
            Assert.Equal(2, descriptor.Columns);

            // The copy keeps the swap, so its labels and dimensions come out swapped as well.
            var copy = descriptor.DeepCopy<LookupTable3DDescriptor>();
            Assert.True(copy.SwapIndices);
            Assert.Equal("GridColumns", copy.VerticalIndexLabel.DefaultText);
            Assert.Equal(3, copy.Rows);

            using (var viewModel = new LookupTable3DViewModel(descriptor, null, _registry, () => _polling, _userInteraction.Object, null))
            {
                _registry.ParametersAvailable(_document);
                var output = viewModel.OutputArrayGridViewModel;
                // The swapped grid has three rows and two columns.
                Assert.Equal(3, output.RowCount);
                Assert.Equal(2, output.ColumnCount);
                // Output element (row index i0, column index i1) is i0 * 3 + i1; swapped, i1 runs down the grid.
                Assert.True(_context.PumpUntil(() => Values(output).SequenceEqual(new[] { "1", "4", "2", "5", "3", "6" })));
                // The horizontal axis is now index array 0, with the format that axis had.
                Assert.True(_context.PumpUntil(() => Values(viewModel.HorizontalIndexArrayGridViewModel).SequenceEqual(new[] { "0.0", "1.0" })));
            }
        }

        [Fact]
        public void FunctionButtonStartsTheFunctionOnlyWhenConfirmedAndShowsItRunning()
        {
            var descriptor = new FunctionButtonDescriptor(new LocalizedString("Reset"), Name("Reset"), _reset,
                new SerializableColor(SerializableColor.KnownColor.Black), new SerializableColor(SerializableColor.KnownColor.White));
            using (var viewModel = new FunctionButtonViewModel(descriptor, _registry, () => _polling, null, _userInteraction.Object))
            {
                _registry.ParametersAvailable(_document);
                // The button is pressed only after it reports Connected.
                Assert.True(_context.PumpUntil(() => viewModel.Status == ParameterStatus.Connected));

                // Declining the prompt writes nothing; one pump gives any queued write a chance to
                // run before the write count is checked.
                _userInteraction.Setup(ui => ui.AskUserYesNo(It.IsAny<string>(), It.IsAny<string>())).Returns(false);
                viewModel.Execute();
                _context.Pump();
                Assert.Equal(0, _device.Writes);

                _userInteraction.Setup(ui => ui.AskUserYesNo(It.IsAny<string>(), It.IsAny<string>())).Returns(true);
                viewModel.Execute();
                // The flag is set as soon as Execute returns, before the write reaches the device.
                Assert.True(viewModel.IsWriteInProgress);
                Assert.True(_context.PumpUntil(() => _device.Load(ResetAddress, TestSid.Int32).ToString() == "1"));
                // The device reports the function running through the invoke parameter, then done.
                Assert.True(_context.PumpUntil(() => viewModel.IsWriteInProgress));
                // When the device sets the invoke parameter back to 0, the in-progress state ends.
                _device.Store(ResetAddress, TestSid.Int32, new TextValue("0"));
                Assert.True(_context.PumpUntil(() => !viewModel.IsWriteInProgress && viewModel.Status == ParameterStatus.Connected));
                // No error dialog is shown at any point.
                _userInteraction.Verify(ui => ui.DisplayError(It.IsAny<string>(), It.IsAny<string>()), Times.Never);
            }
        }

        [Fact]
        public void FunctionButtonForAFunctionTheDeviceLacksIsInError()
        {
            // The button's parameter is Stop, while the SID registers only Reset as a function.
            var descriptor = new FunctionButtonDescriptor(new LocalizedString("Stop"), Name("Stop"), _reset,
                new SerializableColor(SerializableColor.KnownColor.Black), new SerializableColor(SerializableColor.KnownColor.White));
            using (var viewModel = new FunctionButtonViewModel(descriptor, _registry, () => _polling, null, _userInteraction.Object))
            {
                _registry.ParametersAvailable(_document);
                // The status is ArgumentInvalid as soon as the document arrives, with no pumping
                // needed.
                Assert.Equal(ParameterStatus.ArgumentInvalid, viewModel.Status);
                // A button in this error state is left out of the tab order.
                Assert.False(viewModel.TabStop);
            }
        }
    }
}
