// Stand-in for the programming system's driver SDK: its logger (namespace DataIO.Logger).
// Lines go to standard error, so that a run's own output stays readable on standard output.
using System;
using System.Diagnostics;

namespace DataIO.Logger
{
    public class DAIOLogger
    {
        private readonly string _name;

        public DAIOLogger(string name)
        {
            _name = name;
        }

        /// <summary> Set DAIO_LOG=1 to see the drivers' log lines. </summary>
        public static bool Enabled { get; set; } = Environment.GetEnvironmentVariable("DAIO_LOG") == "1";

        public void Info(string format, params object[] args)
        {
            if (Enabled)
                Console.Error.WriteLine("[{0}] {1}", _name, args.Length == 0 ? format : string.Format(format, args));
        }
    }

    public static class DAIOLogManager
    {
        public static DAIOLogger GetCurrentClassLogger()
        {
            return new DAIOLogger(new StackFrame(1, false).GetMethod().DeclaringType.Name);
        }
    }
}
