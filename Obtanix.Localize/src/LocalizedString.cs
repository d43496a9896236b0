/*
 * Holds a default text and an optional localization index and turns them into display text through
 * LocalizationProvider.LocalizedText on each ToString call, so the result is never cached.
 * Equality compares both fields, while the hash uses the default text alone, which stays
 * consistent because equal instances share it. Json serialization is opt-in and covers only the
 * two private fields.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;


namespace Obtanix.Localize
{
  [Serializable]
  [TypeConverter(typeof(LocalizedStringConverter))]
  [JsonObject(MemberSerialization.OptIn)]
  public partial class LocalizedString : IEquatable<LocalizedString>
  {
    [JsonProperty(PropertyName = "DefaultText")]
    private readonly string _defaultText;

    [JsonProperty(PropertyName = "LocalizationIndex")]
    private readonly string _localizationIndex;

    /// <summary>
    /// A null default text is stored as empty, so this constructor and every constructor chained to
    /// it yields a non-null DefaultText, while the index stays null.
    /// </summary>
    public LocalizedString(string defaultText)
    {
      _defaultText = defaultText;
      if (_defaultText == null)
      {
        _defaultText = string.Empty;
      }
    }

    /// <summary>
    /// Used by Json deserialization; both fields stay null unless the JSON supplies them.
    /// </summary>
    [JsonConstructor]
    public LocalizedString()
    {
    }

    public LocalizedString(string defaultText, string localizationIndex)
      : this(defaultText)
    {
      _localizationIndex = localizationIndex;
    }

    public LocalizedString(LocalizedString localizedString)
      : this(localizedString.DefaultText, localizedString.LocalizationIndex)
    {
    }

    [DisplayName("Default Text")]
    [Description("The text used when localized text for the current locale isn't available.  This value is looked up using the Localization Index.")]
    public string DefaultText
    {
      get { return _defaultText; }
    }

    [DisplayName("Localization Index")]
    [Description("The value used to identify and look up localized text.")]
    [ReadOnly(true)]
    public string LocalizationIndex
    {
      get { return _localizationIndex; }
    }

    /// <summary>
    /// The text for the current culture, as ToString gives it (the views bind it).
    /// </summary>
    [Browsable(false)]
    public string CurrentCultureString
    {
      get { return ToString(); }
    }

    #region Overrides of Object

    public override string ToString()
    {
      return LocalizationProvider.LocalizedText(_localizationIndex, _defaultText);
    }

    #endregion

    #region Implementation of IEquatable<LocalizedString>

    public bool Equals(LocalizedString other)
    {
      // The static object.Equals calls let two null fields match, so two instances with equal text
      // and both indices null are equal.
      return ReferenceEquals(this, other) || !ReferenceEquals(other, null) && 
        Equals(_defaultText, other._defaultText) && 
        Equals(_localizationIndex, other._localizationIndex);
    }

    #endregion

    #region Overrides of Object

    public override bool Equals(object obj)
    {
      return Equals(obj as LocalizedString);
    }

    public override int GetHashCode()
    {
      return _defaultText.GetHashCode();
    }

    public static bool IsNullOrEmpty(LocalizedString locString)
    {
      // Tests the resolved text from ToString, not DefaultText, so the answer follows what
      // LocalizationProvider returns.
      return locString == null || string.IsNullOrEmpty(locString.ToString());
    }

    #endregion
  }
}
