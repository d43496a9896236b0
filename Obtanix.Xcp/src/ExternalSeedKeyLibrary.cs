/*
 * Loads a native library in the constructor, looks up the two key functions there and keeps
 * delegates to them. GetKey and GetKeyWithPassword hand the function a 255-byte buffer and return
 * only as many bytes as the function reports writing. A function the library lacks leaves its
 * delegate null. The Supports properties report this, and the matching Get method then throws
 * InvalidOperationException. Dispose releases the library handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Obtanix.Xcp
{
    /// <summary>
    /// A native seed-and-key library named by the SID (or chosen by the user for programming). It
    /// exports the ASAM function XCP_ComputeKeyFromSeed and, when the key also depends on a
    /// password, XCP_ComputeKeyFromSeedAndPassword. It is loaded with LoadLibrary on Windows and
    /// with dlopen elsewhere.
    /// </summary>
    public sealed class ExternalSeedKeyLibrary : IDisposable
    {
        private const string StandardGetKeyName = "XCP_ComputeKeyFromSeed";
        private const string GetKeyWithPasswordName = "XCP_ComputeKeyFromSeedAndPassword";
        /// <summary>
        /// The key length travels as a byte, so 255 is the largest room the function can be
        /// offered.
        /// </summary>
        private const int MaximumKeyLength = 255;

        /// <summary>
        /// The key array is marked In, Out so that what the native code writes is copied back into
        /// the managed array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint ComputeKeyFromSeed(byte privilege, byte seedLength, byte[] seed, ref byte keyLength, [In, Out] byte[] key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint ComputeKeyFromSeedAndPassword(byte privilege, byte seedLength, byte[] seed,
            [MarshalAs(UnmanagedType.LPStr)] string password, ref byte keyLength, [In, Out] byte[] key);

        /// <summary>
        /// Win32NT uses kernel32 for loading, lookup and release; every other platform uses
        /// libdl.so.2.
        /// </summary>
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        private IntPtr _handle;
        private readonly ComputeKeyFromSeed _computeKey;
        private readonly ComputeKeyFromSeedAndPassword _computeKeyWithPassword;

        /// <exception cref="DllNotFoundException">The library cannot be loaded.</exception>
        public ExternalSeedKeyLibrary(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new DllNotFoundException("No seed-key library is named.");
            }
            // RtldNow (2) asks dlopen to resolve all symbols while loading.
            _handle = IsWindows ? LoadLibrary(path) : dlopen(path, RtldNow);
            if (_handle == IntPtr.Zero)
            {
                throw new DllNotFoundException("The seed-key library '" + path + "' cannot be loaded.");
            }
            _computeKey = Function<ComputeKeyFromSeed>(StandardGetKeyName);
            // Either lookup may give null; the constructor succeeds even when neither function is
            // exported.
            _computeKeyWithPassword = Function<ComputeKeyFromSeedAndPassword>(GetKeyWithPasswordName);
        }

        public bool SupportsStandardXcpGetKey => _computeKey != null;

        public bool SupportsXcpGetKeyWithPassword => _computeKeyWithPassword != null;

        /// <exception cref="InvalidOperationException">The library has no such function or refuses the seed.</exception>
        public byte[] GetKey(byte resource, byte[] seed)
        {
            if (_computeKey == null)
            {
                throw new InvalidOperationException(StandardGetKeyName + " is not exported by the seed-key library.");
            }
            var key = new byte[MaximumKeyLength];
            // Starts at the buffer size as the room the function may use; the function sets it to
            // the key's actual length.
            byte keyLength = MaximumKeyLength;
            return KeyOf(_computeKey(resource, (byte)seed.Length, seed, ref keyLength, key), key, keyLength);
        }

        /// <exception cref="InvalidOperationException">The library has no such function or refuses the seed.</exception>
        public byte[] GetKeyWithPassword(string password, byte resource, byte[] seed)
        {
            if (_computeKeyWithPassword == null)
            {
                throw new InvalidOperationException(GetKeyWithPasswordName + " is not exported by the seed-key library.");
            }
            var key = new byte[MaximumKeyLength];
            byte keyLength = MaximumKeyLength;
            // A null password is passed as an empty string.
            return KeyOf(_computeKeyWithPassword(resource, (byte)seed.Length, seed, password ?? string.Empty, ref keyLength, key), key, keyLength);
        }

        public void Dispose()
        {
            if (_handle == IntPtr.Zero)
            {
                // A zero handle means the library is already released, so a second Dispose does
                // nothing.
                return;
            }
            if (IsWindows)
            {
                FreeLibrary(_handle);
            }
            else
            {
                dlclose(_handle);
            }
            _handle = IntPtr.Zero;
        }

        private static byte[] KeyOf(uint result, byte[] key, byte keyLength)
        {
            // Any nonzero result counts as refusal, and its value goes into the message.
            if (result != 0)
            {
                throw new InvalidOperationException("The seed-key library refused the seed (error " + result + ").");
            }
            // If the function reports a length of 4, only the first 4 bytes of the 255-byte buffer
            // are copied.
            var computedKey = new byte[keyLength];
            Array.Copy(key, computedKey, keyLength);
            return computedKey;
        }

        private T Function<T>(string name) where T : class
        {
            IntPtr address = IsWindows ? GetProcAddress(_handle, name) : dlsym(_handle, name);
            // A missing export yields null rather than an exception.
            return address == IntPtr.Zero ? null : (T)(object)Marshal.GetDelegateForFunctionPointer(address, typeof(T));
        }

        private const int RtldNow = 2;

        /// <summary>
        /// CharSet.Unicode passes the path as a wide string.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr module, string name);

        [DllImport("kernel32")]
        private static extern bool FreeLibrary(IntPtr module);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string path, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string name);

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);
    }
}
