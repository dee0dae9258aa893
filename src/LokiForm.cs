/*
 * Shows the shared debug log in a window built entirely in code: a read-only textbox filling the
 * form above a bottom panel with copy and clear buttons. A 150 ms timer takes a snapshot from
 * Muuttujat.HaeLoki, joins it into one string, and replaces the textbox text only when it differs.
 * Before replacing, it asks Win32 for the vertical scrollbar state, so the view follows new lines
 * only if the user was already at the bottom. Closing the form stops the timer.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Hamlib_Mittari
{
    public class LokiForm : Form
    {
        /// <summary>
        /// Win32 constants for GetScrollInfo: the vertical bar, and mask bits requesting range,
        /// page size and position.
        /// </summary>
        private const int SB_VERT = 1;
        private const int SIF_RANGE = 1;
        private const int SIF_PAGE = 2;
        private const int SIF_POS = 4;

        private System.Windows.Forms.TextBox txtLokiBoksi;
        private System.Windows.Forms.Button btnTyhjenna;
        private System.Windows.Forms.Button btnKopioi;
        private System.Windows.Forms.Panel painikePaneeli;
        private System.Windows.Forms.Timer paivitysTimer;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtLoki;
        private System.Windows.Forms.Timer timerLokiPaivitys;

        /// <summary>
        /// Reads the scrollbar state of a window handle into SCROLLINFO; the caller must set cbSize
        /// and fMask first.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetScrollInfo")]
        private static extern bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi);

        public LokiForm()
        {
            this.Text = "Debug-liikenneloki  (Hamlib V3.3)";
            this.Size = new Size(580, 480);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(400, 300);

            painikePaneeli = new Panel();
            painikePaneeli.Dock = DockStyle.Bottom;
            painikePaneeli.Height = 45;
            painikePaneeli.BackColor = Color.FromArgb(235, 235, 235);

            btnKopioi = new Button();
            btnKopioi.Text = "Kopioi leikepöydälle";
            btnKopioi.Size = new Size(150, 28);
            btnKopioi.Location = new Point(12, 8);
            btnKopioi.Click += BtnKopioi_Click;

            btnTyhjenna = new Button();
            btnTyhjenna.Text = "Tyhjennä loki";
            btnTyhjenna.Size = new Size(120, 28);
            btnTyhjenna.Location = new Point(175, 8);
            btnTyhjenna.Click += BtnTyhjenna_Click;

            painikePaneeli.Controls.Add(btnKopioi);
            painikePaneeli.Controls.Add(btnTyhjenna);

            txtLokiBoksi = new TextBox();
            txtLokiBoksi.Multiline = true;
            txtLokiBoksi.ScrollBars = ScrollBars.Vertical;
            txtLokiBoksi.ReadOnly = true;
            txtLokiBoksi.BackColor = Color.White;
            txtLokiBoksi.ForeColor = Color.Black;
            txtLokiBoksi.Font = new Font("Consolas", 10f);
            txtLokiBoksi.Dock = DockStyle.Fill;

            this.Controls.Add(txtLokiBoksi);
            this.Controls.Add(painikePaneeli);

            Muuttujat.LisaaLokiin("--- Debug-loki-ikkuna alustettu ja avattu ---");

            // Reaaliaikainen päivitys ilman tyhjennystä flikkeröintiä vastaan
            paivitysTimer = new System.Windows.Forms.Timer();
            paivitysTimer.Interval = 150;
            paivitysTimer.Tick += PaivitysTimer_Tick;
            paivitysTimer.Start();
            // Fills the box immediately so the window is not empty until the first tick.
            PaivitaLokiNakyma();
        }

        private void PaivitysTimer_Tick(object sender, EventArgs e)
        {
            PaivitaLokiNakyma();
        }

        private void PaivitaLokiNakyma()
        {
            string[] loki = Muuttujat.HaeLoki();
            string koosteTeksti = string.Join(Environment.NewLine, loki);

            // The whole log string is compared on each tick, and the text is reassigned only when
            // the content changed, avoiding needless redraws and scroll jumps.
            if (txtLokiBoksi.Text != koosteTeksti)
            {
                // Checked before the assignment, because afterwards the position reflects the new
                // text.
                bool oliAlhaalla = OnkoVierityspalkkiAlhaalla();
                txtLokiBoksi.Text = koosteTeksti;

                if (oliAlhaalla)
                {
                    txtLokiBoksi.SelectionStart = txtLokiBoksi.Text.Length;
                    txtLokiBoksi.ScrollToCaret();
                }
            }
        }

        private bool OnkoVierityspalkkiAlhaalla()
        {
            SCROLLINFO si = new SCROLLINFO();
            si.cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
            si.fMask = SIF_RANGE | SIF_PAGE | SIF_POS;

            if (GetScrollInfo(txtLokiBoksi.Handle, SB_VERT, ref si))
            {
                // Counts as the bottom within a 4-unit margin: with nPos 96, nPage 20 and nMax
                // 119, 116 >= 115 is true. If the call fails, the method returns true, so the view
                // keeps following new lines.
                return (si.nPos + si.nPage >= si.nMax - 4);
            }
            return true;
        }

        private void BtnKopioi_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText rejects an empty string, so an empty log gets a warning instead.
            // Clipboard errors are shown in a message box rather than thrown.
            if (!string.IsNullOrEmpty(txtLokiBoksi.Text))
            {
                try
                {
                    Clipboard.SetText(txtLokiBoksi.Text);
                    MessageBox.Show("Loki kopioitu leikepöydälle!", "Kopioi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Kopiointi epäonnistui: " + ex.Message, "Virhe", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("Loki on tyhjä, ei kopioitavaa.", "Kopioi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void BtnTyhjenna_Click(object sender, EventArgs e)
        {
            // Clears the queue, which then holds only the clear notice, and shows that notice at
            // once without waiting for the timer.
            Muuttujat.TyhjennaLokiJono();
            string[] loki = Muuttujat.HaeLoki();
            txtLokiBoksi.Text = string.Join(Environment.NewLine, loki);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stopping the timer here keeps ticks from running against the textbox while the form
            // is being torn down.
            if (paivitysTimer != null)
            {
                paivitysTimer.Stop();
                paivitysTimer.Dispose();
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LokiForm));
            this.txtLoki = new System.Windows.Forms.TextBox();
            this.timerLokiPaivitys = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // txtLoki
            // 
            this.txtLoki.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLoki.Location = new System.Drawing.Point(0, 0);
            this.txtLoki.Multiline = true;
            this.txtLoki.Name = "txtLoki";
            this.txtLoki.ReadOnly = true;
            this.txtLoki.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLoki.Size = new System.Drawing.Size(800, 450);
            this.txtLoki.TabIndex = 0;
            // 
            // timerLokiPaivitys
            // 
            this.timerLokiPaivitys.Enabled = true;
            this.timerLokiPaivitys.Interval = 300;
            // 
            // LokiForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.txtLoki);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LokiForm";
            this.Text = "LokiForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Field order and int sizes follow the Win32 SCROLLINFO layout that GetScrollInfo fills;
        /// reordering the fields breaks the marshaling.
        /// </summary>
        private struct SCROLLINFO
        {
            public int cbSize;
            public int fMask;
            public int nMin;
            public int nMax;
            public int nPage;
            public int nPos;
            public int nTrackPos;
        }
    }
}
