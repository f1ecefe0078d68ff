/*
 * Parses a logger dump made of a 48-byte header followed by fixed 216-byte records, and groups the
 * records into flights. LoadFile reads the file and runs AnalyzeLogger, which fills the identity,
 * version and total-time properties from the header. It then runs AnalyzeFlights, which reads the
 * records through Util.GetList and sorts them. A flight starts at each record with sequence number
 * 1 under a new power-on and flight count, and its records become Flight.PathNodes with scaled
 * units and motor outputs rescaled to percentages. SaveFiles then writes each Flight and the
 * BlackBox summary as JSON under Settings.GetDir().
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security;
using System.Collections.Generic;

namespace SuperXBlackBox.Lib.v106
{
    public class BlackBox
    {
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
        /// Replaced wholesale by AnalyzeFlights with the parsed and sorted records.
        /// </summary>
        private List<RecordItem> Records;
        public string id { get; set; }
        /// <summary>
        /// Set by AnalyzeLogger to the three header ids, each as byte-reversed hex, joined with
        /// hyphens.
        /// </summary>
        public string fcid { get; set; }
        public uint Type { get; set; }
        public string HardwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public string LoggerVersion { get; set; }
        public TimeSpan FlightTime { get; set; }
        /// <summary>
        /// One entry per flight, in sorted record order, added when that flight is closed.
        /// </summary>
        public List<string> FlightIds { get; set; }
        /// <summary>
        /// Holds every flight AnalyzeFlights builds, and SaveFiles writes each of them. Unlike
        /// FlightIds, it is not cleared at the start of AnalyzeFlights, so loading a second file
        /// into the same instance keeps the earlier flights.
        /// </summary>
        private List<Flight> Flights { get; set; }
        private PropertyInfo[] properties;
        /// <summary>
        /// Header byte offsets; each name must match a LoggerInfo property so Util.GetValues can
        /// find it. Total has no property and is never read; it is the header length and the offset
        /// of the first record.
        /// </summary>
        public enum LoggerInfoOffset
        {
            ID_A = 0,
            ID_B = 4,
            ID_C = 8,
            Type = 12,
            HardwareVersion = 16,
            SoftwareVersion = 20,
            LoggerVersion = 24,
            FlightTime = 28,
            Reserved1 = 32,
            Reserved2 = 36,
            Reserved3 = 40,
            Reserved4 = 44,
            Total = 48
        }
        /// <summary>
        /// Record byte offsets keyed by RecordItem property name. How many bytes a field takes
        /// follows from its property type in Util.GetValue, so the one-byte fields from GPSFix to
        /// RCState and the error counters are declared UInt64 or Int64. Total is the record stride
        /// passed to Util.GetList.
        /// </summary>
        public enum RecordItemOffset
        {
            PowerOnCount = 0,
            FlightCount = 4,
            SequenceNumber = 6,
            FlightTime = 8,
            BatteryVoltage = 12,
            RollAngle = 16,
            PitchAngle = 18,
            YawAngle = 20,
            ModuleAttached = 22,
            CurrentLongitude = 24,
            CurrentLatitude = 28,
            CurrentHeight = 32,
            HomeLongitude = 36,
            HomeLatitude = 40,
            HomeHeight = 44,
            GPSITOW = 48,
            GPSWeek = 52,
            GPSFix = 54,
            GPSNumSV = 55,
            Aileron = 56,
            Elevator = 57,
            Throttle = 58,
            Rudder = 59,
            Mode = 60,
            ReturnToHome = 61,
            Gain = 62,
            RCState = 63,
            FixLongitude = 64,
            FixLatitude = 68,
            TargetLongitude = 72,
            TargetLatitude = 76,
            TargetHeight = 80,
            OutputM1 = 84,
            OutputM2 = 86,
            OutputM3 = 88,
            OutputM4 = 90,
            OutputM5 = 92,
            OutputM6 = 94,
            OutputM7 = 96,
            OutputM8 = 98,
            SensorState = 100,
            TemperatureX = 102,
            TemperatureY = 104,
            TemperatureZ = 106,
            CompassX = 108,
            CompassY = 110,
            CompassZ = 112,
            AccelX = 114,
            AccelY = 116,
            AccelZ = 118,
            GyroRoll = 120,
            GyroPitch = 122,
            GyroYaw = 124,
            BaroHeight = 126,
            BaroVelocity = 128,
            GPSVelocity = 130,
            HeadingAngle = 132,
            VerticalVelocity = 134,
            VerticalHeight = 136,
            BaroCorrectState = 140,
            VerticalGPSState = 144,
            AHRSVelocity = 146,
            GPSNorthPosition = 148,
            GPSEastPosition = 152,
            GPSNorthVelocity = 156,
            GPSEastVelocity = 158,
            NorthVelocity = 160,
            EastVelocity = 162,
            NorthPosition = 164,
            EastPosition = 168,
            PositionGPSState = 172,
            LevelHomeSetState = 174,
            EnterLockPositionState = 175,
            NorthVelocityHandle = 176,
            EastVelocityHandle = 178,
            SetPointHeight = 180,
            SetGPSPointLevelNorth = 184,
            SetGPSPointLevelEast = 188,
            RollControl = 192,
            PitchControl = 196,
            YawControl = 200,
            AutoLandingCmd = 202,
            BaroErrorCount = 203,
            GyroErrorCount = 204,
            AccelErrorCount = 205,
            MagErrorCount = 206,
            TemperatureErrorCount = 207,
            LongitudeErrorCount = 208,
            LatitudeErrorCount = 209,
            EastVelocityErrorCount = 210,
            NorthVelocityErrorCount = 211,
            DownVelocityErrorCount = 212,
            Reserved1 = 213,
            Reserved2 = 214,
            Reserved3 = 215,
            Total = 216
        }
        /// <summary>
        /// Header fields, each read as a 4-byte unsigned value at its LoggerInfoOffset.
        /// </summary>
        public class LoggerInfo
        {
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
        /// One record as stored. Property names must stay equal to RecordItemOffset names, since a
        /// mismatch makes Util.GetList stop at the first record and return nothing. A new property
        /// therefore needs a matching enum member and a type that Util.GetValue supports.
        /// </summary>
        public class RecordItem
        {
            public uint PowerOnCount { get; set; }
            public UInt16 FlightCount { get; set; }
            public UInt16 SequenceNumber { get; set; }
            public uint FlightTime { get; set; }
            public uint BatteryVoltage { get; set; }
            public Int16 RollAngle { get; set; }
            public Int16 PitchAngle { get; set; }
            public Int16 YawAngle { get; set; }
            public UInt16 ModuleAttached { get; set; }
            public Int32 CurrentLongitude { get; set; }
            public Int32 CurrentLatitude { get; set; }
            public float CurrentHeight { get; set; }
            public Int32 HomeLongitude { get; set; }
            public Int32 HomeLatitude { get; set; }
            public float HomeHeight { get; set; }
            public uint GPSITOW { get; set; }
            public UInt16 GPSWeek { get; set; }
            public UInt64 GPSFix { get; set; }
            public UInt64 GPSNumSV { get; set; }
            public Int64 Aileron { get; set; }
            public Int64 Elevator { get; set; }
            public Int64 Throttle { get; set; }
            public Int64 Rudder { get; set; }
            public UInt64 Mode { get; set; }
            public UInt64 ReturnToHome { get; set; }
            public Int64 Gain { get; set; }
            public UInt64 RCState { get; set; }
            public Int32 FixLongitude { get; set; }
            public Int32 FixLatitude { get; set; }
            public Int32 TargetLongitude { get; set; }
            public Int32 TargetLatitude { get; set; }
            public Int32 TargetHeight { get; set; }
            public Int16 OutputM1 { get; set; }
            public Int16 OutputM2 { get; set; }
            public Int16 OutputM3 { get; set; }
            public Int16 OutputM4 { get; set; }
            public Int16 OutputM5 { get; set; }
            public Int16 OutputM6 { get; set; }
            public Int16 OutputM7 { get; set; }
            public Int16 OutputM8 { get; set; }
            public UInt16 SensorState { get; set; }
            public Int16 TemperatureX { get; set; }
            public Int16 TemperatureY { get; set; }
            public Int16 TemperatureZ { get; set; }
            public Int16 CompassX { get; set; }
            public Int16 CompassY { get; set; }
            public Int16 CompassZ { get; set; }
            public Int16 AccelX { get; set; }
            public Int16 AccelY { get; set; }
            public Int16 AccelZ { get; set; }
            public Int16 GyroRoll { get; set; }
            public Int16 GyroPitch { get; set; }
            public Int16 GyroYaw { get; set; }
            public Int16 BaroHeight { get; set; }
            public Int16 BaroVelocity { get; set; }
            public Int16 GPSVelocity { get; set; }
            public Int16 HeadingAngle { get; set; }
            public Int16 VerticalVelocity { get; set; }
            public float VerticalHeight { get; set; }
            public float BaroCorrectState { get; set; }
            public UInt16 VerticalGPSState { get; set; }
            public Int16 AHRSVelocity { get; set; }
            public float GPSNorthPosition { get; set; }
            public float GPSEastPosition { get; set; }
            public Int16 GPSNorthVelocity { get; set; }
            public Int16 GPSEastVelocity { get; set; }
            public Int16 NorthVelocity { get; set; }
            public Int16 EastVelocity { get; set; }
            public float NorthPosition { get; set; }
            public float EastPosition { get; set; }
            public UInt16 PositionGPSState { get; set; }
            public UInt64 LevelHomeSetState { get; set; }
            public UInt64 EnterLockPositionState { get; set; }
            public Int16 NorthVelocityHandle { get; set; }
            public Int16 EastVelocityHandle { get; set; }
            public float SetPointHeight { get; set; }
            public float SetGPSPointLevelNorth { get; set; }
            public float SetGPSPointLevelEast { get; set; }
            public float RollControl { get; set; }
            public float PitchControl { get; set; }
            public Int16 YawControl { get; set; }
            public UInt64 AutoLandingCmd { get; set; }
            public UInt64 BaroErrorCount { get; set; }
            public UInt64 GyroErrorCount { get; set; }
            public UInt64 AccelErrorCount { get; set; }
            public UInt64 MagErrorCount { get; set; }
            public UInt64 TemperatureErrorCount { get; set; }
            public UInt64 LongitudeErrorCount { get; set; }
            public UInt64 LatitudeErrorCount { get; set; }
            public UInt64 EastVelocityErrorCount { get; set; }
            public UInt64 NorthVelocityErrorCount { get; set; }
            public UInt64 DownVelocityErrorCount { get; set; }
            public UInt64 Reserved1 { get; set; }
            public UInt64 Reserved2 { get; set; }
            public UInt64 Reserved3 { get; set; }

            /// <summary>
            /// Orders records by power-on count, then flight count, then sequence number, which
            /// AnalyzeFlights needs for grouping. The PowerOnCount difference is a uint cast back
            /// to int, so 3 minus 5 wraps to 0xFFFFFFFE and comes out as -2; the UInt16 fields
            /// subtract as int.
            /// </summary>
            public static int Compare(RecordItem rec1, RecordItem rec2)
            {
                int ret =(int) (rec1.PowerOnCount - rec2.PowerOnCount);
                if (ret != 0)
                {
                    return ret;
                }
                ret = rec1.FlightCount - rec2.FlightCount;
                if (ret != 0)
                {
                    return ret;
                }

                return rec1.SequenceNumber - rec2.SequenceNumber;
            }
        }


        /// <summary>
        /// A missing file returns quietly and leaves every property at its default. The id must be
        /// set before AnalyzeFlights, which embeds it in every flight id; both analyses read the
        /// same byte array independently.
        /// </summary>
        public void LoadFile(string file)
        {

            if (!Common.IO.FileExists(file))
            {
                return;
            }
            this.id = Path.GetFileNameWithoutExtension(file);
            byte[] bytes = File.ReadAllBytes(file);
            AnalyzeLogger(bytes);
            AnalyzeFlights(bytes);
        }

        private void AnalyzeLogger(byte[] bytes)
        {
            // Any failure, such as a file shorter than the header, is swallowed; GetValues throws
            // before any assignment, so the properties keep their previous values.
            try
            {
                var info = new LoggerInfo();
                Util.GetValues(info, typeof(LoggerInfoOffset), bytes);
                Type = info.Type;
                fcid = string.Format("{0}-{1}-{2}", Util.GetIDString(info.ID_A), Util.GetIDString(info.ID_B), Util.GetIDString(info.ID_C));
                // The header FlightTime counts seconds, unlike the record FlightTime, which counts
                // milliseconds.
                FlightTime = new TimeSpan(info.FlightTime * TimeSpan.TicksPerSecond);
                // Versions are stored as hundredths, so 105 becomes "1.05", using the decimal
                // separator of the current culture.
                HardwareVersion = string.Format("{0:0.00}", (float)info.HardwareVersion / 100);
                SoftwareVersion = string.Format("{0:0.00}", (float)info.SoftwareVersion / 100);
                LoggerVersion = string.Format("{0:0.00}", (float)info.LoggerVersion / 100);

            }
            catch (Exception)
            {

            }
        }

        private void AnalyzeFlights(byte[] bytes)
        {
            // Records start right after the 48-byte header and repeat every 216 bytes; GetList
            // drops a trailing partial record.
            Records = Util.GetList<RecordItem>(bytes, (int)LoggerInfoOffset.Total, (int)RecordItemOffset.Total, typeof(RecordItemOffset));
            Records.Sort(RecordItem.Compare);
            RecordItem pre = null;
            Flight flight = null;
            FlightIds = new List<string>();             
            // Counts this flight's records whose raw M1 output is below 1000; any such record
            // switches the whole flight to the low output range in ToPercentThrottle.
            int throttleCounter = 0;
            foreach (RecordItem rec in Records)
            {
                // A change of power-on or flight count begins a new group. pre only moves when a
                // flight actually starts, so a group whose first sorted record is not sequence 1
                // is skipped record by record, until a record with sequence 1 appears under a key
                // different from pre.
                if (pre == null || pre.PowerOnCount != rec.PowerOnCount ||
                    pre.FlightCount != rec.FlightCount)
                {
                    if (rec.SequenceNumber != 1)
                        continue;
                    // Closes the previous flight: its id is recorded and its motor outputs are
                    // converted with the counter gathered over its records, and only then is the
                    // counter reset.
                    if (flight != null)
                    {
                        FlightIds.Add(flight.id);                        
                        ToPercentThrottle(flight,throttleCounter);
                    }
                    flight = new Flight();
                    flight.PowerOnCount = rec.PowerOnCount;
                    flight.FlightCount = rec.FlightCount;
                    pre = rec;                    
                    // Added at creation, so Flights holds the flight even before it is closed.
                    Flights.Add(flight);
                    throttleCounter = 0;                    
                }
                // Overwritten on every record, so after the loop this is the time of the last
                // record by sequence number; AddNode then sees an equal time and keeps it.
                flight.FlightTime = new TimeSpan(rec.FlightTime * TimeSpan.TicksPerMillisecond);
                flight.id = string.Format("{0}_{1}.{2}.{3}.{4}", this.id,rec.PowerOnCount, rec.FlightCount, flight.FlightTime.ToString("mm"), flight.FlightTime.ToString("ss"));
                Flight.PathNode node = Flight.PathNode.From(rec);
                flight.AddNode(node);
                // The first record that reports the home as set gives the home position, ordered
                // longitude, latitude, height, and the flight date from its GPS time; later
                // records do not change them.
                if (flight.HomePosition == null && rec.LevelHomeSetState == 1)
                {
                    flight.HomePosition = new double[] { node.Home_Longitude, node.Home_Latitude, node.Home_Height };
                    flight.FlyDate = node.Time;
                }

                // Checked on the raw output, before ToPercentThrottle rescales it.
                if(node.M1 < 1000)
                {
                    throttleCounter++;
                }
            }


            // The last flight has no following flight to close it, so it is closed here.
            if (flight != null)
            {
                FlightIds.Add(flight.id);               
                ToPercentThrottle(flight, throttleCounter);
            }
        }

        /// <summary>
        /// EscType 1 marks a flight with some M1 below 1000 and selects the 200 to 1200 range;
        /// otherwise EscType is 0 and the range is 1100 to 1900. All eight outputs of every node
        /// are rescaled in place, so a second call on the same flight would rescale the percentages
        /// again.
        /// </summary>
        private void ToPercentThrottle(Flight flight, int counter)
        {
            flight.EscType = counter > 0 ? 1 : 0;
            foreach(Flight.PathNode node in flight.Path)
            {
                node.M1 = GetPercentThrottle(node.M1, counter <=0);
                node.M2 = GetPercentThrottle(node.M2, counter <= 0);
                node.M3 = GetPercentThrottle(node.M3, counter <= 0);
                node.M4 = GetPercentThrottle(node.M4, counter <= 0);
                node.M5 = GetPercentThrottle(node.M5, counter <= 0);
                node.M6 = GetPercentThrottle(node.M6, counter <= 0);
                node.M7 = GetPercentThrottle(node.M7, counter <= 0);
                node.M8 = GetPercentThrottle(node.M8, counter <= 0);
            }
        }
        /// <summary>
        /// Values below min are raised to min, but values above max are not capped, and integer
        /// division truncates. In the 1100 to 1900 range, 1500 gives 50, 1000 gives 0 and 2000
        /// gives 112; in the 200 to 1200 range, 700 gives 50.
        /// </summary>
        private int GetPercentThrottle(int output, bool isNormalEsc)
        {
            int min = isNormalEsc ? 1100 : 200;
            int max = isNormalEsc ? 1900 : 1200;
            if (output < min)
                output = min;
            return ((output - min) * 100) / (max - min);
        }

        /// <summary>
        /// Writes each flight first and then the summary. Exceptions while writing the summary are
        /// swallowed, and the flights' SaveJson return values are ignored.
        /// </summary>
        public void SaveFiles()
        {
            foreach(Flight f in Flights)
            {
                f.SaveJson();
            }

            {
                //save the info
                var result = new Common.AjaxResult() { ack = true, data = this };
                try
                {
                    // The summary lives at GetDir()/GetFolder(id)/id.json; GetJson below reads the
                    // same path, so both must change together.
                    File.WriteAllText(Settings.GetDir() + "/" + Settings.GetFolder(id) + "/" + id + ".json", result.ToString(), Encoding.UTF8);
                }
                catch (Exception)
                {

                }
            }
        }

        public static string GetJson(string id)
        {
            return Common.IO.FileReadAllText(Settings.GetDir() + "/" + Settings.GetFolder(id) + "/" + id + ".json");
        }
    }


    public class Flight
    {
        public Flight()
        {
            id = "";
            FlightTime = new TimeSpan(0, 0, 0);           
            Path = new List<PathNode>();           
        }
        public string id { get; set; }
        public string kml { get; set; }
        public DateTime FlyDate { get; set; }
        public TimeSpan FlightTime { get; set; }
        public uint PowerOnCount { get; set; }
        public UInt16 FlightCount { get; set; }
        public List<PathNode> Path { get; set; }
        /// <summary>
        /// Set by ToPercentThrottle: 1 for the 200 to 1200 output range, 0 for 1100 to 1900.
        /// </summary>
        public int EscType { get; set; }
        /// <summary>
        /// Null until AnalyzeFlights sees a record with LevelHomeSetState 1; FlyDate stays at its
        /// default in that case too.
        /// </summary>
        public double[] HomePosition { get; set; }

        /// <summary>
        /// Keeps FlightTime at the largest node time seen, so nodes may arrive in any order.
        /// </summary>
        public void AddNode(PathNode node)
        {
            Path.Add(node);
            if(node.TimeSpan > FlightTime)
            {
                FlightTime = node.TimeSpan;
            }
        }

        /// <summary>
        /// Wraps the flight in an AjaxResult, writes it to GetDir()/GetFolder(id).json and returns
        /// the JSON text, or null on any exception. The directory is found by removing the file
        /// name text from the path and is passed to Common.IO.DirectoryExists with true before the
        /// write.
        /// </summary>
        public string SaveJson()
        {
            var result = new Common.AjaxResult() { ack = true, data = this };
            try
            {
                string json = result.ToString();
                string path = Settings.GetDir() + "/" + Settings.GetFolder(id) + ".json";
                Common.IO.DirectoryExists(path.Replace(System.IO.Path.GetFileName(path), ""), true);
                File.WriteAllText(path, json, Encoding.UTF8);
                return json;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the same path SaveJson writes, so the two must agree.
        /// </summary>
        public static string GetJson(string id)
        {
            return Common.IO.FileReadAllText(Settings.GetDir() + "/" + Settings.GetFolder(id) + ".json");
        }

        /// <summary>
        /// A record converted to display units, built here only by From. M1 to M8 hold raw outputs
        /// until BlackBox.ToPercentThrottle replaces them with percentages.
        /// </summary>
        public class PathNode
        {
            public DateTime Time { get; set; }
            public TimeSpan TimeSpan { get; set; }
            public float Voltage { get; set; }
            public int GPS_Fix { get; set; }
            public int GPS_NumSV { get; set; }
            public double GPS_Latitude { get; set; }
            public double GPS_Longitude { get; set; }
            public double GPS_Height { get; set; }
            public float Velocity { get; set; }
            public float EastVelocity { get; set; }
            public float NorthVelocity { get; set; }
            public float VerticalVelocity { get; set; }
            public double Home_Latitude { get; set; }
            public double Home_Longitude { get; set; }
            public double Home_Height { get; set; }
            public float ATT_Pitch { get; set; }
            public float ATT_Roll { get; set; }
            public float ATT_Yaw { get; set; }
            public float ATT_GyroPitch { get; set; }
            public float ATT_GyroRoll { get; set; }
            public float ATT_GyroYaw { get; set; }
            public float HeadingAngle { get; set; }


            public int RC_T { get; set; }
            public int RC_E { get; set; }
            public int RC_A { get; set; }
            public int RC_R { get; set; }


            public int RC_M { get; set; }
            public int RC_G { get; set; }
            public int RC_S { get; set; }


            public int M1 { get; set; }
            public int M2 { get; set; }
            public int M3 { get; set; }
            public int M4 { get; set; }
            public int M5 { get; set; }
            public int M6 { get; set; }
            public int M7 { get; set; }
            public int M8 { get; set; }
            public float Accel { get; set; }
            public float CompassAngle { get; set; }

            public static PathNode From(BlackBox.RecordItem rec)
            {
                PathNode node = new PathNode();
                node.Time = Util.GPSTime(rec.GPSITOW, rec.GPSWeek);
                node.TimeSpan = new TimeSpan(rec.FlightTime * TimeSpan.TicksPerMillisecond);
                // Battery voltage is stored in tenths, so 126 becomes 12.6.
                node.Voltage = rec.BatteryVoltage / 10f;
                node.GPS_Fix = (int)rec.GPSFix;
                node.GPS_NumSV = (int)rec.GPSNumSV;
                // Heights have their sign flipped, and latitude and longitude are integers scaled
                // by 10^7, so 225000000 becomes 22.5.
                node.GPS_Height = -rec.CurrentHeight;
                node.GPS_Latitude = (double)rec.CurrentLatitude / 10000000;
                node.GPS_Longitude = (double)rec.CurrentLongitude / 10000000;
                // Velocities are stored in hundredths. East 300 and north 400 give 3 and 4, so
                // Velocity is 5 times 3.6, that is 18. Vertical velocity has its sign flipped.
                node.EastVelocity = (float)rec.EastVelocity / 100;
                node.NorthVelocity = (float)rec.NorthVelocity / 100;
                node.VerticalVelocity = -(float)rec.VerticalVelocity / 100;
                node.Velocity = (float)(Math.Sqrt(node.EastVelocity * node.EastVelocity + node.NorthVelocity * node.NorthVelocity) * 3.6);//km/h
                node.Home_Height = -rec.HomeHeight;
                node.Home_Latitude = (double) rec.HomeLatitude / 10000000;
                node.Home_Longitude = (double) rec.HomeLongitude / 10000000;
                // Attitude, heading and gyro values are stored in tenths, so 125 becomes 12.5.
                node.ATT_Pitch = (float)rec.PitchAngle / 10;
                node.ATT_Roll = (float)rec.RollAngle / 10;
                node.ATT_Yaw = (float)rec.YawAngle / 10;                
                node.HeadingAngle = (float)rec.HeadingAngle / 10;

                node.ATT_GyroPitch = (float)rec.GyroPitch / 10;
                node.ATT_GyroRoll = (float)rec.GyroRoll / 10;
                node.ATT_GyroYaw = (float)rec.GyroYaw / 10;

                // Stick and switch values are copied as read, one byte each; Aileron, Elevator,
                // Throttle, Rudder and Gain keep their sign.
                node.RC_E = (int) rec.Elevator;
                node.RC_A = (int)rec.Aileron;
                node.RC_R = (int)rec.Rudder;
                node.RC_T = (int)rec.Throttle;
                node.RC_S = (int)rec.ReturnToHome;
                node.RC_G = (int)rec.Gain;
                node.RC_M = (int)rec.Mode;               

                node.M1 = rec.OutputM1;
                node.M2 = rec.OutputM2;
                node.M3 = rec.OutputM3;
                node.M4 = rec.OutputM4;
                node.M5 = rec.OutputM5;
                node.M6 = rec.OutputM6;
                node.M7 = rec.OutputM7;
                node.M8 = rec.OutputM8;
                // Acceleration is the vector length divided by 1000, minus 1, so a reading of (0,
                // 0, 1000) gives 0.
                node.Accel = (float)Math.Sqrt((float)rec.AccelX * (float)rec.AccelX + (float)rec.AccelY * (float)rec.AccelY + (float)rec.AccelZ * (float)rec.AccelZ) / 1000 - 1;
                // The compass value is the field vector length divided by 1000 with no offset, so
                // (600, 800, 0) gives 1.
                node.CompassAngle = (float)Math.Sqrt(rec.CompassX * rec.CompassX + rec.CompassY * rec.CompassY + rec.CompassZ * rec.CompassZ) / 1000;


                return node;
            }
        }
    }
}
