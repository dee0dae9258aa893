/*
 * Holds state shared between the polling thread and the forms. Meter readings and status flags sit
 * behind one lock, and a bounded, timestamped log queue sits behind a second lock. Connection and
 * display settings and the gauge spring constants are also kept here. Settings are saved to and
 * loaded from asetukset.txt beside the executable as KEY=value lines, and a missing file is
 * created from the current values. The two locks are never held at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Hamlib_Mittari
{
    public static class Muuttujat
    {
        /// <summary>
        /// Each property locks only its own read or write, so several readings taken one after
        /// another may come from different polling rounds.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// The start value -50 shows as S1 in HaeSMittariTekstina: -50/6 rounds to -8, and 9 - 8 =
        /// 1.
        /// </summary>
        private static float _smittari = -50f;
        private static float _teho = 0f;
        private static float _swr = 1f;
        private static float _alc = 0f;
        private static bool _onkoTx = false;
        private static bool _onkoYhdistetty = false;

        // Fysiikan muuttujat
        public static float ViisarinJaykkyys = 8.0f;
        public static float ViisarinVaimennus = 0.5f;

        public static float SMittari
        {
            get { lock (_lock) { return _smittari; } }
            set { lock (_lock) { _smittari = value; } }
        }

        public static float Teho
        {
            get { lock (_lock) { return _teho; } }
            set { lock (_lock) { _teho = value; } }
        }

        public static float Swr
        {
            get { lock (_lock) { return _swr; } }
            set { lock (_lock) { _swr = value; } }
        }

        public static float Alc
        {
            get { lock (_lock) { return _alc; } }
            set { lock (_lock) { _alc = value; } }
        }

        public static bool OnkoTx
        {
            get { lock (_lock) { return _onkoTx; } }
            set { lock (_lock) { _onkoTx = value; } }
        }

        public static bool OnkoYhdistetty
        {
            get { lock (_lock) { return _onkoYhdistetty; } }
            set { lock (_lock) { _onkoYhdistetty = value; } }
        }

        // Yhteys- ja käyttöliittymäasetukset
        public static string IpOsoite { get; set; } = "192.168.1.10";
        public static int Portti { get; set; } = 4532;
        /// <summary>
        /// Milliseconds; the polling thread sleeps this long between rounds and before each
        /// reconnect attempt.
        /// </summary>
        public static int PaivitysVali { get; set; } = 200;
        public static string RadionNimi { get; set; } = "Yaesu FT-857";
        public static bool AinaPaallimmaisena { get; set; } = false;

        /// <summary>
        /// Uses 6 dB per S unit with 0 as S9. Values at or below -54 give S0. Other negative values
        /// map to 9 + round(db / 6), clamped to at least S1, so -30 gives S4. Values from 0 up to
        /// under 1 give S9, and higher values are truncated, so 12.7 gives S9 +12dB.
        /// </summary>
        public static string HaeSMittariTekstina()
        {
            float db = SMittari;
            if (db <= -54f) return "S0";
            if (db < 0f)
            {
                int sNumero = 9 + (int)Math.Round(db / 6f);
                if (sNumero < 1) sNumero = 1;
                return "S" + sNumero.ToString();
            }
            if (db < 1f) return "S9";
            return $"S9 +{(int)db}dB";
        }

        // --- LIIKENNELOKIN (DEBUG) JONO ---
        private static readonly Queue<string> _lokiJono = new Queue<string>();
        private static readonly object _lokiLock = new object();

        /// <summary>
        /// Stamps each message with local time to the millisecond. At 1000 lines the queue is
        /// cleared and a notice is added before the new line, so memory stays bounded and the queue
        /// restarts at two lines.
        /// </summary>
        public static void LisaaLokiin(string viesti)
        {
            lock (_lokiLock)
            {
                // Estetään muistivuoto: puskuri tyhjennetään, kun rivejä on 1000.
                if (_lokiJono.Count >= 1000)
                {
                    _lokiJono.Clear();
                    _lokiJono.Enqueue($"[{DateTime.Now:HH:mm:ss.fff}] --- Loki saavutti 1000 riviä: Automaattinen tyhjennys suoritettu ---");
                }
                _lokiJono.Enqueue($"[{DateTime.Now:HH:mm:ss.fff}] {viesti}");
            }
        }

        public static string[] HaeLoki()
        {
            lock (_lokiLock)
            {
                // Returns a copy, so callers can join or iterate it without holding the lock.
                return _lokiJono.ToArray();
            }
        }

        public static void TyhjennaLokiJono()
        {
            lock (_lokiLock)
            {
                _lokiJono.Clear();
            }
            // Leaves a single notice so the cleared log shows why it is empty.
            LisaaLokiin("Loki tyhjennetty käyttäjän toimesta.");
        }

        // --- TEKSTITIEDOSTO-ASETUSTEN TALLENNUS JA LATAUS ---
        private static readonly string AsetusTiedosto = Path.Combine(Application.StartupPath, "asetukset.txt");

        public static void TallennaAsetuksetTiedostoon()
        {
            try
            {
                // Floats are written with invariant culture so the dot decimal reads back on any
                // locale. TOPMOST is written as True or False, which bool.TryParse accepts.
                string[] sisältö = new string[]
                {
                    "IP=" + IpOsoite,
                    $"PORT={Portti}",
                    $"INTERVAL={PaivitysVali}",
                    "RADIO=" + RadionNimi,
                    $"TOPMOST={AinaPaallimmaisena}",
                    "STIFFNESS=" + ViisarinJaykkyys.ToString(CultureInfo.InvariantCulture),
                    "DAMPING=" + ViisarinVaimennus.ToString(CultureInfo.InvariantCulture)
                };
                File.WriteAllLines(AsetusTiedosto, sisältö);
                LisaaLokiin("Asetukset tallennettu tekstitiedostoon.");
            }
            catch (Exception ex)
            {
                // Failures are only logged; the in-memory settings stay as they are.
                LisaaLokiin("Asetusten tallennus epäonnistui: " + ex.Message);
            }
        }

        public static void LataaAsetuksetTiedostosta()
        {
            try
            {
                if (!File.Exists(AsetusTiedosto))
                {
                    // On first run, writes the current defaults so a file exists to edit.
                    TallennaAsetuksetTiedostoon();
                    return;
                }

                string[] rivit = File.ReadAllLines(AsetusTiedosto);
                foreach (var rivi in rivit)
                {
                    if (string.IsNullOrWhiteSpace(rivi) || !rivi.Contains("=")) continue;

                    string[] osat = rivi.Split('=');
                    // Lines with more than one '=' are skipped, so a value cannot contain '='.
                    if (osat.Length != 2) continue;

                    // Keys match case-insensitively. Unknown keys, or values that fail to parse,
                    // keep the previous setting, and a later duplicate key overrides an earlier
                    // one.
                    string avain = osat[0].Trim().ToUpper();
                    string arvo = osat[1].Trim();

                    if (avain == "IP") IpOsoite = arvo;
                    else if (avain == "PORT" && int.TryParse(arvo, out int p)) Portti = p;
                    else if (avain == "INTERVAL" && int.TryParse(arvo, out int i)) PaivitysVali = i;
                    else if (avain == "RADIO") RadionNimi = arvo;
                    else if (avain == "TOPMOST" && bool.TryParse(arvo, out bool top)) AinaPaallimmaisena = top;
                    else if (avain == "STIFFNESS" && float.TryParse(arvo, NumberStyles.Any, CultureInfo.InvariantCulture, out float jm)) ViisarinJaykkyys = jm;
                    else if (avain == "DAMPING" && float.TryParse(arvo, NumberStyles.Any, CultureInfo.InvariantCulture, out float vm)) ViisarinVaimennus = vm;
                }
                LisaaLokiin("Asetukset ladattu tekstitiedostosta.");
            }
            catch (Exception ex)
            {
                LisaaLokiin("Asetusten lataus epäonnistui: " + ex.Message);
            }
        }
    }
}
