/*
 * Wraps a native module loaded with Win32 LoadLibrary in a SafeHandle, so FreeLibrary runs when
 * the handle is released. It turns exported functions into managed delegates via GetProcAddress.
 * GetFunction throws when an export is missing, while FindFunction returns null in that case.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Obtanix.Can
{
    [HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort = true)]
    [SuppressUnmanagedCodeSecurity]
    public sealed class WinLibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", CharSet = CharSet.Unicode)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool FreeLibrary(IntPtr moduleHandle);

        /// <summary>
        /// Returning the SafeHandle type lets the marshaller create the instance through the
        /// private constructor. A failed load yields a handle whose IsInvalid is true rather than
        /// an exception.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern WinLibraryHandle ExternalLoadLibrary(string path);

        [DllImport("Kernel32", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern IntPtr GetProcAddress(IntPtr moduleHandle, string procedureName);

        public static WinLibraryHandle LoadLibrary(string path)
        {
            return ExternalLoadLibrary(path);
        }

        /// <summary>
        /// Passing true makes this handle own the module, so ReleaseHandle frees it.
        /// </summary>
        WinLibraryHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return FreeLibrary(handle);
        }

        public TDelegate GetFunction<TDelegate>(string functionName) where TDelegate : class
        {
            var function = FindFunction<TDelegate>(functionName);
            if (function == null)
            {
                // For description of potential Win32Exception reasons see msdn documentation for GetProcAddress:
                //   https://docs.microsoft.com/en-us/windows/desktop/api/libloaderapi/nf-libloaderapi-getprocaddress
                throw new Exception(String.Format("Failed to find function ({0}) in library", functionName), new Win32Exception());
            }
            return function;
        }

        public TDelegate FindFunction<TDelegate>(string functionName) where TDelegate : class
        {
            // The raw handle is used directly, so this handle must stay open while the returned
            // delegate is in use.
            var functionPtr = GetProcAddress(handle, functionName);
            if (!functionPtr.Equals(IntPtr.Zero))
                return Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(TDelegate)) as TDelegate;
            return null;
        }
    }
}
