/*
 * A property attribute that stores a System.Drawing KnownColor. Color returns that value, and
 * ToString returns the enum member's name.
 */
using System;
using System.Drawing;

namespace Obtanix.ToolKitWpf.Utility
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SystemColorNameAttribute : Attribute
    {
        private KnownColor _color;

        public SystemColorNameAttribute(KnownColor color)
        {
            _color = color;
        }

        public KnownColor Color
        {
            get
            {
                return _color;
            }
        }

        public override string ToString()
        {
            return _color.ToString();
        }
    }
}
