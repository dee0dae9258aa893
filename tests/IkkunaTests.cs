/*
 * Shows the window-level pieces on screen and checks them: the meter needle's angle after it
 * settles, the main window's title and how it stops the polling on close, and the log window's
 * text and clear button. The needle is found from pixels by rendering the meter to a bitmap. These
 * tests therefore run a real Forms message loop, pumped through ValeRigctld.Odota.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Hamlib_Mittari.Tests
{
    public class IkkunaTests
    {
        /// <summary>
        /// The angle, in GDI+ degrees, at which a pixel of the given kind stands 60 px from the
        /// dial's centre, or NaN when none does.
        /// </summary>
        private static double ViisarinKulma(Smittari mittari, Func<Color, bool> onkoViisari)
        {
            using (var kuva = new Bitmap(mittari.Width, mittari.Height))
            {
                mittari.DrawToBitmap(kuva, new Rectangle(0, 0, mittari.Width, mittari.Height));
                int cx = mittari.Width / 2;
                // The pivot sits max(30, 15 % of height) above the bottom edge; for the 300 px
                // tall meter used below, that is 300 - 45 = 255.
                int cy = mittari.Height - Math.Max(30, (int)(mittari.Height * 0.15f));
                // 241 angles from -150° to -30° in half-degree steps. Because y grows downward,
                // negative GDI+ angles point up, so the samples run along the upper arc at a 60 px
                // radius.
                var osumat = Enumerable.Range(0, 241).Select(i => -150.0 + i * 0.5)
                    .Where(a => onkoViisari(kuva.GetPixel(cx + (int)(Math.Cos(a * Math.PI / 180) * 60), cy + (int)(Math.Sin(a * Math.PI / 180) * 60))))
                    .ToList();
                // Averaging the matching angles gives the middle of the needle's width.
                return osumat.Count == 0 ? double.NaN : osumat.Average();
            }
        }

        /// <summary>Lets the meter's timer run for two seconds, long enough for the needles to settle.</summary>
        private static void Asettuu()
        {
            DateTime raja = DateTime.Now.AddSeconds(2);
            // Odota's five-second limit leaves room for this two-second wait.
            ValeRigctld.Odota(() => DateTime.Now > raja);
        }

        [Fact]
        public void ViisariAsettuuLukemanKohdalle()
        {
            using (var ikkuna = new Form { ClientSize = new Size(400, 300) })
            {
                var mittari = new Smittari { Dock = DockStyle.Fill };
                ikkuna.Controls.Add(mittari);
                // Fixed stiffness and damping make the settling time repeatable.
                Muuttujat.ViisarinJaykkyys = 8f;
                Muuttujat.ViisarinVaimennus = 0.5f;
                Muuttujat.Swr = 1f;
                Muuttujat.Alc = 0f;
                ikkuna.Show();

                // Lähetys: PWR 70 % on 0.7 pyyhkäisystä, -150° + 84° = -66°.
                Muuttujat.Teho = 70f;
                Muuttujat.OnkoTx = true;
                Asettuu();
                // Blue pixels pick out the transmit needle; the ±3° range allows for the needle's
                // width and for pixel rounding.
                Assert.InRange(ViisarinKulma(mittari, c => c.B > 150 && c.R < 100 && c.G < 100), -69, -63);

                // Vastaanotto: -30 dB on S5, 0.275 pyyhkäisystä, -150° + 33° = -117°.
                Muuttujat.SMittari = -30f;
                Muuttujat.OnkoTx = false;
                Asettuu();
                // Dark pixels pick out the receive needle.
                Assert.InRange(ViisarinKulma(mittari, c => c.R < 90 && c.G < 90 && c.B < 90), -120, -114);
            }
        }

        [Fact]
        public void PaaikkunaNayttaaRadionJaYhteydenJaPysayttaaKyselyn()
        {
            string asetukset = Path.Combine(Application.StartupPath, "asetukset.txt");
            var rig = new ValeRigctld();
            foreach (var k in new[] { "t", "l STRENGTH", "l RFPOWER_METER", "l SWR" }) rig.Vastaukset[k] = "0";
            try
            {
                // Written before Form1 is built, because its constructor loads the settings.
                File.WriteAllLines(asetukset, new[] { "IP=127.0.0.1", "PORT=" + rig.Portti, "INTERVAL=20", "RADIO=Testiradio" });
                var ikkuna = new Form1();
                ikkuna.Show();
                Assert.True(ValeRigctld.Odota(() => ikkuna.Text == "Testiradio - yhdistetty"), ikkuna.Text);
                Assert.True(rig.AsiakasYhdistetty);

                ikkuna.Close();
                // Checked right after Close with no wait, so closing must clear the flag
                // synchronously; the fake notices the socket closing only a little later.
                Assert.False(Muuttujat.OnkoYhdistetty);
                Assert.True(ValeRigctld.Odota(() => !rig.AsiakasYhdistetty));
            }
            finally
            {
                rig.Dispose();
                File.Delete(asetukset);
            }
        }

        [Fact]
        public void LokiIkkunaNayttaaLiikenteenJaTyhjentaa()
        {
            Muuttujat.LisaaLokiin("[-> t] [<- 0]");
            var loki = new LokiForm();
            try
            {
                loki.Show();
                // The log window is expected to hold exactly one TextBox, with the clear button
                // inside its Panel.
                var teksti = loki.Controls.OfType<TextBox>().Single();
                Assert.Contains("[-> t] [<- 0]", teksti.Text);

                loki.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Tyhjennä loki").PerformClick();
                Assert.Single(teksti.Lines);
                Assert.EndsWith("Loki tyhjennetty käyttäjän toimesta.", teksti.Text);
            }
            finally
            {
                // Vain sulkeminen pysäyttää ikkunan päivitysajastimen.
                loki.Close();
            }
        }
    }
}
