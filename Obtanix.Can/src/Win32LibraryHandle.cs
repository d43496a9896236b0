/*
 * Wraps a Win32 module handle from LoadLibrary so the runtime frees it with FreeLibrary on
 * release, and resolves its exported functions as typed delegates. FindFunction returns null for a
 * missing export, while GetFunction throws.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Obtanix.Can
{
    [SuppressUnmanagedCodeSecurity]
    [HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort = true)]
    public sealed class Win32LibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private static extern bool FreeLibrary(IntPtr moduleHandle);

        [DllImport("Kernel32", EntryPoint = "LoadLibrary", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern Win32LibraryHandle ExternalLoadLibrary(string path);

        [DllImport("Kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr moduleHandle, string procedureName);

        public static Win32LibraryHandle LoadLibrary(string path)
        {
            // A failed load yields a handle whose IsInvalid is true rather than null, so callers
            // must check it.
            return Win32LibraryHandle.ExternalLoadLibrary(path);
        }

        /// <summary>
        /// Passing true marks the handle as owning the module, so ReleaseHandle runs on dispose or
        /// finalization.
        /// </summary>
        private Win32LibraryHandle()
            : base(true)
        {
        }

        override protected bool ReleaseHandle()
        {
            return FreeLibrary(handle);
        }

        public TDelegate GetFunction<TDelegate>(string functionName) where TDelegate : class
        {
            var theFunction = FindFunction<TDelegate>(functionName);
            if (theFunction == null)
            {
                // Win32Exception with no arguments picks up the last error that GetProcAddress
                // recorded through SetLastError.
                throw new Exception($"Failed to find function ({functionName}) in library", new Win32Exception());
            }

            return theFunction;
        }

        public TDelegate FindFunction<TDelegate>(string functionName) where TDelegate : class
        {
            IntPtr pFunction = GetProcAddress(handle, functionName);
            var theFunction = default(TDelegate);
            // A zero pointer means the export is absent, leaving theFunction null.
            if (!pFunction.Equals(IntPtr.Zero))
            {
                theFunction = Marshal.GetDelegateForFunctionPointer(
                             pFunction,
                             typeof(TDelegate)) as TDelegate;
            }

            return theFunction;
        }
    }
}
