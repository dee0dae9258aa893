/*
 * Polls a remote rig-control server over TCP on a background thread and publishes the readings
 * through Muuttujat. Kaynnista starts one thread. That thread connects, then repeats a round of
 * text queries: PTT state, signal strength, RF power, SWR, and ALC while transmitting. Each query
 * gets one reply line; every exchange is logged and parsed values go into the shared properties.
 * Any exception drops the connection, marks it disconnected, waits one update interval and
 * reconnects. Pysayta only clears the flags, and the thread exits when it next checks them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Hamlib_Mittari
{
    public class Hamlib
    {
        /// <summary>
        /// Holds the thread that currently owns polling. Both loops compare it with
        /// Thread.CurrentThread, so after Pysayta and a quick new Kaynnista, the old thread (still
        /// sleeping or reading) exits instead of polling alongside the new one.
        /// </summary>
        private volatile Thread? lukuSaie;
        private bool saieKaynnissa = false;

        public void Kaynnista()
        {
            // A second call while running is ignored, so only one polling thread is started per
            // start-stop cycle.
            if (saieKaynnissa) return;
            saieKaynnissa = true;
            lukuSaie = new Thread(LueHamlibRajapintaa);
            lukuSaie.IsBackground = true;
            lukuSaie.Start();
        }

        public void Pysayta()
        {
            saieKaynnissa = false;
            Muuttujat.OnkoYhdistetty = false;
        }

        private void LueHamlibRajapintaa()
        {
            while (saieKaynnissa && lukuSaie == Thread.CurrentThread)
            {
                try
                {
                    using (TcpClient tcpClient = new TcpClient())
                    {
                        // With two-second timeouts, a silent server makes ReadLine throw instead
                        // of blocking forever; the exception reaches the catch below and starts a
                        // reconnect.
                        tcpClient.ReceiveTimeout = 2000;
                        tcpClient.SendTimeout = 2000;

                        Muuttujat.LisaaLokiin($"Yritetään yhdistää: {Muuttujat.IpOsoite}:{Muuttujat.Portti}");
                        tcpClient.Connect(Muuttujat.IpOsoite, Muuttujat.Portti);

                        // AutoFlush on the writer sends each command immediately; without it the
                        // query would stay buffered and the following ReadLine would wait until
                        // the timeout.
                        using (NetworkStream stream = tcpClient.GetStream())
                        using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
                        using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true })
                        {
                            Muuttujat.LisaaLokiin("Yhteys muodostettu onnistuneesti.");
                            Muuttujat.OnkoYhdistetty = true;

                            while (saieKaynnissa && lukuSaie == Thread.CurrentThread && tcpClient.Connected)
                            {
                                // 1. PTT (T)
                                writer.WriteLine("t");
                                // Each command is followed by reading exactly one line, so
                                // requests and replies stay paired. A null reply (closed stream)
                                // or one starting with RPRT, an error report, leaves the previous
                                // value untouched.
                                string ptt = reader.ReadLine()?.Trim();
                                Muuttujat.LisaaLokiin($"[-> t] [<- {ptt}]");
                                if (!string.IsNullOrEmpty(ptt) && !ptt.StartsWith("RPRT"))
                                    Muuttujat.OnkoTx = (ptt == "1");

                                System.Threading.Thread.Sleep(20);

                                // 2. S-Mittari
                                writer.WriteLine("l STRENGTH"); 
                                string sVal = reader.ReadLine()?.Trim();
                                Muuttujat.LisaaLokiin($"[-> STRENGTH] [<- {sVal}]");
                                if (!string.IsNullOrEmpty(sVal) && !sVal.StartsWith("RPRT"))
                                {
                                    // Invariant culture makes a reply such as 0.35 parse the same
                                    // on any system locale; unparsable text is ignored.
                                    if (float.TryParse(sVal, NumberStyles.Float, CultureInfo.InvariantCulture, out float s))
                                        Muuttujat.SMittari = s; 
                                }

                                System.Threading.Thread.Sleep(20);

                                // 3. Teho
                                writer.WriteLine("l RFPOWER_METER");
                                string pVal = reader.ReadLine()?.Trim();
                                Muuttujat.LisaaLokiin($"[-> RFPOWER_METER] [<- {pVal}]");
                                if (!string.IsNullOrEmpty(pVal) && !pVal.StartsWith("RPRT"))
                                {
                                    if (float.TryParse(pVal, NumberStyles.Float, CultureInfo.InvariantCulture, out float p))
                                        Muuttujat.Teho = p * 100f; 
                                }

                                System.Threading.Thread.Sleep(20);

                                // 4. SWR
                                writer.WriteLine("l SWR");
                                string swrVal = reader.ReadLine()?.Trim();
                                Muuttujat.LisaaLokiin($"[-> SWR] [<- {swrVal}]");
                                if (!string.IsNullOrEmpty(swrVal) && !swrVal.StartsWith("RPRT"))
                                {
                                    if (float.TryParse(swrVal, NumberStyles.Float, CultureInfo.InvariantCulture, out float swr))
                                        Muuttujat.Swr = swr; 
                                }

                                System.Threading.Thread.Sleep(20);

                                // 5. ALC
                                if (Muuttujat.OnkoTx)
                                {
                                    // ALC is queried only when this round's PTT reply said
                                    // transmitting. Otherwise the else branch sets it to 0, so no
                                    // stale transmit reading remains.
                                    writer.WriteLine("l ALC");
                                    string alcVal = reader.ReadLine()?.Trim();
                                    Muuttujat.LisaaLokiin($"[-> ALC] [<- {alcVal}]");
                                    if (!string.IsNullOrEmpty(alcVal) && !alcVal.StartsWith("RPRT"))
                                    {
                                        if (float.TryParse(alcVal, NumberStyles.Float, CultureInfo.InvariantCulture, out float alc))
                                            Muuttujat.Alc = alc * 100f; 
                                    }
                                }
                                else
                                {
                                    Muuttujat.Alc = 0f;
                                }

                                // With the default 200 ms plus the four 20 ms gaps, a round takes
                                // at least 280 ms before network time.
                                System.Threading.Thread.Sleep(Muuttujat.PaivitysVali);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Muuttujat.LisaaLokiin("Yhteysvirhe: " + ex.Message);
                    Muuttujat.OnkoYhdistetty = false;
                    // Also reached when Connect fails; sleeping here keeps an unreachable server
                    // from causing a tight retry loop.
                    System.Threading.Thread.Sleep(Muuttujat.PaivitysVali); 
                }
            }
        }
    }
}
