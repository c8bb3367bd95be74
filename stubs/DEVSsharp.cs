// Stand-in for the DEVS# simulation library, which no package registry serves: only the
// members DranoTra calls. It simulates in virtual time, driven from a console menu.
using System;
using System.Collections.Generic;

namespace DEVSsharp
{
    public enum TimeUnit { Sec }

    public class Port
    {
        internal Devs owner;
        internal Port(Devs owner) { this.owner = owner; }
    }

    public class InputPort : Port { internal InputPort(Devs owner) : base(owner) { } }

    public class OutputPort : Port { internal OutputPort(Devs owner) : base(owner) { } }

    public class PortValue
    {
        public Port port;
        public object value;

        public PortValue(Port port, object value)
        {
            this.port = port;
            this.value = value;
        }
    }

    public abstract class Devs
    {
        public static double TimeCurrent;
        internal string name;

        protected Devs(string name) { this.name = name; }

        public InputPort AddIP(string name) { return new InputPort(this); }
        public OutputPort AddOP(string name) { return new OutputPort(this); }
    }

    public abstract class Atomic : Devs
    {
        internal double timeNext;

        protected Atomic(string name, TimeUnit tu) : base(name) { }

        public double TimeRemaining { get { return timeNext - TimeCurrent; } }

        public abstract void init();
        public abstract double tau();
        public abstract bool delta_x(PortValue x);
        public abstract void delta_y(ref PortValue y);
        public virtual string Get_s() { return ""; }
    }

    public class Coupled : Devs
    {
        internal List<Devs> models = new List<Devs>();
        internal List<(Port from, Port to)> couplings = new List<(Port, Port)>();

        public Coupled(string name) : base(name) { }

        public void AddModel(Devs model) { models.Add(model); }
        public void AddCP(Port from, Port to) { couplings.Add((from, to)); }
    }

    public class SRTEngine
    {
        private Devs root;
        private double endingTime;
        private Func<Devs, PortValue> input;
        private List<Atomic> atomics = new List<Atomic>();
        private List<(Port from, Port to)> couplings = new List<(Port, Port)>();

        public SRTEngine(Devs model, double endingTime, Func<Devs, PortValue> input)
        {
            root = model;
            this.endingTime = endingTime;
            this.input = input;
            Collect(model);
            Devs.TimeCurrent = 0;
            foreach (Atomic a in atomics)
            {
                a.init();
                a.timeNext = a.tau();
            }
        }

        private void Collect(Devs model)
        {
            if (model is Atomic a)
                atomics.Add(a);
            else if (model is Coupled c)
            {
                couplings.AddRange(c.couplings);
                foreach (Devs m in c.models) Collect(m);
            }
        }

        // Hands a value to the atomic owning an input port, and on along every coupling from it.
        private void Deliver(Port port, object value)
        {
            if (port == null) return;
            if (port is InputPort && port.owner is Atomic a && a.delta_x(new PortValue(port, value)))
                a.timeNext = Devs.TimeCurrent + a.tau();
            foreach (var c in couplings)
                if (c.from == port) Deliver(c.to, value);
        }

        // The atomic with the earliest scheduled time; on a tie the one added first.
        private Atomic Imminent()
        {
            Atomic next = atomics[0];
            foreach (Atomic a in atomics)
                if (a.timeNext < next.timeNext) next = a;
            return next;
        }

        private void Step()
        {
            Atomic a = Imminent();
            Devs.TimeCurrent = a.timeNext;
            PortValue y = null;
            a.delta_y(ref y);
            a.timeNext = Devs.TimeCurrent + a.tau();
            if (y != null) Deliver(y.port, y.value);
            Console.WriteLine("[" + Devs.TimeCurrent + "] " + a.name + " " + a.Get_s());
        }

        public void RunConsoleMenu()
        {
            while (true)
            {
                Console.Write("step | run | inject (i) | exit (e) > ");
                string command = Console.ReadLine();
                if (command == null || command == "exit" || command == "e") return;
                if (command == "step") Step();
                else if (command == "run")
                {
                    while (Imminent().timeNext < endingTime) Step();
                    Console.WriteLine("Ending time " + endingTime + " reached.");
                }
                else if (command == "inject" || command == "i")
                {
                    PortValue x = input(root);
                    Deliver(x.port, x.value);
                }
                else Console.WriteLine("Unknown command: " + command);
            }
        }
    }
}
