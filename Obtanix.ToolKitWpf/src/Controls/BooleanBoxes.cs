/*
 * Hands out two shared boxed bool objects, so repeated Box calls return one instance per value.
 */
using System;
using System.Windows;

namespace Obtanix.ToolKitWpf.Controls
{
    public static class BooleanBoxes
    {

        public static object Box(bool value)
        {
            return value ? TrueBox : FalseBox;
        }

        public static readonly Object TrueBox = true;
        public static readonly Object FalseBox = false;
    }
}
