using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CadAi.Setup {
    /// <summary>
    /// The setup window: install folder, the AutoCAD installations to load the plug-in into, and
    /// the install itself with its progress.
    /// </summary>
    internal sealed class SetupForm : BrandForm {
        private readonly TextBox _pathBox = new TextBox();
        private readonly FlowLayoutPanel _cadList = new FlowLayoutPanel();
        private readonly Label _cadStatus = new Label();
        private readonly ProgressBar _progress = new ProgressBar();
        private readonly Label _status = new Label();
        private readonly RoundedButton _install = new RoundedButton { Text = UiText.Install };
        private readonly RoundedButton _cancel = new RoundedButton { Text = UiText.Cancel, Accent = false };
        private readonly List<Control> _inputs = new List<Control>();

        public SetupForm() : base(UiText.Title, UiText.SetupSubtitle, new Size(720, 624)) {
            // The three steps in order, 232 px apart.
            string[] steps = { UiText.StepPath, UiText.StepCad, UiText.StepFinish };
            for (int i = 0; i < steps.Length; i++) {
                Controls.Add(NewLabel((i + 1) + "  " + steps[i], new Rectangle(28 + i * 232, 110, 224, 24), UiColors.BlueDark, FontStyle.Bold));
            }

            CardPanel pathCard = new CardPanel { Bounds = new Rectangle(24, 142, 672, 82), BackColor = Color.White };
            pathCard.Controls.Add(NewLabel(UiText.InstallPath, new Rectangle(18, 12, 300, 22), UiColors.Ink, FontStyle.Bold));
            _pathBox.Bounds = new Rectangle(18, 42, 540, 24);
            _pathBox.Text = Program.DefaultInstallRoot();
            pathCard.Controls.Add(_pathBox);
            LinkButton browse = NewLink(UiText.Browse, new Rectangle(570, 40, 84, 26), BrowseClicked);
            pathCard.Controls.Add(browse);
            Controls.Add(pathCard);

            Controls.Add(NewLabel(UiText.SelectCad, new Rectangle(28, 238, 400, 24), UiColors.Ink, FontStyle.Bold));
            LinkButton selectAll = NewLink(UiText.SelectAll, new Rectangle(508, 238, 60, 24), delegate { SetAllChecked(true); });
            LinkButton clear = NewLink(UiText.Clear, new Rectangle(572, 238, 60, 24), delegate { SetAllChecked(false); });
            LinkButton refresh = NewLink(UiText.Refresh, new Rectangle(636, 238, 60, 24), delegate { LoadCads(); });
            Controls.AddRange(new Control[] { selectAll, clear, refresh });
            _cadStatus.Bounds = new Rectangle(28, 264, 668, 22);
            _cadStatus.ForeColor = UiColors.Muted;
            Controls.Add(_cadStatus);
            _cadList.Bounds = new Rectangle(24, 290, 672, 210);
            _cadList.FlowDirection = FlowDirection.TopDown;
            _cadList.WrapContents = false;
            _cadList.AutoScroll = true;
            Controls.Add(_cadList);

            _progress.Bounds = new Rectangle(24, 512, 672, 10);
            _status.Bounds = new Rectangle(24, 526, 672, 22);
            _status.ForeColor = UiColors.Muted;
            Controls.Add(_progress);
            Controls.Add(_status);

            Controls.Add(NewLabel(UiText.SetupFootnote, new Rectangle(28, 560, 420, 22), UiColors.Muted, FontStyle.Regular));
            Controls.Add(NewLabel(UiText.Publisher, new Rectangle(28, 584, 420, 22), UiColors.Muted, FontStyle.Regular));
            _cancel.Bounds = new Rectangle(460, 566, 112, 38);
            _cancel.Click += delegate { Close(); };
            _install.Bounds = new Rectangle(584, 566, 112, 38);
            _install.Click += InstallClicked;
            Controls.Add(_cancel);
            Controls.Add(_install);

            _inputs.AddRange(new Control[] { _pathBox, browse, selectAll, clear, refresh, _cadList, _install, _cancel });
            LoadCads();
        }

        internal IEnumerable<CadCard> Cards() {
            return _cadList.Controls.OfType<CadCard>();
        }

        private static Label NewLabel(string text, Rectangle bounds, Color color, FontStyle style) {
            return new Label { Text = text, Bounds = bounds, ForeColor = color, BackColor = Color.Transparent, Font = new Font("Microsoft YaHei UI", 9F, style), TextAlign = ContentAlignment.MiddleLeft };
        }

        private static LinkButton NewLink(string text, Rectangle bounds, EventHandler click) {
            LinkButton link = new LinkButton { Text = text, Bounds = bounds };
            link.Click += click;
            return link;
        }

        /// <summary>
        /// Detects again and rebuilds the cards, the supported ones ticked. With nothing found the
        /// single generic card stands in, ticked.
        /// </summary>
        private void LoadCads() {
            List<CadInstallInfo> found = CadDetector.Detect();
            _cadStatus.Text = found.Count == 0 ? UiText.NoCadFound : string.Format(UiText.FoundCad, found.Count);
            if (found.Count == 0) found.Add(CadInstallInfo.Fallback());
            foreach (Control old in _cadList.Controls.Cast<Control>().ToList()) old.Dispose();
            foreach (CadInstallInfo cad in found) {
                // 650 leaves room for the vertical scroll bar inside the 672 px list.
                _cadList.Controls.Add(new CadCard(cad) { Size = new Size(650, 58), Margin = new Padding(0, 0, 0, 8), Checked = cad.IsSupported });
            }
        }

        private void SetAllChecked(bool value) {
            foreach (CadCard card in Cards()) card.Checked = value;
        }

        private void BrowseClicked(object sender, EventArgs e) {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = UiText.SelectInstallFolder, SelectedPath = _pathBox.Text }) {
                if (dialog.ShowDialog(this) == DialogResult.OK) _pathBox.Text = dialog.SelectedPath;
            }
        }

        private void InstallClicked(object sender, EventArgs e) {
            string installRoot = _pathBox.Text.Trim();
            List<CadInstallInfo> cads = Cards().Where(c => c.Checked).Select(c => c.Cad).ToList();
            string running = Installer.RunningCadProcessSummary();
            string problem = installRoot.Length == 0 ? UiText.NeedInstallPath : cads.Count == 0 ? UiText.NeedCad : running.Length > 0 ? UiText.CloseCadFirst + "\r\n\r\n" + running : null;
            if (problem != null) { MessageBox.Show(this, problem, UiText.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }

            SetBusy(true);
            _status.Text = UiText.Installing;
            Thread worker = new Thread(() => {
                try {
                    Installer.Install(installRoot, cads, Program.LogPath, (message, percent) => BeginInvoke((MethodInvoker)delegate { _status.Text = message; _progress.Value = percent; }));
                    BeginInvoke((MethodInvoker)InstallDone);
                } catch (Exception ex) {
                    BeginInvoke((MethodInvoker)delegate { InstallFailed(ex); });
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        private void InstallDone() {
            _status.Text = UiText.Done;
            MessageBox.Show(this, UiText.DoneDetail, UiText.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        private void InstallFailed(Exception ex) {
            _status.Text = UiText.Failed;
            MessageBox.Show(this, UiText.InstallFailed + ex.Message + "\r\n" + UiText.Log + Program.LogPath, UiText.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            SetBusy(false);
        }

        private void SetBusy(bool busy) {
            foreach (Control input in _inputs) input.Enabled = !busy;
        }
    }
}
