/*
 * Exercises the v107 BlackBox reader end to end. Each test builds a binary log with LogFile from
 * the two offset types and a type value, adds records through chained Record calls, saves it in
 * the test folder, and loads it through BlackBox.LoadFile. The tests then check header fields,
 * records, flights grouped by power-on and flight count, JSON and CSV output. Every instance first
 * points the static Settings.DataDirectory at a data subfolder of its own folder and sets a
 * semicolon CSV separator, so that SaveFiles and both GetJson methods work beneath that folder.
 */
using System;
using System.IO;
using System.Linq;
using SuperXBlackBox.Lib;
using SuperXBlackBox.Lib.v107;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The library keeps its folders in static Settings, so these tests share one class and run
    /// one after another.
    /// </summary>
    public class BlackBoxTests
    {
        /// <summary>
        /// The field initializer runs before the constructor, so folder is already set when the
        /// constructor builds DataDirectory from it.
        /// </summary>
        private readonly string folder = LogFile.NewFolder();

        /// <summary>
        /// Settings is static and shared by every BlackBox and Flight call, and xUnit creates a new
        /// instance for each test, so this constructor resets it before every test.
        /// </summary>
        public BlackBoxTests()
        {
            Settings.DataDirectory = Path.Combine(folder, "data");
            // The ExportCSV assertions below split on this semicolon, for example "Type;3".
            Settings.CSVSeparator = ";";
        }

        private static LogFile NewLog()
        {
            // The third argument is the value read back as Type: both this builder and the v106
            // one pass 3, and both tests assert 3u.
            return new LogFile(typeof(BlackBox.LoggerInfoOffset), typeof(BlackBox.RecordItemOffset), 3);
        }

        /// <summary>
        /// Flight 1.1 of three records and flight 1.2 of two, home set from the first record.
        /// </summary>
        private string TwoFlights(string name)
        {
            // Record takes power-on count, flight count, sequence number and time, the same order
            // as the first CSV columns, then optionally an ESC output, a home flag and a fly-date
            // offset in seconds. The 60 here gives flight 1.1 a FlyDate one minute after the base
            // date.
            return NewLog()
                .Record(1, 1, 1, 1000, 1500, true, 60).Record(1, 1, 2, 2000).Record(1, 1, 3, 3000)
                .Record(1, 2, 1, 1000, 1500, true).Record(1, 2, 2, 5000)
                .Save(folder, name);
        }

        /// <summary>
        /// With outputOriginal true the records keep their file order instead of being sorted,
        /// which changes which records form a flight (see the sorting test).
        /// </summary>
        private static BlackBox Load(string file, bool outputOriginal = false)
        {
            BlackBox box = new BlackBox();
            box.LoadFile(file, outputOriginal);
            return box;
        }

        [Fact]
        public void LoadFile_ReadsHeaderRecordsAndFlights()
        {
            BlackBox box = Load(TwoFlights("log"));

            Assert.Equal("log", box.id);
            // Every fixture here yields this same fcid, so the assertion only shows that the
            // header field is read and formatted.
            Assert.Equal("78563412-CDAB0000-01000000", box.fcid);
            Assert.Equal(3u, box.Type);
            Assert.Equal(new[] { "1.07", "2.10", "1.07" }, new[] { box.HardwareVersion, box.SoftwareVersion, box.LoggerVersion });
            Assert.Equal(TimeSpan.FromSeconds(90), box.FlightTime);
            Assert.Equal(5, box.GetRecords().Count);

            var flights = box.GetFlights();
            // An id is the file name, an underscore, power-on and flight count, then a time
            // suffix: flight 1.2 ends with a record at 5000 and gets 00.05, and flight 1.1 ends at
            // 3000 and gets 00.03.
            Assert.Equal(new[] { "log_1.1.00.03", "log_1.2.00.05" }, box.FlightIds);
            Assert.Equal(new[] { 3, 2 }, flights.Select(f => f.Path.Count));
            Flight first = flights[0];
            Assert.Equal(TimeSpan.FromSeconds(3), first.FlightTime);
            // No output in this flight reads below 1000, so EscType stays 0. The 1500 output then
            // maps to 50, halfway between 1100 (0) and 1900 (100) in the ESC test.
            Assert.Equal(0, first.EscType);
            Assert.All(first.Path, n => Assert.Equal(new[] { 50, 50, 50, 50, 50, 50, 50, 50 }, new[] { n.M1, n.M2, n.M3, n.M4, n.M5, n.M6, n.M7, n.M8 }));
            Assert.All(first.Path, n => Assert.Equal(5, n.MagQuality));
            Assert.Equal(new[] { 121.5, 31.5, 12.0 }, first.HomePosition);
            // FlyDate is the base date plus the offset of the first record with home set, here 60
            // seconds.
            Assert.Equal(new DateTime(1980, 1, 6).AddDays(14000).AddMinutes(1), first.FlyDate);
            // Latitude is a double, so it is compared to six decimal places.
            Assert.Equal(31.1, first.Path[0].GPS_Latitude, 6);
        }

        [Fact]
        public void SaveFiles_WritesJsonThatGetJsonReadsBack()
        {
            BlackBox box = Load(TwoFlights("log"));
            // SaveFiles writes under Settings.DataDirectory, in a subfolder named after the box
            // id, which is the file name without its extension.
            box.SaveFiles();

            string json = BlackBox.GetJson("log");
            Assert.Contains("'Type':3", json);
            Assert.Contains("'FlightIds':['log_1.1.00.03','log_1.2.00.05']", json);
            Assert.True(File.Exists(Path.Combine(Settings.DataDirectory, "log", "log.json")));

            string flight = Flight.GetJson("log_1.2.00.05");
            // Flight JSON comes wrapped in an ack/data envelope whose data starts with the flight
            // id.
            Assert.StartsWith("{'ack':true,'data':{'id':'log_1.2.00.05'", flight);
            Assert.Contains("'MagQuality':5", flight);
            Assert.NotEmpty(Flight.GetJson("log_1.1.00.03"));
        }

        [Fact]
        public void GetJson_RefusesAnIdThatLeavesDataDirectory()
        {
            // The file sits in the test folder, one level above DataDirectory, so the id
            // "../outside" would reach it.
            File.WriteAllText(Path.Combine(folder, "outside.json"), "secret");

            // A refused id gives null, while an id that stays inside the folder but has no file
            // gives an empty string. Callers can tell the two apart.
            Assert.Null(BlackBox.GetJson("../outside"));
            Assert.Null(Flight.GetJson("../outside"));
            Assert.Equal("", Flight.GetJson("missing"));
        }

        [Fact]
        public void ExportCSV_WritesHeaderLinesThenRecords()
        {
            BlackBox box = Load(TwoFlights("log"));
            string csv = Path.Combine(folder, "log.csv");
            box.ExportCSV(csv);

            string[] lines = File.ReadAllLines(csv);
            Assert.Equal("FC_ID;78563412-CDAB0000-01000000", lines[0]);
            Assert.Equal("Type;3", lines[1]);
            Assert.Equal("FlightTime;00:01:30", lines[5]);
            Assert.StartsWith("PowerOnCount;FlightCount;SequenceNumber;FlightTime;BatteryVoltage;", lines[6]);
            Assert.StartsWith("1;2;2;5000;120;", lines[11]);
            Assert.Equal(12, lines.Length);
        }

        [Fact]
        public void UtilExportCSV_WritesTheRecordsOfGetRecords()
        {
            BlackBox box = Load(TwoFlights("log"));
            string table = Path.Combine(folder, "records.csv");
            string full = Path.Combine(folder, "log.csv");
            Util.ExportCSV(box.GetRecords(), table);
            box.ExportCSV(full);

            // Util.ExportCSV writes the column line and records only, which equal box.ExportCSV's
            // output once its six header lines are skipped.
            Assert.Equal(File.ReadAllLines(full).Skip(6), File.ReadAllLines(table));
        }

        [Fact]
        public void LoadFile_SortsRecordsAndDropsGroupsWithoutSequenceOne()
        {
            // The file order is 1.1#2, 1.2#2, 1.1#1, 1.1#3, 1.2#3, so neither flight is contiguous
            // or starts at sequence 1.
            string file = NewLog()
                .Record(1, 1, 2, 2000).Record(1, 2, 2, 2000).Record(1, 1, 1, 1000).Record(1, 1, 3, 3000).Record(1, 2, 3, 3000)
                .Save(folder, "mixed");

            BlackBox sorted = Load(file);
            // After sorting, flight 1.1 runs 1, 2, 3 and is kept. Flight 1.2 has no sequence 1 and
            // is dropped. In these fixtures GPS_Height follows the sequence number.
            Assert.Equal(new[] { "mixed_1.1.00.03" }, sorted.FlightIds);
            Assert.Equal(new double[] { 1, 2, 3 }, sorted.GetFlights()[0].Path.Select(n => n.GPS_Height));

            // In file order the records of 1.1 are not contiguous: only those from sequence 1 on
            // are kept, and 1.2 never starts at 1.
            BlackBox original = Load(file, true);
            Assert.Equal(new ushort[] { 2, 2, 1, 3, 3 }, original.GetRecords().Cast<BlackBox.RecordItem>().Select(r => r.SequenceNumber));
            Assert.Equal(new double[] { 1, 3 }, original.GetFlights().Single().Path.Select(n => n.GPS_Height));
        }

        [Fact]
        public void LoadFile_UsesTheOtherEscRangeOnceAnOutputReadsBelow1000()
        {
            // The fifth argument is the ESC output. Flight 1.1 has 700 and 100 below 1000, and
            // flight 1.2 stays between 1100 and 1900.
            string file = NewLog().Record(1, 1, 1, 1000, 1500).Record(1, 1, 2, 2000, 700).Record(1, 1, 3, 3000, 100)
                .Record(1, 2, 1, 1000, 1100).Record(1, 2, 2, 2000, 1900).Save(folder, "esc");

            var flights = Load(file).GetFlights();
            // EscType is chosen per flight: only flight 1.1 switches to 1, and there 1500, 700 and
            // 100 map to 130, 50 and 0. Flight 1.2 keeps type 0, where 1100 maps to 0 and 1900 to
            // 100.
            Assert.Equal(1, flights[0].EscType);
            Assert.Equal(new[] { 130, 50, 0 }, flights[0].Path.Select(n => n.M8));
            Assert.Equal(0, flights[1].EscType);
            Assert.Equal(new[] { 0, 100 }, flights[1].Path.Select(n => n.M1));
        }

        [Fact]
        public void LoadFile_TakesHomeFromTheFirstRecordWithHomeSet()
        {
            // The first record has the home flag off and an offset of 10. The second and third
            // have it on with 20 and 30. Flight 1.2 never sets home.
            string file = NewLog().Record(1, 1, 1, 1000, 1500, false, 10).Record(1, 1, 2, 2000, 1500, true, 20)
                .Record(1, 1, 3, 3000, 1500, true, 30).Record(1, 2, 1, 1000).Save(folder, "home");

            var flights = Load(file).GetFlights();
            // The date comes from the second record, the first with home set, so it adds 20
            // seconds, not 10 or 30.
            Assert.Equal(new DateTime(1980, 1, 6).AddDays(14000).AddSeconds(20), flights[0].FlyDate);
            Assert.Equal(new[] { 121.5, 31.5, 12.0 }, flights[0].HomePosition);
            // A flight with no home record has a null HomePosition rather than an empty array.
            Assert.Null(flights[1].HomePosition);
        }

        [Fact]
        public void LoadFile_IgnoresACutOffTailAndLeavesTheBoxEmptyForAMissingFile()
        {
            // Tail appends 100 bytes that do not form a complete record, so only the two whole
            // records are read.
            BlackBox box = Load(NewLog().Record(1, 1, 1, 1000).Record(1, 1, 2, 2000).Tail(100).Save(folder, "cut"));
            Assert.Equal(2, box.GetRecords().Count);
            Assert.Equal(2, box.GetFlights().Single().Path.Count);

            BlackBox missing = Load(Path.Combine(folder, "none.bin"));
            // A missing file does not throw: id and fcid stay empty strings, and both lists are
            // empty.
            Assert.Equal("", missing.id);
            Assert.Equal("", missing.fcid);
            Assert.Empty(missing.GetRecords());
            Assert.Empty(missing.GetFlights());
        }

        [Fact]
        public void V106_LoadFileSaveFilesAndGetJson()
        {
            // The v106 layout is built with its own offset types. Power-on 2 starts a separate
            // flight 2.1 whose 700 output later sets its EscType to 1.
            string file = new LogFile(typeof(SuperXBlackBox.Lib.v106.BlackBox.LoggerInfoOffset), typeof(SuperXBlackBox.Lib.v106.BlackBox.RecordItemOffset), 3)
                .Record(1, 1, 2, 2000).Record(1, 1, 1, 1000, 1500, true).Record(2, 1, 1, 4000, 700)
                .Save(folder, "old");

            var box = new SuperXBlackBox.Lib.v106.BlackBox();
            box.LoadFile(file);
            Assert.Equal("78563412-CDAB0000-01000000", box.fcid);
            Assert.Equal(3u, box.Type);
            // The out-of-order records of flight 1.1 still form one flight, ending at time 2000
            // (00.02).
            Assert.Equal(new[] { "old_1.1.00.02", "old_2.1.00.04" }, box.FlightIds);

            box.SaveFiles();
            Assert.Contains("'Type':3", SuperXBlackBox.Lib.v106.BlackBox.GetJson("old"));
            string flight = SuperXBlackBox.Lib.v106.Flight.GetJson("old_1.1.00.02");
            // v106 flight JSON writes the home position and motor outputs in the same
            // single-quoted form as v107.
            Assert.Contains("'HomePosition':[121.5,31.5,12]", flight);
            Assert.Contains("'M1':50", flight);
            Assert.Contains("'EscType':1", SuperXBlackBox.Lib.v106.Flight.GetJson("old_2.1.00.04"));
        }

        [Fact]
        public void Example_SavesBothFlightsAndTheCsvAndPrintsThem()
        {
            string file = TwoFlights("example");
            string data = Path.Combine(folder, "example-data");
            string csv = Path.Combine(folder, "example.csv");
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is redirected to check what Main prints. The finally block restores
            // it so that a failing Main does not leave later tests writing into this StringWriter.
            Console.SetOut(output);
            try
            {
                // Main takes the log file, a data folder and a CSV path, and returns 0 on success.
                Assert.Equal(0, BlackBoxExample.Program.Main(new[] { file, data, csv }));
            }
            finally
            {
                Console.SetOut(console);
            }

            // The flight JSON files drop the "example_" prefix from their ids and sit in a
            // subfolder named after the box id.
            Assert.True(File.Exists(Path.Combine(data, "example", "1.1.00.03.json")));
            Assert.True(File.Exists(Path.Combine(data, "example", "1.2.00.05.json")));
            // The CSV written by Main uses a comma, although this test's constructor set a
            // semicolon.
            Assert.Equal("Type,3", File.ReadAllLines(csv)[1]);
            Assert.Contains("Type: 3", output.ToString());
            Assert.Contains("flight example_1.2.00.05: 2 nodes", output.ToString());
            Assert.Contains("{'ack':true,'data':{'id':'example'", output.ToString());
        }
    }
}
