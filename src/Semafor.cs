/*
 * Models a traffic light cycling red, red-yellow, green and yellow, with a pedestrian button that
 * can shorten green, and logs each state it enters to a CSV file. Semafor announces a new state by
 * queuing it in msg_Buf, which drops tau to zero so the next output step sends it. Sistem wires
 * that output to Writer and its own input port to the button. Writer records each state with the
 * current simulation time as soon as it arrives.
 */
using DEVSsharp;
using System;
using System.Collections.Generic;

namespace DranoTra
{
    public enum STANJE_SEMAFORA
    {
        CRVENO,
        CRVENO_ZUTO,
        ZELENO,
        ZUTO
    }

    class Semafor : Atomic
    {
        private STANJE_SEMAFORA stanje;
        public OutputPort output_semafor_writter;
        //Dugme za pesake
        public InputPort input_dugmeZaPesaka;
        /// <summary>
        /// Pending outputs; while non-empty, tau returns 0 and delta_y emits from the front instead
        /// of changing state.
        /// </summary>
        private List<PortValue> msg_Buf;
        private bool pritisnutoDugme = false;

        public Semafor(string naziv, TimeUnit tu) : base(naziv, tu)
        {
            output_semafor_writter = AddOP("output_semafor_writter");
            input_dugmeZaPesaka = AddIP("input_dugmeZaPesaka");
            init();
        }

        public override bool delta_x(PortValue x)
        {
            // A press counts only during green with more than 5 s left; otherwise it is ignored
            // and false is returned. The flag makes tau return 5 instead of 15 for green.
            if (x.port == input_dugmeZaPesaka && stanje == STANJE_SEMAFORA.ZELENO && TimeRemaining > 5)
            {
                pritisnutoDugme = true;
                return true;
            }
            return false;
        }

        public override void delta_y(ref PortValue y)
        {
            // Each phase change takes two output steps. After 15 s of CRVENO, this branch is
            // skipped, the state becomes CRVENO_ZUTO and is queued with no output; tau is then 0,
            // so the next call emits it.
            if (msg_Buf.Count > 0)
            {
                y = msg_Buf[0];
                msg_Buf.RemoveAt(0);
                return;
            }
            else
            {
                if (stanje == STANJE_SEMAFORA.CRVENO)
                {
                    stanje = STANJE_SEMAFORA.CRVENO_ZUTO;

                }
                else if (stanje == STANJE_SEMAFORA.CRVENO_ZUTO)
                {
                    stanje = STANJE_SEMAFORA.ZELENO;

                }
                else if (stanje == STANJE_SEMAFORA.ZELENO)
                {
                    stanje = STANJE_SEMAFORA.ZUTO;
                    // Clearing the flag on leaving green lets the next green phase last the full
                    // 15 s.
                    if (pritisnutoDugme)
                        pritisnutoDugme = false;
                }
                else if (stanje == STANJE_SEMAFORA.ZUTO)
                {

                    stanje = STANJE_SEMAFORA.CRVENO;

                }
                msg_Buf.Add(new PortValue(output_semafor_writter, stanje));
            }
        }

        public override void init()
        {
            // Starts red and queues that state so the first output step reports it.
            stanje = STANJE_SEMAFORA.CRVENO;
            msg_Buf = new List<PortValue>();
            msg_Buf.Add(new PortValue(output_semafor_writter, stanje));
        }

        /// <summary>
        /// Phase lengths are red 15, red-yellow 5, green 15 (or 5 after a press) and yellow 5.
        /// </summary>
        public override double tau()
        {
            double ret = Double.MaxValue;
            if (msg_Buf.Count > 0)
                return 0;
            else
            {
                if (stanje == STANJE_SEMAFORA.CRVENO)
                {
                    ret = 15;

                }
                else if (stanje == STANJE_SEMAFORA.CRVENO_ZUTO)
                {
                    ret = 5;

                }
                else if (stanje == STANJE_SEMAFORA.ZELENO)
                {
                
                    ret = 15;
                    if (pritisnutoDugme)
                        ret = 5;
                }
                else if (stanje == STANJE_SEMAFORA.ZUTO)
                {
                    ret = 5;

                }
                return ret;
            }
        }

        public override string Get_s()
        {
            return "Stanje semafora: " + stanje.ToString();
        }
    }

    class Sistem : Coupled
    {
        public InputPort input_port;

        public Sistem(string name) : base(name)
        {
            Semafor semafor = new Semafor("Semafor", TimeUnit.Sec);
           
            Writer writter = new Writer("Writer", TimeUnit.Sec, "semafor.csv");

            this.AddModel(semafor); this.AddModel(writter);

            input_port = this.AddIP("input_port");

            this.AddCP(semafor.output_semafor_writter, writter.input_semafor_writer);
            this.AddCP(input_port, semafor.input_dugmeZaPesaka);
        }
    }

    class Writer : Atomic
    {
        private System.IO.StreamWriter sw;
        private string fileName;
        private STANJE_SEMAFORA stanje_semafora;
        private bool stiglaPoruka = false;
        public InputPort input_semafor_writer;

        public Writer(string name, TimeUnit tu, string FileName) : base(name, tu)
        {
            fileName = FileName;
            input_semafor_writer = AddIP("input_semafor_writer");
            init();
        }

        public override bool delta_x(PortValue x)
        {
            if (x.port == input_semafor_writer)
            {
                // The value is cast without a check, so anything sent to this port must be a
                // STANJE_SEMAFORA.
                stanje_semafora = (STANJE_SEMAFORA)x.value;
                stiglaPoruka = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one row of simulation time and received state, then clears the flag so tau waits
        /// again.
        /// </summary>
        public override void delta_y(ref PortValue y)
        {
            sw.WriteLine(Devs.TimeCurrent.ToString() + "," + stanje_semafora.ToString());
            sw.Flush();
            stiglaPoruka = false;
        }

        public override void init()
        {
            // Closes any earlier stream before reopening, which overwrites the file and starts it
            // with a header row.
            if (sw != null) sw.Close();
            sw = new System.IO.StreamWriter(fileName);
            sw.WriteLine("Time [s], Stanje semafora");
            sw.Flush();
        }

        public override double tau()
        {
            if (stiglaPoruka)
                return 0;
            else
                return Double.MaxValue;
        }
    }
}
