using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Muuttujat is shared static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hamlib_Mittari.Tests
{
    /// <summary>
    /// A rigctld on 127.0.0.1 for the tests: answers each line with the text set for it in
    /// Vastaukset and records the lines it got.
    /// </summary>
    sealed class ValeRigctld : IDisposable
    {
        private readonly TcpListener kuuntelija = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient asiakas;
        public readonly ConcurrentDictionary<string, string> Vastaukset = new ConcurrentDictionary<string, string>();
        public readonly ConcurrentQueue<string> Komennot = new ConcurrentQueue<string>();
        public volatile bool AsiakasYhdistetty;
        public volatile int Yhteyksia;

        public int Portti => ((IPEndPoint)kuuntelija.LocalEndpoint).Port;

        public ValeRigctld()
        {
            kuuntelija.Start();
            new Thread(Palvele) { IsBackground = true }.Start();
        }

        private void Palvele()
        {
            try
            {
                while (true)
                {
                    using (asiakas = kuuntelija.AcceptTcpClient())
                    using (var lukija = new StreamReader(asiakas.GetStream()))
                    using (var kirjoittaja = new StreamWriter(asiakas.GetStream()) { AutoFlush = true })
                    {
                        AsiakasYhdistetty = true;
                        Yhteyksia++;
                        string komento;
                        while ((komento = lukija.ReadLine()) != null)
                        {
                            Komennot.Enqueue(komento);
                            kirjoittaja.WriteLine(Vastaukset.TryGetValue(komento, out var vastaus) ? vastaus : "RPRT -1");
                        }
                    }
                    AsiakasYhdistetty = false;
                }
            }
            catch (Exception)
            {
                AsiakasYhdistetty = false;
            }
        }

        public void Dispose()
        {
            kuuntelija.Stop();
            asiakas?.Close();
        }

        /// <summary>Pumps the Windows Forms messages until the condition holds, at most five seconds.</summary>
        public static bool Odota(Func<bool> ehto)
        {
            DateTime raja = DateTime.Now.AddSeconds(5);
            while (!ehto())
            {
                if (DateTime.Now > raja) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
