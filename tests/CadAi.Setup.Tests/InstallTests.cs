using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace CadAi.Setup.Tests
{
    /// <summary>
    /// stubs/update-server.py on a free port with a payload of its own, set as the proxy that
    /// WebClient and HttpWebRequest go through.
    /// </summary>
    internal sealed class UpdateServer : IDisposable
    {
        private readonly Process _process;
        private readonly string _payload = Path.Combine(Path.GetTempPath(), "CadAiPayload_" + Guid.NewGuid().ToString("N"));

        public UpdateServer()
        {
            Directory.CreateDirectory(Path.Combine(_payload, "sub"));
            File.WriteAllText(Path.Combine(_payload, "version.txt"), "1.2.3\n");
            File.WriteAllText(Path.Combine(_payload, "sub", "data.txt"), "data");
            var script = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(script, "stubs", "update-server.py"))) script = Path.GetDirectoryName(script.TrimEnd('/', '\\'));
            var port = InstallTests.FreePort();
            _process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(script, "stubs", "update-server.py") + "\" " + port + " \"" + _payload + "\"") { UseShellExecute = false });
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; } catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            _process.Kill();
            Directory.Delete(_payload, true);
        }
    }

    /// <summary>
    /// An install folder and log in the temp folder, and the AutoCAD profile and install keys whose
    /// trusted paths the install extends. What the install writes is removed before and after.
    /// </summary>
    internal sealed class InstallTarget : IDisposable
    {
        public const string ProductKey = @"Software\WelsaLorCadAi";
        public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\WelsaLorCadAi";
        public const string AutoCadKey = @"Software\Autodesk\AutoCAD\R24.3\ACAD-7101:804";
        public const string VariablesKey = AutoCadKey + @"\Profiles\<<Unnamed Profile>>\Variables";
        public static readonly string BundleRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk\\ApplicationPlugins");
        public readonly string Root = Path.Combine(Path.GetTempPath(), "CadAiInstall_" + Guid.NewGuid().ToString("N"));
        public readonly string Log = Path.GetTempFileName();

        public InstallTarget()
        {
            Dispose();
            using (var key = Registry.CurrentUser.CreateSubKey(VariablesKey)) key.SetValue("TRUSTEDPATHS", @"C:\Older\");
            Registry.LocalMachine.CreateSubKey(AutoCadKey + @"\Install").Close();
        }

        public static string[] Bundles()
        {
            return Directory.Exists(BundleRoot) ? Directory.GetDirectories(BundleRoot, "WelsaLorCadAi*.bundle").Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        public void Dispose()
        {
            foreach (var bundle in Bundles()) Directory.Delete(Path.Combine(BundleRoot, bundle), true);
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(AutoCadKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(AutoCadKey, false);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }
    }

    public class InstallTests
    {
        private static readonly CadInstallInfo Cad2024 = new CadInstallInfo(2024, "AutoCAD 2024", "R24.3", false);

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string[] TrustedPaths()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(InstallTarget.VariablesKey)) return ((string)key.GetValue("TRUSTEDPATHS")).Split(';');
        }

        [Fact]
        public void InstallDownloadsCopiesWritesBundlesTrustsAndRegisters()
        {
            using (new UpdateServer())
            using (var target = new InstallTarget())
            {
                var percents = new List<int>();
                Installer.Install(target.Root, new[] { Cad2024, CadInstallInfo.Fallback() }, target.Log, (message, percent) => percents.Add(percent));

                Assert.Equal("data", File.ReadAllText(Path.Combine(target.Root, "app", "sub", "data.txt")));
                Assert.Equal(new[] { "WelsaLorCadAi_2024.bundle", "WelsaLorCadAi_All.bundle" }, InstallTarget.Bundles());
                foreach (var bundle in new[] { "2024 R24.3 R24.3", "All R20.1 R25.9" }.Select(b => b.Split(' ')))
                {
                    var folder = Path.Combine(InstallTarget.BundleRoot, "WelsaLorCadAi_" + bundle[0] + ".bundle");
                    Assert.True(File.Exists(Path.Combine(folder, "Contents", "Win64", "CadAi.Loader.dll")));
                    Assert.Contains("SeriesMin=\"" + bundle[1] + "\" SeriesMax=\"" + bundle[2] + "\"", File.ReadAllText(Path.Combine(folder, "PackageContents.xml")));
                }
                using (var key = Registry.LocalMachine.OpenSubKey(InstallTarget.ProductKey))
                {
                    Assert.Equal(target.Root, key.GetValue("InstallRoot"));
                    Assert.Equal("2024,All", key.GetValue("InstalledCadVersions"));
                }
                using (var key = Registry.LocalMachine.OpenSubKey(InstallTarget.UninstallKey))
                {
                    Assert.Equal("1.2.3", key.GetValue("DisplayVersion"));
                    Assert.Equal("\"" + Path.Combine(target.Root, "ZenroVio.exe") + "\" /uninstall", key.GetValue("UninstallString"));
                }
                var trusted = TrustedPaths();
                Assert.Equal(@"C:\Older\", trusted[0]);
                Assert.Contains(target.Root + "\\", trusted);
                Assert.Contains(Path.Combine(InstallTarget.BundleRoot, "WelsaLorCadAi_All.bundle") + "\\...", trusted);
                Assert.DoesNotContain(trusted, p => p.TrimEnd('\\', '.') == InstallTarget.BundleRoot);
                using (var key = Registry.LocalMachine.OpenSubKey(InstallTarget.AutoCadKey + @"\Install"))
                {
                    Assert.Contains(target.Root + "\\", ((string)key.GetValue("ACADProfile_TrustedPaths")).Split(';'));
                }
                Assert.Equal(100, percents.Last());

                Installer.Install(target.Root, new[] { Cad2024 }, target.Log, null);
                Assert.Equal(new[] { "WelsaLorCadAi_2024.bundle" }, InstallTarget.Bundles());
                Assert.Equal(trusted, TrustedPaths());
            }
        }

        [Fact]
        public void InstallWithoutTheServerFailsAndRegistersNothing()
        {
            using (var target = new InstallTarget())
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());
                var error = Assert.Throws<InvalidOperationException>(() => Installer.Install(target.Root, new[] { Cad2024 }, target.Log, null));
                Assert.Contains(UiText.DownloadFailed, error.Message);
                Assert.Contains("download manifest fallback failed attempt 3", File.ReadAllText(target.Log));
                Assert.Null(Registry.LocalMachine.OpenSubKey(InstallTarget.ProductKey));
                Assert.Empty(InstallTarget.Bundles());
            }
        }

        [Fact]
        public void UninstallRemovesBundlesRegistryAndInstallFolder()
        {
            using (new UpdateServer())
            using (var target = new InstallTarget())
            {
                Installer.Install(target.Root, new[] { Cad2024, CadInstallInfo.Fallback() }, target.Log, null);
                Installer.Uninstall(target.Log);
                Assert.Empty(InstallTarget.Bundles());
                Assert.Null(Registry.LocalMachine.OpenSubKey(InstallTarget.ProductKey));
                Assert.Null(Registry.LocalMachine.OpenSubKey(InstallTarget.UninstallKey));
                Assert.False(Directory.Exists(target.Root));

                Installer.Install(target.Root, new[] { Cad2024 }, target.Log, null);
                Directory.CreateDirectory(Path.Combine(target.Root, "mine"));
                File.WriteAllText(Path.Combine(target.Root, "mine.txt"), "kept");
                Installer.Uninstall(target.Log);
                Assert.Equal(new[] { "mine", "mine.txt" }, Directory.GetFileSystemEntries(target.Root).Select(Path.GetFileName).OrderBy(n => n));
            }
        }
    }
}
