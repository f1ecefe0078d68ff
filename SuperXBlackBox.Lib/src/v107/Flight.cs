/*
 * Holds one flight of a version 107 log: its counters, home position, ESC type and the path nodes
 * that BlackBox.AnalyzeFlights builds through PathNode.From and AddNode. SaveJson writes the
 * flight as JSON under Settings.DataDirectory at a path derived from its id, and the static
 * GetJson reads the same path back. PathNode turns the raw integers of a record into scaled values
 * and combined magnitudes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.IO;

using Common;

using SuperXBlackBox.Lib;

namespace SuperXBlackBox.Lib.v107
{
    /// <summary>
    /// 飞行路径
    /// </summary>
    public class Flight
    {
        /// <summary>
        /// BlackBox sets this to logid_powerOn.flight.mm.ss, and its underscores decide the save
        /// folder.
        /// </summary>
        public string id { get; set; }
        public DateTime FlyDate { get; set; }
        public TimeSpan FlightTime { get; set; }
        public uint PowerOnCount { get; set; }
        public ushort FlightCount { get; set; }
        public List<PathNode> Path { get; set; }
        public int EscType { get; set; } //0是普通电调 1是固定翼电调
        /// <summary>
        /// Longitude, latitude and home height from the first home-set record; null until then.
        /// </summary>
        public double[] HomePosition { get; set; }

        /// <summary>
        /// FlightTime starts at zero to give AddNode a base for its comparison.
        /// </summary>
        public Flight()
        {
            id = "";
            FlightTime = new TimeSpan(0, 0, 0);
            Path = new List<PathNode>();
        }

        /// <summary>
        /// Keeps FlightTime at the largest node time seen; nodes are appended in the order they are
        /// added and are not sorted.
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
        /// 保存路径信息为json文件
        /// </summary>
        public string SaveJson()
        {
            // The whole object is sent as data, and AjaxResult.ToString produces the JSON text.
            AjaxResult ajaxResult = new AjaxResult() { ack = true, Mode = AjaxResult.ReturnType.Object, data = this };


            try
            {
                string content = ajaxResult.ToString();
                string file = Settings.GetDir() + "/" + Settings.GetFolder(id) + ".json";

                // Removing the file name leaves the containing folder, which is passed to
                // IO.DirectoryExists before the write.
                IO.DirectoryExists(file.Replace(System.IO.Path.GetFileName(file), ""), true);

                File.WriteAllText(file, content, Encoding.UTF8);
                // Returns the JSON that was written, or null if serialising or writing throws.
                return content;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the same path as SaveJson; ids that resolve outside the data directory give null
        /// through BlackBox.IsInDirectory.
        /// </summary>
        public static string GetJson(string id)
        {
            string dir = Settings.GetDir();
            string file = dir + "/" + Settings.GetFolder(id) + ".json";
            if (!BlackBox.IsInDirectory(dir, file))
            {
                return null;
            }
            return IO.FileReadAllText(file);
        }

        public override string ToString()
        {
            // Gives power-on count, flight count and full duration, for example "3.2.00:02:05".
            return String.Format("{0}.{1}.{2}", PowerOnCount, FlightCount, FlightTime);
        }

        public class PathNode{
            public float Seconds{
                get{
                    // Ticks are divided as a float, so the fraction stays: 1.9 s gives 1.9.
                    return TimeSpan.Ticks / 10000000f;
                }
            }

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

            public int MagQuality { get; set; }

            public float PositionAccuracy { get; set; }

            public float VelocityAccuracy { get; set; }

            /// <summary>
            /// 把BlackBox记录条转化成路径信息
            /// </summary>
            /// <param name="rec"></param>
            /// <returns></returns>
            public static PathNode From(BlackBox.RecordItem rec)
            {
                PathNode node = new PathNode();
                // Date and time from the GPS time of week and week number, through Util.GPSTime.
                node.Time = Util.GPSTime(rec.GPSITOW, rec.GPSWeek);
                // The record's flight time is in milliseconds.
                node.TimeSpan = new TimeSpan(rec.FlightTime * TimeSpan.TicksPerMillisecond);
                // Voltage is stored in tenths: raw 126 gives 12.6.
                node.Voltage = rec.BatteryVoltage / 10.0f;
                node.GPS_Fix = (int)rec.GPSFix;
                node.GPS_NumSV = (int)rec.GPSNumSV;
                // Height is stored with the opposite sign, so it is negated; vertical velocity
                // below is flipped the same way.
                node.GPS_Height = -rec.CurrentHeight;
                // Coordinates are integers scaled by 10^7: 314159265 gives 31.4159265.
                node.GPS_Latitude = rec.CurrentLatitude / 10000000.0;
                node.GPS_Longitude = rec.CurrentLongitude / 10000000.0;
                node.EastVelocity = rec.EastVelocity / 100.0f;
                node.NorthVelocity = rec.NorthVelocity / 100.0f;
                node.VerticalVelocity = -rec.VerticalVelocity / 100.0f;
                // Horizontal speed is the magnitude of the east and north components times 3.6:
                // components 3 and 4 give 5, then 18.
                node.Velocity = (float)(Math.Sqrt(node.EastVelocity * node.EastVelocity + node.NorthVelocity * node.NorthVelocity) * 3.6);
                // Home altitude is divided by 1000 and, unlike GPS_Height, not negated.
                node.Home_Height = rec.HomeAltitude/1000.0;
                node.Home_Latitude = rec.HomeLatitude / 10000000.0;
                node.Home_Longitude = rec.HomeLongitude / 10000000.0;
                // Angles and gyro rates are stored in tenths: 455 gives 45.5.
                node.ATT_Pitch = rec.PitchAngle / 10.0f;
                node.ATT_Roll = rec.RollAngle / 10.0f;
                node.ATT_Yaw = rec.YawAngle / 10.0f;
                node.HeadingAngle = rec.HeadingAngle / 10.0f;
                node.ATT_GyroPitch = rec.GyroPitch / 10.0f;
                node.ATT_GyroRoll = rec.GyroRoll / 10.0f;
                node.ATT_GyroYaw = rec.GyroYaw / 10.0f;
                node.RC_E = (int)rec.Elevator;
                node.RC_A = (int)rec.Aileron;
                node.RC_R = (int)rec.Rudder;
                node.RC_T = (int)rec.Throttle;
                node.RC_S = (int)rec.ReturnToHome;
                node.RC_G = (int)rec.Gain;
                node.RC_M = (int)rec.Mode;
                // Raw outputs; BlackBox.ToPercentThrottle later rewrites them as percentages once
                // the whole flight is known.
                node.M1 = rec.OutputM1;
                node.M2 = rec.OutputM2;
                node.M3 = rec.OutputM3;
                node.M4 = rec.OutputM4;
                node.M5 = rec.OutputM5;
                node.M6 = rec.OutputM6;
                node.M7 = rec.OutputM7;
                node.M8 = rec.OutputM8;
                // Magnitude of the acceleration vector divided by 1000, minus 1: readings
                // (0,0,1000) give 0.
                node.Accel = (float)Math.Sqrt(rec.AccelX * rec.AccelX + rec.AccelY * rec.AccelY + rec.AccelZ * rec.AccelZ) / 1000.0f - 1.0f;
                // Magnitude of the compass vector divided by 1000.
                node.CompassAngle = (float)Math.Sqrt(rec.CompassX * rec.CompassX + rec.CompassY * rec.CompassY + rec.CompassZ * rec.CompassZ) / 1000.0f;

                node.MagQuality = (int)rec.MagQuality;
                // Position accuracy is divided by 10 and velocity accuracy by 100.
                node.PositionAccuracy = rec.PositionAccuracy / 10.0f;
                node.VelocityAccuracy = rec.VelocityAccuracy / 100.0f;

                return node;
            }
        }
    }
}
