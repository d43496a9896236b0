using System;
using System.Collections.Generic;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// Lets the user edit the given settings of a file (for instance the settings a conversion
    /// could not fill); editSettingsFinished is called when the user is done.
    /// </summary>
    public interface ISettingsEditor
    {
        void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished);
    }
}
