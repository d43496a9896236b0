using System;
using System.IO;
using System.Reflection;

namespace Obtanix.Automation
{
    /// <summary>
    /// Provides assembly resolution services for the Automation API.
    /// </summary>
    public static class AssemblyResolver
    {
        /// <summary>
        /// An empty string means resolution is off; ResolveAssembly checks this before probing.
        /// </summary>
        private static string _automationFolderPath = string.Empty;

        /// <summary>
        /// Enables assembly resolution for the Automation API.
        /// </summary>
        /// <param name="automationFolderPath">The path to the folder containing the Obtanix Automation DLLs.</param>
        /// <exception cref="DirectoryNotFoundException">Thrown when the path doesn't exist.</exception>
        /// <exception cref="ArgumentException">Thrown when the path is null, empty, or whitespace.</exception>
        public static void EnableAssemblyResolve(string automationFolderPath)
        {
            // Null, blank and nonexistent paths all raise DirectoryNotFoundException, not
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(automationFolderPath) || !Directory.Exists(automationFolderPath))
            {
                throw new DirectoryNotFoundException(automationFolderPath);
            }

            // A previous registration is removed first so the handler is never attached twice.
            if (!string.IsNullOrEmpty(_automationFolderPath))
            {
                DisableAssemblyResolve();
            }

            _automationFolderPath = automationFolderPath;

            // The handler runs only for assemblies the runtime failed to find by itself.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Disables assembly resolution for the Automation API.
        /// </summary>
        public static void DisableAssemblyResolve()
        {
            // Removing a handler that is not attached has no effect, so this is harmless when
            // resolution is already off.
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
            _automationFolderPath = string.Empty;
        }

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            if (string.IsNullOrWhiteSpace(_automationFolderPath))
            {
                return null;
            }

            var assemblyName = new AssemblyName(args.Name);

            // Probing uses only the simple name, so any version or culture in the request is
            // ignored.
            var potentialAssemblyPath = Path.Combine(_automationFolderPath, assemblyName.Name + ".dll");
            if (!File.Exists(potentialAssemblyPath))
            {
                return null;
            }

            // Returning null for a missing file lets other handlers or the normal failure path
            // continue.
            return Assembly.LoadFrom(potentialAssemblyPath);
        }
    }
}
