/*
 * Gives view models a WPF way to talk to the user through IUserInteraction: message boxes, a busy
 * cursor, modal and non-modal dialogs, and file, folder and credential prompts, all parented to
 * one owner window. ShowDialog maps a view model to its view through a chain of type tests and
 * sets the view's owner. For many dialogs it also hands the view model a child WpfUserInteraction
 * owned by that dialog, so prompts raised from inside it stack above it. File prompts go through
 * ShowDpiAwareFileDialog, which switches the thread to system DPI awareness around the common
 * dialog and then restores it. Per-instance state is the wait-cursor count, the logic-manager view
 * that CloseDialog can close and the login view model that blocks a second login prompt. Precision
 * and folder preferences live in the shared WpfApplicationProperties singleton.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Settings;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending.Export;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKitWpf.Dialogs;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.Utility;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.ViewModels.DataLog;
using Obtanix.ToolKitWpf.Views;
using Obtanix.ToolKitWpf.Views.Dialogs;
using Obtanix.ToolKitWpf.Views.Security;
using Obtanix.ToolKitWpf.Security;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.ToolKitWpf.SidSelection;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.ToolKitWpf.ToolDesigner;

namespace Obtanix.ToolKitWpf
{
	/// <summary>
	/// Provides a mechanism for doing UI work from a view model
	/// </summary>
	public class WpfUserInteraction : IUserInteraction, IDisposable
	{
		/// <summary>
		/// Caption used by message boxes whenever the caller passes a null or empty title.
		/// </summary>
		private readonly string _defaultTitle;

		/// <summary>
		/// Parent of every message box and dialog opened through this instance; cleared by Dispose.
		/// </summary>
		private Window _owner;
        /// <summary>
        /// Counts Wait calls not yet matched by StopWaiting, so nested busy sections keep the wait
        /// cursor until the outermost one ends.
        /// </summary>
        private int _waitingReferenceCount;

        /// <summary>
        /// Holds the logic-manager edit view only while its modal dialog is open, so CloseDialog
        /// can dismiss it from elsewhere; null at all other times.
        /// </summary>
        private Window _view;

        /// <summary>
        /// Non-null while a device login prompt is pending or showing, which makes further device
        /// login requests return at once.
        /// </summary>
        private SecurityLoginViewModel _securityLoginViewModel;

		/// <summary>
		/// Each filter string is a sequence of description|pattern pairs separated by '|', the form
		/// the Win32 file dialogs expect; this one accepts both settings extensions for opening.
		/// </summary>
		public static readonly string SettingsFileFilter = "Settings Files (*.wset; *.tc)| *.wset;*.tc";
		/// <summary>
		/// Saving offers only the .wset extension, unlike the open filter above.
		/// </summary>
		public static readonly string SaveSettingsFileFilter = "Settings Files (*.wset)| *.wset";
		private readonly string ToolsFileFilter = "Tools (*.wtool; *.wstool)|*.wtool;*.wstool";
		private readonly string DataLogFileFilter = "Data Log Files (*.wlog;*.log;*.wdlop;*.csv;*.tmd)|*.wlog;*.log;*.wdlop;*.csv;*.tmd";
		private readonly string DataLogOptionsFileFilter = "Data Log Options (*.wdlop)|*.wdlop";
		private readonly string UserOptionsFileFilter = "User Options (*.wusop)|*.wusop";
		/// <summary>
		/// Placed first in the combined open filter built by PromptForToolOrSettingsOrDataLogFile,
		/// so the dialog starts by showing every supported type.
		/// </summary>
		private readonly string AllFilesFilter = "All Files (*.wtool; *.wstool; *.wset; *.tc; *.wlog;*.log;*.wdlop;*.csv;*.tmd)|*.wtool;*.wstool;*.wset;*.tc;*.wlog;*.log;*.wdlop;*.csv;*.tmd";
		/// <summary>
		/// Compared against the lowercased extension in OpenImageFiles to pick vector loading over
		/// bitmap loading.
		/// </summary>
		private const string SvgExtension = ".svg";
		/// <summary>
		/// Files with this extension are gzip-decompressed before being handed to the vector image
		/// loader.
		/// </summary>
		private const string SvgzExtension = ".svgz";
		/// <summary>
		/// Adds an "All files" pair after the image pair, so the user can still pick a file whose
		/// extension is not listed.
		/// </summary>
		public static readonly string ImageFileFilter = "Image Files(*.gif;*.jpg;*.jpeg;*.bmp;*.png;*.ico;*.svg;*.svgz)|" +
													"*.gif;*.jpg;*.jpeg;*.bmp;*.png;*.ico;*.svg;*.svgz" +
													"|All files (*.*)|*.*";
		private const string SaveSettingsDialogName = "Save Settings File";
		private const string SecurityLibraryFilter = "Security Libraries (*.dll)|*.dll";
		private const string HtmlFileFilter = "Web Page (*.htm)|*.htm";
		private const string ToolHelpFilter = "Help files (*.chm; *.pdf)|*.chm;*.pdf";
		private const string GapFileFilter = "GAP Project (*GAP4)|*.GAP4";


		/// <summary>
		/// Constructor.  Requires an owner window.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="defaultWindowTitle">Window title to use in modal dialogs</param>
		public WpfUserInteraction(Window owner, string defaultWindowTitle, ITelemetry telemetry)
		{
			// Every dialog and message box from this instance is owned by this window, keeping it
			// on top of the owner and modal to it.
			_owner = owner;
			_defaultTitle = defaultWindowTitle;
            Telemetry = telemetry;
		}

		/// <summary>
		/// Clean up
		/// </summary>
		public void Dispose()
		{
			// Drops the reference to the owner window without closing it.
			_owner = null;
		}

		public object Owner
		{
			// Exposed as object so callers of the interface need no WPF reference.
			get { return _owner; }
		}


		/// <summary>
		/// Gets or sets the decimal precision (number of digits after the decimal) that will be shown for data values.
		/// </summary>
		public NumberFormat PreferredNumberFormat
		{
			// Pass-through to the application-wide singleton, so every WpfUserInteraction instance
			// sees the same precision.
			get { return WpfApplicationProperties.Singleton.DecimalPrecision; }
			set { WpfApplicationProperties.Singleton.DecimalPrecision = value; }
		}

		/// <summary>
		/// Gets the preferred settings file directory.
		/// </summary>
		public string PreferredSettingsFileDirectory
		{
			// Read from the shared application properties; the same directory is the fallback
			// start folder in PromptForSaveSettingsFileName and the start folder in
			// PromptForSecurityLibrary.
			get { return WpfApplicationProperties.Singleton.SettingsFileDirectory; }
		}

        /// <summary>
        /// UI telemetry entry point.
        /// </summary>
        public ITelemetry Telemetry { get; }

		public void ActivateOwner()
		{
			// Brings the owner window to the foreground.
			_owner.Activate();
		}

		/// <summary>
		/// Picks the caption for a message box: the given title unless it is null or empty, in
		/// which case the default title from the constructor.
		/// </summary>
		private string GetCaption(string title)
		{
			// An empty string counts as missing, so "" also yields the default title.
			if (!string.IsNullOrEmpty(title))
				return title;
			return _defaultTitle;
		}

		/// <summary>
		/// Windows Forms ShowDialog takes an IWin32Window, so the WPF owner is wrapped to act as
		/// the form's parent; the argument must be a System.Windows.Forms.Form or the cast throws.
		/// </summary>
		public void ShowWindowsFormsDialog(object windowsForm)
		{
			((System.Windows.Forms.Form)windowsForm).ShowDialog(new WindowWrapper(_owner));
		}

		/// <summary>
		/// Informs the user with the message provided.
		/// </summary>
		/// <param name="title"></param>
		/// <param name="message"></param>
		/// <returns>True if the user chose OK</returns>
		public bool InformUserAndWaitForAcknowledgement(string title, string message)
        {
            // An OK-only box, so the result is compared with OK to report the acknowledgement.
            return MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK;
        }
            

		public void InformUser(string title, string message)
		{
			MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Information);
		}

		public void WarnUser(string title, string message)
		{
			MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// Same Yes/No question as AskUserYesNo but shown with the warning icon.
		/// </summary>
		public bool WarnUserYesNo(string title, string question)
		{
			return MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
		}

		public void DisplayError(string title, string message)
		{
			MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// Static form for callers without an instance, such as the static OpenImageFiles; the
		/// title is used as given, with no fallback to a default caption.
		/// </summary>
		public static void DisplayError(Window owner, string title, string message)
		{
			MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// Shows the error icon, like DisplayError.
		/// </summary>
		public void DisplayErrorWithStopSign(string title, string message)
		{
			MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// Despite the name, this shows the warning icon, not the error icon.
		/// </summary>
		public void DisplayErrorWithExlamation(string title, string message)
		{
			MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		public UserSelection AskUserYesNoCancel(string title, string question)
		{
			// The raw MessageBoxResult is translated into the interface's UserSelection so view
			// models need no WPF types.
			return CreateUserSelection(MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButton.YesNoCancel, MessageBoxImage.Question));
		}

		public bool AskUserYesNo(string title, string question)
		{
			return MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
		}

		/// <summary>
		/// A Yes/No question shown with the error icon; true only when Yes is pressed.
		/// </summary>
		public  bool AskUserYesNoWithStopSign(string title, string question)
		{
			return MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes;
		}

        /// <summary>
        /// Returns true without asking when the user has turned off this prompt; otherwise shows a
        /// Yes/No box with a "don't show again" option and returns true only for Yes.
        /// </summary>
        public bool AskUserToEditPartialUndefinedSettingsFile()
        {
            // This property persists the user's choice, so once it is false the question is never
            // asked again and the edit proceeds.
            if (!WpfApplicationProperties.Singleton.PromptUserWhenCreatingSettingsAndAllowPartialIsUndefined)
                return true;

            YesNoDontShowAgainMessageBoxViewModel viewModel = new YesNoDontShowAgainMessageBoxViewModel("ToolKit", "Some devices may become inoperable if a complete settings file is not loaded.  Do you wish to continue modifying this settings file?");
            YesNoDontShowAgainMessageBoxView partialUndefinedWarningView = new YesNoDontShowAgainMessageBoxView()
            {
                DataContext = viewModel,
                Owner = _owner
            };
            partialUndefinedWarningView.ShowDialog();

            // The preference is switched off whichever button was pressed, so ticking the box and
            // answering No still suppresses all later prompts.
            if (viewModel.DontShowAgain)
            {
                WpfApplicationProperties.Singleton.PromptUserWhenCreatingSettingsAndAllowPartialIsUndefined = false;
            }

            return viewModel.Result == MessageBoxResult.Yes;
        }

		/// <summary>
		/// Shows a message with an apply-to-all style choice and returns whatever action the view
		/// model recorded when the dialog closed.
		/// </summary>
		public MultiOperationAction DisplayMultiOperationAction(string title, string message, string applyText)
		{
			MultiOperationMessageBoxViewModel viewModel = new MultiOperationMessageBoxViewModel(title, message, applyText);
			MultiOperationMessageBoxView multiOperationMessageBoxView = new MultiOperationMessageBoxView()
			{
				DataContext = viewModel,
				Owner = _owner
			};
			multiOperationMessageBoxView.ShowDialog();

			return viewModel.Result;
		}

		/// <summary>
		/// Instructs the user interaction component to show a busy cursor
		/// </summary>
		public void Wait()
		{
			// Sets the cursor on every call but only counts here; StopWaiting restores the arrow
			// when the count returns to zero.
			_owner.Cursor = Cursors.Wait;
			_waitingReferenceCount++;
		}

		/// <summary>
		/// Instructs the user interaction component to stop showing a busy cursor
		/// </summary>
		public void StopWaiting()
		{
			// Guards against going below zero when StopWaiting is called more often than Wait.
			if (_waitingReferenceCount > 0)
				_waitingReferenceCount--;

			// Example: Wait, Wait, StopWaiting leaves the count at 1 and the wait cursor showing;
			// a second StopWaiting brings it to 0 and restores the arrow. A call with the count
			// already at 0 also sets the arrow.
			if (_waitingReferenceCount <= 0)
				_owner.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Queries whether the user interaction component is showing a busy cursor
		/// </summary>
		public bool IsWaiting
		{
			// Reads the cursor itself rather than the counter, so a cursor changed by other code
			// also affects the answer.
			get { return _owner.Cursor == Cursors.Wait; }
		}


		/// <summary>
		/// Returns a clipboard object for copy and paste operations
		/// </summary>
		public AbstractClipboard Clipboard
		{
			// A new clipboard wrapper is created on each read.
			get { return new WpfClipboard(); }
		}

		/// <summary>
		/// (Optional) Sets the owner for the window passed in
		/// </summary>
		/// <param name="window">The window for which the owner should be specified.</param>
		public void SetOwner(object window)
		{
			// IMPORTANT: do not use Show() or ShowDialog() as part of this method.
			Window windowAsView;
			// The argument must be a WPF Window; anything else throws InvalidCastException.
			windowAsView = (Window)window;
			windowAsView.Owner = _owner;
		}

		public void RequestUIUpdate()
		{
			// Makes WPF's CommandManager raise RequerySuggested, so bound commands re-evaluate
			// CanExecute and buttons enable or disable without waiting for user input.
			System.Windows.Input.CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Shows a modal dialog for a ViewModel
		/// </summary>
		/// <param name="viewModel">The view model to show using MVVM.</param>
		/// <returns>True if the dialog was accepted, false if it was cancelled</returns>
		public bool ShowDialog(object viewModel)
		{
			// The type tests below run in order and the first match wins, so a view model that
			// derives from more than one listed type gets the earlier view. Each branch shows a
			// modal dialog and turns a null DialogResult into false.
			AboutViewModel aboutViewModel = viewModel as AboutViewModel;
			if (aboutViewModel != null)
			{
				var aboutView = new AboutView() { Owner = _owner, DataContext = viewModel };
				// The child interaction uses the about view as owner, so message boxes raised by
				// the view model appear over this dialog rather than behind it on the main window.
				aboutViewModel.SetUserInteraction(new WpfUserInteraction(aboutView, "ToolKit", Telemetry));
				return aboutView.ShowDialog().GetValueOrDefault();
			}

			OptionsViewModel optionsViewModel = viewModel as OptionsViewModel;
			if (optionsViewModel != null)
			{
				var optionsView = new OptionsView() { Owner = _owner, DataContext = viewModel };
				optionsViewModel.SetUserInteraction(new WpfUserInteraction(optionsView, "ToolKit", Telemetry));
				return optionsView.ShowDialog().GetValueOrDefault();
			}

			DiagnosticsViewModel diagnosticsViewModel = viewModel as DiagnosticsViewModel;
			if (diagnosticsViewModel != null)
			{
				var diagnosticsView = new DiagnosticsView() { Owner = _owner, DataContext = viewModel };
				diagnosticsViewModel.SetUserInteraction(new WpfUserInteraction(diagnosticsView, "ToolKit", Telemetry));
				return diagnosticsView.ShowDialog().GetValueOrDefault();
			}

			FoldersViewModel foldersViewModel = viewModel as FoldersViewModel;
			if (foldersViewModel != null)
			{
				var foldersView = new FoldersView() { Owner = _owner, DataContext = viewModel };
				foldersViewModel.SetUserInteraction(new WpfUserInteraction(foldersView, "ToolKit", Telemetry));
				return foldersView.ShowDialog().GetValueOrDefault();
			}

			SidSpecSelectorViewModel sidSpecSelectorViewModel = viewModel as SidSpecSelectorViewModel;
			if (sidSpecSelectorViewModel != null)
			{
				// The view binds to the selector's inner properties view model, not to the object
				// passed in, and that inner model also receives the child interaction.
				var sidSpecSelectorView = new SidSpecSelectorView() { Owner = _owner, DataContext = sidSpecSelectorViewModel.SidSpecSelectorPropertiesViewModel };
				sidSpecSelectorViewModel.SidSpecSelectorPropertiesViewModel.SetUserInteraction(new WpfUserInteraction(sidSpecSelectorView, "ToolKit", Telemetry));
				return sidSpecSelectorView.ShowDialog().GetValueOrDefault();
			}

			ImportViewsViewModel importViewsViewModel = viewModel as ImportViewsViewModel;
			if (importViewsViewModel != null)
			{
				var importViewsView = new ImportViewsView() { Owner = _owner, DataContext = viewModel };
				importViewsViewModel.SetUserInteraction(new WpfUserInteraction(importViewsView, "ToolKit", Telemetry));
				return importViewsView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is LanguageSelectionViewModel)
			{
				var languageSelectionView = new LanguageSelectionView() { Owner = _owner, DataContext = viewModel };
				return languageSelectionView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is OnlineViewSelectionViewModel)
			{
				var viewSelectionView = new OnlineViewSelectionView() { Owner = _owner, DataContext = viewModel };
				return viewSelectionView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is SealedToolFileCreationViewModel)
			{
				var toolDeploymentView = new ToolDeploymentView() { Owner = _owner, DataContext = viewModel };
				return toolDeploymentView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is ToolPropertiesViewModel)
			{
				var toolPropertiesView = new ToolPropertiesView() { Owner = _owner, DataContext = viewModel };
				return toolPropertiesView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is INetwork)
			{
				var networkPropertiesView = new CommunicationStatisticsView() { Owner = _owner, DataContext = viewModel };
				return networkPropertiesView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is EditorSelectionViewModel)
			{
				var editorSelectionView = new EditorSelectionView() { Owner = _owner, DataContext = viewModel };
				return editorSelectionView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is EditPartialSettingsFileLoadMessagePropertiesViewModel)
			{
				var editPartialSettingsFileLoadMessagePropertiesView = new EditPartialSettingsFileLoadMessagePropertiesView() { Owner = _owner, DataContext = viewModel };
				return editPartialSettingsFileLoadMessagePropertiesView.ShowDialog().GetValueOrDefault();
			}

			ExportViewModel exportViewModel = viewModel as ExportViewModel;
			if (exportViewModel != null)
			{
				var exportView = new ExportView() { Owner = _owner, DataContext = viewModel };
				exportViewModel.SetUserInteraction(new WpfUserInteraction(exportView, "ToolKit", Telemetry));
				return exportView.ShowDialog().GetValueOrDefault();
			}

			ExportOptionsViewModel exportOptionsViewModel = viewModel as ExportOptionsViewModel;
			if (exportOptionsViewModel != null)
			{
				var exportOptionsView = new TrendExportOptionsView() { Owner = _owner, DataContext = viewModel };
				// This view model takes its interaction through a settable property rather than
				// SetUserInteraction; the effect is the same child interaction owned by the export
				// options view.
				exportOptionsViewModel.UserInteraction = new WpfUserInteraction(exportOptionsView, "ToolKit", Telemetry);
				return exportOptionsView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is SettingsFilePropertiesViewModel)
			{
				var settingsFilePropertiesView = new SettingsFilePropertiesView() { Owner = _owner, DataContext = viewModel };
				return settingsFilePropertiesView.ShowDialog().GetValueOrDefault();
			}

			TrendChartPropertiesViewModel trendChartPropertiesViewModel = viewModel as TrendChartPropertiesViewModel;
			if (trendChartPropertiesViewModel != null)
			{
				var trendChartPropertiesView = new TrendChartPropertiesView()
				{
					Owner = _owner,
					DataContext = viewModel
				};
				// Lets the view model react when the window starts closing, however it is closed.
				trendChartPropertiesView.Closing += (sender, args) => trendChartPropertiesViewModel.ViewClosing();
				trendChartPropertiesViewModel.SetUserInteraction(new WpfUserInteraction(trendChartPropertiesView, "ToolKit", Telemetry));
				return trendChartPropertiesView.ShowDialog().GetValueOrDefault();
			}


			DataLogPropertiesViewModel dataLogPropertiesViewModel = viewModel as DataLogPropertiesViewModel;
			if (dataLogPropertiesViewModel != null)
			{
				var dataLogPropertiesView = new DataLogPropertiesView()
				{
					Owner = _owner,
					DataContext = viewModel
				};
				// Restores the saved size and position for this dialog, falling back to centring
				// on the owner.
				WindowPositioner.Singleton.SetWindowPosition(dataLogPropertiesView, WpfApplicationProperties.DataLogPropertiesWindowPosition, WindowStartupLocation.CenterOwner);
				dataLogPropertiesViewModel.UserInteraction = new WpfUserInteraction(dataLogPropertiesView, "ToolKit", Telemetry);
				bool? result = dataLogPropertiesView.ShowDialog();
				// Clearing DataContext after the dialog closes detaches the bindings from the view
				// model, which may outlive the closed view.
				dataLogPropertiesView.DataContext = null;
				return result.GetValueOrDefault();
			}

			if (viewModel is DataLogSourceFileInfoViewModel)
			{
				var dataLogSourceFileInfoView = new DataLogSourceFileInfoView() { Owner = _owner, DataContext = viewModel };
				bool? result = dataLogSourceFileInfoView.ShowDialog();
				dataLogSourceFileInfoView.DataContext = null;
				return result.GetValueOrDefault();
			}

			ExpressionBuilderViewModel expressionBuilderViewModel = viewModel as ExpressionBuilderViewModel;
			if (expressionBuilderViewModel != null)
			{
				var expressionBuilderView = new ExpressionBuilderView() { Owner = _owner, DataContext = viewModel };
				// Uses the window position saved for the expression builder, centring on the owner
				// when none applies.
				WindowPositioner.Singleton.SetWindowPosition(expressionBuilderView, WpfApplicationProperties.ExpressionBuilderWindowPosition, WindowStartupLocation.CenterOwner);
				expressionBuilderViewModel.UserInteraction = new WpfUserInteraction(expressionBuilderView, "ToolKit", Telemetry);
				bool? result = expressionBuilderView.ShowDialog();
				expressionBuilderView.DataContext = null;
				return result.GetValueOrDefault();
			}

			if (viewModel is PageContainerVisibilityConfigurationEditorViewModel)
			{
				var settingsFilePropertiesView = new PageContainerVisibilityConfigurationEditorView() { Owner = _owner, DataContext = viewModel };
				return settingsFilePropertiesView.ShowDialog().GetValueOrDefault();
			}

			AnimationsPropertyEditorViewModel animationsPropertyEditorViewModel = viewModel as AnimationsPropertyEditorViewModel;
			if (animationsPropertyEditorViewModel != null)
			{
				var animationsPropertyEditorView = new AnimationsPropertyEditorView() { Owner = _owner, DataContext = viewModel };
				animationsPropertyEditorViewModel.SetUserInteraction(new WpfUserInteraction(animationsPropertyEditorView, "ToolKit", Telemetry));
				return animationsPropertyEditorView.ShowDialog().GetValueOrDefault();
			}

			AnimationPropertyEditorViewModel animationPropertyEditorViewModel = viewModel as AnimationPropertyEditorViewModel;
			if (animationPropertyEditorViewModel != null)
			{
				// DataContext is set only after the position and the child interaction are in
				// place, so bindings first evaluate against a fully prepared view model.
				var animationPropertyEditorView = new AnimationPropertyEditorView() { Owner = _owner };
				WindowPositioner.Singleton.SetWindowPosition(animationPropertyEditorView, WpfApplicationProperties.AnimationEditorWindowPosition, WindowStartupLocation.CenterOwner);
				animationPropertyEditorViewModel.UserInteraction = new WpfUserInteraction(animationPropertyEditorView, "ToolKit", Telemetry);
				animationPropertyEditorView.DataContext = animationPropertyEditorViewModel;
				return animationPropertyEditorView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is Obtanix.ToolKit.Tool.LocalizationAddInSelectionViewModel)
			{
				var localizationSelectorView = new LocalizationAddInSelectionView() { Owner = _owner, DataContext = viewModel };
				return localizationSelectorView.ShowDialog().GetValueOrDefault();
			}

			LocalizationViewModel localizationViewModel = viewModel as LocalizationViewModel;
			if (localizationViewModel != null)
			{
				var localizationView = new LocalizationView() { Owner = _owner, DataContext = viewModel };
				localizationViewModel.SetUserInteraction(new WpfUserInteraction(localizationView, "ToolKit", Telemetry));
				return localizationView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is SaveValuesDeviceSelectionViewModel)
			{
				var saveValuesDeviceSelectionView = new SaveValuesDeviceSelectionView() { Owner = _owner, DataContext = viewModel };
				return saveValuesDeviceSelectionView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is SaveValuesStatusViewModel)
			{
				var saveValuesStatusView = new SaveValuesStatusView() { Owner = _owner, DataContext = viewModel };
				return saveValuesStatusView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is ChangePasswordViewModel)
			{
				var changePasswordView = new ChangePasswordView() { Owner = _owner, DataContext = viewModel };
				return changePasswordView.ShowDialog().GetValueOrDefault();
			}

			// The device login and the pre-connection login share one view; the view binds to
			// whichever model was passed.
			if (viewModel is SecurityLoginViewModel || viewModel is PreconnectionSecurityViewModel)
			{
				var securityLoginView = new SecurityLoginView() { Owner = _owner, DataContext = viewModel };
				return securityLoginView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is UserMessagesViewModel)
			{
				var userMessageView = new ToolIncompatibilityReportView() { Owner = _owner, DataContext = viewModel };
				return userMessageView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is SharingSelectionViewModel)
			{
				var exportView = new SharingSelectionView() { Owner = _owner, DataContext = viewModel };
				return exportView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is ArrayGridEditViewModel)
			{
				var arrayGridEditView = new ArrayGridEditView() { Owner = _owner, DataContext = viewModel };

				return arrayGridEditView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is LogicManagerEditPanelViewModel)
			{
				// Stored in _view so CloseDialog can end this dialog while it is showing; cleared
				// once ShowDialog returns.
				_view = new LogicManagerEditView() { Owner = _owner, DataContext = viewModel };
				bool result = _view.ShowDialog().GetValueOrDefault();
				_view = null;

				return result;
			}

			if (viewModel is SwitchablePanelMappingEditorViewModel)
			{
				var settingsFilePropertiesView = new SwitchablePanelMappingEditorView() { Owner = _owner, DataContext = viewModel };
				return settingsFilePropertiesView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is PlotLegendConfigurationViewModel)
			{
				var plotLegendConfigurationView = new PlotLegendConfigurationView() { Owner = _owner, DataContext = viewModel };
				return plotLegendConfigurationView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is FingerPrintViewModel)
			{
				var fingerPrintView = new FingerPrintView() { Owner = _owner, DataContext = viewModel };
				return fingerPrintView.ShowDialog().GetValueOrDefault();
			}

			if (viewModel is DataGridColumnsConfigurationViewModel)
			{
				var columnsConfigurationView = new DataGridColumnsConfigurationView() { Owner = _owner, DataContext = viewModel };
				// The view is disposed after the dialog closes, with the result read first.
				var result = columnsConfigurationView.ShowDialog().GetValueOrDefault();
				columnsConfigurationView.Dispose();
				return result;
			}

			if (viewModel is SettingsColumnsConfigurationViewModel)
			{
				var columnsConfigurationView = new SettingsColumnsConfigurationView() { Owner = _owner, DataContext = viewModel };
				var result = columnsConfigurationView.ShowDialog().GetValueOrDefault();
				columnsConfigurationView.Dispose();
				return result;
			}

			if (viewModel is MissingDataLogFilesViewModel)
			{
				var missingDataLogFilesView = new MissingDataLogFilesView() { Owner = _owner, DataContext = viewModel };
				return missingDataLogFilesView.ShowDialog().GetValueOrDefault();
			}

			// View models matching none of the branches above get no window and a true result.
			return true;                // Fake success
		}

		/// <summary>
		/// Shows a progress dialog without blocking the caller: the modal loop is queued on the
		/// dispatcher and the returned task completes with the dialog's result. Only a
		/// CancellableProgressViewModel gets a view; for any other model the out parameter is null.
		/// </summary>
		public Task<bool?> ShowDialogAsync(object viewModel, out IUserInteraction userInteraction)
		{
			TaskCompletionSource<bool?> completion = new TaskCompletionSource<bool?>();
			CancellableProgressView cancellableProgressView;

            CancellableProgressViewModel cancellableProgressViewModel = viewModel as CancellableProgressViewModel;
			if (cancellableProgressViewModel != null)
			{
				// Topmost keeps the progress window above other windows while work runs.
				cancellableProgressView = new CancellableProgressView() { Owner = _owner, DataContext = viewModel, Topmost = true };
                // Lets the view model close its own window when the work ends, which ends the
                // modal loop and completes the task.
                cancellableProgressViewModel.OnProgressFinished = () => cancellableProgressView.Close();
				// Handed back to the caller so prompts raised during the work are owned by the
				// progress window.
				userInteraction = new WpfUserInteraction(cancellableProgressView, "ToolKit", Telemetry);
				// BeginInvoke queues the modal loop instead of running it here, so ShowDialogAsync
				// returns the task before the dialog blocks.
				cancellableProgressView.Dispatcher.BeginInvoke(new Action(() => 
				{
					// Work can finish before the queued action runs; in that case the dialog is
					// never shown and the task completes with true, since closing a window that is
					// not yet shown would not end a later ShowDialog.
					if (cancellableProgressViewModel.IsProgressFinished)
					{
						completion.SetResult(true);
						return;
					}
					completion.SetResult(cancellableProgressView.ShowDialog());
				}));
			}
			else
			{
				userInteraction = null;
			}
			return completion.Task;
		}

		/// <summary>
		/// Ends the logic-manager dialog if it is open: setting DialogResult on a modal window
		/// closes it, and ShowDialog then returns false. Does nothing when no such dialog is
		/// showing.
		/// </summary>
		public void CloseDialog()
		{
			if (_view != null)
			{
				_view.DialogResult = false;
				_view = null;
			}
		}

		/// <summary>
		/// Shows a dialog for a ViewModel (it will be non-modal)
		/// </summary>
		/// <param name="viewModel">The view model to show using MVVM.</param>
		public void Show(object viewModel)
		{
            CancellableProgressViewModel cancellableProgressViewModel = viewModel as CancellableProgressViewModel;
			if (cancellableProgressViewModel != null)
			{
				// Non-modal version of the progress window: Show returns at once and the window
				// closes itself through OnProgressFinished. Other view models are ignored.
				var progressView = new CancellableProgressView() { Owner = _owner, DataContext = viewModel, Topmost = true };
				cancellableProgressViewModel.OnProgressFinished = () => progressView.Close();
				progressView.Show();
			}
		}

		public bool PromptForFolderPath(out string folderPath, string initialFolder)
		{
			// Null by default, so the out value is defined even if the dialog throws.
			folderPath = null;
			FolderSelectDialog dialog = new FolderSelectDialog();
			// A folder that does not exist falls back to the application's default file path.
			dialog.InitialDirectory = Directory.Exists(initialFolder) ? initialFolder : ApplicationProperties.DefaultFilePath;
			// The folder dialog is shown with the thread in system DPI awareness; the previous
			// mode returned here is restored right after the dialog closes.
			DpiHelper.DPI_AWARENESS_CONTEXT currentDpiMode = DpiHelper.SetThreadDpiAwareContext(DpiHelper.DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE);
			bool isSelected = dialog.ShowDialog(_owner);
			DpiHelper.SetThreadDpiAwareContext(currentDpiMode);
			// Copied whether or not the user confirmed, so callers should test the return value
			// before trusting the path.
			folderPath = dialog.FolderName;
			return isSelected;
		}

		public bool PromptForToolFile(out string fileName, string initialDirectory, string initialFileName = null, string title = "Open")
		{
			string[] filenames;
			// On cancel PromptForFileName leaves a one-element array holding null, so fileName
			// comes back null and indexing [0] is always safe.
			var fileSelected = PromptForFileName(out filenames, initialDirectory, ToolsFileFilter, title, initialFileName);
			fileName = filenames[0];
			return fileSelected;
		}

		public bool PromptForToolOrSettingsOrDataLogFile(out string fileName, string initialDirectory, string initialFileName = null, string title = "Open")
		{
			string[] filenames;
			// Combines four filters into one string; the "All Files" pair comes first and is
			// therefore selected when the dialog opens.
			var fileSelected = PromptForFileName(out filenames, initialDirectory, AllFilesFilter + "|" + ToolsFileFilter + "|" + SettingsFileFilter + "|" + DataLogFileFilter, title, initialFileName);
			fileName = filenames[0];

			return fileSelected;
		}

		public bool PromptForUserOptionsFile(out string fileName, string initialDirectory, string title)
		{
			string[] filenames;
			var fileSelected = PromptForFileName(out filenames, initialDirectory, UserOptionsFileFilter, title);
			fileName = filenames[0];
			return fileSelected;
		}

		public bool PromptForSettingsFile(out string fileName, string initialDirectory, string initialFileName = null, string title = "Open Settings File")
		{
			string[] filenames;
			var fileSelected = PromptForFileName(out filenames, initialDirectory, SettingsFileFilter, title, initialFileName);
			fileName = filenames[0];

			return fileSelected;
		}

		public bool PromptForGapFile(out string fileName)
		{
			string[] filenames;
			// Starts in the remembered GAP directory, which is updated only when a file is
			// actually chosen.
			var fileSelected = PromptForFileName(out filenames, WpfApplicationProperties.Singleton.GapFileDirectory, GapFileFilter, "Select GAP File");
			fileName = filenames[0];
			if (fileSelected)
				WpfApplicationProperties.Singleton.GapFileDirectory = System.IO.Path.GetDirectoryName(fileName);
			return fileSelected;
		}

		public bool PromptForDataLogFile(out string[] fileNames, string initialDirectory, string fileFilter, string initialFileName = null, string title = "Open Data Log")
		{
			// The only wrapper that enables multi-select; the caller supplies the filter, and
			// every chosen path is returned.
			return PromptForFileName(out fileNames, initialDirectory, fileFilter, title, initialFileName, true);
		}

		public bool PromptToSaveDataLogOptionsFile(out string fileName, string initialFileName, string initialDirectory, string title = "Save Configuration")
		{
			// An empty default extension means SetFilterIndexFromDefaultExt looks for the pattern
			// "*." and finds no match, so the first filter stays selected.
			return PromptToSaveFileName(out fileName, initialFileName, initialDirectory, DataLogOptionsFileFilter, title, "");
		}

		/// <summary>
		/// Shared open-file path for the Prompt wrappers: builds the dialog, shows it through the
		/// DPI helper and returns every selected path.
		/// </summary>
		public bool PromptForFileName(out string[] fileNames, string initialDirectory, string fileFilter, string dialogTitle = "Open", string initialFileName = null, bool multiSelect = false)
		{
			// A one-element array of null is left in place on cancel, which wrappers that read
			// fileNames[0] rely on.
			fileNames = new string[1];
			var dialog = new OpenFileDialog()
			{
				InitialDirectory = initialDirectory,
				Filter = fileFilter,
				Title = dialogTitle,
				FileName = initialFileName,
				Multiselect = multiSelect,
			};
			if (!ShowDpiAwareFileDialog(dialog))
				return false;

			fileNames = dialog.FileNames;
			return true;
		}

		public bool PromptToSaveFileName(out string selectedFileName, string initialFileName, string initialDirectory, string fileFilter, string dialogTitle = "Save", string defaultExtension = "")
		{
			selectedFileName = null;
			var dialog = new SaveFileDialog()
			{
				InitialDirectory = initialDirectory,
				FileName = initialFileName,
				Filter = fileFilter,
				Title = dialogTitle,
				DefaultExt = defaultExtension
			};
			// Must run after Filter and DefaultExt are set, since it reads both to pick the
			// matching filter entry.
			SetFilterIndexFromDefaultExt(dialog);
			if (!ShowDpiAwareFileDialog(dialog))
				return false;
			selectedFileName = dialog.FileName;
			return true;
		}

		/// <summary>
		/// Asks the user to locate a file that must have exactly the given file name, ignoring
		/// case; any other choice reopens the dialog.
		/// </summary>
		public bool PromptToFindFilePath(string initialDirectory, string fileFilter, string missingFileName, out string missingFilePath)
		{
			missingFilePath = null;
			var dialog = new OpenFileDialog()
			{
				InitialDirectory = initialDirectory,
				Filter = fileFilter,
				FileName = missingFileName,
			};
			// The same dialog object is reused on each pass, so it reopens with the last
			// selection; cancelling at any point returns false and leaves the path null.
			do
			{
				if (!ShowDpiAwareFileDialog(dialog))
					return false;
			}
			while (!Path.GetFileName(dialog.FileName).Equals(missingFileName, StringComparison.InvariantCultureIgnoreCase));
			missingFilePath = dialog.FileName;
			return true;
		}

		public bool PromptToSaveHTMLFile(out string fileName, string initialFileName)
		{
			// With no initial file, the directory stays empty; ShowDpiAwareFileDialog then finds
			// it does not exist and substitutes the default file path.
			string initialDirectory = string.Empty;
			if (!string.IsNullOrEmpty(initialFileName))
				initialDirectory = Path.GetDirectoryName(initialFileName);
			return PromptToSaveFileName(out fileName, initialFileName, initialDirectory, HtmlFileFilter, "Save As");
		}

		/// <summary>
		/// Returns the chosen path, or null if the user cancels.
		/// </summary>
		public string PromptForSaveSettingsFileName(string initialPath)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = SaveSettingsFileFilter;
			dialog.Title = SaveSettingsDialogName;
			if (null != initialPath)
			{
				// The given path is split so the dialog opens in its folder with its name filled
				// in.
				dialog.FileName = Path.GetFileName(initialPath);
				dialog.InitialDirectory = Path.GetDirectoryName(initialPath);
			}
			else
				dialog.InitialDirectory = WpfApplicationProperties.Singleton.SettingsFileDirectory;

			if (ShowDpiAwareFileDialog(dialog))
				return dialog.FileName;
			return null;
		}

		/// <summary>
		/// Throws up a dialog box asking the user to locate a SID file.
		/// </summary>
		/// <returns>Returns the chosen SID document, or null if no SID file was found</returns>
		public Obtanix.Sid.ISidDocument PromptForSid(ApplicationIdentifier sidIdentifier, IServiceProvider serviceProvider)
		{
			// The view model does the search; this method only hosts it in a modal dialog and
			// returns its document when accepted.
			var viewModel = new SidNotFoundViewModel(_defaultTitle, sidIdentifier, serviceProvider);
			var view = new SidNotFoundView() { Owner = _owner, DataContext = viewModel };
			viewModel.SetUserInteraction(new WpfUserInteraction(view, "ToolKit", Telemetry));
			// When the view model reports a chosen SID, setting DialogResult to true closes the
			// dialog as accepted, so ShowDialog returns true.
			viewModel.SetSidSelectedCallback(() =>
			{
				view.DialogResult = true;
			});

			if (view.ShowDialog().GetValueOrDefault())
			{
				return viewModel.SidDocument;
			}
			else
				return null;
		}

		/// <summary>
		/// Prompts for device login credentials by posting the dialog to the given synchronization
		/// context, and returns without waiting for it.
		/// </summary>
		public void PromptForSecurityCredentials(Device device, SynchronizationContext synchronizingObject)
		{
			// A prompt is already pending or open; further requests are dropped until it is
			// closed.
			if (_securityLoginViewModel != null)
				return;
			try
			{
				// Assigned before posting so the guard above already blocks a second call made
				// before the posted dialog runs.
				_securityLoginViewModel = new SecurityLoginViewModel(device, this);
			}
			catch (Exception ex)
			{
				// If the view model cannot be built, the failure is reported and the field stays
				// null, so a later call may try again.
				DisplayError("Login Failure", ex.Message);
				return;
			}
			// The dialog runs on the thread behind synchronizingObject; after it closes the view
			// model is disposed and the field cleared, which reopens the guard.
			synchronizingObject.Post(state =>
			{
				ShowDialog(_securityLoginViewModel);
				_securityLoginViewModel.Dispose();
				_securityLoginViewModel = null;
			}, new Object[1]);
		}

		/// <summary>
		/// Modal pre-connection login; the credentials are read before the using block disposes the
		/// view model.
		/// </summary>
		public AccountBasedSecurityCredentials PromptForSecurityCredentials(string sessionIdentifier)
		{
			using (PreconnectionSecurityViewModel viewModel = new PreconnectionSecurityViewModel(sessionIdentifier, this))
			{
				ShowDialog(viewModel);
				return viewModel.Credentials;
			}
		}

		/// <summary>
		/// Shows the fingerprint for the user to confirm and returns the possibly edited
		/// fingerprint from the view model.
		/// </summary>
		public FingerPrint PromptForFingerPrintConfirmation(FingerPrint fingerPrint)
		{
			FingerPrintViewModel model = new FingerPrintViewModel(fingerPrint);
			bool result = ShowDialog(model);
			FingerPrint newFingerPrint = model.FingerPrint;
			// When the dialog is cancelled or closed, the fingerprint is marked neither trusted
			// nor cacheable, whatever was set in the dialog.
			if (!result)
			{
				newFingerPrint.CanTrust = false;
				newFingerPrint.CanCache = false;
			}
			return newFingerPrint;
		}

		public string PromptForSecurityLibrary()
		{
			string[] filenames;
			// Starts in the settings file directory; on cancel nothing is recorded and null is
			// returned.
			if (!PromptForFileName(out filenames, WpfApplicationProperties.Singleton.SettingsFileDirectory, SecurityLibraryFilter))
				return null;
			// Remembers the chosen library path in the shared application properties.
			WpfApplicationProperties.Singleton.LastUsedXcpSecurityDll = filenames[0];
			return filenames[0];
		}

		/// <summary>
		/// Selects the filter entry whose pattern equals "*." plus DefaultExt, so the dialog opens
		/// on the type it will save. FilterIndex is 1-based and counts description/pattern pairs.
		/// </summary>
		private void SetFilterIndexFromDefaultExt(FileDialog dialog)
		{
			// An exact string match, so a pattern listing several extensions such as
			// "*.wtool;*.wstool" never matches.
			string extension = "*." + dialog.DefaultExt;
			string[] filters = dialog.Filter.Split('|');
			// Patterns sit at the odd positions of the split array, after each description.
			for (int i = 1; i < filters.Length; i += 2)
			{
				if (filters[i] != extension)
					continue;
				// Example: "Web Page (*.htm)|*.htm" with DefaultExt "htm" splits into two parts; i
				// = 1 matches and FilterIndex = 1 + 0 = 1. A match at i = 3 would give 1 + 1 = 2.
				dialog.FilterIndex = (1 + ((i - 1) / 2));
				break;
			}
		}

		public string PromptForEventExportFileName()
		{
			// This dialog is not passed through SetFilterIndexFromDefaultExt; DefaultExt only
			// supplies the extension when the user types a name without one.
			var dialog = new SaveFileDialog()
			{
				InitialDirectory = WpfApplicationProperties.Singleton.ToolDocumentFileDirectory,
				DefaultExt = "htm",
				Filter = HtmlFileFilter,
				Title = "Export Events"
			};

			if (!ShowDpiAwareFileDialog(dialog))
				return null;

			// A read-only target is refused after the user has been told why, and the caller
			// receives null as if cancelled.
			if (WarnReadOnlyFile(dialog.FileName))
				return null;

			return dialog.FileName;
		}

        public List<ISerializableImage> OpenImageFiles()
        {
            // Instance form of the static OpenImageFiles, with this instance's owner and
            // multi-select on.
            return OpenImageFiles(_owner, true);
        }

		/// <summary>
		/// Lets the user pick image files and loads them as serializable images
		/// </summary>
		public static List<ISerializableImage> OpenImageFiles(Window owner, bool multiselect = true)
		{
            // Returns null when the dialog is cancelled and an empty list when any file fails to
            // load.
            var dialog = new OpenFileDialog() { Filter = ImageFileFilter, Multiselect = multiselect };
			if (ShowDpiAwareFileDialog(owner, dialog) == false)
				return null;

            List<ISerializableImage> result = new List<ISerializableImage>();
            int i = 0;
			// OpenFiles yields one stream per selected file in FileNames order, so the counter i
			// pairs each stream with its path.
			foreach (Stream stream in dialog.OpenFiles())
			{
				try
				{
					string filename = Path.GetFileNameWithoutExtension(dialog.FileNames[i]);
					using (stream)
					{
						// Lowercased so ".SVG" or ".Svgz" choose the same path as lowercase
						// extensions.
						var extension = Path.GetExtension(dialog.FileNames[i]).ToLower();
						if (extension == SvgExtension)
						{
							result.Add(new SerializableVectorImage(stream, filename, ImageType.Vector));
						}
						else if (extension == SvgzExtension)
						{
							GZipStream deflateStream = new GZipStream(stream, CompressionMode.Decompress);
							result.Add(new SerializableVectorImage(deflateStream, filename, ImageType.Vector));
						}
						else
						{
							// Every other extension is decoded as a raster image and stored as its
							// byte form together with its pixel width and height.
							Bitmap image = new Bitmap(stream);
							result.Add(new SerializableImage((byte[])new ImageConverter().ConvertTo(image, typeof(byte[])), filename, image.Width, image.Height));
						}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine($"Error opening image: {e}");
					DisplayError(owner, null, "Image could not be opened.");
					// One unreadable file aborts the whole pick: images loaded so far are dropped
					// and an empty list is returned, after the error has been traced and shown.
					return new List<ISerializableImage>();
				}
				i++;
			}

			return result;
		}

		/// <summary>
		/// Lets the user select a tool help file
		/// </summary>
		/// <returns>The selected file, or null if cancelled</returns>
		public static string SelectToolHelpFile()
		{
			// Static, so the dialog is shown with no owner window.
			var dialog = new OpenFileDialog() { Filter = ToolHelpFilter, Title = "Select tool help file" };
			if (ShowDpiAwareFileDialog(null, dialog) == false)
				return null;

			return dialog.FileName;
		}

		public NumberFormat EditPreferredNumberFormat()
		{
			// Opens on the current shared precision.
			PrecisionViewModel viewModel = new PrecisionViewModel(WpfApplicationProperties.Singleton.DecimalPrecision);
			PrecisionView precisionView = new PrecisionView()
			{
				Owner = _owner,
				DataContext = viewModel
			};

			var result = precisionView.ShowDialog();
			// Only an accepted dialog changes the shared precision; it is stored before being
			// returned.
			if (result.Value)
			{
				WpfApplicationProperties.Singleton.DecimalPrecision = viewModel.Precision;
				return viewModel.Precision;
			}

			return NumberFormat.Auto;        // No change
		}

		public DataLogFileOpenAction PromptForDataLogFileOpenAction(bool existingDataLogAction)
		{
			// The view model records the chosen action; the dialog's own result is not used.
			DataLogFileOpenActionViewModel viewModel = new DataLogFileOpenActionViewModel(existingDataLogAction);
			new DataLogFileOpenActionView()
			{
				Owner = _owner,
				DataContext = viewModel
			}.ShowDialog();

			return viewModel.DialogResult;
		}

		private bool ShowDpiAwareFileDialog(FileDialog fileDialog)
		{
			return ShowDpiAwareFileDialog(_owner, fileDialog);
		}

		private static bool ShowDpiAwareFileDialog(Window owner, FileDialog fileDialog)
		{
			// Switches the thread to system DPI awareness for the common dialog, keeping the
			// previous mode so it can be restored once the dialog closes.
			DpiHelper.DPI_AWARENESS_CONTEXT currentDpiMode = DpiHelper.SetThreadDpiAwareContext(DpiHelper.DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE);
			// A missing, empty or null start folder is replaced with the application's default
			// file path.
			if (!Directory.Exists(fileDialog.InitialDirectory))
				fileDialog.InitialDirectory = ApplicationProperties.DefaultFilePath;
			bool? result = fileDialog.ShowDialog(owner);
			DpiHelper.SetThreadDpiAwareContext(currentDpiMode);
			// A null result, returned when the dialog closes without a choice, counts as false.
			return result.GetValueOrDefault();
		}

		// Returns true if the file is marked as readonly
		private bool WarnReadOnlyFile(string filePath)
		{
			FileInfo file = new FileInfo(filePath);
			// Only an existing file with the ReadOnly attribute is refused; a new file name always
			// passes.
			if (file.Exists && ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
			{
				InformUser(null, "Cannot save the file '" + Path.GetFileName(file.Name) + "'. The file exists and is marked Read-only. Save the file with a different file name or to another location.");
				return true;
			}
			return false;
		}


		/// <summary>
		/// Creates UserSelection value for a MessageBoxResult
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		private UserSelection CreateUserSelection(MessageBoxResult result)
		{
			// Any result other than Cancel or No, including Yes, maps to Yes.
			if (result == MessageBoxResult.Cancel)
				return UserSelection.Cancel;
			if (result == MessageBoxResult.No)
				return UserSelection.No;
			return UserSelection.Yes;
		}
	}
}
