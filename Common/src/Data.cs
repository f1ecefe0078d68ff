/*
 * Static helpers for converting values between types, copying same-named properties between
 * objects, comparing and cloning objects through binary serialization, Base64, HTML and URL
 * encoding, char-to-byte conversion, byte searching and JSON-like text output. The two To methods
 * are the conversion core. Clone and the Serialize deserializers use them to return the requested
 * type, and they return a default instead of throwing. IsEqual and Clone<T>(T) rely on
 * Serialize.BinarySerialize, so their arguments must be serializable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Data.Objects.DataClasses;

namespace Common
{
    /// <summary>
    /// 实体对象助手
    /// </summary>
    public class Data
    {
        public static T To<T>(object value)
        {
            try
            {
                Type TargetType = typeof(T);
                // The branches work as follows. TimeSpan is found by its lowercased type name.
                // Enums go through Enum.Parse, which accepts a member name or a numeric string.
                // Types implementing IConvertible go through Convert.ChangeType. Anything else,
                // Nullable types included, is only cast.
                if (TargetType.Name.ToLower() == "timespan")
                    return (T)(object)TimeSpan.Parse(value.ToString());
                else if (TargetType.IsEnum)
                    return (T)Enum.Parse(TargetType, value.ToString());
                else if (typeof(IConvertible).Equals(TargetType.GetInterface(typeof(IConvertible).FullName)))
                    return (T)Convert.ChangeType(value, typeof(T));
                else
                    return (T)value;
            }
            catch 
            {
                // Any failure, such as a null value or unparsable text, yields default(T):
                // To<int>("12") gives 12, To<int>("abc") gives 0.
                return default(T);
            }
        }

        /// <summary>
        /// 转换参数到指定类型，不能转换成paramType3的类型
        /// 仅可以转到object类型，可用在dynamic的参数传入及转换中
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object To(object value, Type type)
        {
            try
            {
                // Object targets get the value unchanged. For int? the conversion targets int, so
                // To("5", typeof(int?)) gives a boxed 5. Any failure, such as a null value for a
                // value type, gives null.
                if (type == typeof(object))
                    return value;
                // 可空类型按其基础类型转换，枚举按名称或数值解析
                type = Nullable.GetUnderlyingType(type) ?? type;
                if (type.IsEnum)
                    return Enum.Parse(type, value.ToString());
                return Convert.ChangeType(value, type);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 得到指定类型的枚举的ListItem
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static List<T> GetEnums<T>()
        {
            // Each name is parsed back through To<T>, one entry per name, so an enum with two
            // names for one value yields that value twice.
            string[] names = Enum.GetNames(typeof(T));
            var enums = new List<T>();
            foreach (var name in names)
            {
                enums.Add(To<T>(name));
            }
            return enums;
        }

        //判断两个对象的值是否相同
        public static bool IsEqual(object object1, object object2)
        {
            // Equality means identical serialized bytes. Two nulls are equal because both
            // serialize to null, while a null and a non-null differ.
            byte[] b1 = Serialize.BinarySerialize(object1);
            byte[] b2 = Serialize.BinarySerialize(object2);
            return Compare(b1, b2) == 0;
        }

        /// <summary>
        /// 比较两个字节数组的大小
        /// </summary>
        /// <param name="bytes1"></param>
        /// <param name="bytes2"></param>
        /// <returns></returns>
        public static int Compare(byte[] bytes1, byte[] bytes2)
        {
            // A null array sorts before any non-null array. Otherwise the shorter array is
            // smaller, and only arrays of equal length are compared byte by byte.
            if (bytes1 == null && bytes2 == null) return 0;
            if (bytes1 == null && bytes2 != null) return -1;
            if (bytes1 != null && bytes2 == null) return 1;

            if (bytes1.Length < bytes2.Length) return -1;
            if (bytes1.Length > bytes2.Length) return 1;

            // Bytes are compared from the last index down: {1,2} against {2,1} returns a positive
            // result because index 1 holds 2 against 1.
            for (int i = bytes1.Length - 1; i >= 0; i--)
            {
                int b = bytes1[i].CompareTo(bytes2[i]);
                if (b != 0) return b;
            }
            return 0;
        }

        /// <summary>
        /// 复制一个类型的实例，使用该方法的类型Type必须能被序列化
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="value">源</param>
        /// <returns>目标</returns>
        public static T Clone<T>(T value)
        {
            Type type = typeof(T);
            // The check is on the declared type T. If value's runtime type is not serializable,
            // BinarySerialize throws later. A null value round-trips to default(T).
            if (!type.IsSerializable)
                throw new SerializationException("类型不能被序列化.");

            return Serialize.BinaryDeSerialize<T>(Serialize.BinarySerialize(value));
        }

        /// <summary>
        /// 复制源类型实例和目标类型之间的属性
        /// </summary>
        public static T Clone<T>(object source) where T : class
        {
            var t = typeof(T);
            // CreateInstance needs a public parameterless constructor; the new object is then
            // filled by the property-copying overload.
            var target = t.Assembly.CreateInstance(t.FullName);
            Clone(source, target);
            return target as T;
        }

        /// <summary>
        /// 复制源类型实例和目标类型之间的属性
        /// </summary>
        public static void Clone(object source, object target)
        {
            if (source == null || target == null) return;

            // Each writable public target property takes the same-named source property's value,
            // converted through To(object, Type). A value that cannot be converted is passed on as
            // null.
            PropertyInfo[] properties = target.GetType().GetProperties();
            Type type = source.GetType();
            PropertyInfo temp;
            foreach (var p in properties)
            {
                if (!p.CanWrite)
                    continue;
                temp = type.GetProperty(p.Name);
                if (temp == null)
                    continue;
                p.SetValue(target, Data.To(temp.GetValue(source, null), p.PropertyType), null);
            }
        }

        /// <summary>
        /// 将普通实体转换为EntityObject实体,仅仅转换apply EdmScalarProperty的属性和字段
        /// 源和目标对象之间的属性名称需完全一致
        /// </summary>
        /// <param name="source">被赋值的源对象</param>
        /// <param name="target">Edm3特性</param>
        public static void ToEntity(object source, EntityObject target)
        {
            if (source == null || target == null) return;

            PropertyInfo[] properties = target.GetType().GetProperties();
            Type type = source.GetType();
            object[] atts;
            PropertyInfo temp;
            foreach (var p in properties)
            {
                // Only target properties marked EdmScalarProperty are set, and values are assigned
                // without conversion, so same-named properties need assignable types or SetValue
                // throws.
                atts = p.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), false);
                if (atts.Length == 0)
                    continue;
                temp = type.GetProperty(p.Name);
                if (temp == null)
                    continue;
                p.SetValue(target, temp.GetValue(source, null), null);
            }
        }

        /// <summary>
        /// 将EntityObject实例和指定类型的实例之间apply EdmScalarPropertyAttribute的属性复制
        /// 源和目标对象之间的属性名称需完全一致
        /// </summary>
        public static void FromEntity(EntityObject from, object to)
        {
            if (from == null || to == null) return;

            PropertyInfo[] properties = to.GetType().GetProperties();
            Type type = from.GetType();
            PropertyInfo temp;
            object[] atts;
            foreach (var p in properties)
            {
                temp = type.GetProperty(p.Name);
                // Types are matched by short name only, so int to int? is skipped (Int32 against
                // Nullable`1). The attribute is looked up on the entity's property.
                if (temp == null || temp.PropertyType.Name != p.PropertyType.Name)
                    continue;
                atts = temp.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), false);
                if (atts.Length == 0)
                    continue;
                p.SetValue(to, temp.GetValue(from, null), null);
            }
        }


        #region 三种 Null

        // 在 SQL 中, NULL 的意思是 "数据缺失或未知".
        // C# 中, null 的意思是 "空引用 "
        // 而且, 数据库中还有一种有关于Null的应用类型： MS SQL Server中的System.DBNull

        public static bool IsDBNull(object value)
        {
            // True only for DBNull.Value; a C# null returns false.
            return Convert.IsDBNull(value);
        }

        #endregion

        #region Convert



        public static string ToBase64(string Input, Base64FormattingOptions Option)
        {
            // Encoding.Default depends on the machine, so decode with FromBase64(string, Encoding)
            // using that same encoding.
            return ToBase64(Input, Option, Encoding.Default);
        }

        public static string ToBase64(string Input, Base64FormattingOptions Option, Encoding Encoding)
        {
            byte[] inputBytes = Encoding.GetBytes(Input);
            return Convert.ToBase64String(inputBytes, Option);
        }
       
        public static byte[] FromBase64(string Base64Input)
        {
            return Convert.FromBase64String(Base64Input);
        }

        public static string FromBase64(string Base64Input, Encoding Encoding)
        {
            return Encoding.GetString(FromBase64(Base64Input));
        }

        public static string ToBase64(byte[] Input)
        {
            // InsertLineBreaks splits the output every 76 characters; Convert.FromBase64String,
            // used by FromBase64, skips those breaks when decoding.
            return Convert.ToBase64String(Input, Base64FormattingOptions.InsertLineBreaks);
        }

        public static string ToBase64(byte[] Input, Base64FormattingOptions Option)
        {
            return Convert.ToBase64String(Input, Option);
        }

        /// <summary>
        /// base64低级版本
        /// </summary>
        /// <param name="Input"></param>
        /// <returns></returns>
        public static string ToBase256(byte[] Input)
        {
            return Base256.ToBase256(Input);
        }

        public static byte[] FromBase256(string Base256Input)
        {
            return Base256.FromBase256(Base256Input);
        }

        //ToBytes, FromBytes提供常用类型的字节序列转化方法

        public static byte[] ToBytes(string Input)
        {
            byte[] buffer;
            using (MemoryStream ms = new MemoryStream())
            {
                foreach (char c in Input)
                {
                    // Each char becomes two bytes in the machine's byte order, so "AB" gives 4
                    // bytes, one UTF-16 code unit per pair.
                    buffer = BitConverter.GetBytes(c);
                    ms.Write(buffer, 0, buffer.Length);
                }
                return ms.ToArray();
            }
        }

        public static string FromBytes(byte[] Input)
        {
            StringBuilder sb = new StringBuilder();
            byte[] buffer;
            for (int i = 0; i < Input.Length; )
            {
                // Reads two bytes per char, the inverse of ToBytes; an odd-length input makes the
                // last ToChar call throw.
                char c = BitConverter.ToChar(Input, i);
                buffer = BitConverter.GetBytes(c);
                i += buffer.Length;
                sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion

        #region 基本类型相关

        public static void CopyBytes(byte[] source, long sourceOffset, byte[] target, long targetOffset, int count)
        {
            // Copies from the last byte down to the first, so an overlapping range in one array
            // with the target after the source is copied intact.
            while (count > 0)
            {
                count--;
                target[targetOffset + count] = source[sourceOffset + count];
            }
        }

        public static long SearchBytes(byte[] Input, long Offset, params byte[] SearchPattern)
        {
            long startIndex = Offset;
            long sourceLength = Input.LongLength;
            long searchLength = 0;
            long searchPatternLength = SearchPattern.LongLength;
            while (startIndex < sourceLength)
            {
                if (Input[startIndex] == SearchPattern[searchLength])
                {
                    searchLength++;
                    startIndex++;
                }
                else
                {
                    // After a partial match fails, the scan restarts one byte past where that
                    // match began. For Input {1,1,2} and pattern {1,2}, the first try fails at
                    // index 1, then restarts at 1 and matches.
                    if (searchLength > 0)
                    {
                        startIndex = startIndex - searchLength + 1;
                        searchLength = 0;
                        continue;
                    }
                    else
                    {
                        startIndex++;
                    }
                }
                if (searchLength == searchPatternLength) break;
            }
            if (searchLength != searchPatternLength)
            {
                return -1;
            }
            else
            {
                // startIndex stands just past the match, so subtracting the pattern length gives
                // its first byte (1 in the example); -1 means no match from Offset on.
                return startIndex - searchPatternLength;
            }
        }

        #endregion

        #region 编码转换

        //编码转换，防止页面上出现html脚本等
        public static string ToHtml(string value)
        {
            // HtmlEncode turns characters such as < and & into entities so the text shows
            // literally in a page.
            return HttpUtility.HtmlEncode(value);
        }

        public static string FromHtml(string html)
        {
            return HttpUtility.HtmlDecode(html);
        }

        //在http get请求中，传递参数是需要使用Ul编码，防止出现掉乱码
        public static string ToUrl(string value)
        {
            // UrlEncode encodes with UTF-8 and writes spaces as +.
            return HttpUtility.UrlEncode(value);
        }

        public static string FromUrl(string url)
        {
            return HttpUtility.UrlDecode(url);
        }

        public static string ToJSON(object source)
        {
            var properties = source.GetType().GetProperties();

            StringBuilder sb = new StringBuilder();
            // Lists become arrays. Dictionaries and other objects become braces with single-quoted
            // keys. Each value goes through JsonValue, which calls back here for nested objects.
            if (source is IList)
                sb.Append("[");
            else
                sb.Append("{");
            int j = 0;
            if (source is IList)
            {
                IList list = source as IList;
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                        sb.Append(",");
                    sb.Append(JsonValue(list[i]));
                }
            }
            else if (source is IDictionary)
            {
                IDictionary dictionary = source as IDictionary;
                foreach (var key in dictionary.Keys)
                {
                    // Keys are written with their ToString text inside single quotes, without
                    // JsonFilter.
                    if (j++ > 0)
                        sb.Append(",");
                    //key统一使用string类型
                    sb.AppendFormat("'{0}':", key);
                    sb.Append(JsonValue(dictionary[key]));
                }
            }
            else
            {
                foreach (var p in properties)
                {
                    // Only public instance properties with a getter are written.
                    if (p.GetGetMethod() == null || p.GetGetMethod().IsStatic)
                        continue;

                    if (j++ > 0)
                        sb.Append(",");
                    sb.AppendFormat("'{0}':", p.Name);
                    sb.Append(JsonValue(p.GetValue(source, null)));
                }
            }

            if (source is IList)
                sb.Append("]");
            else
                sb.Append("}");

            return sb.ToString();
        }

        private static string JsonValue(object value)
        {
            if (value == null)
                return "null";

            string result = "";

            // Strings, enums, DateTime and TimeSpan are quoted, with DateTime as yyyy-MM-dd
            // HH:mm:ss. Bool becomes true or false. Other value types use ToString, which follows
            // the current culture. Reference types recurse into ToJSON.
            if (value is string || value is Enum || value is DateTime || value is TimeSpan)
            {
                if (value is DateTime)
                    result = string.Format(@"'{0}'", JsonFilter(string.Format("{0:yyyy-MM-dd HH:mm:ss}", value)));
                else
                    result = string.Format(@"'{0}'", JsonFilter(value.ToString()));
            }
            else if (value is bool)
                result = JsonFilter(value.ToString().ToLower());
            else if (value.GetType().IsValueType)
                result = JsonFilter(value.ToString());
            else if (value is IList || value is IDictionary || !value.GetType().IsValueType)
            {
                result = ToJSON(value);
            }
            else
            {
                result = JsonFilter(value.ToString());
            }

            return result;
        }

        public static string JsonFilter(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // Backslashes are escaped first so those added by the later replacements are not
            // doubled; a'b becomes a\'b.
            return value.Replace("\\", @"\\")
                        .Replace("/", @"\/")
                        .Replace("\"", "\\\"")
                        .Replace("'", @"\'")
                        .Replace("\b", @"\b")
                        .Replace("\r", @"\r")
                        .Replace("\n", @"\n")
                        .Replace("\t", @"\t");
        }

        #endregion
    }
}
