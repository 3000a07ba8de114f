/*
 * STAND-IN for the PM2.5 sensor (see SensorStandIn.cs): starts it and prints the
 * pseudo-terminal's path, the port name to connect to, and answers until it is stopped (Ctrl+C).
 * Options: --version V, --serial N, --datasets COUNT, --tuples PER_SET.
 */
using System;
using System.Threading;

namespace PM25DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string version = "1.04", serial = "0815A1B2";
            int dataSets = 2, tuples = 5;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--version": version = args[i + 1]; break;
                    case "--serial": serial = args[i + 1]; break;
                    case "--datasets": dataSets = int.Parse(args[i + 1]); break;
                    case "--tuples": tuples = int.Parse(args[i + 1]); break;
                }
            }

            var device = new SensorStandIn(version, serial, dataSets, tuples);
            Console.WriteLine(device.PortName);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
