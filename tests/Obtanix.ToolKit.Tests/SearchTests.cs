/*
 * Checks search, replace, navigation and undo on a tool document built from a pump SID, and search
 * on a settings tree. The constructor inserts a new first page into the current online view. That
 * page holds two toggle buttons bound to the same parameter, Motor.Speed, which differ only by
 * their texts Start and Stop. DesignerSearchProvider gives the engine the tool's views and that
 * page, with the view as its parent. Searches pass every property category, and results are cast
 * to SearchableProperty to filter them by property name or by the node searched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own SID, tool and buttons,
    /// and Dispose releases them afterwards.
    /// </summary>
    public class SearchTests : IDisposable
    {
        /// <summary>
        /// The search targets of a designer showing the first page of the tool's online view.
        /// </summary>
        private sealed class DesignerSearchProvider : IToolGraphSearchProvider
        {
            private readonly ToolDocument _tool;

            public DesignerSearchProvider(ToolDocument tool)
            {
                _tool = tool;
            }

            public ToolGraphNodeSearchInfo[] GetViews() => _tool.AllViews.Select(view => new ToolGraphNodeSearchInfo(view, new Stack<IToolGraphNode>())).ToArray();

            /// <summary>
            /// The visible pages are just the current page, so the page scope and the visible-pages
            /// list look at the same page.
            /// </summary>
            public ToolGraphNodeSearchInfo[] GetCurrentViewVisiblePages() => new[] { GetCurrentPage() };

            public ToolGraphNodeSearchInfo GetCurrentView() => new ToolGraphNodeSearchInfo(_tool.CurrentOnlineView, new Stack<IToolGraphNode>());

            public ToolGraphNodeSearchInfo GetCurrentPage()
            {
                var parents = new Stack<IToolGraphNode>();
                parents.Push(_tool.CurrentOnlineView);
                // Page 0 is the page the test constructor inserted at index 0, the one holding
                // Start and Stop.
                return new ToolGraphNodeSearchInfo(_tool.CurrentOnlineView.Pages.GetPage(0), parents);
            }

            public ToolGraphNodeSearchInfo[] GetCurrentSelection() => new ToolGraphNodeSearchInfo[0];
        }

        /// <summary>
        /// Every value of the category enumeration, so no search here is narrowed by category
        /// unless it passes its own list.
        /// </summary>
        private static readonly SearchableProperty.PropertyCategory[] AllCategories =
            (SearchableProperty.PropertyCategory[])Enum.GetValues(typeof(SearchableProperty.PropertyCategory));

        private readonly PumpSid _sid = new PumpSid();
        private readonly ToolDocument _tool;
        private readonly ToggleButtonDescriptor _start;
        private readonly ToggleButtonDescriptor _stop;

        public SearchTests()
        {
            _tool = new ToolDocument(_sid.Document);
            var device = _tool.CurrentOnlineView.GetDeviceName(string.Empty);
            var page = _tool.CurrentOnlineView.Pages.InsertNewPageAt(0);
            // Start and Stop share one parameter, so a parameter-name search finds both, and only
            // the node or the text tells the hits apart.
            _start = new ToggleButtonDescriptor(new ToolParameterName(device, new ParameterName("Motor.Speed"))) { TrueText = new LocalizedString("Start") };
            _stop = new ToggleButtonDescriptor(new ToolParameterName(device, new ParameterName("Motor.Speed"))) { TrueText = new LocalizedString("Stop") };
            page.AddChild(_start);
            page.AddChild(_stop);
        }

        public void Dispose()
        {
            _tool.Dispose();
            _sid.Dispose();
        }

        /// <summary>
        /// Casts the result, so it throws InvalidCastException for any item that is no
        /// SearchableProperty.
        /// </summary>
        private static string PropertyName(ISearchResultItem item) => ((SearchableProperty)item).PropertyName;

        [Fact]
        public void AParameterNameFoundInTheToolIsReplaced()
        {
            // With true the engine offers the EntireTool scope; built with false, as in the third
            // test, it offers only the current view and page. The last argument hands back each
            // property unchanged.
            var engine = new ToolGraphSearchAndReplaceEngine(new DesignerSearchProvider(_tool), null, true, (owner, property) => property);
            Assert.Contains(SearchScopeEnum.EntireTool, engine.AllowedSearchScopes);

            var regex = RegexPatternBuilder.GetWildcardPattern("Motor.Sp*", false, false);
            // Only parameter-name hits are kept: one per button, since both are bound to
            // Motor.Speed.
            var found = engine.Search(regex, SearchScopeEnum.EntireTool, AllCategories).Where(item => PropertyName(item) == "ParameterName").ToList();
            Assert.Equal(2, found.Count);
            Assert.All(found, item => Assert.Equal("Online View", item.ViewName));

            // Picks Stop's hit by the node it was found on, because both hits have the same text.
            var ofStop = found.Single(item => ((SearchableProperty)item).NodeSearchInfo.NodeToBeSearched == _stop);
            // The pattern matches just Speed inside Motor.Speed, so Replace rewrites that part
            // only. Motor.Speed becomes Motor.Temperature on Stop, while Start, a separate result,
            // keeps its name.
            Assert.True(engine.Replace(ofStop, RegexPatternBuilder.GetEscapedPattern("Speed", true, true), "Temperature"));
            Assert.Equal("Motor.Temperature", _stop.ParameterName.ToString());
            Assert.Equal("Motor.Speed", _start.ParameterName.ToString());

            // The page scope finds the button texts too; a case-sensitive whole word misses "start".
            var texts = engine.Search(RegexPatternBuilder.GetRegexPattern("St(art|op)", true, true), SearchScopeEnum.CurrentPage, AllCategories);
            Assert.Equal(new[] { "Start", "Stop" }, texts.Select(item => item.FullText).OrderBy(text => text));
            Assert.Empty(engine.Search(RegexPatternBuilder.GetEscapedPattern("start", true, true), SearchScopeEnum.CurrentPage, AllCategories));
        }

        [Fact]
        public void AHitOnAPageTwoFoldersDeepNamesThatPageAndGoingToItShowsThePageAndSelectsTheControl()
        {
            // Builds view, Service, Motors, Pump, group and Flow, so the hit lies on a page nested
            // two folders deep and inside a group.
            var service = new PageFolderDescriptor("Service");
            var motors = new PageFolderDescriptor("Motors");
            var pump = new Page("Pump");
            var group = new ParameterGroupDescriptor();
            var flow = new ToggleButtonDescriptor(_start.ToolParameterName) { TrueText = new LocalizedString("Flow") };
            _tool.CurrentOnlineView.PageContainers.AddFolder(service);
            service.PageContainers.AddFolder(motors);
            motors.PageContainers.AddPage(pump);
            pump.AddChild(group);
            group.AddChild(flow);
            var engine = new ToolGraphSearchAndReplaceEngine(new DesignerSearchProvider(_tool), null, true, (owner, property) => property);

            // EntireTool reaches pages inside folders; Assert.Single also proves that no other
            // node's text matches Flow.
            var hit = Assert.Single(engine.Search(RegexPatternBuilder.GetEscapedPattern("Flow", true, true), SearchScopeEnum.EntireTool, AllCategories));
            Assert.Equal("Pump", hit.PageName);

            var pages = new PagesViewModel(_tool.CurrentOnlineView, new ServiceContainer(), Moq.Mock.Of<IUserInteraction>(), true);
            var selection = new Moq.Mock<IComponentSelectionService>();
            // Navigation shows the hit's page and hands the selection service the nodes between
            // that page and the control.
            new PageNavigationService(pages, selection.Object).NavigateTo(hit);
            Assert.Same(pump, pages.CurrentPage);
            // The path below the page, outermost first.
            selection.Verify(service => service.SelectComponent(Moq.It.Is<Stack<IToolGraphNode>>(path => path.SequenceEqual(new IToolGraphNode[] { group, flow })), Moq.It.IsAny<Action>()));
        }

        [Fact]
        public void AResultChangedSinceTheSearchIsNotReplacedAndAFailedReplaceIsReported()
        {
            var engine = new ToolGraphSearchAndReplaceEngine(new DesignerSearchProvider(_tool), null, false, (owner, property) => property);
            Assert.Equal(new[] { SearchScopeEnum.CurrentView, SearchScopeEnum.CurrentPage }, engine.AllowedSearchScopes);

            // Escaped, so the dot in Motor.Speed matches only a literal dot.
            var regex = RegexPatternBuilder.GetEscapedPattern("Motor.Speed", false, false);
            // Run mode searches the pages shown.
            var found = engine.Search(regex, SearchScopeEnum.CurrentView, AllCategories).Where(item => PropertyName(item) == "ParameterName").ToList();
            Assert.Equal(2, found.Count);

            var ofStart = found.Single(item => ((SearchableProperty)item).NodeSearchInfo.NodeToBeSearched == _start);
            // The parameter changes after the search, so the stored hit no longer matches its
            // node's value.
            _start.ParameterName = new ParameterName("Motor.Temperature");
            // Replace still returns true, but it leaves the changed name as it is instead of
            // writing Motor.Other.
            Assert.True(engine.Replace(ofStart, regex, "Motor.Other"));
            Assert.Equal("Motor.Temperature", _start.ParameterName.ToString());

            var failing = new Moq.Mock<ISearchResultItem>();
            failing.SetupGet(item => item.FullText).Returns("Motor.Speed");
            failing.Setup(item => item.ReplaceText(Moq.It.IsAny<string>())).Throws(new InvalidOperationException("read only"));
            failing.SetupProperty(item => item.ReplacementError);
            // The exception does not escape: Replace returns false and puts the exception's
            // message into the result's ReplacementError.
            Assert.False(engine.Replace(failing.Object, regex, "Motor.Other"));
            Assert.Equal("read only", failing.Object.ReplacementError);
        }

        [Fact]
        public void DesignChangesOnAPageAreUndoneAndRedoneInTurn()
        {
            var page = _tool.CurrentOnlineView.Pages.GetPage(0);
            var history = page.ChangeHistory;
            // Cleared so that the buttons the constructor added are not in the history; the three
            // changes below become the only entries.
            history.Clear();

            var gauge = new ToggleButtonDescriptor(_start.ToolParameterName) { TrueText = new LocalizedString("Pump") };
            page.AddChild(gauge);
            gauge.Location = new SerializablePoint(40, 80);
            page.RemoveChild(_stop);
            // Of the three recorded operations, the one at index 1 is the move.
            Assert.Equal(new[] { "Change Location" }, history.UndoHistory.Skip(1).Take(1).Select(operation => operation.ToString()));

            // Undo runs in reverse: first the removal of Stop, then the move back to X 0, then the
            // addition of the new button.
            history.Undo();
            Assert.Contains(_stop, page.Children);
            history.Undo();
            Assert.Equal(0, gauge.Location.X);
            history.Undo();
            Assert.DoesNotContain(gauge, page.Children);
            Assert.Empty(history.UndoHistory);
            Assert.Throws<InvalidOperationException>(() => history.Undo());

            // Two redos bring back the addition and the move; the removal of Stop stays in the
            // redo history.
            history.Redo();
            history.Redo();
            Assert.Contains(gauge, page.Children);
            Assert.Equal(new SerializablePoint(40, 80), gauge.Location);
            Assert.Single(history.RedoHistory);

            // A new change drops what could still be redone.
            gauge.TrueText = new LocalizedString("Fan");
            Assert.Empty(history.RedoHistory);
            // Stop's removal was the dropped entry, so Stop stays on the page.
            Assert.Contains(_stop, page.Children);
        }

        /// <summary>
        /// A setting in a settings tree, searched by its identifier and bound to a parameter.
        /// </summary>
        private sealed class SettingNode : TreeNode, ITreeSearchable, IParameterAssociate
        {
            /// <summary>
            /// The node adds itself to its parent's Nodes, so callers create it without adding it,
            /// unlike the plain TreeNode used for Motor.
            /// </summary>
            public SettingNode(string name, TreeNode parent, string parameterName)
                : base(name, parent)
            {
                ParameterName = new ParameterName(parameterName);
                parent.Nodes.Add(this);
            }

            public bool IncludedInFiltering => true;

            public ParameterName ParameterName { get; }

            public DeviceName DeviceName => null;

            /// <summary>
            /// Set when a search result is navigated to, and cleared again by the result's
            /// ClearHighlight.
            /// </summary>
            public SearchableProperty HighlightedProperty { get; set; }

            public int NavigationCount { get; private set; }

            public void Navigate() => NavigationCount++;

            /// <summary>
            /// Yields one property per node: its name, under the Identifier category. The name is
            /// read through a lambda when the property is evaluated rather than copied here.
            /// </summary>
            public IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
            {
                yield return new StringSearchableProperty(this, "Identifier", () => Name, null, "SettingTreeXAML",
                    new ToolGraphNodeSearchInfo(null, parents), SearchableProperty.PropertyCategory.Identifier);
            }
        }

        [Fact]
        public void SettingsAreFoundInASettingsTreeByNameAndByValue()
        {
            var root = new TreeNode("Pump", null);
            var motor = new TreeNode("Motor", root);
            root.Nodes.Add(motor);
            var speed = new SettingNode("Speed", motor, "Motor.Speed");
            var temperature = new SettingNode("Temperature", motor, "Motor.Temperature");
            new SettingNode("Temperature offset", root, "TemperatureOffset");
            var values = new Moq.Mock<ISearchableParameterDocument>();
            // Speed's only value is 1500, and it is returned only when the regex matches it;
            // Temperature's setup returns no values.
            values.Setup(document => document.SearchValue(Moq.It.IsAny<System.Text.RegularExpressions.Regex>(), speed.ParameterName))
                .Returns((System.Text.RegularExpressions.Regex regex, ParameterName name) => new[] { "1500" }.Where(value => regex.IsMatch(value)).ToArray());
            values.Setup(document => document.SearchValue(Moq.It.IsAny<System.Text.RegularExpressions.Regex>(), temperature.ParameterName)).Returns(new string[0]);
            var engine = new GenericSettingsSearchEngine(root, values.Object);

            // Settings right under the root are not searched.
            var found = engine.Search(RegexPatternBuilder.GetWildcardPattern("temp*", false, false), SearchScopeEnum.EntireTool, AllCategories);
            // Only Temperature: Speed does not match, and Temperature offset is not searched.
            var result = Assert.Single(found);
            Assert.Equal("Temperature", result.FullText);
            // The page name of a settings hit is the name of the node the setting sits under.
            Assert.Equal("Motor", result.PageName);
            Assert.Equal("Identifier", result.DisplayablePropertyName);

            var resultItem = (GenericSettingsSearchResultItemBase)result;
            // Navigating expands the parent node, calls the setting's Navigate once and highlights
            // the matched property.
            resultItem.Navigate();
            Assert.True(motor.IsExpanded);
            Assert.Equal(1, temperature.NavigationCount);
            Assert.Equal("Temperature", temperature.HighlightedProperty.FullText);
            resultItem.ClearHighlight();
            Assert.Null(temperature.HighlightedProperty);

            // No node name matches 15 followed by digits, so the one hit is Speed's value 1500
            // from the parameter document.
            var byValue = engine.Search(RegexPatternBuilder.GetRegexPattern("15\\d+", false, false), SearchScopeEnum.EntireTool, AllCategories);
            Assert.Equal("1500", Assert.Single(byValue).FullText);
            Assert.Equal("Parameter Value", byValue[0].DisplayablePropertyName);
            // With only the Identifier category, the value search is skipped and nothing is found.
            Assert.Empty(engine.Search(RegexPatternBuilder.GetRegexPattern("15\\d+", false, false), SearchScopeEnum.EntireTool,
                new[] { SearchableProperty.PropertyCategory.Identifier }));
        }
    }
}
