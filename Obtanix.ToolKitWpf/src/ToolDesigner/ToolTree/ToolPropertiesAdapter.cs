/*
 * Presents a tool document's settings as an object for the property grid: each property reads and
 * writes the document directly and raises a change notification. The constructor subscribes to the
 * document's online-view and file-name events and to two static localization events, and Dispose
 * removes them; until it is called, the static events keep the adapter reachable. On a culture or
 * localization add-in change, the three localized strings are assigned to themselves so that their
 * setters raise notifications.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Obtanix.Localize;
using System.Collections;
using System.Collections.Generic;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	/// <summary>
	/// The converter limits which of these properties the grid lists, hiding LayoutVersion in some
	/// states.
	/// </summary>
	[TypeConverter(typeof(ToolPropertiesAdapterConverter))]
	public class ToolPropertiesAdapter : Node, INotifyPropertyChanged
	{
		/// <summary>
		/// Cast directly to and from the document's integer LayoutVersion; any integer other than 0
		/// or 1 becomes an unnamed enum value.
		/// </summary>
		public enum LayoutVersionEnum
		{
			LegacyLayout = 0,
			CurrentLayout = 1
		}

		private const string ToolPropertiesCategoryName = "Tool Properties";
		
		private readonly IUserInteraction _userInteraction;
		private readonly IToolHelpProvider _toolHelpProvider;

		private ToolDocument _toolDocument;

		public ToolPropertiesAdapter(ToolDocument toolDocument, IUserInteraction userInteraction, IServiceProvider serviceProvider)
		{
			_toolDocument = toolDocument;
			_toolDocument.OnlineViewsChanged += OnlineViewsChanged;
			_toolDocument.FileNameChanged += ToolFileNameChanged;
			_userInteraction = userInteraction;
			_toolHelpProvider = (IToolHelpProvider)serviceProvider.GetService(typeof(IToolHelpProvider));

			LocalizationProvider.LocalizationAddInChanged += LocalizationProvider_LocalizationAddInChanged;
			LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
		}

		public void Dispose()
		{
			base.Dispose();

			// Clearing the field makes a second call skip the document unsubscription.
			if (_toolDocument != null)
			{
				_toolDocument.FileNameChanged -= ToolFileNameChanged;
				_toolDocument.OnlineViewsChanged -= OnlineViewsChanged;
				_toolDocument = null;
			}

			LocalizationProvider.LocalizationAddInChanged -= LocalizationProvider_LocalizationAddInChanged;
			LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
		}

		#region Internal Properties
		/// <summary>
		/// Becomes true after the first accepted LayoutVersion change and stays true for this
		/// adapter's lifetime. Once true, later changes skip the confirmation and the converter
		/// keeps LayoutVersion listed.
		/// </summary>
		internal bool HasLayoutVersionChanged { get; private set; }
		#endregion

		#region Tool Properties
		[Category(ToolPropertiesCategoryName)]
		[DisplayName("Tool Name")]
		public LocalizedString ToolName
		{
			get { return _toolDocument.ToolName; }
			set
			{
				_toolDocument.ToolName = value;
				SignalPropertyChanged("ToolName");
			}
		}

		[Category(ToolPropertiesCategoryName)]
		public LocalizedString Version
		{
			get { return _toolDocument.Version; }
			set
			{
				_toolDocument.Version = value;
				SignalPropertyChanged("Version");
			}
		}

		[Category(ToolPropertiesCategoryName)]
		public LocalizedString Description
		{
			get { return _toolDocument.Description; }
			set
			{
				_toolDocument.Description = value;
				SignalPropertyChanged("Description");
			}
		}

		[Category(ToolPropertiesCategoryName)]
		[DisplayName("Help File Name")]
		[Editor(typeof(ToolHelpFileNameEditor), typeof(PropertyEditor))]
		[Description("The help file for the tool. The help file must be in the tool directory.")]
		public string HelpFileName
		{
			get { return _toolDocument.HelpFileName; }
			set
			{
				_toolDocument.HelpFileName = value;
				SignalPropertyChanged("HelpFileName");
			}
		}

		/// <summary>
		/// Lists bare names of the .chm and then .pdf files in the saved tool's directory. An
		/// unsaved tool has no file name to locate a directory, so it gets an empty list.
		/// </summary>
		public IEnumerable<string> ToolHelpFileNames
		{
			get
			{
				List<string> fileNames = new List<string>();
				if (IsToolSaved)
				{
					string toolDirectory = Path.GetDirectoryName(_toolDocument.FileName);
					fileNames.AddRange(Directory.GetFiles(toolDirectory, "*.chm"));
					fileNames.AddRange(Directory.GetFiles(toolDirectory, "*.pdf"));
				}

				return fileNames.ConvertAll((fullPath) => Path.GetFileName(fullPath));
			}
		}

		public bool IsToolSaved
		{
			get { return !_toolDocument.IsNewTool; }
		}

		[Category(ToolPropertiesCategoryName)]
		[DisplayName("Tool Image File")]
		[Editor(typeof(ToolImageFileEditor), typeof(PropertyEditor))]
		[TypeConverter(typeof(ToolImageConverter))]
		public ISerializableImage ToolImageFile
		{
			get { return _toolDocument.ToolImage; }
			set
			{
				_toolDocument.ToolImage = value;
				SignalPropertyChanged("ToolImageFile");
			}
		}

		[Category(ToolPropertiesCategoryName)]
		[DisplayName("Hide Home Page")]
		public bool IsHomePageHidden
		{
			get { return _toolDocument.HideHomePage; }
			set
			{
				// The home page cannot be hidden while there is more than one online view.
				// Example: with 2 views, setting true throws and the document is left unchanged,
				// while setting false is always accepted.
				if (value && _toolDocument.OnlineViewCount > 1)
				{
					throw new ArgumentException("You cannot hide the home page when there is more than one online view");
				}
				_toolDocument.HideHomePage = value;
				SignalPropertyChanged("IsHomePageHidden");
			}
		}

		[Category(ToolPropertiesCategoryName)]
		[DisplayName("Show Tool Properties on Home Page")]
		public bool IsToolPropertiesVisibleOnHomePage
		{
			get { return _toolDocument.ShowPropertiesOnHomePage; }
			set
			{
				_toolDocument.ShowPropertiesOnHomePage = value;
				SignalPropertyChanged("IsToolPropertiesVisibleOnHomePage");
			}
		}

		[Category(ToolPropertiesCategoryName)]
		[DisplayName("Trend Plot Limit")]
		[Description("The maximum number of plots avaliable on Trend on the Fly for user with Basic license. Type \"Unlimited\" for unlimited plots.")]
		[TypeConverter(typeof(PropertyEditors.TrendPlotLimitTypeConverter))]
		public uint TrendPlotLimit
		{
			get { return _toolDocument.TrendPlotLimit; }
			set
			{
				_toolDocument.TrendPlotLimit = value;
				SignalPropertyChanged("TrendPlotLimit");
			}
		}
		
		[Category(ToolPropertiesCategoryName)]
		[DisplayName("Layout Version")]
		[Description("Controls the layout of certain elements to be compatible with ToolKit 6.0 and greater. Tools created prior to TK 6.0 will have LegacyLayout by default and can be updated to CurrentLayout.")]
		public LayoutVersionEnum LayoutVersion
		{
			get { return (LayoutVersionEnum)_toolDocument.LayoutVersion; }
			set
			{
				// Switching to CurrentLayout asks the user only until one change has been
				// accepted, and a No answer leaves the document unchanged with no notification.
				// Switching to LegacyLayout is never confirmed.
				if ((value == LayoutVersionEnum.CurrentLayout) && (!HasLayoutVersionChanged) && 
					!_userInteraction.WarnUserYesNo(null, "Changing the Layout Version may cause the size of some text elements in the tool to change slightly and therefore cutoff problems may occur. You should review your entire tool after changing this value."
												+ "\n\nOnce the tool is saved and closed, this setting is irreversible."
												+ "\n\nAre you sure you want to do this?"))
				{
					return;
				}

				_toolDocument.LayoutVersion = (int)value;
				HasLayoutVersionChanged = true;
				SignalPropertyChanged("LayoutVersion");
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Applies the IsHomePageHidden rule when the views change. The document flag is cleared
		/// first, so assigning it back through the property passes that check and only raises the
		/// notification.
		/// </summary>
		private void OnlineViewsChanged()
		{
			if (_toolDocument.OnlineViewCount > 1 && _toolDocument.HideHomePage)
			{
				_toolDocument.HideHomePage = false;
				IsHomePageHidden = _toolDocument.HideHomePage;
			}
		}

		/// <summary>
		/// Each value is unchanged, but the setters raise PropertyChanged so bound views re-read
		/// the text for the new culture or add-in.
		/// </summary>
		private void UpdateLocalizedText()
		{
			ToolName = _toolDocument.ToolName;
			Version = _toolDocument.Version;
			Description = _toolDocument.Description;
		}

		private void LocalizationProvider_LocalizationAddInChanged(bool addInAssigned)
		{
			UpdateLocalizedText();
		}

		private void LocalizationProvider_CurrentCultureChanged(CultureInfo culture)
		{
			UpdateLocalizedText();
		}

		/// <summary>
		/// A new file name can change both whether the tool counts as saved and which directory the
		/// help files are listed from.
		/// </summary>
		private void ToolFileNameChanged()
		{
			SignalPropertyChanged("IsToolSaved");
			SignalPropertyChanged("ToolHelpFileNames");
		}
		#endregion
	}
}
