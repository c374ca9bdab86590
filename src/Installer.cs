/*
 * Installs and removes the AutoCAD plugin. Install runs these steps in order: fetch a manifest
 * (HTTPS, then HTTP, up to three rounds), download the package zip it names and extract it to a
 * per-run temp folder, then write the embedded loader DLL. It then copies the payload to
 * installRoot\app, recreates one autoload bundle per chosen CadInstallInfo under ProgramData's
 * ApplicationPlugins, and appends trusted paths in AutoCAD's registry settings. Finally it writes
 * an uninstall script, copies the running setup exe and registers the product with Windows.
 * Uninstall reverses this using the InstallRoot value that RegisterProduct stored, and schedules
 * deletion of the running exe when it lives in the install root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CadAi.Setup
{
    internal static class Installer
    {
        private const string ManifestUrl = "https://cadai-updates.example/aicad/version.json";
        private const string FallbackManifestUrl = "http://cadai-updates.example/aicad/version.json";
        private const string DefaultPackageUrl = "https://cadai-updates.example/aicad/app.zip";
        private const string FallbackDefaultPackageUrl = "http://cadai-updates.example/aicad/app.zip";

        /// <summary>
        /// Lists up to eight processes whose name contains "acad", one per line as "name  PID=id
        /// title". Returns an empty string when none are found or when enumeration throws. Take(8)
        /// runs before Select, so a row dropped later can leave fewer than eight.
        /// </summary>
        public static string RunningCadProcessSummary()
        {
            try
            {
                var rows = Process.GetProcesses()
                    .Where(p =>
                    {
                        // Reading properties of a process that has exited or is inaccessible can
                        // throw. Such entries become false or empty here and are filtered out, so
                        // one bad process does not fail the whole summary.
                        try
                        {
                            return string.Equals(p.ProcessName, "acad", StringComparison.OrdinalIgnoreCase)
                                || string.Equals(p.ProcessName, "accoreconsole", StringComparison.OrdinalIgnoreCase)
                                || p.ProcessName.IndexOf("acad", StringComparison.OrdinalIgnoreCase) >= 0;
                        }
                        catch
                        {
                            return false;
                        }
                    })
                    .Take(8)
                    .Select(p =>
                    {
                        try
                        {
                            return p.ProcessName + "  PID=" + p.Id + (string.IsNullOrWhiteSpace(p.MainWindowTitle) ? "" : "  " + p.MainWindowTitle);
                        }
                        catch
                        {
                            return "";
                        }
                    })
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .ToList();
                return rows.Count == 0 ? "" : string.Join("\r\n", rows.ToArray());
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Requires write access to installRoot, ProgramData and HKLM, and an appendable logPath.
        /// Any failure propagates to the caller after the temp folder is removed. Progress reports
        /// 5 for the manifest, 10 to 55 for the download, then 58, 65, 84 and 100.
        /// </summary>
        public static void Install(string installRoot, IList<CadInstallInfo> cadInstalls, string logPath, Action<string, int> progress)
        {
            // A fresh GUID-named folder per run keeps extraction from colliding with leftovers of
            // an earlier run.
            var temp = Path.Combine(Path.GetTempPath(), "ZenroVio_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            try
            {
                if (progress != null) progress(UiText.DownloadingManifest, 5);
                var manifest = DownloadStringWithRetries(ManifestUrl, FallbackManifestUrl, logPath);
                var packageUrl = JsonValue(manifest, "packageUrl");
                // JsonValue returns an empty string when the key is missing or not a plain string,
                // and the built-in package URL is used instead.
                if (string.IsNullOrWhiteSpace(packageUrl)) packageUrl = DefaultPackageUrl;
                var packageUrlFallback = ToHttpFallback(packageUrl);
                var extractRoot = Path.Combine(temp, "app");
                Directory.CreateDirectory(extractRoot);
                var packageZip = Path.Combine(temp, "app.zip");
                // Maps download percent into the 10 to 55 band with integer math: 50% gives 10 +
                // 22 = 32, and 100% gives 55.
                DownloadFileWithRetries(packageUrl, packageUrlFallback, packageZip, logPath, delegate(string message, int percent)
                {
                    if (progress != null) progress(message, 10 + percent * 45 / 100);
                });

                if (progress != null) progress(UiText.ExtractingPackage, 58);
                // ExtractToDirectory throws on an existing file, so the freshly created
                // extractRoot must start empty.
                ZipFile.ExtractToDirectory(packageZip, extractRoot);
                var loaderPath = Path.Combine(temp, "CadAi.Loader.dll");
                // The loader comes from an embedded resource, not from the downloaded zip.
                ExtractLoader(loaderPath);
                if (!Directory.Exists(extractRoot)) throw new DirectoryNotFoundException("Missing app payload: " + extractRoot);
                if (!File.Exists(loaderPath)) throw new FileNotFoundException("Missing loader payload.", loaderPath);

                var appTarget = Path.Combine(installRoot, "app");
                Directory.CreateDirectory(appTarget);
                if (progress != null) progress(UiText.CopyingFiles, 65);
                // Overwrites files of the same name. Files from a previous install that are absent
                // from the new package stay in place.
                CopyDirectory(extractRoot, appTarget);

                var bundleRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk\\ApplicationPlugins");
                Directory.CreateDirectory(bundleRoot);
                // Removes every bundle with this prefix, including years not selected this time,
                // so only the current selection autoloads afterwards.
                foreach (var dir in Directory.GetDirectories(bundleRoot, "WelsaLorCadAi*.bundle"))
                {
                    Directory.Delete(dir, true);
                }
                foreach (var cad in cadInstalls)
                {
                    // Produces folder names such as WelsaLorCadAi_2024.bundle, or
                    // WelsaLorCadAi_All.bundle for the fallback entry.
                    var suffix = cad.IsFallback ? "All" : cad.Year.ToString();
                    var bundlePath = Path.Combine(bundleRoot, "WelsaLorCadAi_" + suffix + ".bundle");
                    var contents = Path.Combine(bundlePath, "Contents\\Win64");
                    Directory.CreateDirectory(contents);
                    TryCopyFile(loaderPath, Path.Combine(contents, "CadAi.Loader.dll"));
                    // Written as UTF-8 without a byte order mark.
                    File.WriteAllText(Path.Combine(bundlePath, "PackageContents.xml"), BundleXml(cad), new UTF8Encoding(false));
                }

                if (progress != null) progress(UiText.WritingTrustedPaths, 84);
                // WriteTrustedPaths logs its own registry failures and does not throw, so a
                // failure there does not abort the install.
                WriteTrustedPaths(installRoot, bundleRoot, cadInstalls, logPath);

                var uninstallTarget = Path.Combine(installRoot, "Uninstall-WelsaLorCadAi.ps1");
                File.WriteAllText(uninstallTarget, UninstallScript(), new UTF8Encoding(false));

                var setupTarget = Path.Combine(installRoot, "ZenroVio.exe");
                // This copy is the program that the uninstall script and the registry
                // UninstallString invoke with /uninstall.
                TryCopyFile(Application.ExecutablePath, setupTarget);

                RegisterProduct(installRoot, appTarget, uninstallTarget, setupTarget, cadInstalls);

                if (progress != null) progress(UiText.Done, 100);
                File.AppendAllText(logPath, "installed to " + installRoot + "\r\n");
            }
            finally
            {
                // Cleanup errors are swallowed so they cannot replace an exception already
                // propagating from the try block.
                try { Directory.Delete(temp, true); } catch { }
            }
        }

        /// <summary>
        /// Writes the embedded resource "WelsaLorCadAi.Loader.dll" to loaderPath, and throws when
        /// the resource is not in the assembly.
        /// </summary>
        private static void ExtractLoader(string loaderPath)
        {
            using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("WelsaLorCadAi.Loader.dll"))
            {
                if (resource == null) throw new InvalidOperationException("Missing embedded loader.");
                using (var output = File.Create(loaderPath))
                {
                    resource.CopyTo(output);
                }
            }
        }

        /// <summary>
        /// ORs TLS 1.2 into the process-wide protocol set and keeps the protocols already enabled.
        /// Because the setting is process-wide, the fallback requests benefit from it too.
        /// </summary>
        private static void ConfigureNetworkSecurity()
        {
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }
        }

        /// <summary>
        /// Each of the three rounds tries the primary URL and then the fallback, so up to six
        /// requests are made and the first success returns. The final exception names the primary
        /// URL and wraps the last failure.
        /// </summary>
        private static string DownloadStringWithRetries(string url, string fallbackUrl, string logPath)
        {
            Exception last = null;
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    ConfigureNetworkSecurity();
                    using (var client = new WebClient())
                    {
                        // no-cache asks intermediaries not to serve a stale manifest.
                        client.Headers["Cache-Control"] = "no-cache";
                        return client.DownloadString(url);
                    }
                }
                catch (Exception ex)
                {
                    last = ex;
                    File.AppendAllText(logPath, "download manifest failed attempt " + attempt + ": " + ex.Message + "\r\n");
                    try
                    {
                        using (var client = new WebClient())
                        {
                            client.Headers["Cache-Control"] = "no-cache";
                            return client.DownloadString(fallbackUrl);
                        }
                    }
                    catch (Exception hx)
                    {
                        last = hx;
                        File.AppendAllText(logPath, "download manifest fallback failed attempt " + attempt + ": " + hx.Message + "\r\n");
                    }
                }
            }
            throw new InvalidOperationException(UiText.DownloadFailed + url, last);
        }

        /// <summary>
        /// Uses the same primary-then-fallback rounds as the manifest download. The partial target
        /// file is deleted after every failure, so each attempt restarts from zero and progress may
        /// run backwards.
        /// </summary>
        private static void DownloadFileWithRetries(string url, string fallbackUrl, string target, string logPath, Action<string, int> progress)
        {
            Exception last = null;
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    ConfigureNetworkSecurity();
                    DownloadFile(url, target, progress);
                    return;
                }
                catch (Exception ex)
                {
                    last = ex;
                    File.AppendAllText(logPath, "download package failed attempt " + attempt + ": " + ex.Message + "\r\n");
                    try { if (File.Exists(target)) File.Delete(target); } catch { }
                    try
                    {
                        DownloadFile(fallbackUrl, target, progress);
                        return;
                    }
                    catch (Exception hx)
                    {
                        last = hx;
                        File.AppendAllText(logPath, "download package fallback failed attempt " + attempt + ": " + hx.Message + "\r\n");
                        try { if (File.Exists(target)) File.Delete(target); } catch { }
                    }
                }
            }
            throw new InvalidOperationException(UiText.DownloadFailed + url, last);
        }

        /// <summary>
        /// Only the known HTTPS host prefix is rewritten to HTTP. Any other URL is returned
        /// unchanged, making the fallback identical to the primary.
        /// </summary>
        private static string ToHttpFallback(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return FallbackDefaultPackageUrl;
            return url.Replace("https://cadai-updates.example/", "http://cadai-updates.example/");
        }

        /// <summary>
        /// Streams the response into target in 128 KB chunks. The 20-second timeouts apply to
        /// obtaining the response and to each read.
        /// </summary>
        private static void DownloadFile(string url, string target, Action<string, int> progress)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 20000;
            request.ReadWriteTimeout = 20000;
            request.UserAgent = "ZenroVio";
            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(target))
            {
                if (input == null) throw new IOException(UiText.DownloadNoStream);
                long total = response.ContentLength;
                byte[] buffer = new byte[128 * 1024];
                long readTotal = 0;
                DateTime started = DateTime.UtcNow;
                DateTime lastReport = DateTime.MinValue;
                while (true)
                {
                    int n = input.Read(buffer, 0, buffer.Length);
                    if (n <= 0) break;
                    output.Write(buffer, 0, n);
                    readTotal += n;
                    var now = DateTime.UtcNow;
                    // lastReport starts at DateTime.MinValue, so the first chunk always reports.
                    // After that, reports come at most every 160 ms, except the chunk that reaches
                    // ContentLength, which ensures a final 100% report.
                    if ((now - lastReport).TotalMilliseconds < 160 && readTotal != total) continue;
                    lastReport = now;
                    // ContentLength is -1 when unknown, which pins the percent at 0. Example:
                    // 2,621,440 of 5,242,880 bytes after 4 s gives 50% and 2560 / 4 = 640.0 KB/s.
                    int pct = total > 0 ? (int)Math.Max(0, Math.Min(100, readTotal * 100 / total)) : 0;
                    // The 0.2-second floor keeps the first rate from dividing by a near-zero
                    // elapsed time.
                    double seconds = Math.Max(0.2, (now - started).TotalSeconds);
                    double rate = readTotal / 1024.0 / seconds;
                    if (progress != null) progress(string.Format(UiText.DownloadingPackage, pct, rate), pct);
                }
            }
        }

        /// <summary>
        /// A regex lookup, not a JSON parser. It returns the first "name": "value" pair anywhere in
        /// the text, with a case-insensitive key. Values that are not strings, or that contain a
        /// quote, give an empty string.
        /// </summary>
        private static string JsonValue(string json, string name)
        {
            var m = Regex.Match(json ?? "", "\"" + Regex.Escape(name) + "\"\\s*:\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : "";
        }

        /// <summary>
        /// Builds the candidate list (install root, app folder, and for each bundle its folder, its
        /// recursive "\..." form and Contents\Win64), normalizes and deduplicates it
        /// case-insensitively, and merges it into AutoCAD settings. Every HKCU "Variables" key gets
        /// TRUSTEDPATHS and TrustedPaths, and every HKLM "Install" key gets
        /// ACADProfile_TrustedPaths. An exception in the HKCU pass skips the HKLM pass.
        /// </summary>
        private static void WriteTrustedPaths(string installRoot, string bundleRoot, IList<CadInstallInfo> cadInstalls, string logPath)
        {
            var candidates = new List<string>();
            candidates.Add(installRoot);
            candidates.Add(Path.Combine(installRoot, "app"));
            foreach (var cad in cadInstalls)
            {
                var suffix = cad.IsFallback ? "All" : cad.Year.ToString();
                var bundle = Path.Combine(bundleRoot, "WelsaLorCadAi_" + suffix + ".bundle");
                candidates.Add(bundle);
                // The trailing "\..." form is AutoCAD's trusted-path syntax for including
                // subfolders.
                candidates.Add(bundle.TrimEnd('\\') + "\\...");
                candidates.Add(Path.Combine(bundle, "Contents\\Win64"));
            }
            var paths = candidates.Where(p => !string.IsNullOrWhiteSpace(p)).Select(NormalizeTrustedPath).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            try
            {
                using (var current = Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\AutoCAD", true))
                {
                    if (current != null) AppendTrustedPaths(current, paths);
                }
                using (var local = Registry.LocalMachine.OpenSubKey(@"Software\Autodesk\AutoCAD", true))
                {
                    if (local != null) AppendDefaultTrustedPaths(local, paths);
                }
            }
            catch (Exception ex)
            {
                File.AppendAllText(logPath, "trusted path write failed: " + ex.Message + "\r\n");
            }
        }

        /// <summary>
        /// Walks the whole subtree depth-first, opening each child writable. Path.GetFileName on
        /// the registry key name yields its last segment.
        /// </summary>
        private static void AppendTrustedPaths(RegistryKey key, IList<string> paths)
        {
            if (string.Equals(Path.GetFileName(key.Name), "Variables", StringComparison.OrdinalIgnoreCase))
            {
                AppendTrustedPathsValue(key, "TRUSTEDPATHS", paths);
                AppendTrustedPathsValue(key, "TrustedPaths", paths);
            }
            foreach (var name in key.GetSubKeyNames())
            {
                using (var child = key.OpenSubKey(name, true))
                {
                    if (child != null) AppendTrustedPaths(child, paths);
                }
            }
        }

        /// <summary>
        /// Example: "C:\X\\" becomes "C:\X\". Entries ending in "\..." are returned as they are,
        /// since an appended backslash would change their meaning.
        /// </summary>
        private static string NormalizeTrustedPath(string path)
        {
            var p = (path ?? "").Trim();
            if (p.EndsWith(@"\...", StringComparison.OrdinalIgnoreCase)) return p;
            return p.TrimEnd('\\') + "\\";
        }

        private static void AppendDefaultTrustedPaths(RegistryKey key, IList<string> paths)
        {
            if (string.Equals(Path.GetFileName(key.Name), "Install", StringComparison.OrdinalIgnoreCase))
            {
                AppendTrustedPathsValue(key, "ACADProfile_TrustedPaths", paths);
            }
            foreach (var name in key.GetSubKeyNames())
            {
                using (var child = key.OpenSubKey(name, true))
                {
                    if (child != null) AppendDefaultTrustedPaths(child, paths);
                }
            }
        }

        /// <summary>
        /// Keeps existing entries in order and appends each path not already present, comparing
        /// case-insensitively and ignoring trailing backslashes. Example: "C:\A;C:\B" plus C:\B\
        /// and C:\C\ gives "C:\A;C:\B;C:\C\". A missing value is created, and the result is always
        /// written as REG_SZ.
        /// </summary>
        private static void AppendTrustedPathsValue(RegistryKey key, string valueName, IList<string> paths)
        {
            var value = key.GetValue(valueName) as string ?? "";
            var entries = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
            foreach (var path in paths)
            {
                if (!entries.Any(p => string.Equals(p.TrimEnd('\\'), path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)))
                {
                    entries.Add(path);
                }
            }
            key.SetValue(valueName, string.Join(";", entries.ToArray()), RegistryValueKind.String);
        }

        /// <summary>
        /// The script runs ZenroVio.exe /uninstall from its own folder, or prints a message when
        /// that exe is gone.
        /// </summary>
        private static string UninstallScript()
        {
            return "$ErrorActionPreference = 'Stop'\r\n"
                 + "$setup = Join-Path $PSScriptRoot 'ZenroVio.exe'\r\n"
                 + "if (Test-Path $setup) { & $setup /uninstall } else { Write-Host '缺少卸载程序。' }\r\n";
        }

        /// <summary>
        /// Maps each path by replacing the source text with the target text, creating folders first
        /// so empty directories are reproduced too.
        /// </summary>
        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(source, target));
            }
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var outPath = file.Replace(source, target);
                Directory.CreateDirectory(Path.GetDirectoryName(outPath));
                TryCopyFile(file, outPath);
            }
        }

        /// <summary>
        /// Overwrites the destination. Access and I/O errors are rethrown with a localized message
        /// naming the destination and the close-CAD hint, with the original exception as the inner
        /// exception.
        /// </summary>
        private static void TryCopyFile(string source, string destination)
        {
            try
            {
                File.Copy(source, destination, true);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(UiText.FileLockedOrDenied + destination + "\r\n" + UiText.CloseCadAndRetry, ex);
            }
            catch (IOException ex)
            {
                throw new IOException(UiText.FileLockedOrDenied + destination + "\r\n" + UiText.CloseCadAndRetry, ex);
            }
        }

        /// <summary>
        /// The install root is read before the product key is deleted, because it would no longer
        /// be found afterwards. Passing false to DeleteSubKeyTree makes an absent key a no-op.
        /// </summary>
        public static void Uninstall(string logPath)
        {
            var installRoot = ReadInstallRoot();
            var bundleRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk\\ApplicationPlugins");
            if (Directory.Exists(bundleRoot))
            {
                foreach (var dir in Directory.GetDirectories(bundleRoot, "WelsaLorCadAi*.bundle"))
                {
                    Directory.Delete(dir, true);
                }
            }
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\WelsaLorCadAi", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\WelsaLorCadAi", false);
            if (!string.IsNullOrWhiteSpace(installRoot) && Directory.Exists(installRoot))
            {
                DeleteInstallRoot(installRoot, logPath);
            }
        }

        /// <summary>
        /// Falls back to Program.DefaultInstallRoot when the key or value is missing or blank.
        /// </summary>
        private static string ReadInstallRoot()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\WelsaLorCadAi"))
            {
                var value = key == null ? null : key.GetValue("InstallRoot") as string;
                return string.IsNullOrWhiteSpace(value) ? Program.DefaultInstallRoot() : value;
            }
        }

        /// <summary>
        /// Deletes only the app folder, the setup copy and the script, and skips the running exe
        /// because it cannot delete itself. When that exe sits in the install root, a hidden cmd
        /// waits through two pings, deletes it and runs rmdir without /s, which removes the folder
        /// only if it is empty. Otherwise the root is removed only when nothing else remains.
        /// </summary>
        private static void DeleteInstallRoot(string installRoot, string logPath)
        {
            var currentExe = Application.ExecutablePath;
            foreach (var dir in Directory.GetDirectories(installRoot, "app"))
            {
                Directory.Delete(dir, true);
            }
            foreach (var file in Directory.GetFiles(installRoot, "ZenroVio.exe").Concat(Directory.GetFiles(installRoot, "Uninstall-WelsaLorCadAi.ps1")))
            {
                if (string.Equals(file, currentExe, StringComparison.OrdinalIgnoreCase)) continue;
                File.Delete(file);
            }
            if (string.Equals(Path.GetDirectoryName(currentExe), installRoot, StringComparison.OrdinalIgnoreCase))
            {
                var args = "/c ping 127.0.0.1 -n 2 > nul & del /f /q \"" + currentExe + "\" & rmdir \"" + installRoot + "\"";
                Process.Start(new ProcessStartInfo("cmd.exe", args) { WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true });
                File.AppendAllText(logPath, "scheduled self delete\r\n");
            }
            else if (!Directory.EnumerateFileSystemEntries(installRoot).Any())
            {
                Directory.Delete(installRoot, false);
            }
        }

        /// <summary>
        /// DisplayVersion comes from the trimmed app\version.txt, or is empty when that file is
        /// absent. InstalledCadVersions stores a comma list such as "2020,2024", or "All" for the
        /// fallback entry.
        /// </summary>
        private static void RegisterProduct(string installRoot, string appTarget, string uninstallTarget, string setupTarget, IList<CadInstallInfo> cadInstalls)
        {
            var version = File.Exists(Path.Combine(appTarget, "version.txt")) ? File.ReadAllText(Path.Combine(appTarget, "version.txt")).Trim() : "";
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\WelsaLorCadAi"))
            {
                key.SetValue("InstallRoot", installRoot);
                key.SetValue("InstalledCadVersions", string.Join(",", cadInstalls.Select(c => c.IsFallback ? "All" : c.Year.ToString()).ToArray()));
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\WelsaLorCadAi"))
            {
                key.SetValue("DisplayName", "老王CAD AI插件 内测版");
                key.SetValue("DisplayVersion", version);
                key.SetValue("Publisher", "老王CAD");
                key.SetValue("InstallLocation", installRoot);
                key.SetValue("DisplayIcon", setupTarget);
                // Quoting the path keeps an install root containing spaces working when Windows
                // runs the uninstaller.
                key.SetValue("UninstallString", "\"" + setupTarget + "\" /uninstall");
                key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// A specific release gets SeriesMin equal to SeriesMax, so its bundle loads only in that
        /// release, while the fallback spans R20.1 to R25.9. Each call generates a new ProductCode
        /// GUID, and the loader is set to load at startup and on command invocation.
        /// </summary>
        private static string BundleXml(CadInstallInfo cad)
        {
            var series = cad.IsFallback ? "R20.1" : cad.Series;
            var seriesMax = cad.IsFallback ? "R25.9" : cad.Series;
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
<ApplicationPackage SchemaVersion=""1.0""
                    AutodeskProduct=""AutoCAD""
                    Name=""老王CAD AI插件 内测版""
                    Description=""老王CAD AI插件""
                    AppVersion=""" + cad.PackageVersion + @"""
                    ProductCode=""{" + Guid.NewGuid().ToString().ToUpperInvariant() + @"}"">
  <CompanyDetails Name=""老王CAD"" Url=""https://cadai-updates.example"" />
  <Components>
    <RuntimeRequirements OS=""Win64"" Platform=""AutoCAD"" SeriesMin=""" + series + @""" SeriesMax=""" + seriesMax + @""" />
    <ComponentEntry AppName=""WelsaLorCadAiLoader""
                    Version=""" + cad.PackageVersion + @"""
                    ModuleName=""./Contents/Win64/CadAi.Loader.dll""
                    LoadOnAutoCADStartup=""True""
                    LoadOnCommandInvocation=""True"" />
  </Components>
</ApplicationPackage>";
        }
    }
}
