/*
 * Drives Hamlib against the fake rigctld on loopback with a 20 ms poll interval and checks how the
 * replies land in Muuttujat. It covers receive and transmit readings, an RPRT error reply, a stop
 * followed by an immediate restart, and a dropped link.
 */
using System.Linq;
using Xunit;

namespace Hamlib_Mittari.Tests
{
    public class HamlibTests
    {
        [Fact]
        public void KyselyVieLukematMuuttujiinJaSeuraaYhteytta()
        {
            var rig = new ValeRigctld();
            rig.Vastaukset["t"] = "0";
            rig.Vastaukset["l STRENGTH"] = "-12";
            rig.Vastaukset["l RFPOWER_METER"] = "0.5";
            rig.Vastaukset["l SWR"] = "1.5";
            rig.Vastaukset["l ALC"] = "0.25";
            Muuttujat.IpOsoite = "127.0.0.1";
            Muuttujat.Portti = rig.Portti;
            Muuttujat.PaivitysVali = 20;
            // Reset so that the later wait for 25 cannot pass on a value left behind by another
            // test.
            Muuttujat.Alc = 0f;
            var hamlib = new Hamlib();
            try
            {
                hamlib.Kaynnista();

                // Vastaanotto: ALC:ta ei kysytä.
                Assert.True(ValeRigctld.Odota(() => Muuttujat.SMittari == -12f && Muuttujat.Swr == 1.5f));
                Assert.True(Muuttujat.OnkoYhdistetty);
                Assert.False(Muuttujat.OnkoTx);
                // The power reply 0.5 is expected to be stored as 50, a percentage.
                Assert.Equal(50f, Muuttujat.Teho);
                Assert.DoesNotContain("l ALC", rig.Komennot);

                // Lähetys: ALC kysytään ja skaalataan prosenteiksi.
                rig.Vastaukset["t"] = "1";
                Assert.True(ValeRigctld.Odota(() => Muuttujat.Alc == 25f));
                Assert.True(Muuttujat.OnkoTx);

                // RPRT-vastaus jättää arvon ennalleen.
                rig.Vastaukset["t"] = "RPRT -11";
                // Waiting for two more t queries ensures that at least one whole poll cycle has
                // run on the error reply.
                int kysyttyja = rig.Komennot.Count(k => k == "t");
                Assert.True(ValeRigctld.Odota(() => rig.Komennot.Count(k => k == "t") >= kysyttyja + 2));
                Assert.True(Muuttujat.OnkoTx);

                // Pysäytys ja heti uusi käynnistys: vanha säie sulkee yhteytensä, vain uusi kyselee.
                hamlib.Pysayta();
                hamlib.Kaynnista();
                // The fake serves one client at a time, so a second connection is counted only
                // after the first one has closed.
                Assert.True(ValeRigctld.Odota(() => rig.Yhteyksia == 2));

                // Yhteyden katketessa OnkoYhdistetty putoaa.
                rig.Dispose();
                Assert.True(ValeRigctld.Odota(() => !Muuttujat.OnkoYhdistetty));
            }
            finally
            {
                // Stops polling again in case an assertion failed before the test reached its own
                // stop.
                hamlib.Pysayta();
                rig.Dispose();
                // Säie päättyy tauon jälkeen; sen jälkeen se ei enää kirjoita lokiin.
                System.Threading.Thread.Sleep(200);
            }
        }
    }
}
