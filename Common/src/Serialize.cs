/*
 * Wraps XmlSerializer and BinaryFormatter to turn objects into XML text, bytes or Base64 strings
 * and back. Deserializers pass their result to Data.To, which converts or casts it to the
 * requested type and gives default or null when that step fails. Errors from the serializers
 * themselves still propagate.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Common
{
    /// <summary>
    /// 提供对象的序列化和反序列化公共方法，支持xml,binary,base64等格式
    /// </summary>
    public class Serialize
    {
        #region XML序列化和反序列化
        /// <summary>
        /// xml序列化，使用前请确保对象能被xml序列化
        /// </summary>
        /// <param name="ObjectToSerialize"></param>
        /// <returns></returns>
        public static string XmlSerialize(object ObjectToSerialize)
        {
            // A null object gives an empty string. Otherwise the serializer is built for the
            // runtime type, so a derived object is written as its own type.
            if (ObjectToSerialize == null) return "";
            StringWriter sw = new StringWriter();
            XmlSerializer serializer = new XmlSerializer(ObjectToSerialize.GetType());
            serializer.Serialize(sw, ObjectToSerialize);
            string sData = sw.ToString();
            sw.Close();
            return sData;
        }
        /// <summary>
        /// xml反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="SerializedText"></param>
        /// <returns></returns>
        public static T XmlDeSerialize<T>(string SerializedText)
        {
            // The serializer is built for T, so the text must have been written for T; a different
            // root element makes Deserialize throw.
            StringReader sr = new StringReader(SerializedText);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            var obj = serializer.Deserialize(sr);
            sr.Close();
            return Data.To<T>(obj);
        }
        #endregion
        #region 二进制序列化和反序列化
        /// <summary>
        /// 二进制序列化,只能序列化标记了Serializable的对象
        /// </summary>
        /// <param name="ObjectToSerialize"></param>
        /// <returns></returns>
        public static byte[] BinarySerialize(object ObjectToSerialize)
        {
            // Null maps to null, which BinaryDeSerialize turns back into default(T);
            // non-serializable objects make BinaryFormatter throw.
            if (ObjectToSerialize == null) return null;

            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(ms, ObjectToSerialize);
            byte[] sData = ms.ToArray();
            ms.Close();
            return sData;
        }
        /// <summary>
        /// 二进制反序列化
        /// </summary>
        /// <param name="SerializedBytes"></param>
        /// <returns></returns>
        public static T BinaryDeSerialize<T>(byte[] SerializedBytes)
        {
            // A null or empty array gives default(T) without reading anything.
            if (SerializedBytes == null || SerializedBytes.Length <= 0) return default(T);
            MemoryStream ms = new MemoryStream(SerializedBytes);
            BinaryFormatter bf = new BinaryFormatter();
            object obj = bf.Deserialize(ms);
            ms.Close();
            return Data.To<T>(obj);
        }
        /// <summary>
        /// 二进制序列化为对象
        /// </summary>
        /// <param name="SerializedBytes"></param>
        /// <returns></returns>
        public static object BinaryDeSerialize(Type TargetType, byte[] SerializedBytes)
        {
            if (SerializedBytes == null || SerializedBytes.Length <= 0) return null;
            MemoryStream ms = new MemoryStream(SerializedBytes);
            BinaryFormatter bf = new BinaryFormatter();
            object obj = bf.Deserialize(ms);
            ms.Close();
            // Conversion goes through Data.To(object, Type), so a failed conversion returns null.
            return Data.To(obj, TargetType);
        }
        #endregion
        #region Base64
        /// <summary>
        /// 二进制序列化，并采用base64编码
        /// </summary>
        /// <param name="ObjectToSerialize"></param>
        /// <returns></returns>
        public static string Base64Serialize(object ObjectToSerialize)
        {
            // Data.ToBase64(byte[]) breaks lines every 76 characters, which Base64DeSerialize
            // accepts because Convert.FromBase64String skips whitespace.
            return Data.ToBase64(BinarySerialize(ObjectToSerialize));
        }
        /// <summary>
        /// 二进制序列化反序列化base64编码过的字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Base64SerializedString"></param>
        /// <returns></returns>
        public static T Base64DeSerialize<T>(string Base64SerializedString)
        {
            return BinaryDeSerialize<T>(Data.FromBase64(Base64SerializedString));
        }
        #endregion
    }
}
