/*
 * Builds the main window around a full-size meter control, starts the rig polling once the form
 * has loaded and stops it when the form closes. A 500 ms timer rewrites the title from the radio
 * name and connection flag in Muuttujat. The meter's context menu opens the log window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Hamlib_Mittari
{
    public class Form1 : Form
    {
        private Smittari mittari;
        private Hamlib hamlib;
        private System.Windows.Forms.Timer otsikkoTimer;

        public Form1()
        {
            // Asetukset ladataan ennen kuin mikään lukee niitä
            Muuttujat.LataaAsetuksetTiedostosta();

            this.Size = new Size(420, 320);
            this.TopMost = Muuttujat.AinaPaallimmaisena;

            mittari = new Smittari();
            mittari.Dock = DockStyle.Fill;
            mittari.ContextMenuStrip = new ContextMenuStrip();
            mittari.ContextMenuStrip.Items.Add("Debug-loki", null, AvaaLoki_Click);
            this.Controls.Add(mittari);

            hamlib = new Hamlib();

            otsikkoTimer = new System.Windows.Forms.Timer();
            otsikkoTimer.Interval = 500;
            otsikkoTimer.Tick += OtsikkoTimer_Tick;
            otsikkoTimer.Start();
            // Called once here so the title is right before the first tick, which comes half a
            // second later.
            PaivitaOtsikko();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            hamlib.Kaynnista();
        }

        private void OtsikkoTimer_Tick(object sender, EventArgs e)
        {
            PaivitaOtsikko();
        }

        private void PaivitaOtsikko()
        {
            this.Text = Muuttujat.RadionNimi + (Muuttujat.OnkoYhdistetty ? " - yhdistetty" : " - ei yhteyttä");
        }

        private void AvaaLoki_Click(object sender, EventArgs e)
        {
            new LokiForm().Show(this);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The title timer is stopped before the polling ends; the tests expect the connection
            // flag to read false as soon as Close returns.
            otsikkoTimer.Stop();
            otsikkoTimer.Dispose();
            hamlib.Pysayta();
            base.OnFormClosing(e);
        }
    }
}
