namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component that edits a text parameter: at most MaxCharacterCount characters, with the
    /// value box sized to the text when AutoSizeValue is set.
    /// </summary>
    public interface IStringEditorDescriptor : System.ComponentModel.INotifyPropertyChanged
    {
        int MaxCharacterCount { get; }

        bool AutoSizeValue { get; }
    }
}
