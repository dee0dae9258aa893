/*
 * Draws a four-scale analog meter control and animates its needles. A 30 ms timer reads the shared
 * Muuttujat values and maps each reading to a fraction from 0 to 1 of the dial sweep. It then
 * moves the stored needle fractions toward those targets with a spring-and-damping step and
 * invalidates the control. OnPaint draws arcs, ticks and labels from the control's current size
 * and places the needles from those stored fractions. The fractions and velocities are the only
 * state shared between the tick and paint. The tick fractions that label each scale in OnPaint
 * must stay equal to the band ends of the mappings in the tick handler, or needles will point
 * between the wrong labels.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Hamlib_Mittari
{
    public class Smittari : UserControl
    {
        // Nykyiset sisäiset arvot, sileytyksellä liikkeet yms.
        /// <summary>
        /// Each position is a fraction from 0 to 1 of the 120° sweep. Only the tick handler writes
        /// it; OnPaint reads it to place the needles.
        /// </summary>
        private float nykyinenSuhdePwr = 0f;
        private float nykyinenSuhdeSwr = 0f;
        private float nykyinenSuhdeS = 0f;
        private float nykyinenSuhdeAlc = 0f;

        /// <summary>
        /// Velocities are in sweep fractions per tick and persist between ticks, which lets needles
        /// overshoot and settle. Only the NaN reset at the end of a tick sets them back to zero.
        /// </summary>
        private float nopeusPwr = 0f;
        private float nopeusSwr = 0f;
        private float nopeusS = 0f;
        private float nopeusAlc = 0f;

        /// <summary>
        /// This is the Windows Forms timer, so Tick runs on the UI thread and can call Invalidate
        /// directly; it lives until Dispose.
        /// </summary>
        private Timer animaatioTimer;

        public Smittari()
        {
            // Double buffering, with all painting done in the paint message, keeps the roughly 33
            // repaints per second caused by the timer from flickering.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // All geometry in OnPaint is derived from Width and Height, so a resize has to redraw
            // the whole control.
            this.ResizeRedraw = true;

            this.BackColor = Color.FromArgb(245, 245, 240);

            animaatioTimer = new Timer();
            // 30 ms gives about 33 ticks per second. Stiffness and damping are applied per tick,
            // so changing the interval changes how fast needles move.
            animaatioTimer.Interval = 30;
            animaatioTimer.Tick += AnimaatioTimer_Tick;
            animaatioTimer.Start();
        }

        /// <summary>
        /// Advances all four needles one step. Each reading becomes a target fraction, which is 0
        /// whenever that scale is inactive for the current Muuttujat.OnkoTx state, so inactive
        /// needles sink back to rest. A damped spring then moves each needle toward its target.
        /// </summary>
        private void AnimaatioTimer_Tick(object sender, EventArgs e)
        {
            // Otetaan käyttäjän jäykkyys ja vaimennus talteen, mutta myös jo etukäteen järkevät testinumerot
            // Values of 0 or less fall back to the defaults 8 and 0.5, and so does NaN because the
            // comparison is then false. Damping therefore can never be zero; with damping of 1 or
            // more, velocity would grow and only the ±0.2 clamp would limit it.
            float jaykkyys = Muuttujat.ViisarinJaykkyys > 0f ? Muuttujat.ViisarinJaykkyys : 8f;
            float vaimennus = Muuttujat.ViisarinVaimennus > 0f ? Muuttujat.ViisarinVaimennus : 0.5f;
                
            // MAKSIMILIIKE frameta kohden (jyrkkien hyppyjen katkaisija)
            const float maksimiNopeus = 0.2f;

            // POWER (PWR)
            float tavoitePwr = Muuttujat.OnkoTx ? Math.Max(0f, Math.Min(1f, Muuttujat.Teho / 100f)) : 0f;
            // Spring step: the force is distance × stiffness × 0.03 and is added to velocity,
            // which is then scaled by damping and clamped to ±0.2. With the defaults, moving from
            // 0 toward 1: force 0.24, velocity 0.12, position 0.12. On the next tick: force
            // 0.2112, velocity 0.1656, position 0.2856.
            float liikePwr = (tavoitePwr - nykyinenSuhdePwr) * jaykkyys * 0.03f;
            nopeusPwr += liikePwr;
            nopeusPwr *= vaimennus;
            nopeusPwr = Math.Max(-maksimiNopeus, Math.Min(maksimiNopeus, nopeusPwr));
            nykyinenSuhdePwr += nopeusPwr;
            // Max & Min, että sileytykset ja funktiot eivät mene vahingossa yli toimesta
            nykyinenSuhdePwr = Math.Max(0f, Math.Min(1f, nykyinenSuhdePwr));

            // SWR (Epälineaarinen asteikko)
            float tavoiteSwrSuhde = 0f;
            if (Muuttujat.OnkoTx)
            {
                float swr = Muuttujat.Swr;
                // Piecewise-linear map with breakpoints 1→0, 1.5→0.25, 2→0.45, 3→0.60, 5→0.80 and
                // 10→1.0, the same fractions as the SWR ticks in OnPaint. Example: 2.5 falls in
                // the ≤3 band, giving 0.45 + 0.5 × 0.15 = 0.525. A NaN SWR fails every comparison
                // and lands in the last branch.
                if (swr <= 1.0f)
                {
                    tavoiteSwrSuhde = 0f;
                }
                else if (swr <= 1.5f)
                {
                    tavoiteSwrSuhde = 0f + ((swr - 1.0f) / 0.5f) * 0.25f;
                }
                else if (swr <= 2.0f)
                {
                    tavoiteSwrSuhde = 0.25f + ((swr - 1.5f) / 0.5f) * (0.45f - 0.25f);
                }
                else if (swr <= 3.0f)
                {
                    tavoiteSwrSuhde = 0.45f + ((swr - 2.0f) / 1.0f) * (0.60f - 0.45f);
                }
                else if (swr <= 5.0f)
                {
                    tavoiteSwrSuhde = 0.60f + ((swr - 3.0f) / 2.0f) * (0.80f - 0.60f);
                }
                else
                {
                    tavoiteSwrSuhde = 0.80f + ((swr - 5.0f) / 5.0f) * (1.0f - 0.80f);
                }
            }
            // This clamp matters for SWR above 10, which maps past 1. Math.Max and Math.Min pass
            // NaN through unchanged.
            tavoiteSwrSuhde = Math.Max(0f, Math.Min(1f, tavoiteSwrSuhde));
            float liikeSwr = (tavoiteSwrSuhde - nykyinenSuhdeSwr) * jaykkyys * 0.03f;
            nopeusSwr += liikeSwr;
            nopeusSwr *= vaimennus;
            nopeusSwr = Math.Max(-maksimiNopeus, Math.Min(maksimiNopeus, nopeusSwr));
            nykyinenSuhdeSwr += nopeusSwr;
            nykyinenSuhdeSwr = Math.Max(0f, Math.Min(1f, nykyinenSuhdeSwr));

            // S-Meter Yaesu Linearity - Vastaanotossa
            float tavoiteS = 0f;
            if (!Muuttujat.OnkoTx)
            {
                float sLukema = Muuttujat.SMittari;
                // NaN, or a reading below -120, is forced to -54, the bottom of the scale.
                // Readings between -120 and -54 map to negative fractions, which the clamp turns
                // into 0.
                if (float.IsNaN(sLukema) || sLukema < -120) sLukema = -54;

                // Bands are 6 wide up to 0 and 10 wide above it, and each ends exactly on the
                // matching sSuhde tick in OnPaint: -48 → 0.05 (S1), 0 → 0.60 (S9), 60 → 1.0 (+60).
                // Example: -30 falls in the ≤-30 band, giving 0.20 + (6/6) × 0.075 = 0.275, the S5
                // tick.
                if (sLukema <= -48)
                {
                    tavoiteS = 0f + ((sLukema - (-54)) / 6f) * 0.050f;
                }
                else if (sLukema <= -42)
                {
                    tavoiteS = 0.05f + ((sLukema - (-48)) / 6f) * 0.075f;
                }
                else if (sLukema <= -36)
                {
                    tavoiteS = 0.125f + ((sLukema - (-42)) / 6f) * 0.075f;
                }
                else if (sLukema <= -30)
                {
                    tavoiteS = 0.20f + ((sLukema - (-36)) / 6f) * 0.075f;
                }
                else if (sLukema <= -24)
                {
                    tavoiteS = 0.275f + ((sLukema - (-30)) / 6f) * 0.075f;
                }
                else if (sLukema <= -18)
                {
                    tavoiteS = 0.35f + ((sLukema - (-24)) / 6f) * 0.065f;
                }
                else if (sLukema <= -12)
                {
                    tavoiteS = 0.415f + ((sLukema - (-18)) / 6f) * 0.065f;
                }
                else if (sLukema <= -6)
                {
                    tavoiteS = 0.48f + ((sLukema - (-12)) / 6f) * 0.060f;
                }
                else if (sLukema <= 0)
                {
                    tavoiteS = 0.54f + ((sLukema - (-6)) / 6f) * 0.060f;
                }
                else if (sLukema <= 10)
                {
                    tavoiteS = 0.60f + ((sLukema - 0) / 10f) * 0.065f;
                }
                else if (sLukema <= 20)
                {
                    tavoiteS = 0.665f + ((sLukema - 10) / 10f) * 0.065f;
                }
                else if (sLukema <= 30)
                {
                    tavoiteS = 0.73f + ((sLukema - 20) / 10f) * 0.065f;
                }
                else if (sLukema <= 40)
                {
                    tavoiteS = 0.795f + ((sLukema - 30) / 10f) * 0.065f;
                }
                else if (sLukema <= 50)
                {
                    tavoiteS = 0.86f + ((sLukema - 40) / 10f) * 0.070f;
                }
                else
                {
                    // Readings above 60 give more than 1, and the clamp below holds them at full
                    // scale.
                    tavoiteS = 0.93f + ((sLukema - 50) / 10f) * 0.070f;
                }
            }
            tavoiteS = Math.Max(0f, Math.Min(1f, tavoiteS));
            float liikeS = (tavoiteS - nykyinenSuhdeS) * jaykkyys * 0.03f;
            nopeusS += liikeS;
            nopeusS *= vaimennus;
            nopeusS = Math.Max(-maksimiNopeus, Math.Min(maksimiNopeus, nopeusS));
            nykyinenSuhdeS += nopeusS;
            nykyinenSuhdeS = Math.Max(0f, Math.Min(1f, nykyinenSuhdeS));

            // ALC
            float tavoiteAlc = Muuttujat.OnkoTx ? Math.Max(0f, Math.Min(1f, Muuttujat.Alc / 100f)) : 0f;
            // Same spring step as PWR. The target is 0 while receiving, so the ALC needle falls
            // back.
            float liikeAlc = (tavoiteAlc - nykyinenSuhdeAlc) * jaykkyys * 0.03f;
            nopeusAlc += liikeAlc;
            nopeusAlc *= vaimennus;
            nopeusAlc = Math.Max(-maksimiNopeus, Math.Min(maksimiNopeus, nopeusAlc));
            nykyinenSuhdeAlc += nopeusAlc;
            nykyinenSuhdeAlc = Math.Max(0f, Math.Min(1f, nykyinenSuhdeAlc));

            // Jos jostain virheestä tulee NaN, nollaa kaikki heti väkisin.
            // Math.Max and Math.Min return NaN when given NaN, so a NaN reading survives the
            // clamps. Resetting position and velocity here keeps the needle at 0 instead of
            // letting NaN reach the drawing math. A reading that stays NaN is reset again on every
            // tick.
            if (float.IsNaN(nykyinenSuhdePwr)) { nykyinenSuhdePwr = 0f; nopeusPwr = 0f; }
            if (float.IsNaN(nykyinenSuhdeSwr)) { nykyinenSuhdeSwr = 0f; nopeusSwr = 0f; }
            if (float.IsNaN(nykyinenSuhdeS)) { nykyinenSuhdeS = 0f; nopeusS = 0f; }
            if (float.IsNaN(nykyinenSuhdeAlc)) { nykyinenSuhdeAlc = 0f; nopeusAlc = 0f; }

            // Requests one repaint per tick; OnPaint reads the fields updated above.
            Invalidate();
        }

        /// <summary>
        /// Redraws the whole dial each time from the control's size. It draws four concentric
        /// scales that share one centre and one 120° sweep, then the needles for the current mode,
        /// the hub and the readout text.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(this.BackColor);

            // Asteikon keskipiste on alareunan lähellä
            int cx = this.Width / 2;
            // The centre sits marginaali above the bottom edge, which is at least 30 px or 15% of
            // the height, leaving room for the readout text. Example at 400×300: marginaali 45, cy
            // 255.
            int marginaali = Math.Max(30, (int)(this.Height * 0.15f));
            int cy = this.Height - marginaali;

            // The radius must fit both half the width less 45 and the height above the centre less
            // 30, with a floor of 50. At 400×300 it is min(155, 225) = 155.
            int tyyliSade = Math.Min((this.Width / 2) - 45, this.Height - marginaali - 30);
            if (tyyliSade < 50) tyyliSade = 50;

            int rp = tyyliSade;
            // ri is the spacing unit between scales, 10% of the radius. For radius 155, ri is 15,
            // and the S, PWR, SWR and ALC radii are 155, 140, 118 and 95.
            int ri = Math.Max(4, (int)(tyyliSade * 0.10f));

            // Asteikkojen säteet ulkoa sisään: S, PWR, SWR ja ALC
            int rpw = rp - ri;
            int rswr = rp - (int)(ri * 2.5f);
            int ralc = rp - (int)(ri * 4.0f);

            // Offset for the second copy of each arc, drawn alongside to thicken the line; it is
            // at least 1 px.
            int xo = Math.Max(1, (int)(tyyliSade * 0.01f));

            // Erityinen fonttikoon laskentar, niin ettei teksti skaalaudu saamattomaan.
            float skaalaFontti = tyyliSade / 160.0f;
            // Font, pen and tick sizes scale with the radius relative to 160, never below 0.4.
            // Radius 155 gives 0.969, so the small font is 6.78 pt, and each size also keeps its
            // own minimum.
            if (skaalaFontti < 0.4f) skaalaFontti = 0.4f;

            float fonttiKoko = Math.Max(5.5f, 7.0f * skaalaFontti);
            float fonttiIso = Math.Max(7.5f, 9.5f * skaalaFontti);
            float penOhut = Math.Max(1.0f, 1.2f * skaalaFontti);
            float penPaks = Math.Max(1.5f, 3.2f * skaalaFontti);
            int pituusMerkki = Math.Max(4, (int)(6f * skaalaFontti));

            // Angles are GDI+ degrees, clockwise from the positive x-axis with y pointing down. So
            // -150° is upper left, and the 120° sweep passes the top at -90° and ends at -30°,
            // upper right.
            float alkuAsteet = -150f;
            float asteJana = 150f - 30f;

            // All fonts and pens are created on each paint and disposed when this block ends.
            using (Font tyyliFontti = new Font("Arial", fonttiKoko, FontStyle.Bold))
            using (Font tyyliFonttiIso = new Font("Arial", fonttiIso, FontStyle.Bold))
            using (Pen tyyliKynaOhut = new Pen(Color.Black, penOhut))
            using (Pen tyyliKynaPunainen = new Pen(Color.Red, penOhut))
            using (Pen tyyliKynaPunainenPaks = new Pen(Color.Red, penPaks))
            using (Pen tyyliKynaVihrea = new Pen(Color.Green, penPaks))
            {
                // -----------------------------------------------------
                // 1. S-METRI (Yllä ja Ylhäällä)
                // -----------------------------------------------------
                // Every scale line is drawn twice, at r and at r + xo. Here the first 60% of the S
                // arc, up to S9, is black.
                g.DrawArc(tyyliKynaOhut, cx - rp, cy - rp, rp * 2, rp * 2, alkuAsteet, asteJana * 0.6f);
                g.DrawArc(tyyliKynaOhut, cx - (rp + xo), cy - (rp + xo), (rp + xo) * 2, (rp + xo) * 2, alkuAsteet, asteJana * 0.6f);

                // The red part covers fractions 0.6 to 1.0, above S9.
                g.DrawArc(tyyliKynaPunainenPaks, cx - rp, cy - rp, rp * 2, rp * 2, alkuAsteet + asteJana * 0.6f, asteJana * 0.4f);
                g.DrawArc(tyyliKynaPunainenPaks, cx - (rp + xo), cy - (rp + xo), (rp + xo) * 2, (rp + xo) * 2, alkuAsteet + asteJana * 0.6f, asteJana * 0.4f);

                // Scale names sit 9° before the start of the sweep, on the scale's own radius.
                PiirraTekstiKulmaan(g, "S.", alkuAsteet - 9, cx, cy, rp + (xo / 2), tyyliFonttiIso, Brushes.Black);

                string[] sTeksti = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "+10", "+20", "+30", "+40", "+50", "+60" };
                // These fractions must match the band ends of the S mapping in the tick handler.
                float[] sSuhde = { 0.05f, 0.125f, 0.2f, 0.275f, 0.35f, 0.415f, 0.48f, 0.54f, 0.6f, 0.665f, 0.73f, 0.795f, 0.86f, 0.93f, 1.0f };

                for (int i = 0; i < sTeksti.Length; i++)
                {
                    float asteet = alkuAsteet + (sSuhde[i] * asteJana);
                    // S9, at exactly 0.6, stays black; only +10 and above are red.
                    bool onkoPunainen = sSuhde[i] > 0.6f;
                    Pen ph = onkoPunainen ? tyyliKynaPunainen : tyyliKynaOhut;
                    Brush bh = onkoPunainen ? Brushes.Red : Brushes.Black;
                    PiirraAsteikkoMerkki(g, cx, cy, rp - 2, asteet, pituusMerkki, ph);
                    // S labels sit outside the outer arc, while the other scales put their labels
                    // inside their arc.
                    PiirraTekstiKulmaan(g, sTeksti[i], asteet, cx, cy, rp + (int)(11f * skaalaFontti), tyyliFontti, bh);
                }

                // -----------------------------------------------------
                // 2. OUT POWER (Yksi yhtenäinen kaari ilman erityisiä katkoja!)
                // -----------------------------------------------------
                g.DrawArc(tyyliKynaOhut, cx - rpw, cy - rpw, rpw * 2, rpw * 2, alkuAsteet, asteJana);
                g.DrawArc(tyyliKynaOhut, cx - (rpw + xo), cy - (rpw + xo), (rpw + xo) * 2, (rpw + xo) * 2, alkuAsteet, asteJana);

                PiirraTekstiKulmaan(g, "PWR", alkuAsteet - 9, cx, cy, rpw + (xo / 2), tyyliFontti, Brushes.DarkSlateGray);

                // A linear 0–100 scale with no colour zones, matching the Teho/100 target.
                string[] pwrTeksti = { "0", "10", "20", "30", "40", "50", "60", "70", "80", "90", "100" };
                float[] pwrSuhde = { 0.0f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f };

                for (int i = 0; i < pwrTeksti.Length; i++)
                {
                    float asteet = alkuAsteet + (pwrSuhde[i] * asteJana);
                    PiirraAsteikkoMerkki(g, cx, cy, rpw - 3, asteet, pituusMerkki, tyyliKynaOhut);
                    PiirraTekstiKulmaan(g, pwrTeksti[i], asteet, cx, cy, rpw - (int)(10f * skaalaFontti), tyyliFontti, Brushes.DarkSlateGray);
                }

                // -----------------------------------------------------
                // 3. SWR
                // -----------------------------------------------------
                // Green for 1–1.5 (0–0.25), black for 1.5–3 (0.25–0.60), and red from 3 to ∞
                // (0.60–1.0).
                g.DrawArc(tyyliKynaVihrea, cx - rswr, cy - rswr, rswr * 2, rswr * 2, alkuAsteet, asteJana * 0.25f);
                g.DrawArc(tyyliKynaVihrea, cx - (rswr + xo), cy - (rswr + xo), (rswr + xo) * 2, (rswr + xo) * 2, alkuAsteet, asteJana * 0.25f);
                g.DrawArc(tyyliKynaOhut, cx - rswr, cy - rswr, rswr * 2, rswr * 2, alkuAsteet + asteJana * 0.25f, asteJana * 0.35f);
                g.DrawArc(tyyliKynaOhut, cx - (rswr + xo), cy - (rswr + xo), (rswr + xo) * 2, (rswr + xo) * 2, alkuAsteet + asteJana * 0.25f, asteJana * 0.35f);
                g.DrawArc(tyyliKynaPunainenPaks, cx - rswr, cy - rswr, rswr * 2, rswr * 2, alkuAsteet + asteJana * 0.60f, asteJana * 0.40f);
                g.DrawArc(tyyliKynaPunainenPaks, cx - (rswr + xo), cy - (rswr + xo), (rswr + xo) * 2, (rswr + xo) * 2, alkuAsteet + asteJana * 0.60f, asteJana * 0.40f);

                PiirraTekstiKulmaan(g, "SWR", alkuAsteet - 9, cx, cy, rswr + (xo / 2), tyyliFontti, Brushes.DarkRed);

                string[] swrTeksti = { "1", "1.5", "2", "3", "5", "∞" };
                // Same breakpoints as the SWR mapping. ∞ stands at 1.0, which the mapping reaches
                // at SWR 10.
                float[] swrSuhde = { 0.0f, 0.25f, 0.45f, 0.60f, 0.80f, 1.0f };

                for (int i = 0; i < swrTeksti.Length; i++)
                {
                    float asteet = alkuAsteet + (swrSuhde[i] * asteJana);
                    PiirraAsteikkoMerkki(g, cx, cy, rswr - 3, asteet, pituusMerkki, tyyliKynaOhut);
                    PiirraTekstiKulmaan(g, swrTeksti[i], asteet, cx, cy, rswr - (int)(10f * skaalaFontti), tyyliFontti, Brushes.DarkRed);
                }

                // -----------------------------------------------------
                // 4. ALC
                // -----------------------------------------------------
                // Green in the lower half and red in the upper half, split at ALC 50.
                g.DrawArc(tyyliKynaVihrea, cx - ralc, cy - ralc, ralc * 2, ralc * 2, alkuAsteet, asteJana * 0.5f);
                g.DrawArc(tyyliKynaVihrea, cx - (ralc + xo), cy - (ralc + xo), (ralc + xo) * 2, (ralc + xo) * 2, alkuAsteet, asteJana * 0.5f);
                g.DrawArc(tyyliKynaPunainenPaks, cx - ralc, cy - ralc, ralc * 2, ralc * 2, alkuAsteet + asteJana * 0.5f, asteJana * 0.5f);
                g.DrawArc(tyyliKynaPunainenPaks, cx - (ralc + xo), cy - (ralc + xo), (ralc + xo) * 2, (ralc + xo) * 2, alkuAsteet + asteJana * 0.5f, asteJana * 0.5f);

                PiirraTekstiKulmaan(g, "ALC", alkuAsteet - 9, cx, cy, ralc + (xo / 2), tyyliFontti, Brushes.DarkOrange);

                string[] alTeksti = { "0", "20", "40", "60", "80", "100" };
                float[] alSuhde = { 0.0f, 0.2f, 0.4f, 0.6f, 0.8f, 1.0f };

                for (int i = 0; i < alTeksti.Length; i++)
                {
                    float asteet = alkuAsteet + (alSuhde[i] * asteJana);
                    PiirraAsteikkoMerkki(g, cx, cy, ralc - 3, asteet, pituusMerkki, tyyliKynaOhut);
                    PiirraTekstiKulmaan(g, alTeksti[i], asteet, cx, cy, ralc - (int)(10f * skaalaFontti), tyyliFontti, Brushes.DarkOrange);
                }

                // -----------------------------------------------------
                // 5. VIISARIT
                // -----------------------------------------------------
                float viisariPaks = Math.Max(1.2f, 1.6f * skaalaFontti);

                // Only one mode's needles are drawn. When Muuttujat.OnkoTx is false it draws the S
                // needle; otherwise it draws ALC, PWR and SWR in that order, so later needles
                // cover earlier ones.
                if (!Muuttujat.OnkoTx)
                {
                    // The needle angle is the start angle plus fraction × 120°. The tip reaches a
                    // little past the needle's own scale, here 6 px × scale beyond the S arc.
                    double radSmeter = (alkuAsteet + (nykyinenSuhdeS * asteJana)) * Math.PI / 180.0;
                    int xSmeter = cx + (int)(Math.Cos(radSmeter) * (rp + 6f * skaalaFontti));
                    int ySmeter = cy + (int)(Math.Sin(radSmeter) * (rp + 6f * skaalaFontti));
                    using (Pen penSmeter = new Pen(Color.Black, viisariPaks)) { g.DrawLine(penSmeter, cx, cy, xSmeter, ySmeter); }
                }
                else
                {
                    double radAlc = (alkuAsteet + (nykyinenSuhdeAlc * asteJana)) * Math.PI / 180.0;
                    int xAlc = cx + (int)(Math.Cos(radAlc) * (ralc + 2f * skaalaFontti));
                    int yAlc = cy + (int)(Math.Sin(radAlc) * (ralc + 2f * skaalaFontti));
                    using (Pen penAlc = new Pen(Color.DarkOrange, viisariPaks * 0.9f)) { g.DrawLine(penAlc, cx, cy, xAlc, yAlc); }

                    double radPwr = (alkuAsteet + (nykyinenSuhdePwr * asteJana)) * Math.PI / 180.0;
                    int xPwr = cx + (int)(Math.Cos(radPwr) * (rpw + 4f * skaalaFontti));
                    int yPwr = cy + (int)(Math.Sin(radPwr) * (rpw + 4f * skaalaFontti));
                    using (Pen penPwr = new Pen(Color.Blue, viisariPaks * 1.2f)) { g.DrawLine(penPwr, cx, cy, xPwr, yPwr); }

                    double radSwr = (alkuAsteet + (nykyinenSuhdeSwr * asteJana)) * Math.PI / 180.0;
                    int xSwr = cx + (int)(Math.Cos(radSwr) * (rswr + 2f * skaalaFontti));
                    int ySwr = cy + (int)(Math.Sin(radSwr) * (rswr + 2f * skaalaFontti));
                    // The colour uses the raw Muuttujat.Swr, not the smoothed position. It turns
                    // orange-red as soon as SWR exceeds 2, even while the needle is still moving.
                    using (Pen penSwr = new Pen(Muuttujat.Swr > 2.0f ? Color.OrangeRed : Color.FromArgb(70, 70, 70), viisariPaks * 0.9f)) { g.DrawLine(penSwr, cx, cy, xSwr, ySwr); }
                }

                // The hub is drawn after the needles so it covers their shared origin at the
                // centre.
                int napinKoko = Math.Max(12, (int)(26f * skaalaFontti));
                g.FillEllipse(Brushes.Black, cx - napinKoko / 2, cy - napinKoko / 2, napinKoko, napinKoko);
                g.DrawEllipse(Pens.Silver, cx - napinKoko / 2, cy - napinKoko / 2, napinKoko, napinKoko);

                using (Font fontPohja = new Font("Segoe UI", fonttiIso, FontStyle.Bold))
                {
                    if (Muuttujat.OnkoTx)
                    {
                        using (Brush bluBrush = new SolidBrush(Color.Blue))
                        using (Brush redBrush = new SolidBrush(Color.DarkRed))
                        using (Brush orangeBrush = new SolidBrush(Color.DarkOrange))
                        {
                            string pwrPohja = $"PWR: {Muuttujat.Teho:F0}%";
                            string swrPohja = $"SWR: {Muuttujat.Swr:F2}";
                            string alcPohja = $"ALC: {Muuttujat.Alc:F0}%";

                            g.DrawString(pwrPohja, fontPohja, bluBrush, 20, this.Height - marginaali - 10);

                            // Jaetaan lukema & SWR suoraviivaisesti alas niin, ettei osu toisiinsa...
                            SizeF swrDim = g.MeasureString(swrPohja, fontPohja);
                            SizeF alcDim = g.MeasureString(alcPohja, fontPohja);

                            // Määritetään molemmille uniikit, suorat pystypaikat
                            float alcAlaKohta = this.Height - marginaali - 10;
                            // SWR sits one line above ALC, at least 12 px higher, so the two never
                            // overlap. ALC shares its vertical position with the PWR text on the
                            // left.
                            float swrAlaKohta = alcAlaKohta - Math.Max(12f, swrDim.Height * 0.95f);

                            float alignX = this.Width - Math.Max(swrDim.Width, alcDim.Width) - 20;

                            g.DrawString(swrPohja, fontPohja, redBrush, alignX, swrAlaKohta);
                            g.DrawString(alcPohja, fontPohja, orangeBrush, alignX, alcAlaKohta);
                        }
                    }
                    else
                    {
                        using (Brush blackBrush = new SolidBrush(Color.Black))
                        {
                            // Receive mode shows only the text that Muuttujat formats; the numeric
                            // S reading is not formatted here.
                            string sGui = Muuttujat.HaeSMittariTekstina();
                            g.DrawString(sGui, fontPohja, blackBrush, 20, this.Height - marginaali - 10);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a radial tick that starts at radius sade and runs outward by pituus at the given
        /// GDI+ angle. Coordinates are truncated to whole pixels.
        /// </summary>
        private void PiirraAsteikkoMerkki(Graphics g, int cx, int cy, int sade, float asteet, int pituus, Pen pen)
        {
            double rad = asteet * Math.PI / 180.0;
            int xAlku = cx + (int)(Math.Cos(rad) * sade);
            int yAlku = cy + (int)(Math.Sin(rad) * sade);
            int xLoppu = cx + (int)(Math.Cos(rad) * (sade + pituus));
            int yLoppu = cy + (int)(Math.Sin(rad) * (sade + pituus));
            g.DrawLine(pen, xAlku, yAlku, xLoppu, yLoppu);
        }

        /// <summary>
        /// Centres the measured text on the point at distance etaisyys and the given angle, so
        /// labels stay centred on their ticks whatever their length.
        /// </summary>
        private void PiirraTekstiKulmaan(Graphics g, string teksti, float asteet, int cx, int cy, int etaisyys, Font font, Brush brush)
        {
            double rad = asteet * Math.PI / 180.0;
            int tx = cx + (int)(Math.Cos(rad) * etaisyys);
            int ty = cy + (int)(Math.Sin(rad) * etaisyys);
            SizeF tSize = g.MeasureString(teksti, font);
            g.DrawString(teksti, font, brush, tx - (tSize.Width / 2f), ty - (tSize.Height / 2f));
        }

        /// <summary>
        /// Stops and disposes the timer only on explicit disposal, so its Tick no longer fires for
        /// a control being torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && animaatioTimer != null)
            {
                animaatioTimer.Stop();
                animaatioTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
