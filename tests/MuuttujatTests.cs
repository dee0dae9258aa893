/*
 * Checks the static Muuttujat helpers on their own: the S-meter text for given dB readings, the
 * round trip of settings through asetukset.txt beside the executable, and the log's reset once it
 * fills up.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Hamlib_Mittari.Tests
{
    public class MuuttujatTests
    {
        private static readonly string AsetusTiedosto = Path.Combine(Application.StartupPath, "asetukset.txt");

        /// <summary>
        /// These pairs pin the edges: -54 and -53 fall on either side of the S0/S1 step, and 20.7
        /// above S9 is shown as +20dB, truncated rather than rounded.
        /// </summary>
        [Theory]
        [InlineData(-54f, "S0")]
        [InlineData(-30f, "S4")]
        [InlineData(-53f, "S1")]
        [InlineData(0.5f, "S9")]
        [InlineData(20.7f, "S9 +20dB")]
        public void SLukemaTekstina(float db, string odotettu)
        {
            Muuttujat.SMittari = db;
            Assert.Equal(odotettu, Muuttujat.HaeSMittariTekstina());
        }

        [Fact]
        public void AsetuksetTallentuvatJaLatautuvat()
        {
            try
            {
                File.Delete(AsetusTiedosto);
                Muuttujat.LataaAsetuksetTiedostosta();
                // Loading with no file present writes a default file of seven lines, one for each
                // setting saved below.
                Assert.Equal(7, File.ReadAllLines(AsetusTiedosto).Length);

                Muuttujat.IpOsoite = "127.0.0.1";
                Muuttujat.Portti = 4533;
                Muuttujat.PaivitysVali = 150;
                Muuttujat.RadionNimi = "Testiradio";
                Muuttujat.AinaPaallimmaisena = true;
                Muuttujat.ViisarinJaykkyys = 6.5f;
                Muuttujat.ViisarinVaimennus = 0.25f;
                Muuttujat.TallennaAsetuksetTiedostoon();
                // Cleared so that the load which follows must restore every value from the file.
                Muuttujat.IpOsoite = "";
                Muuttujat.Portti = 0;
                Muuttujat.PaivitysVali = 0;
                Muuttujat.RadionNimi = "";
                Muuttujat.AinaPaallimmaisena = false;
                Muuttujat.ViisarinJaykkyys = 0f;
                Muuttujat.ViisarinVaimennus = 0f;
                Muuttujat.LataaAsetuksetTiedostosta();

                Assert.Equal("127.0.0.1", Muuttujat.IpOsoite);
                Assert.Equal(4533, Muuttujat.Portti);
                Assert.Equal(150, Muuttujat.PaivitysVali);
                Assert.Equal("Testiradio", Muuttujat.RadionNimi);
                Assert.True(Muuttujat.AinaPaallimmaisena);
                Assert.Equal(6.5f, Muuttujat.ViisarinJaykkyys);
                Assert.Equal(0.25f, Muuttujat.ViisarinVaimennus);

                // Rivi, jonka arvo ei kelpaa, ohitetaan; muut luetaan.
                File.WriteAllLines(AsetusTiedosto, new[] { "PORT=abc", "RADIO=a=b", "interval = 300" });
                Muuttujat.LataaAsetuksetTiedostosta();
                Assert.Equal(4533, Muuttujat.Portti);
                Assert.Equal("Testiradio", Muuttujat.RadionNimi);
                Assert.Equal(300, Muuttujat.PaivitysVali);
            }
            finally
            {
                File.Delete(AsetusTiedosto);
            }
        }

        [Fact]
        public void LokiTyhjeneeTuhannessaRivissa()
        {
            // After clearing, the log already holds one line, so 999 additions bring it to 1000.
            Muuttujat.TyhjennaLokiJono();
            for (int i = 0; i < 999; i++) Muuttujat.LisaaLokiin("rivi " + i);
            Assert.Equal(1000, Muuttujat.HaeLoki().Length);

            // This addition crosses the limit: the log restarts with a notice naming 1000 lines,
            // followed by the new line.
            Muuttujat.LisaaLokiin("viimeinen");
            string[] loki = Muuttujat.HaeLoki();
            Assert.Equal(2, loki.Length);
            Assert.Contains("1000 riviä", loki[0]);
            Assert.EndsWith("viimeinen", loki[1]);
        }
    }
}
