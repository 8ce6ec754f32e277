/*
 * Exercises the diagnostics and utility helpers, mostly by calling a helper and asserting on its
 * exact output. Each xUnit test gets a fresh instance, and with it its own temp folder, created in
 * the constructor and removed with its contents in Dispose, so file tests never collide. Tests
 * that change process-wide state, such as trace listeners, switch levels or the encryption
 * provider, undo it in finally blocks because every test shares that state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DomainModel.Core.Common;
using DomainModel.Core.Common.Utility;
using DomainModel.Core.Common.Utility.Zip;
using DomainModel.Core.Diagnostics;
using Example;
using Xunit;

namespace DomainModel.Core.Tests
{
    /// <summary>Diagnostics and the utility classes.</summary>
    public class UtilityTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps repeated or parallel runs from sharing a folder.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "dm-tests-" + Guid.NewGuid().ToString("N"));

        public UtilityTests() { Directory.CreateDirectory(m_folder); }

        public void Dispose() { Directory.Delete(m_folder, true); }

        /// <summary>
        /// Writes text to a path under the test folder, creating any intermediate folders first,
        /// and returns the full path. The body has to spell out System.IO.File because this
        /// method's own name hides the type.
        /// </summary>
        private string File(string name, string text)
        {
            string path = Path.Combine(m_folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Collects everything traced so tests can assert on substrings.
        /// </summary>
        private sealed class Lines : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { Text.Append(message); }
            public override void WriteLine(string message) { Text.AppendLine(message); }
        }

        /// <summary>
        /// The helper's switch is a private static field, so reflection sets its level. If the
        /// field name no longer matches, the cast or GetValue throws and the test fails before
        /// tracing.
        /// </summary>
        private static void SetHelperLevel(TraceLevel level)
        {
            ((TraceSwitch)typeof(EventLogHelper).GetField("s_traceSwitch", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Level = level;
        }

        [Fact]
        public void TraceLinesReachTheListenersAtTheirLevels()
        {
            var lines = new Lines();
            Trace.Listeners.Add(lines);
            // The two switches are set independently. The helper at Warning lets an Error value
            // through but filters out an Info one.
            DomainModelTrace.TraceSwitch.Level = TraceLevel.Info;
            SetHelperLevel(TraceLevel.Warning);
            try
            {
                // Entering the domain model inside an execution context traces the switch to it,
                // with the same account ID prefix as the SQL line.
                using (new ExampleExecutionContext())
                using (new ExampleDomainModel())
                    SQLTrace.WriteLine("query {0}", 1);
                EventLogHelper.TraceValue(TraceLevel.Error, "shown", 1);
                EventLogHelper.TraceValue(TraceLevel.Info, "hidden", 2);
                // The level is raised to Verbose before the dictionary dump so that its line
                // appears.
                SetHelperLevel(TraceLevel.Verbose);
                EventLogHelper.DumpDictionaryToDebug(new Dictionary<string, int> { { "first", 3 } });
                // Passing ArgumentException makes the trace start at that inner exception, so the
                // outer message is left out.
                EventLogHelper.TraceException(new InvalidOperationException("outer", new ArgumentException("inner")), typeof(ArgumentException));

                string text = lines.Text.ToString();
                Assert.Contains("Account ID: 1::Setting Current Domain Model to ExampleDomainModel", text);
                Assert.Contains("Account ID: 1::query 1", text);
                Assert.Contains("shown = 1", text);
                Assert.DoesNotContain("hidden", text);
                Assert.Contains("first = 3", text);
                Assert.Contains("ArgumentException Message: inner", text);
                Assert.DoesNotContain("outer", text);
            }
            finally
            {
                // Restores the global listener list and both switch levels so later tests start
                // quiet.
                Trace.Listeners.Remove(lines);
                DomainModelTrace.TraceSwitch.Level = TraceLevel.Off;
                SetHelperLevel(TraceLevel.Off);
            }
        }

        [Fact]
        public void EventLogListenerWritesEntriesOfTheirType()
        {
            // A fresh log name on each run keeps entries from earlier runs out of the Single
            // queries below.
            string log = "DomainModelTests" + Environment.TickCount % 100000;
            // The argument is the log name and the source, joined by a bar.
            var listener = new ZenleZaEventLogTraceListener(log + "|DomainModelTests");

            listener.WriteLine("plain line");
            // A message with the failure wording becomes an Error entry. A category of Warning
            // sets the entry type, and any other category is prefixed to the message and stays
            // Information.
            listener.WriteLine("Save failed. Error was: disk full");
            listener.WriteLine("careful", "Warning");
            listener.WriteLine("saved", "Billing");
            Trace.Listeners.Add(listener);
            // The format has two placeholders but only one argument. The call still returns
            // normally, and the listener records a "Trace failed." Error entry instead.
            try { DomainModelTrace.WriteLine("{0} {1}", "one"); }
            finally { Trace.Listeners.Remove(listener); }

            EventLogEntry[] entries = new EventLog(log).Entries.Cast<EventLogEntry>().ToArray();
            Assert.Equal(EventLogEntryType.Information, entries.Single(e => e.Message.StartsWith("plain line")).EntryType);
            Assert.Equal(EventLogEntryType.Error, entries.Single(e => e.Message.Contains("disk full")).EntryType);
            Assert.Equal(EventLogEntryType.Warning, entries.Single(e => e.Message == "careful").EntryType);
            Assert.Equal(EventLogEntryType.Information, entries.Single(e => e.Message.StartsWith("Billing: saved")).EntryType);
            Assert.Equal(EventLogEntryType.Error, entries.Single(e => e.Message.StartsWith("Trace failed.")).EntryType);
        }

        [Fact]
        public void StringFunctionsFixCaseFormatExceptionsAndReadTokens()
        {
            // FixCase capitalizes each word and lowers the rest, yet the all-lowercase "iii" comes
            // back unchanged.
            Assert.Equal("Sylvania", StringFunctions.FixCase("SYLVANIA"));
            Assert.Equal("John Smith", StringFunctions.FixCase("john smith"));
            Assert.Equal("iii", StringFunctions.FixCase("iii"));
            var error = new InvalidOperationException("outer", new ArgumentException("inner"));
            string formatted = StringFunctions.FormatException(error);
            Assert.StartsWith("InvalidOperationException Message: outer", formatted);
            Assert.Contains("ArgumentException Message: inner", formatted);
            // With a type, formatting starts at the first exception of that type in the inner
            // chain. GetExceptionMessage falls back to the outer message when no exception of that
            // type is found.
            Assert.StartsWith("ArgumentException Message: inner", StringFunctions.FormatException(error, typeof(ArgumentException)));
            Assert.Equal("outer", StringFunctions.GetExceptionMessage(error, typeof(FormatException)));
            // With one token, the result is the text between its first and second occurrences.
            // With two, it runs from after the first token to the second, or to the end when no
            // second follows: "PR_100x150.JPG" gives "150.JPG".
            Assert.Equal("25", StringFunctions.GetStringValueBetweenToken("2008_25_PR_100x150.JPG", "_"));
            Assert.Equal("150.JPG", StringFunctions.GetStringValueBetweenToken("PR_100x150.JPG", "x", "_"));
            Assert.Equal(3, StringFunctions.CountOfChar("a.b.c.", '.'));
            Assert.True(StringFunctions.IsNumeric("12.5"));
            Assert.False(StringFunctions.IsNumeric("twelve"));
            // ListContains ignores case by default; passing false makes it case-sensitive.
            Assert.True(StringFunctions.ListContains(new List<string> { "Alpha" }, "ALPHA"));
            Assert.False(StringFunctions.ListContains(new List<string> { "Alpha" }, "ALPHA", false));
        }

        [Fact]
        public void DateFunctionsParseAndFormat()
        {
            var afternoon = new DateTime(2024, 3, 7, 14, 5, 30);

            // Eight digits read as month, day and four-digit year; six digits read as month, day
            // and two-digit year.
            Assert.Equal(new DateTime(2024, 3, 15), DateFunctions.Parse8DigitDate("03152024"));
            Assert.Equal(new DateTime(2024, 3, 15), DateFunctions.Parse6DigitDate("031524"));
            Assert.Null(DateFunctions.ParseNullableDate(""));
            // A bare hour gains ":00", and text that is not a time throws.
            Assert.Equal("9:00", DateFunctions.ParseTime("9"));
            Assert.Equal("9:30", DateFunctions.ParseTime("9:30"));
            Assert.Throws<ArgumentException>(() => DateFunctions.ParseTime("nine"));
            Assert.True(DateFunctions.IsDateValueOnly("3/7/2024"));
            Assert.False(DateFunctions.IsDateValueOnly("3/7/2024 2:05"));
            // Times print on a 12-hour clock with lowercase am/pm; the abbreviated form drops
            // leading zeros and the year.
            Assert.Equal("03/07/2024 02:05 pm", DateFunctions.ToDateTimeString(afternoon));
            Assert.Equal("3/7 2:05 pm", DateFunctions.ToAbbreviatedDateTimeString(afternoon));
            Assert.Equal("unknown", DateFunctions.ToDateString(null, "unknown"));
            // Seconds are dropped, not rounded: 30 seconds still gives minute 5.
            Assert.Equal(new DateTime(2024, 3, 7, 14, 5, 0), DateFunctions.ToMinutePrecision(afternoon));
            // Age counts whole years completed, so a birthday already passed in the target year
            // counts. The second case falls exactly on the anniversary and still yields 1.
            Assert.Equal(40, DateFunctions.GetAgeAsOf(new DateTime(1984, 3, 1), afternoon));
            Assert.Equal(1, DateFunctions.GetAgeAsOf(new DateTime(2022, 3, 7), new DateTime(2023, 3, 7)));
        }

        [Fact]
        public void IsFutureDateTimeGivesItsBands()
        {
            var now = new DateTime(2024, 3, 7, 14, 5, 30);

            // Past times are DefinitelyNo, even 10 seconds back. Two minutes ahead is
            // Indeterminate, 15.9 minutes Likely, and 16 minutes or any time on a later day
            // DefinitelyYes.
            Assert.Equal(FutureDateTimeProbability.DefinitelyNo, DateFunctions.IsFutureDateTime(now.AddMinutes(-1), now));
            Assert.Equal(FutureDateTimeProbability.DefinitelyNo, DateFunctions.IsFutureDateTime(now.AddSeconds(-10), now));
            Assert.Equal(FutureDateTimeProbability.Indeterminate, DateFunctions.IsFutureDateTime(now.AddMinutes(2), now));
            Assert.Equal(FutureDateTimeProbability.Likely, DateFunctions.IsFutureDateTime(now.AddMinutes(15.9), now));
            Assert.Equal(FutureDateTimeProbability.DefinitelyYes, DateFunctions.IsFutureDateTime(now.AddMinutes(16), now));
            Assert.Equal(FutureDateTimeProbability.DefinitelyYes, DateFunctions.IsFutureDateTime(now.Date.AddDays(1), now));
        }

        [Fact]
        public void FoldersCopyDeleteAndGiveRelativePaths()
        {
            File(Path.Combine("source", "a.txt"), "a");
            File(Path.Combine("source", "inner", "b.txt"), "b");
            string target = Path.Combine(m_folder, "target");

            // Copies files in nested folders as well as top-level ones.
            FileAndPathFunctions.CopyDirectory(Path.Combine(m_folder, "source"), target);

            Assert.Equal("b", System.IO.File.ReadAllText(Path.Combine(target, "inner", "b.txt")));
            // Without true, DeleteDirectory removes every file but keeps the folder; with true it
            // removes the folder itself.
            FileAndPathFunctions.DeleteDirectory(target);
            Assert.True(Directory.Exists(target));
            Assert.Empty(Directory.GetFiles(target, "*", SearchOption.AllDirectories));
            FileAndPathFunctions.DeleteDirectory(target, true);
            Assert.False(Directory.Exists(target));
            // From /a/b/c to /a/d/e.txt, the path climbs two levels to /a and then descends, using
            // the platform separator.
            Assert.Equal(Path.Combine("..", "..", "d", "e.txt"), FileAndPathFunctions.RelativePathTo("/a/b/c", "/a/d/e.txt"));
            // A local file URI is read like any other URL.
            Assert.Equal("a", FileAndPathFunctions.LoadFileFromUrl(new Uri(Path.Combine(m_folder, "source", "a.txt")).AbsoluteUri));
        }

        [Fact]
        public void ZipFilesHoldEntriesThatReadBack()
        {
            string zipPath = Path.Combine(m_folder, "files.zip");
            // The list overload stores each file under its bare file name, in list order. The
            // dictionary overload names entries by key and writes into the caller's stream.
            FileAndPathFunctions.ZipFiles(new List<string> { File("one.txt", "first"), File("two.txt", "second") }, zipPath);
            var output = new MemoryStream();
            FileAndPathFunctions.ZipFiles(new Dictionary<string, Stream> { { "made.txt", new MemoryStream(Encoding.UTF8.GetBytes("made")) } }, output);

            using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipPath))
            {
                Assert.Equal(new[] { "one.txt", "two.txt" }, archive.Entries.Select(e => e.FullName));
                using (var reader = new StreamReader(archive.GetEntry("two.txt").Open()))
                    Assert.Equal("second", reader.ReadToEnd());
            }
            // The caller's stream is still open after writing and positioned at its end, so it is
            // rewound before reading.
            output.Position = 0;
            using (var archive = new ZipArchive(output))
            using (var reader = new StreamReader(archive.Entries.Single().Open()))
                Assert.Equal("made", reader.ReadToEnd());
            // The checksum of the nine ASCII digits is compared with a fixed expected value, which
            // pins both the table and the algorithm.
            Assert.Equal(0xCBF43926u, new CRC32().GetCrc32(new MemoryStream(Encoding.ASCII.GetBytes("123456789"))));
        }

        [Fact]
        public void EncryptorEncoderRoundTripsTextAndFiles()
        {
            // Encryption uses one process-wide provider, so the same text encrypts to the same
            // string; the file check below relies on that.
            string secret = EncryptorEncoder.EncryptEncode("patient note");
            string path = Path.Combine(m_folder, "note.enc");

            Assert.NotEqual("patient note", secret);
            Assert.Equal("patient note", EncryptorEncoder.DecodeDecrypt(secret));
            EncryptorEncoder.EncryptEncodeFile(path, "filed note");
            Assert.Equal(EncryptorEncoder.EncryptEncode("filed note"), System.IO.File.ReadAllText(path));
            Assert.Equal("filed note", EncryptorEncoder.DecodeDecryptFile(path));

            // ChangeProvider returns the previous provider so the finally block can put it back
            // for other tests.
            SymmetricAlgorithm old = EncryptorEncoder.ChangeProvider(new TripleDESCryptoServiceProvider { Key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray(), IV = new byte[8] });
            try
            {
                // A different key gives different ciphertext for the same text, yet still
                // round-trips.
                Assert.NotEqual(secret, EncryptorEncoder.EncryptEncode("patient note"));
                Assert.Equal("patient note", EncryptorEncoder.DecodeDecrypt(EncryptorEncoder.EncryptEncode("patient note")));
            }
            finally
            {
                EncryptorEncoder.ChangeProvider(old);
            }
        }

        [Fact]
        public void CompileEngineRunsCompiledCode()
        {
            // The source records its effects in AppDomain data slots, so the test can observe a
            // type it cannot reference at compile time.
            const string code = @"
public class Greeter
{
    public string Prefix = ""Hello "";
    public Greeter() { }
    public Greeter(string prefix) { Prefix = prefix; }
    public static void Main() { System.AppDomain.CurrentDomain.SetData(""compiled.main"", ""ran""); }
    public void Greet(string name) { System.AppDomain.CurrentDomain.SetData(""compiled.greet"", Prefix + name); }
}";
            // Run invokes the static Main. The engine built with "Greet" calls that instance
            // method through RunInstance, passing the trailing argument as the name.
            new CompileEngine(code).Run();
            new CompileEngine(code, "Greet").RunInstance("greeter", "Ann");
            // GetInstance picks the constructor by the arguments passed: none keeps the default
            // prefix, and one string replaces it.
            object greeter = new CompileEngine(code).GetInstance("Greeter");

            Assert.Equal("ran", AppDomain.CurrentDomain.GetData("compiled.main"));
            Assert.Equal("Hello Ann", AppDomain.CurrentDomain.GetData("compiled.greet"));
            Assert.Equal("Hello ", greeter.GetType().GetField("Prefix").GetValue(greeter));
            object hi = new CompileEngine(code).GetInstance("Greeter", "Hi ");
            Assert.Equal("Hi ", hi.GetType().GetField("Prefix").GetValue(hi));
        }

        [Fact]
        public void MedicalAlertIconsDrawShapesOverTheBackground()
        {
            // The spec is a pipe-separated list of shape_color entries. An empty spec gives only
            // the background, and the corner pixel stays white, so the shapes leave the edges
            // uncovered. Colors may be named or given as 0x hex.
            using (Bitmap empty = MedicalAlertIconBuilder.BuildMedicalAlertIcon("", new Size(40, 20), Color.White, false))
            using (Bitmap square = MedicalAlertIconBuilder.BuildMedicalAlertIcon("bogus_red|square_blue|circle_nocolor", new Size(40, 20), Color.White, false))
            using (Bitmap rotated = MedicalAlertIconBuilder.BuildMedicalAlertIcon("square_0x112233", new Size(40, 20), Color.White, true))
            {
                Assert.Equal(new Size(40, 20), empty.Size);
                Assert.Equal(Color.White.ToArgb(), empty.GetPixel(20, 10).ToArgb());
                Assert.Equal(Color.FromArgb(0x66, 0x99, 0xCC).ToArgb(), square.GetPixel(20, 10).ToArgb());
                Assert.Equal(Color.White.ToArgb(), square.GetPixel(1, 1).ToArgb());
                // The true flag rotates the bitmap, swapping width and height.
                Assert.Equal(new Size(20, 40), rotated.Size);
                Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), rotated.GetPixel(10, 20).ToArgb());
            }
        }

        [Fact]
        public void ObservableXmlReaderCallsObserversWithThePath()
        {
            var all = new List<string>();
            var named = new List<string>();
            // An observer attached without a name sees every element start, while a named one sees
            // only matching elements. An observer may detach another while the document is being
            // read.
            var reader = new ObservableXmlTextReader(new MemoryStream(Encoding.UTF8.GetBytes("<a><b><c/></b><b/><d/></a>")));
            XmlObserverHandler everything = r => all.Add(r.Name);
            reader.Attach(everything);
            reader.Attach("b", r => named.Add(r.FullPathName));
            reader.Attach("d", r => r.Detach(everything));

            reader.ReadToEnd();

            // Each element is reported once, when it starts; end tags and self-closing tags add no
            // extra entries.
            Assert.Equal(new[] { "a", "b", "c", "b", "d" }, all);
            // FullPathName joins the ancestor names and the current name with backslashes.
            Assert.Equal(new[] { "a\\b", "a\\b" }, named);
            var path = new ObservableXmlTextReader(new MemoryStream(Encoding.UTF8.GetBytes("<a><b><c></c><d/></b></a>")));
            // The path tracks end tags: after c closes, d is reported under a\b rather than a\b\c.
            while (path.Read() && path.Name != "c") { }
            Assert.Equal("a\\b\\c", path.FullPathName);
            while (path.Read() && path.Name != "d") { }
            Assert.Equal("a\\b\\d", path.FullPathName);
        }

        [Fact]
        public void EnumAndLookupAttributesGiveDisplayTextAndCodes()
        {
            // Display text comes from EnumDisplayText when present, otherwise the member name.
            // Unknown text parses to the zero value, None, instead of throwing.
            Assert.Equal("Very dark", new EnumWrapper<Shade>(Shade.Dark).ToString());
            Assert.Equal("Light", EnumDisplayTextAttribute.GetEnumDisplayText(Shade.Light));
            Assert.Equal(Shade.Dark, EnumWrapper<Shade>.ParseIncludingDisplay("Very dark"));
            Assert.Equal(Shade.Light, EnumWrapper<Shade>.ParseIncludingDisplay("Light"));
            Assert.Equal(Shade.None, EnumWrapper<Shade>.ParseIncludingDisplay("purple"));
            // Without a LookupCode, the code is the numeric value. Matching by code ignores case
            // and also accepts the member name, and an unknown code throws.
            Assert.Equal("D", LookupCodeAttribute.GetLookupCode(Shade.Dark));
            Assert.Equal("1", LookupCodeAttribute.GetLookupCode(Shade.Light));
            Assert.Equal(Shade.Dark, LookupCodeAttribute.GetEnumValueFromCode<Shade>("d"));
            Assert.Equal(Shade.Light, LookupCodeAttribute.GetEnumValueFromCode<Shade>("light"));
            Assert.Throws<ArgumentOutOfRangeException>(() => LookupCodeAttribute.GetEnumValueFromCode<Shade>("x"));
            Assert.Equal("Shades", LookupTableEquivalentAttribute.GetLookupEquivalent(typeof(Shade)));
            Assert.Null(LookupTableEquivalentAttribute.GetLookupEquivalent(typeof(string)));
            Assert.True(LookupExcludeAttribute.GetLookupExclude(Shade.None));
            Assert.False(LookupExcludeAttribute.GetLookupExclude(Shade.Dark));
        }

        [Fact]
        public void StatesAndZipCodesParseAndPrint()
        {
            // Postal codes and state names match regardless of case. Blank input maps to
            // UnspecifiedState, and an unknown code throws unless false is passed.
            Assert.Equal("New York", USState.FromPostalCode("NY").StateName);
            Assert.Equal("TX", USState.FromStateName("texas").PostalCode);
            Assert.Same(USState.UnspecifiedState, USState.FromPostalCode(" "));
            Assert.Same(USState.UnspecifiedState, USState.FromPostalCode("ZZ", false));
            Assert.Throws<ArgumentOutOfRangeException>(() => USState.FromPostalCode("ZZ"));
            Assert.Throws<ArgumentOutOfRangeException>(() => USState.FromStateName("Atlantis"));
            // The == operator compares values, so a new instance with the same name and code
            // equals the looked-up one.
            Assert.True(USState.FromPostalCode("DC") == new USState("District of Columbia", "DC"));

            // A string converts implicitly and is split at the hyphen into ZIP and plus-four; a
            // plain five-digit ZIP prints with no suffix.
            ZipCode zip = "12345-6789";
            Assert.Equal("12345", zip.Zip);
            Assert.Equal("6789", zip.PlusFour);
            Assert.Equal("12345-6789", zip.ToString());
            Assert.Equal("12345", ZipCode.ParseZipCode("12345").ToString());
        }

        [Fact]
        public void PreferredDeliveryListTriesPhonesByRoleThenAnyEmail()
        {
            // Entries are tried in order: mobile, primary and work phones, then an email of any
            // role. Primary holds the same type as Type in every entry.
            ContactPointSpecification[] list = ContactPointSpecification.GetPreferredDeliveryAddressList();

            Assert.Equal(new ContactPointRole?[] { ContactPointRole.Mobile, ContactPointRole.Primary, ContactPointRole.Work, null }, list.Select(s => s.Role));
            Assert.Equal(new[] { ContactPointType.Phone, ContactPointType.Phone, ContactPointType.Phone, ContactPointType.Email }, list.Select(s => s.Type).ToArray());
            Assert.Equal(new ContactPointType?[] { ContactPointType.Phone, ContactPointType.Phone, ContactPointType.Phone, ContactPointType.Email }, list.Select(s => s.Primary));
        }

        /// <summary>
        /// The tests above read the exclusion flag, display text and codes from these attributes.
        /// </summary>
        [LookupTableEquivalent("Shades")]
        public enum Shade
        {
            [LookupExclude] None,
            Light,
            [EnumDisplayText("Very dark"), LookupCode("D")] Dark
        }
    }
}
