using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitCore.ToolValidation;
using Obtanix.ToolKitCore.ToolValidation.Export;

namespace Obtanix.ToolKitWpf.ToolDesigner.ViewModels
{
    /// <summary>
    /// The validation tab of the design tools: the tool's validation rules (each may be turned on
    /// or off), their results after a validation, and going to the component a result is about
    /// (the tool explorer then shows it; NavigationFinished tells with the path gone to), and the
    /// results exported to a CSV file.
    /// </summary>
    public class ValidationPanelViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ToolDocument _toolDocument;
        private readonly ToolKitSelectionService _toolKitSelectionService;
        private readonly IUserInteraction _userInteraction;
        private readonly ITelemetry _telemetry;

        public ValidationPanelViewModel(ToolDocument toolDocument, ToolKitSelectionService toolKitSelectionService, IUserInteraction userInteraction, ITelemetry telemetry)
        {
            _toolDocument = toolDocument;
            _toolKitSelectionService = toolKitSelectionService;
            _userInteraction = userInteraction;
            _telemetry = telemetry;
            Rules = new ObservableCollection<IToolValidationRule>
            {
                new InvalidLocationToolValidationRule(toolDocument, true, true),
                new InvalidSizeToolValidationRule(toolDocument, true, true),
                new MultipleIdentifiersToolValidationRule(toolDocument, true, true),
                new NavigationButtonToolValidationRule(toolDocument, true, true),
                new ParameterNotFoundInSidToolValidationRule(toolDocument, true, true),
                new DuplicatedPageParametersToolValidationRule(toolDocument, true, true),
                new ReadOnlyUpdateContinuouslyToolValidationRule(toolDocument, true, true),
                new ReadWriteUpdateContinuouslyToolValidationRule(toolDocument, true, true),
                new SidParametersNotUsedToolValidationRule(toolDocument, false, true)
            };
            ValidationResults = new ObservableCollection<IValidationResult>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after going to a result's component, with the path from its view down to it.
        /// </summary>
        public event Action<Stack<IToolGraphNode>> NavigationFinished;

        public ObservableCollection<IToolValidationRule> Rules { get; }

        public ObservableCollection<IValidationResult> ValidationResults { get; }

        public int ValidationResultsCount => ValidationResults.Count;

        private string ToolName => _toolDocument.ToolName?.ToString();

        /// <summary>
        /// Runs the rules turned on; the results of those shown are listed. Usage reporting hears
        /// of every result, shown or not.
        /// </summary>
        public void Validate()
        {
            var allResults = new List<IValidationResult>();
            _userInteraction.Wait();
            try
            {
                ValidationResults.Clear();
                foreach (var rule in Rules.Where(rule => rule.IsSelected))
                {
                    var results = rule.Validate().ToList();
                    allResults.AddRange(results);
                    if (rule.ShowResults)
                    {
                        foreach (var result in results)
                        {
                            ValidationResults.Add(result);
                        }
                    }
                }
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
            SignalPropertyChanged(nameof(ValidationResultsCount));
            _telemetry.ToolValidated(ToolName, Rules, allResults);
        }

        public bool CanExport()
        {
            return ValidationResults.Count > 0;
        }

        /// <summary>
        /// Writes the results listed to a CSV file the user names: a block for each rule shown.
        /// </summary>
        public void Export()
        {
            if (!_userInteraction.PromptToSaveFileName(out string fileName, ToolName + " Validation Results", string.IsNullOrEmpty(_toolDocument.FileName) ? null : Path.GetDirectoryName(_toolDocument.FileName),
                "CSV files (*.csv)|*.csv", "Export Validation Results", ToolValidationResultsCsvExporter.ExportFileExtension))
            {
                return;
            }

            try
            {
                using (var stream = File.Create(fileName))
                using (var exporter = new ToolValidationResultsCsvExporter())
                {
                    exporter.Export(stream, ToolName, Rules.OfType<ToolValidationRule>(), ValidationResults);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                _userInteraction.DisplayError("Export Validation Results", "The validation results could not be written to '" + fileName + "': " + exception.Message);
            }
        }

        public bool CanNavigate(IValidationResult validationResult)
        {
            return validationResult != null && validationResult.CanNavigate && validationResult.NavigationObject is ToolGraphNodeSearchInfo;
        }

        /// <summary>
        /// Selects the result's component in its view (the view and page are shown).
        /// </summary>
        public void Navigate(IValidationResult validationResult)
        {
            if (!CanNavigate(validationResult))
            {
                return;
            }
            var searchInfo = (ToolGraphNodeSearchInfo)validationResult.NavigationObject;
            // The parents run from the nearest to the view; the path runs from the view (on top)
            // down to the component.
            var navigationStack = new Stack<IToolGraphNode>();
            navigationStack.Push(searchInfo.NodeToBeSearched);
            foreach (var parent in searchInfo.Parents)
            {
                navigationStack.Push(parent);
            }
            _toolKitSelectionService.NavigateToAndSelect(new Stack<IToolGraphNode>(new Stack<IToolGraphNode>(navigationStack)), true);
            NavigationFinished?.Invoke(navigationStack);
        }

        public void Dispose()
        {
            ValidationResults.Clear();
            Rules.Clear();
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
