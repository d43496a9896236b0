using System;
using Obtanix.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
  /// <summary>
  /// Viewmodel for view 'AddDefaultValuesView'
  /// </summary>
  public class AddDefaultValuesViewModel
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="result">Conversion result used to hold settings.</param>
    public AddDefaultValuesViewModel(ConversionResult result)
    {
      // Kept so the view can read and fill the settings held by this result.
      Result = result;
    }

    /// <summary>
    /// Event signalling view should close after 'AddMissingSettings' property has been set.
    /// </summary>
    public event Action Finished;

    /// <summary>
    /// Gets or sets if the missing setting should be added.
    /// </summary>
    public UseDefaultValuesSelection AddMissingSettings { get; set; }

    /// <summary>
    /// Gets the result of importing settings into the selected file.
    /// </summary>
    public ConversionResult Result { get; private set; }

    /// <summary>
    /// Evaluates if the viewmodel can be closed.
    /// </summary>
    /// <returns>True if it can be closed.</returns>
    public bool CanCloseAddDefaultValues()
    {
      // Closing is never blocked, whatever AddMissingSettings holds.
      return true;
    }

    /// <summary>
    /// Close the add default values dialog.
    /// </summary>
    public void CloseAddDefaultValues()
    {
      // Listeners close the view; with no subscriber nothing happens.
      Finished?.Invoke();
    }
  }
}
