/*
 * Tests the Common library one area at a time. It covers Data conversion, encoding, JSON and
 * cloning; AjaxResult output; serialization and compression; Mapping; memory and file caches;
 * MonoState; logging; IO; and Utility text, time, barcode and HTTP helpers. Sample, Copy and
 * Source are fixtures: Sample serializes, Copy has members of other types that cloning and mapping
 * must convert into, and Source maps onto Copy through attributes. Some tests change static state
 * (Config.TimeZone, the log paths, MonoState, CacheManager) and leave it changed for the tests
 * that follow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Common keeps shared state in static classes (Config, MonoState), so these tests share one
    /// class and run one after another.
    /// </summary>
    public class CommonTests
    {
        /// <summary>
        /// Holds the cache directories, log files and IO files these tests create.
        /// </summary>
        private readonly string folder = LogFile.NewFolder();

        /// <summary>
        /// Marked [Serializable] because the binary and Base64 round trips serialize it.
        /// </summary>
        [Serializable]
        public class Sample
        {
            public int Number { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Number is long where Sample's is int, Count is nullable and Day is an enum, so copying
        /// into Copy needs type conversion.
        /// </summary>
        public class Copy
        {
            public long Number { get; set; }
            public string Name { get; set; }
            public int? Count { get; set; }
            public DayOfWeek Day { get; set; }
        }

        public class Source
        {
            /// <summary>
            /// Each Mapping names the target type and its property: Title goes to Copy.Name, and
            /// the string Count goes to the long Copy.Number.
            /// </summary>
            [Mapping(typeof(Copy), "Name")]
            public string Title { get; set; }

            [Mapping(typeof(Copy), "Number")]
            public string Count { get; set; }
        }

        [Fact]
        public void Data_ConvertsValuesAndComparesBytes()
        {
            // To parses by the target type: "12" becomes an int, "01:02:03" a TimeSpan and
            // "Friday" an enum member by name. The Type overload returns a boxed long.
            Assert.Equal(12, Data.To<int>("12"));
            Assert.Equal(new TimeSpan(1, 2, 3), Data.To<TimeSpan>("01:02:03"));
            Assert.Equal(DayOfWeek.Friday, Data.To<DayOfWeek>("Friday"));
            Assert.Equal(5L, Data.To("5", typeof(long)));
            // GetEnums lists members in declared order, which is all seven days starting with
            // Sunday.
            Assert.Equal(DayOfWeek.Sunday, Data.GetEnums<DayOfWeek>().First());
            Assert.Equal(7, Data.GetEnums<DayOfWeek>().Count);

            // The expected values fix the ordering: two nulls are equal and null comes before an
            // empty array. The shorter [9] comes before [1,1], so length is compared first, and
            // with equal lengths [1,2] comes after [2,1].
            Assert.Equal(0, Data.Compare(null, null));
            Assert.Equal(-1, Data.Compare(null, new byte[0]));
            Assert.Equal(-1, Data.Compare(new byte[] { 9 }, new byte[] { 1, 1 }));
            Assert.Equal(1, Data.Compare(new byte[] { 1, 2 }, new byte[] { 2, 1 }));
            // IsEqual compares the values of two distinct instances, not their references.
            Assert.True(Data.IsEqual(new Sample { Number = 1, Name = "a" }, new Sample { Number = 1, Name = "a" }));
            Assert.False(Data.IsEqual(new Sample { Number = 1, Name = "a" }, new Sample { Number = 2, Name = "a" }));

            byte[] target = new byte[3];
            // The arguments are source, source index, target, target index and count. Bytes 2 and
            // 3 land in target[1] and target[2], and target[0] keeps its 0.
            Data.CopyBytes(new byte[] { 1, 2, 3, 4 }, 1, target, 1, 2);
            Assert.Equal(new byte[] { 0, 2, 3 }, target);
            // After the array and start index the rest is the pattern: 1,2,3 first occurs at index
            // 2, and 2,2 does not occur, so the result is -1.
            Assert.Equal(2, Data.SearchBytes(new byte[] { 1, 2, 1, 2, 3 }, 0, 1, 2, 3));
            Assert.Equal(-1, Data.SearchBytes(new byte[] { 1, 2, 1, 2 }, 0, 2, 2));
        }

        [Fact]
        public void Data_ToGivesTheDefaultForAValueItCannotConvert()
        {
            // A value that cannot be converted gives the type's default, 0 or an empty TimeSpan,
            // while the untyped overload gives null.
            Assert.Equal(0, Data.To<int>("abc"));
            Assert.Equal(default(TimeSpan), Data.To<TimeSpan>("later"));
            Assert.Null(Data.To("abc", typeof(int)));
        }

        [Fact]
        public void Data_EncodesAndDecodes()
        {
            Assert.Equal("YWJj", Data.ToBase64("abc", Base64FormattingOptions.None, Encoding.UTF8));
            Assert.Equal("abc", Data.FromBase64("YWJj", Encoding.UTF8));
            Assert.Equal(new byte[] { 1, 2, 3 }, Data.FromBase64(Data.ToBase64(new byte[] { 1, 2, 3 })));

            byte[] bytes = { 0, 1, 255 };
            // Each byte becomes one character, so three bytes give three characters, and
            // FromBase256 restores the exact bytes.
            Assert.Equal("\u7070\u7071\u716F", Data.ToBase256(bytes));
            Assert.Equal(bytes, Data.FromBase256(Data.ToBase256(bytes)));

            // ToBytes gives two bytes per character, low byte first, so "ab" is 97,0,98,0.
            Assert.Equal(new byte[] { 97, 0, 98, 0 }, Data.ToBytes("ab"));
            Assert.Equal("ab", Data.FromBytes(Data.ToBytes("ab")));
            // ToHtml escapes angle brackets and double quotes. ToUrl writes a space as + and & as
            // %26.
            Assert.Equal("&lt;a href=&quot;x&quot;&gt;", Data.ToHtml("<a href=\"x\">"));
            Assert.Equal("<a>", Data.FromHtml("&lt;a&gt;"));
            Assert.Equal("a+b%26c", Data.ToUrl("a b&c"));
            Assert.Equal("a b&c", Data.FromUrl("a+b%26c"));
        }

        [Fact]
        public void Data_ToJSONWritesObjectsListsAndDictionaries()
        {
            var source = new { a = 1, b = "x'y/z", c = new[] { 1, 2 }, d = true, e = (string)null, f = new DateTime(2020, 1, 2, 3, 4, 5), g = DayOfWeek.Monday };
            // ToJSON uses single quotes and escapes ' and / with a backslash. It writes null
            // literally, DateTime as yyyy-MM-dd HH:mm:ss and enums by member name.
            Assert.Equal("{'a':1,'b':'x\\'y\\/z','c':[1,2],'d':true,'e':null,'f':'2020-01-02 03:04:05','g':'Monday'}", Data.ToJSON(source));
            // Dictionaries become objects keyed by their keys, and lists of objects become arrays
            // of property objects.
            Assert.Equal("{'k':[{'Number':1,'Name':'n'}]}", Data.ToJSON(new Dictionary<string, object> { { "k", new List<Sample> { new Sample { Number = 1, Name = "n" } } } }));
        }

        [Fact]
        public void AjaxResult_WritesItsThreeModesWithErrors()
        {
            AjaxResult result = new AjaxResult { ack = true, data = new { x = 1 } };
            // Two errors on one key are joined with CRLF, which appears escaped as \r\n. In Object
            // mode the output ends with a Mode field.
            result.AddError("field", "first");
            result.AddError("field", "second");
            Assert.Equal("{'ack':true,'data':{'x':1},'errors':{'field':'first\\r\\nsecond'},'Mode':'Object'}", result.ToString());

            StringBuilder html = new StringBuilder("<b>");
            // In Html mode a StringBuilder is written as its text, while data still holds the same
            // StringBuilder instance.
            result = new AjaxResult(AjaxResult.ReturnType.Html) { data = html };
            Assert.Equal("{'ack':false,'data':'<b>','errors':{},'Mode':'Html'}", result.ToString());
            Assert.Same(html, result.data);

            // DataList mode flattens data into dotted keys with array indices, such as
            // '.items[1]', and writes no Mode field.
            result = new AjaxResult(AjaxResult.ReturnType.DataList) { data = new { name = "n", items = new[] { 1, 2 } } };
            Assert.Equal("{'ack':false,'data':{'.name':'n','.items[0]':1,'.items[1]':2},'errors':{}}", result.ToString());
        }

        [Fact]
        public void AjaxResult_TurnsValueTypeDataIntoHtmlMode()
        {
            // Value-type data is written as a string and switches Mode to Html, even though no
            // mode was given.
            AjaxResult result = new AjaxResult { data = 5 };
            Assert.Equal("{'ack':false,'data':'5','errors':{},'Mode':'Html'}", result.ToString());
            Assert.Equal(AjaxResult.ReturnType.Html, result.Mode);
        }

        [Fact]
        public void Serialize_RoundTripsAndDataClonesCopies()
        {
            Sample sample = new Sample { Number = 7, Name = "seven" };
            // The XML uses element names from the properties. BinarySerialize of null gives null
            // instead of throwing.
            string xml = Serialize.XmlSerialize(sample);
            Assert.Contains("<Name>seven</Name>", xml);
            Assert.Equal(7, Serialize.XmlDeSerialize<Sample>(xml).Number);
            Assert.Equal("seven", Serialize.BinaryDeSerialize<Sample>(Serialize.BinarySerialize(sample)).Name);
            Assert.Equal(7, ((Sample)Serialize.BinaryDeSerialize(typeof(Sample), Serialize.BinarySerialize(sample))).Number);
            Assert.Equal("seven", Serialize.Base64DeSerialize<Sample>(Serialize.Base64Serialize(sample)).Name);
            Assert.Null(Serialize.BinarySerialize(null));

            // Clone to the same type gives a new instance with equal values.
            Sample clone = Data.Clone(sample);
            Assert.NotSame(sample, clone);
            Assert.Equal(7, clone.Number);
            // Cloning into Copy converts by property name: Sample's int Number becomes a long, and
            // the anonymous Day = 1 becomes DayOfWeek.Monday, the enum member whose value is 1.
            Copy copy = Data.Clone<Copy>((object)sample);
            Assert.Equal(7L, copy.Number);
            Assert.Equal("seven", copy.Name);
            copy = Data.Clone<Copy>(new { Count = (int?)3, Day = 1 });
            Assert.Equal(3, copy.Count);
            Assert.Equal(DayOfWeek.Monday, copy.Day);

            // 500 comma-joined numbers repeat enough digits to shrink. Decompressing bytes that
            // were never compressed throws.
            byte[] text = Encoding.UTF8.GetBytes(string.Join(",", Enumerable.Range(0, 500)));
            byte[] packed = Compression.Compress(text);
            Assert.True(packed.Length < text.Length);
            Assert.Equal(text, Compression.Decompress(packed));
            Assert.ThrowsAny<Exception>(() => Compression.Decompress(text));
        }

        [Fact]
        public void Mapping_ConvertsMappedPropertiesOrGivesNull()
        {
            // Only the properties with a Mapping attribute are copied, and "42" is parsed into the
            // long Number. No mapping on Source targets Sample, so that conversion gives null.
            Copy copy = Mapping.ConvertTo<Copy>(new Source { Title = "t", Count = "42" });
            Assert.Equal("t", copy.Name);
            Assert.Equal(42L, copy.Number);
            Assert.Null(Mapping.ConvertTo<Sample>(new Source { Title = "t" }));
        }

        [Fact]
        public void Caches_StoreAndDropEntries()
        {
            // CacheManager.MemCache gives the same instance each time. A second Set on "a"
            // replaces the value, and Get after Remove gives the default, 0.
            MemCache memory = CacheManager.MemCache();
            Assert.Same(memory, CacheManager.MemCache());
            memory.Set("a", 1, 1);
            memory.Set("a", 2, 1);
            Assert.Equal(2, memory.Get<int>("a"));
            Assert.Contains("a", memory.AllKeys);
            memory.Remove("a");
            Assert.Equal(0, memory.Get<int>("a"));

            string dir = Path.Combine(folder, "cache");
            FileCache files = CacheManager.FileCache("files", dir);
            // FileCache instances are kept by name: asking for "files" again returns the first
            // instance, and the second directory is not used.
            Assert.Same(files, CacheManager.FileCache("files", Path.Combine(folder, "other")));
            // The "/" in "k/1" becomes "_" in the file name k_1.cache, and AllKeys lists that
            // file-based name. The keys are sorted ordinally, so the assertion does not depend on
            // the order AllKeys returns.
            files.Set("k/1", "v", 1);
            files.Set("k2", "w", 1);
            Assert.Equal("v", files.Get<string>("k/1"));
            Assert.True(File.Exists(Path.Combine(dir, "k_1.cache")));
            Assert.Equal(new[] { "k2", "k_1" }, files.AllKeys.OrderBy(k => k, StringComparer.Ordinal));
            files.Remove("k2");
            Assert.Null(files.Get<string>("k2"));

            memory.Set("b", "x", 1);
            // Clear empties every cache it has handed out, including the file cache, whose
            // directory is deleted.
            CacheManager.Clear();
            Assert.Null(memory.Get<string>("b"));
            Assert.Null(files.Get<string>("k/1"));
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void Caches_ReadAnExpiredEntryAsTheDefault()
        {
            MemCache memory = new MemCache();
            // A negative lifetime makes the entry expire at once, so Get returns the type default
            // (null, 0).
            memory.Set("old", "x", -1);
            Assert.Null(memory.Get<string>("old"));

            FileCache files = new FileCache(Path.Combine(folder, "expired"));
            files.Set("old", 3, -1);
            Assert.Equal(0, files.Get<int>("old"));
        }

        [Fact]
        public void MonoState_KeepsOneInstancePerTypeAndKey()
        {
            // Passing false only looks up and gives null when nothing is stored, while the default
            // call creates and stores an instance. Each key keeps its own instance.
            Assert.Null(MonoState.Get<Stopwatch>(false));
            Stopwatch shared = MonoState.Get<Stopwatch>();
            Assert.Same(shared, MonoState.Get<Stopwatch>());
            Assert.Same(MonoState.Get<Stopwatch>("a"), MonoState.Get<Stopwatch>("a", false));
            Assert.NotSame(MonoState.Get<Stopwatch>("a"), MonoState.Get<Stopwatch>("b"));
            Assert.Null(MonoState.Get<Stopwatch>("c", false));

            Stopwatch other = new Stopwatch();
            // Set replaces the unkeyed Stopwatch with the given one, and Clear removes every
            // stored instance.
            new MonoState().Set(other);
            Assert.Same(other, MonoState.Get<Stopwatch>());
            MonoState.Clear();
            Assert.Null(MonoState.Get<Stopwatch>(false));
        }

        [Fact]
        public void Log_AppendsToTheConfiguredFiles()
        {
            // The log paths are static Config, so they stay set for later tests.
            Config.ErrorLogFile = Path.Combine(folder, "error.log");
            Config.LogFile = Path.Combine(folder, "info.log");
            Log.Write(new Exception("boom"));
            string entry = new string('x', 10000);
            // 500 entries of 10000 characters should give exactly 5,000,000 'x' characters. That
            // means entries are appended with no separator, and the empty write adds nothing.
            for (int i = 0; i < 500; i++)
            {
                Log.Write(entry);
            }
            Log.Write("");

            // The files are polled because the writes may finish after Log.Write returns.
            Assert.Contains("boom", WaitForFile(Config.ErrorLogFile, 1));
            Assert.Equal(new string('x', 500 * entry.Length), WaitForFile(Config.LogFile, 500 * entry.Length));
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about 5 seconds), until the file exists and holds at
        /// least length bytes, then waits 50 ms more before reading.
        /// </summary>
        private static string WaitForFile(string file, int length)
        {
            // The length is read without opening the file, so the wait holds no handle that an
            // append could run into.
            for (int i = 0; i < 100 && (!File.Exists(file) || new FileInfo(file).Length < length); i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(50);
            return File.ReadAllText(file);
        }

        [Fact]
        public void IO_ChecksCreatesAndReadsFiles()
        {
            string dir = Path.Combine(folder, "io");
            // With false, DirectoryExists only checks. With true it creates the directory and
            // reports true.
            Assert.False(IO.DirectoryExists(dir, false));
            Assert.True(IO.DirectoryExists(dir, true));
            string file = Path.Combine(dir, "a.txt");
            Assert.False(IO.FileExists(file));
            // Reading a missing file gives an empty array, empty lines or "" instead of throwing.
            Assert.Empty(IO.FileReadAllBytes(file));
            Assert.Empty(IO.FileReadAllLines(file));
            Assert.Equal("", IO.FileReadAllText(file));

            File.WriteAllText(file, "one\ntwo");
            Assert.True(IO.FileExists(file));
            // "one\ntwo" is 7 bytes, and the reader splits a bare \n into two lines.
            Assert.Equal(7, IO.FileReadAllBytes(file).Length);
            Assert.Equal(new[] { "one", "two" }, IO.FileReadAllLines(file));
            Assert.Equal("one\ntwo", IO.FileReadAllText(file));
            // Each of the eight characters \ / : * ? " | > is replaced with an underscore.
            Assert.Equal("a_b_c_d_e_f_g_h_i", IO.FileNameFilter("a\\b/c:d*e?f\"g|h>i"));
        }

        [Fact]
        public void Utility_FormatsTextAndTimes()
        {
            // A word starts at each capital that follows a lower-case letter, so the run "ABC"
            // stays together.
            Assert.Equal("Hello World ABC", Utility.SplitWords("HelloWorldABC"));
            // Placeholders are filled from properties by name. A null becomes NULL, and a name
            // with no property, such as {Missing}, is left as written.
            Assert.Equal("x has NULL of {Missing}", Utility.Format("{Name} has {Count} of {Missing}", new { Name = "x", Count = (int?)null }));
            // With true, the string contains only letters and digits.
            Assert.Matches("^[A-Za-z0-9]{20}$", Utility.RandomString(20, true));
            Assert.Equal(30, Utility.RandomString(30, false).Length);

            // TimeZone is an hour offset: with 2, midnight UTC becomes 02:00 local.
            Config.TimeZone = 2;
            Assert.Equal(new DateTime(2020, 1, 1, 2, 0, 0), Utility.UtcToLocal(new DateTime(2020, 1, 1)));
            // BeigingNow runs 8 hours ahead of UTC, checked to within 0.1 hour either way.
            Assert.InRange(Utility.BeigingNow - DateTime.UtcNow, TimeSpan.FromHours(7.9), TimeSpan.FromHours(8.1));

            Assert.True(StringExd.IsMatch("abc123", @"^[a-z]+\d+$"));
            // An empty input is never a match, not even for ".*".
            Assert.False(StringExd.IsMatch("", ".*"));

            bool sleeping = true;
            Stopwatch watch = Stopwatch.StartNew();
            // Sleep runs while the ref flag is true: with true it lasts about the full 100 ms.
            ThreadSleep.Sleep(100, ref sleeping);
            Assert.True(watch.ElapsedMilliseconds >= 90);
            sleeping = false;
            watch.Restart();
            // With the flag false it returns well before the 5000 ms asked for.
            ThreadSleep.Sleep(5000, ref sleeping);
            Assert.True(watch.ElapsedMilliseconds < 1000);
        }

        [Fact]
        public void Utility_GetBarCodeBytesGivesABitmapOfBars()
        {
            byte[] bmp = Utility.GetBarCodeBytes("BB107");
            // The bytes form a BMP file, which starts with "BM".
            Assert.Equal("BM", Encoding.ASCII.GetString(bmp, 0, 2));
            using (Bitmap image = new Bitmap(new MemoryStream(bmp)))
            {
                // The columns checked fit the ten-module quiet zone of Code128Rendering at one
                // pixel per module: column 9 is the last white one and column 10 the first bar.
                // The right edge mirrors this, with the last bar at width minus 11.
                int y = image.Height / 2;
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(9, y).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(10, y).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(image.Width - 11, y).ToArgb());
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(image.Width - 10, y).ToArgb());
            }
        }

        [Fact]
        public void Utility_HttpPostAndHttpGetReadTheAnswer()
        {
            // Binding to port 0 makes the system choose a free port. The probe is stopped so that
            // HttpListener can take the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (HttpListener listener = new HttpListener())
            {
                string url = string.Format("http://127.0.0.1:{0}/echo/", port);
                listener.Prefixes.Add(url);
                listener.Start();
                // The server answers exactly two requests, echoing the query string, a "|" and the
                // body, so each reply shows where the client put its data.
                Thread server = new Thread(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        byte[] answer = Encoding.UTF8.GetBytes(context.Request.Url.Query + "|" + body);
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                });
                server.Start();

                // HttpPost sends its data as the body with no query, and the "ü" survives because
                // both body and answer are read as UTF-8.
                Assert.Equal("|a=1&b=ü", Utility.HttpPost(url, "a=1&b=ü", 5000));
                // HttpGet appends its data as a query string after "?" and sends no body.
                Assert.Equal("?q=2|", Utility.HttpGet(url, "q=2", 5000));
                // The join has a timeout, so a server that still waits for a request cannot hang
                // the test.
                server.Join(5000);
            }
        }
    }
}
