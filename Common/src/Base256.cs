/*
 * Encodes each byte as exactly one char by adding a fixed offset, and decodes by subtracting it. A
 * byte array and its string therefore always have the same length.
 */
namespace Common
{
    /// <summary>
    /// byte[] <-> base256编码相互转换
    /// </summary>
    public class Base256
    {
        //如果取0-255则是double字节
        //按照常用字符的Unicode而言，基本都在0-255范围外,取256开始，按照gb2312,基本不在gb2312表外
        //例如 喊, 这个字符在gb2312编码中为 91d75c,  这样取256之后为：91d8 5d80  在gb2312里是不存在的
        //如果是gbk编码, 26是一个特殊的符号，可能会引起识别方面的问题， 适当增加该值，使之转换后的字符串为中文字符，则更加安全
        private const int BaseCharValue = 28784;
        /// <summary>
        /// 将byte[]转化为base256
        /// </summary>
        /// <param name="Input"></param>
        /// <returns></returns>
        public static string ToBase256(byte[] Input)
        {
            // Null or empty input gives "". Byte 0 becomes char code 28784 and byte 255 becomes
            // 29039.
            if (Input == null || Input.Length <= 0) return "";
            int size = Input.Length;
            char[] chars = new char[size];
            for (int i = 0; i < size; i++)
            {
                chars[i] = Data.To<char>(Input[i] + BaseCharValue);
            }
            return new string(chars);
        }
        /// <summary>
        /// 将base256的字符串恢复为byte[]
        /// </summary>
        /// <param name="Base256String"></param>
        /// <returns></returns>
        public static byte[] FromBase256(string Base256String)
        {
            if (Base256String == null || Base256String.Length <= 0) return new byte[0];
            int len = Base256String.Length;
            byte[] bytes = new byte[len];
            for (int i = 0; i < len; i++)
            {
                try
                {
                    // A char outside that range makes the subtraction fall outside 0 to 255, and
                    // Convert.ToByte throws. Any such failure is replaced by a plain Exception
                    // with a fixed message.
                    bytes[i] = System.Convert.ToByte(Data.To<int>(Base256String[i]) - BaseCharValue);
                }
                catch
                {
                    throw new System.Exception("输入的字符串不是有效的Base256编码的串.");
                }
            }
            return bytes;
        }
    }
}
