namespace Obtanix.Localize
{
  public partial class LocalizedString
  {
    /// <summary>True when the text shown for the current culture is empty.</summary>
    public bool IsNullOrEmpty()
    {
      return IsNullOrEmpty(this);
    }
  }
}
