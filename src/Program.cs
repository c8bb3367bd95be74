/*
 * Runs the traffic-light system under the simulation engine, which calls ulaz whenever it needs
 * external input.
 */
using System;
using DEVSsharp;

namespace DranoTra
{ 
    class Program
    {
        static void Main(string[] args)
        {
            SRTEngine engine = new SRTEngine(new Sistem("Sistem"), 1000, ulaz);
            engine.RunConsoleMenu();
        }

        static PortValue ulaz(Devs model)
        {
            Sistem s = model as Sistem;
            if (s != null)
            {
                // Blocks until Enter is pressed, then sends a button press to the system's input
                // port.
                Console.ReadLine();
                return new PortValue(s.input_port, "Dugme");
            }

            return new PortValue(null, null);
        }
    }
}
