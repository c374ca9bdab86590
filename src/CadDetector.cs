/*
 * Finds installed AutoCAD releases from folder names and Windows uninstall entries, producing at
 * most one CadInstallInfo per release year. Detect first scans Autodesk folders under both Program
 * Files roots, then the 64-bit and 32-bit uninstall registry views. Both sources go through
 * AddIfCad, which needs an "AutoCAD 20xx" year in the folder's own name and an acad.exe inside it.
 * Because results are keyed by year and the first entry wins, a folder-scan hit takes precedence
 * over a registry hit for the same year. CadInstallInfo records the year, path, release series and
 * support flag, and Fallback builds a year-0 entry that stands for no specific release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace CadAi.Setup
{
    internal static class CadDetector
    {
        /// <summary>
        /// Returns the found installs sorted by ascending year, or an empty list when nothing
        /// qualifies.
        /// </summary>
        public static List<CadInstallInfo> Detect()
        {
            // Keyed by release year, so the same release found by the folder scan and by both
            // registry views is kept once.
            var result = new Dictionary<int, CadInstallInfo>();

            foreach (var root in ProgramFilesRoots())
            {
                var autodesk = Path.Combine(root, "Autodesk");
                if (!Directory.Exists(autodesk)) continue;
                // The wildcard only preselects folders. AddIfCad re-checks each name with the year
                // pattern and also requires acad.exe.
                foreach (var dir in Directory.GetDirectories(autodesk, "AutoCAD 20*"))
                {
                    AddIfCad(result, dir);
                }
            }

            // OpenSubKey yields null when the key is absent, and ScanUninstallRegistry returns
            // early on null.
            ScanUninstallRegistry(result, Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"));
            ScanUninstallRegistry(result, Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"));

            return result.Values.OrderBy(c => c.Year).ToList();
        }

        /// <summary>
        /// Both special folders can resolve to the same path; the year-keyed dictionary absorbs the
        /// repeated hits.
        /// </summary>
        private static IEnumerable<string> ProgramFilesRoots()
        {
            yield return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            yield return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        }

        /// <summary>
        /// Example: "...\Autodesk\AutoCAD 2024" gives the name "AutoCAD 2024", year 2024 and series
        /// R24.3, and is added only if acad.exe exists there and 2024 is not already present. An
        /// install path that ends in a backslash yields an empty file name and is skipped.
        /// </summary>
        private static void AddIfCad(Dictionary<int, CadInstallInfo> result, string installPath)
        {
            var name = Path.GetFileName(installPath) ?? "";
            // \s+ allows any run of whitespace, and the match may sit anywhere in the name.
            // "AutoCAD LT 2024" fails because "LT" comes between the word and the year.
            var match = Regex.Match(name, @"AutoCAD\s+(20\d{2})", RegexOptions.IgnoreCase);
            if (!match.Success) return;
            // The group is always "20" plus two digits, so the parse cannot fail.
            int year = int.Parse(match.Groups[1].Value);
            var exe = Path.Combine(installPath, "acad.exe");
            if (!File.Exists(exe)) return;
            if (!result.ContainsKey(year))
            {
                result[year] = new CadInstallInfo(year, installPath, SeriesForYear(year), false);
            }
        }

        /// <summary>
        /// Takes ownership of root and disposes it. Entries are kept only when DisplayName names an
        /// "AutoCAD 20xx" release, and the install folder is then validated again by AddIfCad.
        /// </summary>
        private static void ScanUninstallRegistry(Dictionary<int, CadInstallInfo> result, RegistryKey root)
        {
            if (root == null) return;
            using (root)
            {
                foreach (var name in root.GetSubKeyNames())
                {
                    using (var key = root.OpenSubKey(name))
                    {
                        // A missing or non-string value becomes null through the "as" cast, and
                        // the entry is skipped on the next check.
                        var displayName = key == null ? null : key.GetValue("DisplayName") as string;
                        var installLocation = key == null ? null : key.GetValue("InstallLocation") as string;
                        if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(installLocation)) continue;
                        var match = Regex.Match(displayName, @"AutoCAD\s+(20\d{2})", RegexOptions.IgnoreCase);
                        if (!match.Success) continue;
                        AddIfCad(result, installLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a release year to the AutoCAD series string used for SeriesMin and SeriesMax in the
        /// bundle manifest. Unlisted years are clamped: 2015 gives R20.1 and 2030 gives R25.0.
        /// </summary>
        private static string SeriesForYear(int year)
        {
            switch (year)
            {
                case 2016: return "R20.1";
                case 2017: return "R21.0";
                case 2018: return "R22.0";
                case 2019: return "R23.0";
                case 2020: return "R23.1";
                case 2021: return "R24.0";
                case 2022: return "R24.1";
                case 2023: return "R24.2";
                case 2024: return "R24.3";
                case 2025: return "R25.0";
                case 2026: return "R25.1";
                default: return year < 2025 ? "R20.1" : "R25.0";
            }
        }
    }

    /// <summary>
    /// Immutable description of one install target. Properties are only set in the constructor.
    /// </summary>
    internal sealed class CadInstallInfo
    {
        public CadInstallInfo(int year, string installPath, string series, bool isFallback)
        {
            Year = year;
            InstallPath = installPath;
            Series = series;
            IsFallback = isFallback;
            // The fallback entry is always supported. A detected 2027 install gets series R25.0
            // but IsSupported false.
            IsSupported = isFallback || (year >= 2016 && year <= 2026);
            // Read from the running setup assembly, not from the AutoCAD install, so every
            // instance carries the same value.
            PackageVersion = ReadPackageVersion();
        }

        public int Year { get; private set; }
        public string InstallPath { get; private set; }
        public string Series { get; private set; }
        public bool IsFallback { get; private set; }
        public bool IsSupported { get; private set; }
        public string PackageVersion { get; private set; }

        /// <summary>
        /// Year 0 and an empty path. BundleXml widens this entry's range to R20.1 through R25.9.
        /// </summary>
        public static CadInstallInfo Fallback()
        {
            return new CadInstallInfo(0, "", "R20.1", true);
        }

        public override string ToString()
        {
            // Detected installs render as "AutoCAD 2024  (path)", with two spaces before the
            // parenthesis.
            return IsFallback ? UiText.GenericCad : "AutoCAD " + Year + "  (" + InstallPath + ")";
        }

        private static string ReadPackageVersion()
        {
            try
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return version == null ? "1.0.0.0" : version.ToString();
            }
            catch
            {
                return "1.0.0.0";
            }
        }
    }
}
