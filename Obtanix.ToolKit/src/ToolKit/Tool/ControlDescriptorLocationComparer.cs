/*
 * Orders control descriptors by location X, breaking ties with Y, so (0,5) sorts before (1,0) and
 * (1,0) before (1,2).
 */
using System;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    public class ControlDescriptorLocationComparer : IComparer<IControlDescriptor>
    {
        public int Compare(IControlDescriptor xControl, IControlDescriptor yControl)
        {
            if (xControl.Location.X == yControl.Location.X)
            {
                return xControl.Location.Y.CompareTo(yControl.Location.Y);
            }

            return xControl.Location.X.CompareTo(yControl.Location.X);
        }
    }

}
