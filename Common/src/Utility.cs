/*
 * Groups unrelated static helpers: rendering a barcode to BMP bytes through Code128Rendering, two
 * clock shifts, cryptographically random strings, splitting capitalized words, filling {Name}
 * placeholders from object properties, and blocking HTTP POST and GET calls that return the
 * response body as text. BeigingNow always adds a fixed eight hours to UTC, while UtcToLocal adds
 * Config.TimeZone, which stays 0 until something sets it. None of the helpers share state, so they
 * can be called in any order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using GenCode128;

namespace Common
{
    public class Utility
    {
        public static byte[] GetBarCodeBytes(string data)
        {
            using (Bitmap image = Code128Rendering.MakeBarcodeImage(data, 1, true))
            using (var ms = new MemoryStream())
            {
                // The bitmap is written as BMP into memory, and both the image and the stream are
                // disposed when the block ends.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);  
                return ms.ToArray();  
            }
        }

        public static DateTime BeigingNow
        {
            // A fixed offset of eight hours from UTC that ignores Config.TimeZone.
            get { return DateTime.UtcNow.AddHours(8); }
        }

        public static DateTime UtcToLocal(DateTime utc)
        {
            // Adds whole hours; if Config.TimeZone was never set it is 0 and the time comes back
            // unchanged.
            return utc.AddHours(Config.TimeZone);
        }
        public static string RandomString(int len, bool wordsAndNumberOnly)
        {
            string result = "";
            string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890!@#$%^&*()_+=-,.<>/?";

            // The full set has 82 characters, indexes 0 to 81. Letters and digits come first, and
            // '0' is the last digit at index 61, so wordsAndNumberOnly limits the choice to the
            // first 62.
            int end = characters.Length - 1;
            if (wordsAndNumberOnly)
            {
                end = characters.IndexOf('0');
            }
            using (RNGCryptoServiceProvider rd = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < len; i++)
                {
                    rd.GetBytes(buffer);
                    // Each character takes four random bytes read as an unsigned int, modulo the
                    // set size: a value of 100 with 62 characters gives index 38, which is 'm'.
                    result += characters[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)(end + 1))];
                }
            }
            return result;
        }
        public static string SplitWords(string input)
        {

            string result = "";
            string ch;
            bool isLowerUpper=false;
            // Adds a space before an uppercase letter only when the previous character was not
            // uppercase, so runs of capitals stay together: "OrderDate" gives "Order Date" and
            // "MyHTMLPage" gives "My HTMLPage". Digits and other characters that have no lowercase
            // form count as lowercase. Empty input returns "".
            for (int i = 0; i < input.Length; i++)
            {
                ch = input[i].ToString();
                if (i == 0)
                {
                    result = ch;
                }
                else
                    if (ch.ToLower() == ch || isLowerUpper)
                    {
                        result += ch;
                    }
                    else
                    {
                        result = result + " " + ch;
                    }
                isLowerUpper = (ch.ToLower() != ch);
            }
            return result;
        }
        public static string Format(string template, object source)
        {
            if (string.IsNullOrEmpty(template) || source == null)
                return template;

            string pattern = "{([a-zA-Z0-9_]+)}";
            MatchCollection matches = Regex.Matches(template, pattern);
            Type sourceType = source.GetType();

            // Each match has group 0, the whole "{Name}", and group 1, the bare "Name". Group 0
            // finds no property because of its braces, so only group 1 does the replacement.
            // Replace changes every copy of a placeholder at once, property lookup is
            // case-sensitive, unknown names are left in place, and null values become "NULL". For
            // example, "Hi {Name}" with new { Name = "Ann" } gives "Hi Ann".
            foreach (Match match in matches)
            {
                foreach (Group item in match.Groups)
                {
                    PropertyInfo property = sourceType.GetProperty(item.Value);
                    if (property != null)
                    {
                        object val = property.GetValue(source, null);
                        template = template.Replace("{" + item.Value + "}", (val == null ? "NULL" : val.ToString()));
                    }
                }
            }
            return template;
        }
        public static string HttpPost(string url, string postData, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // HttpWebRequest.Timeout is in milliseconds.
            request.Timeout = timeout;
            request.Method = "POST";
            // The length counts UTF-8 bytes, which matches what the StreamWriter below writes,
            // since its default encoding is UTF-8 without a byte order mark.
            request.ContentLength = Encoding.UTF8.GetByteCount(postData);
            using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
            {
                writer.Write(postData);
            }
            // Blocks until the response arrives; a non-success status surfaces as a WebException
            // from GetResponse.
            using (var response = request.GetResponse())
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static string HttpGet(string url, string queryString, int timeout)
        {
            if (!string.IsNullOrEmpty(queryString))
                url = url + "?" + queryString;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeout;
            request.Method = "Get";
            using (var response = request.GetResponse())
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
