/*
 * Builds a binary log file for tests as an ordered list of byte arrays. The constructor adds a
 * 48-byte header, each Record call appends a 216-byte record, Tail appends a zero-filled fragment,
 * and Save writes every part in order to a .bin file. Byte offsets come from the enum types passed
 * in: each field name is looked up as an enum member whose value is the offset, so one builder
 * serves several layouts. Record and Tail return the same instance so calls chain before Save, and
 * NewFolder supplies a fresh temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Writes a black box log from the offset enums of a version: the 48-byte header, then
    /// 216-byte records.
    /// </summary>
    internal class LogFile
    {
        private readonly Type recordLayout;
        /// <summary>
        /// Parts are written in the order they were added, so the header always comes first.
        /// </summary>
        private readonly List<byte[]> parts = new List<byte[]>();

        public LogFile(Type headerLayout, Type recordLayout, uint type)
        {
            this.recordLayout = recordLayout;
            // New arrays are zero-filled, so any field the layout lacks stays zero.
            byte[] header = new byte[48];
            // BitConverter writes in the host's byte order, and the array length sets how many
            // bytes Put copies.
            Put(header, headerLayout, "ID_A", BitConverter.GetBytes(0x12345678u));
            Put(header, headerLayout, "ID_B", BitConverter.GetBytes(0x0000ABCDu));
            Put(header, headerLayout, "ID_C", BitConverter.GetBytes(1u));
            Put(header, headerLayout, "Type", BitConverter.GetBytes(type));
            Put(header, headerLayout, "HardwareVersion", BitConverter.GetBytes(107u));
            Put(header, headerLayout, "SoftwareVersion", BitConverter.GetBytes(210u));
            Put(header, headerLayout, "LoggerVersion", BitConverter.GetBytes(107u));
            Put(header, headerLayout, "FlightTime", BitConverter.GetBytes(90u));
            parts.Add(header);
        }

        /// <summary>
        /// One record at 31.1 N 121.2 E; home is set when homeSet, with home 31.5 N 121.5 E at
        /// 12 m and GPS week 2000 plus seconds of the week.
        /// </summary>
        public LogFile Record(uint powerOn, ushort flight, ushort sequence, uint milliseconds, short output = 1500, bool homeSet = false, uint seconds = 0)
        {
            byte[] record = new byte[216];
            Put(record, recordLayout, "PowerOnCount", BitConverter.GetBytes(powerOn));
            Put(record, recordLayout, "FlightCount", BitConverter.GetBytes(flight));
            Put(record, recordLayout, "SequenceNumber", BitConverter.GetBytes(sequence));
            Put(record, recordLayout, "FlightTime", BitConverter.GetBytes(milliseconds));
            Put(record, recordLayout, "BatteryVoltage", BitConverter.GetBytes(120u));
            // Coordinates are scaled by ten million: 311000000 / 10^7 gives 31.1.
            Put(record, recordLayout, "CurrentLatitude", BitConverter.GetBytes(311000000));
            Put(record, recordLayout, "CurrentLongitude", BitConverter.GetBytes(1212000000));
            // Each record's height is minus its sequence number, so sequence 5 stores -5.0f.
            Put(record, recordLayout, "CurrentHeight", BitConverter.GetBytes(-(float)sequence));
            Put(record, recordLayout, "HomeLatitude", BitConverter.GetBytes(315000000));
            Put(record, recordLayout, "HomeLongitude", BitConverter.GetBytes(1215000000));
            Put(record, recordLayout, "HomeAltitude", BitConverter.GetBytes(12000f));
            Put(record, recordLayout, "HomeHeight", BitConverter.GetBytes(-12f));
            // Seconds become milliseconds: 30 gives 30000; unchecked uint arithmetic wraps above
            // about 4.29 million seconds.
            Put(record, recordLayout, "GPSITOW", BitConverter.GetBytes(seconds * 1000));
            // The ushort cast makes exactly two bytes go into the week field.
            Put(record, recordLayout, "GPSWeek", BitConverter.GetBytes((ushort)2000));
            foreach (string motor in new[] { "OutputM1", "OutputM2", "OutputM3", "OutputM4", "OutputM5", "OutputM6", "OutputM7", "OutputM8" })
            {
                Put(record, recordLayout, motor, BitConverter.GetBytes(output));
            }
            Put(record, recordLayout, "LevelHomeSetState", new byte[] { (byte)(homeSet ? 1 : 0) });
            Put(record, recordLayout, "MagQuality", new byte[] { 5 });
            parts.Add(record);
            return this;
        }

        /// <summary>
        /// Appends bytes that end the file inside a record.
        /// </summary>
        public LogFile Tail(int length)
        {
            // A length under 216 leaves an incomplete record at the end; zero adds nothing and a
            // negative length throws.
            parts.Add(new byte[length]);
            return this;
        }

        public string Save(string folder, string name)
        {
            // File.Create replaces any existing file of the same name.
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name + ".bin");
            using (FileStream stream = File.Create(file))
            {
                foreach (byte[] part in parts)
                {
                    stream.Write(part, 0, part.Length);
                }
            }
            return file;
        }

        /// <summary>
        /// Fields that a version's layout does not hold are left out.
        /// </summary>
        private static void Put(byte[] target, Type layout, string field, byte[] value)
        {
            // The lookup is case-sensitive, so a misspelled field name is skipped rather than
            // reported.
            if (Enum.IsDefined(layout, field))
            {
                // The enum value is the start offset; Array.Copy throws if the value would run
                // past the end of the target buffer.
                Array.Copy(value, 0, target, (int)Enum.Parse(layout, field), value.Length);
            }
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call yields a separate
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), "bbtests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
