/*
 * Reads every resource name compiled into ToolKitWin.dll's g.resources stream. It then collects
 * each "ToolKitWin;component/….xaml" path found in the .cs and .xaml files of the source tree that
 * RepositoryRoot locates. The test asserts that each of those paths has a matching compiled entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace ToolKitWin.Tests
{
    /// <summary>
    /// 009 (ToolKit) loads its themes, styles and templates from ToolKitWin by pack URI at run time, which
    /// no build step checks: every such URI in 009's sources must name a compiled dictionary of ToolKitWin.
    /// </summary>
    public class ResourceDictionaryTests
    {
        [Fact]
        public void EveryToolKitWinUriNamedBy009IsACompiledDictionary()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolKitWin.dll"));
            var compiled = new HashSet<string>();
            using (var stream = assembly.GetManifestResourceStream("ToolKitWin.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    // The keys are compiled resource names, such as lowercase .baml paths for XAML
                    // pages.
                    compiled.Add((string)entry.Key);
                }
            }

            var sources = Path.Combine(RepositoryRoot(), "Obtanix.ToolKitWpf", "src");
            var named = Directory.EnumerateFiles(sources, "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"ToolKitWin;component/([^""']+)\.xaml").Cast<Match>())
                .Select(m => m.Groups[1].Value.ToLowerInvariant() + ".baml")
                .Distinct()
                .ToList();

            // Without this check, a regex that matched nothing would let the next assertion pass
            // with an empty list.
            Assert.NotEmpty(named);
            Assert.Empty(named.Where(n => !compiled.Contains(n)));
        }

        private static string RepositoryRoot()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The search climbs from the output folder until a directory contains the project
            // folder.
            while (!Directory.Exists(Path.Combine(directory.FullName, "Obtanix.ToolKitWpf")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }
}
