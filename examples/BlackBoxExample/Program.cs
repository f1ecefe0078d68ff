/*
 * Runs one log through the v107 reader from the command line: loads it and groups it into flights,
 * writes the JSON files and optionally the CSV, then prints the header fields, each flight and the
 * saved JSON read back.
 */
using System;
using SuperXBlackBox.Lib;
using SuperXBlackBox.Lib.v107;

namespace BlackBoxExample
{
    /// <summary>
    /// Loads a v107 log, saves its JSON files under the data folder, exports the CSV when a path
    /// is given, and prints what was read.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: BlackBoxExample.exe LOG DATA_DIR [CSV]");
                return 1;
            }
            // Set first, because SaveFiles and GetJson build their paths under the data directory.
            Settings.DataDirectory = args[1];
            Settings.CSVSeparator = ",";

            BlackBox blackBox = new BlackBox();
            IBlackBox box = blackBox;
            // Passing false sorts the records before they are split into flights, so the CSV is
            // written in sorted order too.
            box.LoadFile(args[0], false);
            box.SaveFiles();
            if (args.Length > 2)
            {
                box.ExportCSV(args[2]);
            }

            Console.WriteLine("id: {0}", box.id);
            Console.WriteLine("fcid: {0}", box.fcid);
            Console.WriteLine("Type: {0}", box.Type);
            Console.WriteLine("Hardware: {0}, Firmware: {1}, Logger: {2}", box.HardwareVersion, box.SoftwareVersion, box.LoggerVersion);
            Console.WriteLine("FlightTime: {0}", box.FlightTime);
            foreach (Flight flight in blackBox.GetFlights())
            {
                Console.WriteLine("flight {0}: {1} nodes, {2}", flight.id, flight.Path.Count, flight);
            }
            // Reads back the file SaveFiles wrote. An empty line is printed if the path resolves
            // outside the data directory.
            Console.WriteLine(BlackBox.GetJson(box.id));
            return 0;
        }
    }
}
