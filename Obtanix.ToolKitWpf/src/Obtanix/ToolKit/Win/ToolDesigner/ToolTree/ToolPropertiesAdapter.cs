/*
 * Exposes a ToolDocument's settings to a property grid, passing each get and set straight to the
 * document and raising PropertyChanged after every set. One rule links two properties: the home
 * page may be hidden only while the document has at most one online view. The setter checks this
 * rule, and OnlineViewsChanged restores it when views are added. When the localization add-in or
 * culture changes, the three localized strings are re-assigned through their own setters, so each
 * one raises a change notification. Dispose detaches both the document handler and the static
 * LocalizationProvider handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using Obtanix.Localize;
using Obtanix.ToolKit.Design.ToolTree;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ToolTree
{
  /// <summary>
  ///     Provides a convenient WPF adapter class for exposing <see cref="ToolDocument" /> properties to the
  ///     <see cref="ToolPropertyGrid" />.
  /// </summary>
  public class ToolPropertiesAdapter : IDisposable, INotifyPropertyChanged
  {
    private const string ToolPropertiesCategoryName = "Tool Properties";
    private readonly ToolDocument _toolDocument;

    public ToolPropertiesAdapter(ToolDocument toolDocument)
    {
      this._toolDocument = toolDocument;
      // This subscription lets the adapter clear HideHomePage as soon as a second online view
      // appears.
      this._toolDocument.OnlineViewsChanged += OnlineViewsChanged;

      LocalizationProvider.LocalizationAddInChanged += LocalizationProvider_LocalizationAddInChanged;
      LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
    }

    #region IDisposable Members

    public void Dispose()
    {
      if (this._toolDocument != null)
      {
        this._toolDocument.OnlineViewsChanged -= OnlineViewsChanged;
      }

      LocalizationProvider.LocalizationAddInChanged -= LocalizationProvider_LocalizationAddInChanged;
      LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
    }

    #endregion

    /// <summary>
    ///     Gets or sets the name of the tool.
    /// </summary>
    [Category(ToolPropertiesCategoryName)]
    [DisplayName("Tool Name")]
    public LocalizedString ToolName
    {
      get { return this._toolDocument.ToolName; }
      set
      {
        this._toolDocument.ToolName = value;
        // The notification is raised after the document is updated, so listeners that read
        // ToolName see the new value.
        SignalPropertyChanged(() => ToolName);
      }
    }

    /// <summary>
    ///     Gets or sets the tool version.
    /// </summary>
    [Category(ToolPropertiesCategoryName)]
    public LocalizedString Version
    {
      get { return this._toolDocument.Version; }
      set
      {
        this._toolDocument.Version = value;
        SignalPropertyChanged(() => Version);
      }
    }

    /// <summary>
    ///     Gets or sets the tool description.
    /// </summary>
    [Category(ToolPropertiesCategoryName)]
    public LocalizedString Description
    {
      get { return this._toolDocument.Description; }
      set
      {
        this._toolDocument.Description = value;
        SignalPropertyChanged(() => Description);
      }
    }

    /// <summary>
    ///     Gets or sets the help file name.
    /// </summary>
    [Category(ToolPropertiesCategoryName)]
    [DisplayName("Help File Name")]
    [Editor(typeof(HelpFileNameEditor), typeof(UITypeEditor))]
    public string HelpFileName
    {
      get { return this._toolDocument.HelpFileName; }
      set
      {
        this._toolDocument.HelpFileName = value;
        SignalPropertyChanged(() => HelpFileName);
      }
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the home page is hidden in the online view.
    /// </summary>
    [Category(ToolPropertiesCategoryName)]
    [DisplayName("Hide Home Page")]
    public bool IsHomePageHidden
    {
      get { return this._toolDocument.HideHomePage; }
      set
      {
        // With 2 online views, setting true throws and leaves the document unchanged. With 1 view,
        // true is accepted. Setting false is allowed at any count.
        if (value && (this._toolDocument.OnlineViewCount > 1))
          throw new ArgumentException("You cannot hide the home page when there is more than one online view");

        this._toolDocument.HideHomePage = value;
        SignalPropertyChanged(() => IsHomePageHidden);
      }
    }

    /// <summary>
    /// Maps to the document's ShowPropertiesOnHomePage flag and has no constraint tied to the
    /// online views.
    /// </summary>
    [Category(ToolPropertiesCategoryName)]
    [DisplayName("Show Tool Properties on Home Page")]
    public bool IsToolPropertiesVisibleOnHomePage
    {
      get { return this._toolDocument.ShowPropertiesOnHomePage; }
      set
      {
        this._toolDocument.ShowPropertiesOnHomePage = value;
        SignalPropertyChanged(() => IsToolPropertiesVisibleOnHomePage);
      }
    }

    void OnlineViewsChanged()
    {
      // Example: the home page is hidden with 1 view and a second view is added. The flag is
      // cleared here, then written back through the IsHomePageHidden setter with false, which
      // passes the check and raises PropertyChanged so the grid shows the change.
      if ((this._toolDocument.OnlineViewCount > 1) && this._toolDocument.HideHomePage)
      {
        this._toolDocument.HideHomePage = false;
        IsHomePageHidden = this._toolDocument.HideHomePage;
      }
    }
    void UpdateLocalizedText()
    {
      // Each self-assignment writes the same value back to the document but goes through the
      // setter, which raises PropertyChanged so bound text is refreshed for the new culture or
      // add-in.
      ToolName = this._toolDocument.ToolName;
      Version = this._toolDocument.Version;
      Description = this._toolDocument.Description;
    }

    void LocalizationProvider_LocalizationAddInChanged(bool addInAssigned)
    {
      UpdateLocalizedText();
    }

    void LocalizationProvider_CurrentCultureChanged(CultureInfo culture)
    {
      UpdateLocalizedText();
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Notify is called only when there are subscribers; the expression identifies which property
    /// changed.
    /// </summary>
    void SignalPropertyChanged(Expression<Func<object>> property)
    {
      if (PropertyChanged != null)
        PropertyChanged.Notify(property);
    }

    #endregion
  }
}
