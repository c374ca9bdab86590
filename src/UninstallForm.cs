using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CadAi.Setup {
    /// <summary>
    /// The window that <c>ZenroVio.exe /uninstall</c> opens: asks once, then removes the plug-in.
    /// </summary>
    internal sealed class UninstallForm : BrandForm {
        private readonly Label _status = new Label();
        private readonly RoundedButton _uninstall = new RoundedButton { Text = UiText.Uninstall };
        private readonly RoundedButton _cancel = new RoundedButton { Text = UiText.Cancel, Accent = false };

        public UninstallForm() : base(UiText.UninstallTitle, UiText.UninstallTitle, new Size(520, 300)) {
            Controls.Add(new Label { Text = UiText.UninstallPrompt, Bounds = new Rectangle(28, 116, 464, 48), ForeColor = UiColors.Ink });
            _status.Bounds = new Rectangle(28, 176, 464, 22);
            _status.ForeColor = UiColors.Muted;
            Controls.Add(_status);
            _cancel.Bounds = new Rectangle(256, 238, 112, 38);
            _cancel.Click += delegate { Close(); };
            _uninstall.Bounds = new Rectangle(380, 238, 112, 38);
            _uninstall.Click += UninstallClicked;
            Controls.Add(_cancel);
            Controls.Add(_uninstall);
        }

        private void UninstallClicked(object sender, EventArgs e) {
            if (MessageBox.Show(this, UiText.UninstallConfirm, UiText.UninstallTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            _uninstall.Enabled = _cancel.Enabled = false;
            _status.Text = UiText.Uninstalling;
            Thread worker = new Thread(() => {
                try {
                    Installer.Uninstall(Program.LogPath);
                    BeginInvoke((MethodInvoker)delegate {
                        MessageBox.Show(this, UiText.UninstallDone, UiText.UninstallTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Close();
                    });
                } catch (Exception ex) {
                    BeginInvoke((MethodInvoker)delegate {
                        _status.Text = "";
                        MessageBox.Show(this, UiText.UninstallFailed + ex.Message + "\r\n" + UiText.Log + Program.LogPath, UiText.UninstallTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _uninstall.Enabled = _cancel.Enabled = true;
                    });
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }
    }
}
