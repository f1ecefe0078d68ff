/*
 * Tests whether a string matches a regular expression pattern.
 */
using System.Text.RegularExpressions;

namespace Common
{
    public class StringExd
    {
        /// <summary>
        /// 用于判断某个字符串是否符合指定的正则表达式
        /// </summary>
        /// <param name="str"></param>
        /// <param name="strExpression"></param>
        /// <returns></returns>
        public static bool IsMatch(string str, string strExpression)
        {
            // Null or empty input returns false before the pattern is used, even for a pattern
            // like "^$" that would match an empty string.
            if (string.IsNullOrEmpty(str))
                return false;

            // A new Regex is built on each call; an invalid pattern throws ArgumentException here.
            Regex reg = new Regex(strExpression);
            return reg.IsMatch(str);
        }
    }
}
