/*
 * Turns raw logger bytes into objects by reflection and writes such objects out as CSV text. Each
 * target class pairs with an enum whose member names equal its property names and whose values are
 * byte offsets. GetValues fills one object at fixed offsets, and GetList repeats that at a fixed
 * stride; both rely on GetValue, which picks the read width from the property's type. GetIDString
 * and GPSTime format header and record fields. ExportCSV hands a list to AppendCSV, which emits a
 * header row of property names and one row per item.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
namespace SuperXBlackBox.Lib
{
    public class Util
    {
        /// <summary>
        /// Formats the id as eight hex digits with the byte order reversed, so 0x12345678 becomes
        /// "78563412".
        /// </summary>
        public static string GetIDString(uint id)
        {
            string str = id.ToString("X8");
            string code = "";
            code += str.Substring(6,2);
            code += str.Substring(4,2);
            code += str.Substring(2,2);
            code += str.Substring(0,2);
            return code;
        }
        /// <summary>
        /// Adds whole GPS weeks, then the milliseconds into the week, to the GPS epoch; weeks 1 and
        /// itow 1000 give seven days and one second past it.
        /// </summary>
        public static DateTime GPSTime(uint itow, uint weeks)
        {
            return new DateTime(1980, 1, 6).AddDays(weeks * 7).AddMilliseconds(itow);
        }
        /// <summary>
        /// Reads one T per itemLen bytes from start onward, each property at the record position
        /// plus the offset parsed from the enum member of the same name. The first exception ends
        /// the loop and returns the items read so far. A trailing partial record, a read past the
        /// end, a property with no matching enum name, or a T without a public parameterless
        /// constructor all stop parsing this way; a name mismatch therefore yields an empty list.
        /// </summary>
        public static List<T> GetList<T>(byte[] bytes, int start, int itemLen, Type offset) where T : class
        {
            List<T> list = new List<T>();
            int position = start;
            var properties = typeof(T).GetProperties();
            while (position < bytes.Length)
            {
                try
                {                  
                    var info = Activator.CreateInstance(typeof(T)) as T;
                    foreach (var p in properties)
                    {
                        var value = GetValue(p.PropertyType, bytes, position + (int)Enum.Parse(offset, p.Name));
                        p.SetValue(info, value, null);
                    }

                    list.Add(info);
                    position += itemLen;
                }
                catch (Exception)
                {
                    break;
                }
            }
            return list;
        }

        /// <summary>
        /// Fills one object from absolute offsets; unlike GetList it does not catch, so a missing
        /// enum name or a short array throws to the caller.
        /// </summary>
        public static void GetValues(Object info, Type offset, byte[] bytes)
        {
            PropertyInfo[] properties = info.GetType().GetProperties();
            foreach (var item in properties)
            {
                var value = GetValue(item.PropertyType, bytes, (int)Enum.Parse(offset, item.Name));           
                item.SetValue(info, value, null);
            }
        }

        /// <summary>
        /// Byte width follows the property type: 2 for Int16 and UInt16, and 4 for Int32, UInt32
        /// and Single, each read with BitConverter at offset. Any other type name gives null.
        /// </summary>
        public static object GetValue(Type valueType, byte[] bytes, int offset)
        {
            string typeName = valueType.Name;
            switch (typeName)
            {
                case "UInt16":
                    return BitConverter.ToUInt16(bytes, offset);
                case "Int16":
                    return BitConverter.ToInt16(bytes, offset);
                case "UInt32":
                    return BitConverter.ToUInt32(bytes, offset);
                case "Int32":
                    return BitConverter.ToInt32(bytes, offset);
                // UInt64 properties hold a single byte, zero-extended.
                case "UInt64":
                        var bytesVal = new byte[] { bytes[offset], 0, 0, 0, 0, 0, 0, 0 };
                        return BitConverter.ToUInt64(bytesVal, 0);
                // Int64 properties also hold a single byte, sign-extended by filling the upper
                // bytes with 255 when bit 7 is set: byte 0xFE gives -2, while 0x7F gives 127.
                case "Int64":
                    byte[] bytesint64 = new byte[] { bytes[offset], 0, 0, 0, 0, 0, 0, 0 };
                    if((bytes[offset] & 0x80) == 0x80)
                    {
                        bytesint64 = new byte[] { bytes[offset], 255, 255, 255, 255, 255, 255, 255 };
                    }
                    return BitConverter.ToInt32(bytesint64, 0);
                case "Single":
                    return BitConverter.ToSingle(bytes, offset);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes a list of records, as GetRecords returns it, to output as CSV: a line of the
        /// records' public property names, then one line per record.
        /// </summary>
        public static void ExportCSV(object source,string output)
        {
            IList records = source as IList;
            StringBuilder plainText = new StringBuilder();
            // A null source, a source that is not an IList, or an empty list still writes a file,
            // just an empty one; the first record's type decides the columns.
            if (records != null && records.Count > 0)
            {
                AppendCSV(plainText, records[0].GetType(), records);
            }
            File.WriteAllText(output, plainText.ToString());
        }

        /// <summary>
        /// Appends the CSV table of records, fields separated by Settings.CSVSeparator.
        /// </summary>
        internal static void AppendCSV(StringBuilder plainText, Type recordType, IEnumerable records)
        {
            PropertyInfo[] properties = recordType.GetProperties();
            bool first = true;
            foreach (var v in properties)
            {
                if (!first)
                {
                    plainText.Append(Settings.CSVSeparator);
                }
                plainText.Append(v.Name);
                first = false;
            }
            plainText.Append("\r\n");

            // Each value goes through StringBuilder.Append(object), so it is written as its
            // ToString text, and a null value leaves an empty field.
            foreach (object record in records)
            {
                first = true;
                foreach (var v in properties)
                {
                    if (!first)
                    {
                        plainText.Append(Settings.CSVSeparator);
                    }
                    plainText.Append(v.GetValue(record, null));
                    first = false;
                }
                plainText.Append("\r\n");
            }
        }
    }
}
