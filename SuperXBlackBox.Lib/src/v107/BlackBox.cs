/*
 * Reads a version 107 flight-controller log file into memory, splits its fixed-size records into
 * separate flights, and writes the result out as JSON or CSV. LoadFile reads all bytes.
 * AnalyzeLogger then decodes the 48-byte header into the identity and version properties.
 * AnalyzeFlights decodes the 216-byte records that follow, optionally sorts them, groups them into
 * Flight objects made of PathNodes and rescales motor outputs to percentages. SaveFiles, ExportCSV
 * and GetRecords work on what LoadFile produced, while the static GetJson and IsInDirectory read
 * saved JSON back from under Settings.DataDirectory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data;
using System.Web;
using System.IO;
using System.Runtime;

using Common;

using SuperXBlackBox.Lib;

namespace SuperXBlackBox.Lib.v107
{
    public class BlackBox : IBlackBox
    {
        /// <summary>
        /// Decoded records, in file order or sorted by RecordItem.Compare depending on LoadFile's
        /// flag; ExportCSV and GetRecords read this list as it stands.
        /// </summary>
        private List<RecordItem> Records;
        private PropertyInfo[] properties;

        public string id { get; set; }

        public string fcid { get; set; }
        public uint Type { get; set; }
        public string HardwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public string LoggerVersion { get; set; }
        public TimeSpan FlightTime { get; set; }
        /// <summary>
        /// Id of each flight found by AnalyzeFlights, in the order the flights were closed; it is
        /// rebuilt on each analysis and serialised with this object by SaveFiles.
        /// </summary>
        public List<string> FlightIds { get; set; }

        /// <summary>
        /// Flights built by AnalyzeFlights, each of which saves its own JSON file. AnalyzeFlights
        /// does not clear this list, so a second LoadFile on the same instance appends to it.
        /// </summary>
        private List<Flight> Flights { get; set; }

        /// <summary>
        /// Starts with empty ids and lists so that SaveFiles, ExportCSV and GetRecords never meet
        /// null lists on an instance that has not loaded a file.
        /// </summary>
        public BlackBox()
        {
            id = "";
            fcid = "";
            Records = new List<RecordItem>();
            Flights = new List<Flight>();
            FlightIds = new List<string>();
            properties = typeof(RecordItem).GetProperties();
        }

        /// <summary>
        /// A missing file returns early and leaves the instance unchanged. outputOriginal is
        /// inverted into the sort flag, so passing true keeps records in stored order.
        /// </summary>
        public void LoadFile(string file, bool outputOriginal)
        {
            if (!IO.FileExists(file))
            {
                return;
            }
            // The file name without its extension becomes id, which names the saved JSON folder
            // and prefixes every flight id.
            id = Path.GetFileNameWithoutExtension(file);
            byte[] allbytes = File.ReadAllBytes(file);

            // The header is decoded first for fcid, Type and the versions; AnalyzeFlights does not
            // depend on those values, only on id set above.
            AnalyzeLogger(allbytes);
            AnalyzeFlights(allbytes, !outputOriginal);
        }

        /// <summary>
        /// 解析日志信息
        /// </summary>
        /// <param name="bytes"></param>
        private void AnalyzeLogger(byte[] bytes)
        {
            // Any exception while decoding the header is swallowed, and the properties keep their
            // previous values.
            try
            {
                LoggerInfo info = new LoggerInfo();

                Util.GetValues(info, typeof(LoggerInfoOffset), bytes);

                Type = info.Type;
                // The three ID words are each turned into text by Util.GetIDString and joined with
                // hyphens.
                fcid = String.Format("{0}-{1}-{2}", Util.GetIDString(info.ID_A), Util.GetIDString(info.ID_B), Util.GetIDString(info.ID_C));
                // The header FlightTime is taken as seconds. Example: 90 becomes 1 min 30 s.
                FlightTime = new TimeSpan(info.FlightTime * TimeSpan.TicksPerSecond);
                // Versions are stored as hundredths: a header value of 107 becomes "1.07".
                HardwareVersion = String.Format("{0:0.00}", info.HardwareVersion / 100.0f);
                SoftwareVersion = String.Format("{0:0.00}", info.SoftwareVersion / 100.0f);
                LoggerVersion = String.Format("{0:0.00}", info.LoggerVersion / 100.0f);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 解析所有飞行并 分组
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="sort">按send发出顺序进行排序 因为记录不是发出顺序的</param>
        private void AnalyzeFlights(byte[] bytes, bool sort)
        {
            // The header is skipped: records start at byte 48 (LoggerInfoOffset.Total) and each
            // one is 216 bytes (RecordItemOffset.Total).
            Records = Util.GetList<RecordItem>(bytes, (int)LoggerInfoOffset.Total, (int)RecordItemOffset.Total, typeof(RecordItemOffset));

            // Sorting by power-on count, flight count and sequence number puts each flight's
            // records together, with sequence 1 first; without it, grouping follows file order.
            if (sort)
            {
                Records.Sort(RecordItem.Compare);
            }

            // last holds the first record of the flight being built, not the previous record; it
            // changes only when a new flight starts.
            RecordItem last = null;
            Flight flight = null;
            FlightIds = new List<string>();
            int escCounter = 0;

            foreach (RecordItem rec in Records)
            {
                // A record opens a new flight when its power-on count or flight count differs from
                // that first record.
                if(last == null || last.PowerOnCount != rec.PowerOnCount || last.FlightCount != rec.FlightCount)
                {
                    //必须是包序号是1开始 否则不存
                    if(rec.SequenceNumber != 1)
                    {
                        // Such a record is dropped, and so is every later record with the same
                        // counts until one with sequence 1 appears, because last still points at
                        // the earlier flight.
                        continue;
                    }
                    //记录上次次的文件数据
                    if(flight != null)
                    {
                        // Closes the previous flight: its id is now final, and its motor outputs
                        // are rescaled using the low-output count gathered while it was built.
                        FlightIds.Add(flight.id);
                        ToPercentThrottle(flight, escCounter);
                    }
                    flight = new Flight();
                    flight.PowerOnCount = rec.PowerOnCount;
                    flight.FlightCount = rec.FlightCount;
                    last = rec;
                    Flights.Add(flight);

                    // The low-output counter restarts for the new flight.
                    escCounter = 0;
                }

                flight.FlightTime = new TimeSpan(rec.FlightTime * TimeSpan.TicksPerMillisecond);
                flight.id = String.Format("{0}_{1}.{2}.{3}.{4}", id, rec.PowerOnCount, rec.FlightCount, flight.FlightTime.ToString("mm"), flight.FlightTime.ToString("ss"));
                Flight.PathNode node = Flight.PathNode.From(rec);
                flight.AddNode(node);

                // The home position is taken once, from the first record whose LevelHomeSetState
                // is 1, and stored as longitude, latitude, height; FlyDate is that record's GPS
                // time. A flight with no such record keeps a null HomePosition.
                if (flight.HomePosition == null && (rec.LevelHomeSetState == 1))
                {
                    flight.HomePosition = new double[] { node.Home_Longitude, node.Home_Latitude, node.Home_Height};
                    flight.FlyDate = node.Time;
                }

                // Any raw M1 output below 1000 makes ToPercentThrottle use the lower output range
                // for the whole flight.
                if(node.M1 < 1000)
                {
                    escCounter++;
                }
            }
            //记录最后一次的路径节点
            if (flight != null)
            {
                // A flight is only closed when the next one starts, so the last one is closed
                // here; if no record was accepted, flight is still null.
                FlightIds.Add(flight.id);
                ToPercentThrottle(flight, escCounter);
            }
        }

        /// <summary>
        /// Applies one range to every motor output of every node. One or more low M1 readings
        /// select 200 to 1200 and EscType 1; none selects 1100 to 1900 and EscType 0. It overwrites
        /// raw outputs, so it must run only once per flight.
        /// </summary>
        private void ToPercentThrottle(Flight flight, int counter)
        {
            flight.EscType = counter > 0 ? 1 : 0;
            foreach (Flight.PathNode node in flight.Path)
            {
                node.M1 = GetPercentThrottle(node.M1, !(counter > 0));
                node.M2 = GetPercentThrottle(node.M2, !(counter > 0));
                node.M3 = GetPercentThrottle(node.M3, !(counter > 0));
                node.M4 = GetPercentThrottle(node.M4, !(counter > 0));
                node.M5 = GetPercentThrottle(node.M5, !(counter > 0));
                node.M6 = GetPercentThrottle(node.M6, !(counter > 0));
                node.M7 = GetPercentThrottle(node.M7, !(counter > 0));
                node.M8 = GetPercentThrottle(node.M8, !(counter > 0));
            }
        }

        /// <summary>
        /// Maps an output onto 0 to 100 by linear scaling with integer division, and values below
        /// min give 0. With the normal range 1500 gives (1500-1100)*100/800 = 50; with the other
        /// range 700 gives 500*100/1000 = 50. Values above max are not capped, so 2000 gives 112.
        /// </summary>
        private int GetPercentThrottle(int output, bool isNormalEsc)
        {
            int min = isNormalEsc ? 1100 : 200;
            int max = isNormalEsc ? 1900 : 1200;

            if (output < min)
            {
                output = min;
            }

            return (output-min) * 100 / (max - min);
        }


        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<Flight> GetFlights()
        {
            return Flights;
        }

        /// <summary>
        /// 保存json文件
        /// </summary>
        public void SaveFiles()
        {
            // Flight files are written first, and Flight.SaveJson passes the folder that the
            // summary file below shares to IO.DirectoryExists.
            foreach (Flight f in Flights)
            {
                f.SaveJson();
            }


            // The whole BlackBox is serialised, including its public FlightIds and header fields.
            // Records and Flights are private.
            AjaxResult ajaxResult = new AjaxResult() { ack = true, data = this };

            try
            {
                // The path is the data directory, then id with underscores turned into slashes,
                // then id.json. For id 3100_269_12_29 that gives
                // 3100/269/12/29/3100_269_12_29.json, the same folder this log's flights use.
                // Write errors are swallowed.
                File.WriteAllText(Settings.GetDir() + "/" + Settings.GetFolder(id) + "/" + id + ".json", ajaxResult.ToString(), Encoding.UTF8);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 导出CSV原始数据
        /// </summary>
        /// <param name="file"></param>
        public void ExportCSV(string file)
        {
            // Writes six header lines of name, separator and value, then the records through
            // Util.AppendCSV in the current order of Records.
            StringBuilder plainText = new StringBuilder();
            plainText.AppendFormat("{0}{1}{2}\r\n", "FC_ID", Settings.CSVSeparator, fcid);
            plainText.AppendFormat("{0}{1}{2}\r\n", "Type", Settings.CSVSeparator, Type);
            plainText.AppendFormat("{0}{1}{2}\r\n", "Hardware", Settings.CSVSeparator, HardwareVersion);
            plainText.AppendFormat("{0}{1}{2}\r\n", "Firmware", Settings.CSVSeparator, SoftwareVersion);
            plainText.AppendFormat("{0}{1}{2}\r\n", "Logger", Settings.CSVSeparator, LoggerVersion);
            plainText.AppendFormat("{0}{1}{2}\r\n", "FlightTime", Settings.CSVSeparator, FlightTime);

            Util.AppendCSV(plainText, typeof(RecordItem), Records);

            File.WriteAllText(file, plainText.ToString());
        }

        /// <summary>
        /// Copies the references into a new list typed as object to fit the interface; callers cast
        /// the items back to RecordItem.
        /// </summary>
        public List<Object> GetRecords()
        {
            List<Object> list = new List<object>();

            foreach (RecordItem r in Records)
            {
                list.Add(r);
            }

            return list;
        }

        /// <summary>
        /// Reads the summary JSON that SaveFiles wrote for a log id. It returns null before any
        /// read when the resolved path falls outside the data directory, for example for an id
        /// containing "..".
        /// </summary>
        public static string GetJson(string id)
        {
            //日志信息保存在json中
            string dir = Settings.GetDir();
            string file = dir + "/" + Settings.GetFolder(id) + "/" + id + ".json";
            if (!IsInDirectory(dir, file))
            {
                return null;
            }
            return IO.FileReadAllText(file);
        }

        internal static bool IsInDirectory(string dir, string file)
        {
            // Both paths are made absolute, and the root keeps a trailing separator so that a
            // sibling folder such as "data2" does not match "data"; the comparison ignores case.
            string root = Path.GetFullPath(dir + "/");
            string full = Path.GetFullPath(file);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 日志信息
        /// </summary>
        public class LoggerInfo
        {
            /// <summary>
            /// Twelve 32-bit header fields, filled by Util.GetValues from the offsets in
            /// LoggerInfoOffset.
            /// </summary>
            public uint ID_A { get; set; }
            public uint ID_B { get; set; }
            public uint ID_C { get; set; }
            public uint Type { get; set; }
            public uint HardwareVersion { get; set; }
            public uint SoftwareVersion { get; set; }
            public uint LoggerVersion { get; set; }
            public uint FlightTime { get; set; }
            public uint Reserved1 { get; set; }
            public uint Reserved2 { get; set; }
            public uint Reserved3 { get; set; }
            public uint Reserved4 { get; set; }
        }

        /// <summary>
        /// Byte offset of each header field, four bytes apart. Total, 48, is the header size and
        /// the offset of the first record.
        /// </summary>
        public enum LoggerInfoOffset
        {
            ID_A = 0x00,
            ID_B = 0x04,
            ID_C = 0x08,
            Type = 0x0C,
            HardwareVersion = 0x10,
            SoftwareVersion = 0x14,
            LoggerVersion = 0x18,
            FlightTime = 0x1C,
            Reserved1 = 0x20,
            Reserved2 = 0x24,
            Reserved3 = 0x28,
            Reserved4 = 0x2C,
            Total = 0x30,
        }


        /// <summary>
        /// Byte offset of each field within one record. Total, 216, is one record's size and the
        /// stride used to read records; one-byte fields such as GPSFix and GPSNumSV sit next to
        /// each other.
        /// </summary>
        public enum RecordItemOffset
        {
            PowerOnCount = 0x00,
            FlightCount = 0x04,
            SequenceNumber = 0x06,
            FlightTime = 0x08,
            BatteryVoltage = 0x0C,
            RollAngle = 0x10,
            PitchAngle = 0x12,
            YawAngle = 0x14,
            ModuleAttached = 0x16,
            CurrentLongitude = 0x18,
            CurrentLatitude = 0x1C,
            CurrentHeight = 0x20,
            HomeLongitude = 0x24,
            HomeLatitude = 0x28,
            HomeAltitude = 0x2C,
            GPSITOW = 0x30,
            GPSWeek = 0x34,
            GPSFix = 0x36,
            GPSNumSV = 0x37,
            Aileron = 0x38,
            Elevator = 0x39,
            Throttle = 0x3A,
            Rudder = 0x3B,
            Mode = 0x3C,
            ReturnToHome = 0x3D,
            Gain = 0x3E,
            RCState = 0x3F,
            FixLongitude = 0x40,
            FixLatitude = 0x44,
            TargetLongitude = 0x48,
            TargetLatitude = 0x4C,
            TargetHeight = 0x50,
            OutputM1 = 0x54,
            OutputM2 = 0x56,
            OutputM3 = 0x58,
            OutputM4 = 0x5A,

            OutputM5 = 0x5C,
            OutputM6 = 0x5E,
            OutputM7 = 0x60,
            OutputM8 = 0x62,

            SensorState = 0x64,
            TemperatureX = 0x66,
            TemperatureY = 0x68,
            TemperatureZ = 0x6A,
            CompassX = 0x6C,
            CompassY = 0x6E,
            CompassZ = 0x70,
            AccelX = 0x72,
            AccelY = 0x74,
            AccelZ = 0x76,
            GyroRoll = 0x78,
            GyroPitch = 0x7A,
            GyroYaw = 0x7C,
            BaroHeight = 0x7E,
            BaroVelocity = 0x80,
            GPSVelocity = 0x82,
            HeadingAngle = 0x84,
            VerticalVelocity = 0x86,
            VerticalHeight = 0x88,
            BaroCorrectState = 0x8C,
            VerticalGPSState = 0x90,
            AHRSVelocity = 0x92,
            GPSNorthPosition = 0x94,
            GPSEastPosition = 0x98,
            GPSNorthVelocity = 0x9C,
            GPSEastVelocity = 0x9E,
            NorthVelocity = 0xA0,
            EastVelocity = 0xA2,
            NorthPosition = 0xA4,
            EastPosition = 0xA8,
            PositionGPSState = 0xAC,
            LevelHomeSetState = 0xAE,
            EnterLockPositionState = 0xAF,
            NorthVelocityHandle = 0xB0,
            EastVelocityHandle = 0xB2,
            SetPointHeight = 0xB4,
            SetGPSPointLevelNorth = 0xB8,
            SetGPSPointLevelEast = 0xBC,
            RollControl = 0xC0,
            PitchControl = 0xC4,
            YawControl = 0xC8,
            AutoLandingCmd = 0xCA,
            BaroErrorCount = 0xCB,
            GyroErrorCount = 0xCC,
            AccelErrorCount = 0xCD,
            MagErrorCount = 0xCE,
            TemperatureErrorCount = 0xCF,
            LongitudeErrorCount = 0xD0,
            LatitudeErrorCount = 0xD1,
            EastVelocityErrorCount = 0xD2,
            NorthVelocityErrorCount = 0xD3,
            DownVelocityErrorCount = 0xD4,
            MagQuality = 0xD5,
            PositionAccuracy = 0xD6,
            VelocityAccuracy = 0xD7,
            Total = 0xD8
        }

        /// <summary>
        /// One decoded record: PathNode.From turns it into scaled values, while ExportCSV writes it
        /// raw.
        /// </summary>
        public class RecordItem
        {
            public uint PowerOnCount { get; set; }
            public ushort FlightCount { get; set; }
            public ushort SequenceNumber { get; set; }
            public uint FlightTime { get; set; }
            public uint BatteryVoltage { get; set; }
            public short RollAngle { get; set; }
            public short PitchAngle { get; set; }
            public short YawAngle { get; set; }
            public ushort ModuleAttached { get; set; }
            public int CurrentLongitude { get; set; }
            public int CurrentLatitude { get; set; }
            public float CurrentHeight { get; set; }
            public int HomeLongitude { get; set; }
            public int HomeLatitude { get; set; }
            public float HomeAltitude { get; set; }
            public uint GPSITOW { get; set; }
            public ushort GPSWeek { get; set; }
            public ulong GPSFix { get; set; }
            public ulong GPSNumSV { get; set; }
            public long Aileron { get; set; }
            public long Elevator { get; set; }
            public long Throttle { get; set; }
            public long Rudder { get; set; }
            public ulong Mode { get; set; }
            public ulong ReturnToHome { get; set; }
            public long Gain { get; set; }
            public ulong RCState { get; set; }
            public int FixLongitude { get; set; }
            public int FixLatitude { get; set; }
            public int TargetLongitude { get; set; }
            public int TargetLatitude { get; set; }
            public int TargetHeight { get; set; }
            public short OutputM1 { get; set; }
            public short OutputM2 { get; set; }
            public short OutputM3 { get; set; }
            public short OutputM4 { get; set; }
            public short OutputM5 { get; set; }
            public short OutputM6 { get; set; }
            public short OutputM7 { get; set; }
            public short OutputM8 { get; set; }
            public ushort SensorState { get; set; }
            public short TemperatureX { get; set; }
            public short TemperatureY { get; set; }
            public short TemperatureZ { get; set; }
            public short CompassX { get; set; }
            public short CompassY { get; set; }
            public short CompassZ { get; set; }
            public short AccelX { get; set; }
            public short AccelY { get; set; }
            public short AccelZ { get; set; }
            public short GyroRoll { get; set; }
            public short GyroPitch { get; set; }
            public short GyroYaw { get; set; }
            public short BaroHeight { get; set; }
            public short BaroVelocity { get; set; }
            public short GPSVelocity { get; set; }
            public short HeadingAngle { get; set; }
            public short VerticalVelocity { get; set; }
            public float VerticalHeight { get; set; }
            public float BaroCorrectState { get; set; }
            public ushort VerticalGPSState { get; set; }
            public short AHRSVelocity { get; set; }
            public float GPSNorthPosition { get; set; }
            public float GPSEastPosition { get; set; }
            public short GPSNorthVelocity { get; set; }
            public short GPSEastVelocity { get; set; }
            public short NorthVelocity { get; set; }
            public short EastVelocity { get; set; }
            public float NorthPosition { get; set; }
            public float EastPosition { get; set; }
            public ushort PositionGPSState { get; set; }
            public ulong LevelHomeSetState { get; set; }
            public ulong EnterLockPositionState { get; set; }
            public short NorthVelocityHandle { get; set; }
            public short EastVelocityHandle { get; set; }
            public float SetPointHeight { get; set; }
            public float SetGPSPointLevelNorth { get; set; }
            public float SetGPSPointLevelEast { get; set; }
            public float RollControl { get; set; }
            public float PitchControl { get; set; }
            public short YawControl { get; set; }
            public ulong AutoLandingCmd { get; set; }
            public ulong BaroErrorCount { get; set; }
            public ulong GyroErrorCount { get; set; }
            public ulong AccelErrorCount { get; set; }
            public ulong MagErrorCount { get; set; }
            public ulong TemperatureErrorCount { get; set; }
            public ulong LongitudeErrorCount { get; set; }
            public ulong LatitudeErrorCount { get; set; }
            public ulong EastVelocityErrorCount { get; set; }
            public ulong NorthVelocityErrorCount { get; set; }
            public ulong DownVelocityErrorCount { get; set; }
            public ulong MagQuality { get; set; }
            public ulong PositionAccuracy { get; set; }
            public ulong VelocityAccuracy { get; set; }

            /// <summary>
            /// Orders by power-on count, then flight count, then sequence number, and returns the
            /// first non-zero difference. For example, (3,2,5) against (3,2,1) gives 4, so sequence
            /// 1 sorts first.
            /// </summary>
            public static int Compare(RecordItem rec1, RecordItem rec2)
            {
                int tmp = (int)(rec1.PowerOnCount - rec2.PowerOnCount);
                if(tmp !=0)
                {
                    return tmp;
                }

                tmp = rec1.FlightCount - rec2.FlightCount;
                if (tmp != 0)
                {
                    return tmp;
                }

                return rec1.SequenceNumber - rec2.SequenceNumber;
            }
        }
    }
}
