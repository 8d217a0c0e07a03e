// Stand-in for the OBRONIX Advisor application, which the updater starts again after an update.
using System;

namespace OBRONIX.Advisor {
    class Program {
        static void Main(string[] args) {
            Console.WriteLine("OBRONIX Advisor started from " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
