/*
 * Checks that the input converts with the toolkit's TimeSpanConverter under the given culture. Any
 * exception from the conversion makes the input invalid and returns a message giving the expected
 * form. The converted result itself is discarded.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Globalization;
    using System.Windows.Controls;
    using Obtanix.ToolKit.Tool;

    public class StringToTimeSpanValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                new TimeSpanConverter().ConvertFrom(null, cultureInfo, value);
            }
            catch
            {
                return new ValidationResult(false, "Time span must have the form: <number> <units> where <units> is seconds, minutes, hours or days.");
            }

            return new ValidationResult(true, null);
        }
    }
}
