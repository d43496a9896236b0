using System;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// One setting value, as handed to a conversion plug-in.
    /// </summary>
    public interface IBasicSetting1
    {
        IConvertible Value { get; set; }
    }
}
