using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CadAi.Setup.Tests
{
    /// <summary>
    /// Fake AutoCAD installs under a temporary current folder, which is where Program Files points
    /// under Mono, and one in the Uninstall registry entries.
    /// </summary>
    internal sealed class FakeInstalls : IDisposable
    {
        private const string UninstallEntry = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CadAiSetupTests AutoCAD 2024";
        private readonly string _previous = Directory.GetCurrentDirectory();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "CadAiSetupTests_" + Guid.NewGuid().ToString("N"));

        public FakeInstalls(bool withInstalls)
        {
            Directory.CreateDirectory(_root);
            Directory.SetCurrentDirectory(_root);
            if (!withInstalls) return;
            MakeCad(Path.Combine(_root, "Autodesk", "AutoCAD 2020"), true);
            MakeCad(Path.Combine(_root, "Autodesk", "AutoCAD 2019"), false);
            MakeCad(Path.Combine(_root, "Autodesk", "AutoCAD 2015"), true);
            var elsewhere = Path.Combine(_root, "elsewhere", "AutoCAD 2024");
            MakeCad(elsewhere, true);
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallEntry))
            {
                key.SetValue("DisplayName", "AutoCAD 2024 - Simplified Chinese");
                key.SetValue("InstallLocation", elsewhere);
            }
        }

        private static void MakeCad(string folder, bool withExe)
        {
            Directory.CreateDirectory(folder);
            if (withExe) File.WriteAllText(Path.Combine(folder, "acad.exe"), "");
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previous);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallEntry, false);
            Directory.Delete(_root, true);
        }
    }

    public class DetectionTests
    {
        [Fact]
        public void DetectFindsProgramFilesAndRegistryInstallsInYearOrder()
        {
            using (new FakeInstalls(true))
            {
                var found = CadDetector.Detect();
                Assert.Equal(new[] { 2015, 2020, 2024 }, found.Select(c => c.Year));
                Assert.Equal(new[] { "R20.1", "R23.1", "R24.3" }, found.Select(c => c.Series));
                Assert.Equal(new[] { false, true, true }, found.Select(c => c.IsSupported));
            }
        }

        [Fact]
        public void SetupWindowShowsACardPerInstallOrTheTickedFallback()
        {
            using (new FakeInstalls(true))
            using (var form = new SetupForm())
            {
                Assert.Equal(new[] { "2015 False", "2020 True", "2024 True" }, form.Cards().Select(c => c.Cad.Year + " " + c.Checked));
                Assert.Contains(form.Controls.OfType<CardPanel>().Single().Controls.OfType<TextBox>(), t => t.Text == Program.DefaultInstallRoot());
            }
            using (new FakeInstalls(false))
            using (var form = new SetupForm())
            {
                var card = Assert.Single(form.Cards());
                Assert.True(card.Cad.IsFallback);
                Assert.True(card.Checked);
            }
        }

        [Fact]
        public void CardTogglesOnClickButAnUnsupportedOneStaysUnticked()
        {
            var supported = new CadCard(new CadInstallInfo(2020, "AutoCAD 2020", "R23.1", false));
            Raise(supported, "OnClick", EventArgs.Empty);
            Assert.True(supported.Checked);
            Raise(supported, "OnClick", EventArgs.Empty);
            Assert.False(supported.Checked);

            var unsupported = new CadCard(new CadInstallInfo(2015, "AutoCAD 2015", "R20.1", false));
            Raise(unsupported, "OnClick", EventArgs.Empty);
            Raise(unsupported, "OnKeyDown", new KeyEventArgs(Keys.Space));
            Assert.False(unsupported.Checked);
        }

        private static void Raise(Control control, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }
    }
}
