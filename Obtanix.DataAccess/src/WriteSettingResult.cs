/*
 * The outcome of writing a setting: Success or Failure.
 */
namespace Obtanix.DataAccess
{
    public enum WriteSettingResult
    {
        Success,
        Failure
    }
}
