/*
 * Exercises the DomainModel.Core services through small fixtures nested at the end: a context that
 * answers app settings from a fixed rule, an identity that authorizes no role, a flyweight catalog
 * that squares codes and counts creations, and a type with no default constructor. The first test
 * relies on construction making a context Current and on Dispose clearing it. The profile test
 * writes settings files beside the executing assembly and reloads them in a fresh AppDomain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using CatalogItems;
using DomainModel.Core.Common;
using DomainModel.Core.Common.Settings;
using DomainModel.Core.Common.Utility;
using DomainModel.Core.Context;
using DomainModel.Core.Exceptions;
using Example;
using Xunit;
using InvalidDataException = DomainModel.Core.Exceptions.InvalidDataException;

namespace DomainModel.Core.Tests
{
    /// <summary>Execution context, databases, settings, catalogs, warnings and exceptions.</summary>
    public class ContextTests
    {
        /// <summary>
        /// A fixed UTC+5 zone, so that the context clock can be compared against UtcNow plus five
        /// hours.
        /// </summary>
        private static readonly TimeZoneInfo PlusFive = TimeZoneInfo.CreateCustomTimeZone("plus5", TimeSpan.FromHours(5), "plus5", "plus5");

        [Fact]
        public void ExecutionContextIsCurrentUntilDisposedAndTellsTimeInItsZone()
        {
            // Constructing the context is what makes it Current. The roles passed here are what
            // ExecutionPrincipal.IsInRole answers from.
            var context = new SettingContext(new TimeZoneInformation("P5", PlusFive), Customer.EditRole);

            Assert.Same(context, DomainModelExecutionContext.Current);
            // A one-minute window each way covers the time between reading the two clocks. At
            // 10:00 UTC, for example, the context must read between 14:59 and 15:01.
            Assert.InRange(context.CurrentDateTime - DateTime.UtcNow.AddHours(5), TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(1));
            Assert.Equal(context.CurrentDateTime.Date, context.CurrentDate);
            Assert.True(context.ExecutionPrincipal.IsInRole(Customer.EditRole));
            Assert.False(context.ExecutionPrincipal.IsInRole("Other"));
            // SettingContext answers "stored" for "known" and an empty string for any other key.
            // The second assert shows that an empty value makes GetAppSetting fall back to the
            // given default.
            Assert.Equal("stored", context.GetAppSetting(new Setting("known"), "default"));
            Assert.Equal("default", context.GetAppSetting(new Setting("empty"), "default"));

            context.Dispose();
            Assert.Null(DomainModelExecutionContext.Current);
        }

        [Fact]
        public void DateTimeLockFixesTheTimeAndNestsWithTheOutermostInForce()
        {
            using (var context = new ExampleExecutionContext(new TimeZoneInformation("P5", PlusFive)))
            {
                var first = new DateTime(2024, 1, 2, 3, 4, 5);
                using (new CurrentDateTimeLock(first))
                {
                    // The outer lock pins the clock, and a nested lock with a later date does not
                    // move it while the outer lock is in force.
                    using (new CurrentDateTimeLock(new DateTime(2030, 1, 1)))
                        Assert.Equal(first, context.CurrentDateTime);
                    Assert.True(context.IsCurrentDateTimeLocked);
                    Assert.Equal(first.Date, context.CurrentDate);
                }
                Assert.False(context.IsCurrentDateTimeLocked);
            }
        }

        [Fact]
        public void OnlyAuthorizedStatusCountsAsARole()
        {
            // LicenseIdentity reports ModuleNotLicensed for every role, so IsInRole is false: a
            // status that is not an authorization grants no role.
            var principal = new ExamplePrincipal(new LicenseIdentity());

            Assert.False(principal.IsInRole("Reports"));
            Assert.Equal(AuthorizationStatus.ModuleNotLicensed, principal.GetAuthorizationStatus("Reports"));
            Assert.Equal("licensed", principal.Identity.Name);
        }

        [Fact]
        public void DatabaseParsesWhatItWritesAndChecksItsFields()
        {
            // The false fifth argument appears as enlist=false in the connection string. A
            // Database built without that argument parses back with ShouldEnlist true.
            var db = new Database("server", "store", "user", "secret", false);
            var trusted = new Database("server", "store", null, null, true, true);

            Assert.Equal("Server=server; database=store; User ID=user;Pwd=secret;Persist Security Info=True;enlist=false", db.CreateConnectionString());
            Assert.Equal(db, Database.Parse(db.CreateConnectionString()));
            Assert.False(Database.Parse(db.CreateConnectionString()).ShouldEnlist);
            Assert.True(Database.Parse(new Database("s", "d", "u", "p").CreateConnectionString()).ShouldEnlist);
            // Both == and Equals are checked, so the two equality paths must agree on a parsed
            // copy.
            Assert.True(Database.Parse(trusted.CreateConnectionString()) == trusted);
            // A database built with the true flags and no user or password is valid. One with an
            // empty password is not, and a null connection string parses to an invalid database.
            Assert.True(trusted.IsValid);
            Assert.False(new Database("server", "store", "user", "").IsValid);
            Assert.False(Database.Parse(null).IsValid);
            Assert.NotEqual(db, new Database("server", "other", "user", "secret"));
            // The two objects differ only in the enlist flag (false here, true by default), so the
            // hash code must not depend on that flag.
            Assert.Equal(new Database("server", "store", "user", "secret").GetHashCode(), db.GetHashCode());
        }

        [Fact]
        public void SetupFilesApplyPrimaryOverrideAndLocalOverrideInOrder()
        {
            // These values come from the setup files deployed with the tests, with later files
            // overriding earlier ones. A key found in none of them gives null.
            Assert.Equal("primary", ZenleZaSetupFileAppSettingStorage.GetAppSetting("Server"));
            Assert.Equal("2", ZenleZaSetupFileAppSettingStorage.GetAppSetting("Port"));
            Assert.Equal("local", ZenleZaSetupFileAppSettingStorage.GetAppSetting("Mode"));
            Assert.Equal("website", ZenleZaSetupFileAppSettingStorage.GetAppSetting("Theme"));
            Assert.Null(ZenleZaSetupFileAppSettingStorage.GetAppSetting("Missing"));
        }

        [Fact]
        public void ProfileSettingsSaveLoadRemoveAndSwitchProfiles()
        {
            // Starting from "default" keeps the test independent of a profile left selected by
            // another test.
            SettingsManager.SetProfile("default");
            SettingsManager settings = SettingsManager.Current;

            settings.SaveSetting("Window", "Title", "Main");
            // A Color is stored as text A:R:G:B together with its type name. Color.Red is
            // 255:255:0:0.
            settings.SaveSetting("Window", "Back", Color.Red);
            Assert.Equal("Main", settings.LoadString("Window", "Title", "none"));
            // Saving writes the profile's XML file in the executing folder at once, so the file
            // can be read back immediately.
            string file = File.ReadAllText(FileAndPathFunctions.GetExecutingPath() + "default.xml");
            Assert.Contains("<string>255:255:0:0</string>", file);
            Assert.Contains(typeof(Color).FullName, file);

            settings.RemoveSetting("Window", "Title");
            Assert.Equal("none", settings.LoadString("Window", "Title", "none"));
            // Section and key names that contain spaces must round-trip as well.
            settings.SaveSetting("My Section", "Last File", "a.txt");
            Assert.Equal("a.txt", settings.LoadString("My Section", "Last File", "none"));
            settings.RemoveSetting("My Section", "Last File");
            Assert.Equal("none", settings.LoadString("My Section", "Last File", "none"));

            // Switching profiles records the name under General/CurrentProfile. The same settings
            // object then reads the other profile, where Window/Back is absent. Switching back
            // finds the saved color again, returned as text.
            SettingsManager.SetProfile("other");
            Assert.Equal("other", SettingsManager.ProfileSettings.LoadString("General", "CurrentProfile", null));
            Assert.Equal("none", settings.LoadString("Window", "Back", "none"));
            SettingsManager.SetProfile("default");
            Assert.Equal("255:255:0:0", settings.LoadString("Window", "Back", "none"));

            // An old settings file beside the default profile's file is left in place at start.
            string old = FileAndPathFunctions.GetExecutingPath() + "settings.xml";
            File.WriteAllText(old, "<settings />");
            // A new AppDomain has fresh static state, so SettingsManager starts up again while the
            // old file is present.
            AppDomain domain = AppDomain.CreateDomain("settings", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(LoadInCurrentProfile);
                Assert.True(File.Exists(old));
            }
            finally
            {
                // The finally block unloads the domain before deleting the file, and it removes
                // the file even when the assert fails.
                AppDomain.Unload(domain);
                File.Delete(old);
            }
        }

        /// <summary>
        /// Static, so that DoCallBack can run it in the other domain without marshaling a test
        /// instance.
        /// </summary>
        private static void LoadInCurrentProfile() { SettingsManager.Current.LoadString("Window", "Back", "none"); }

        [Fact]
        public void FlyweightCatalogPreloadsAndCreatesEachItemOnce()
        {
            var catalog = new SquareCatalog();

            // Code 10 is preloaded as 100 and is not counted as a creation. Code 2 is created on
            // its first lookup and served from the catalog after that, which leaves Created at 1
            // and two items in the catalog.
            Assert.Equal(100, catalog[10]);
            Assert.Equal(4, catalog[2]);
            Assert.Equal(4, catalog[2]);
            Assert.Equal(1, catalog.Created);
            Assert.Equal(2, catalog.Items.Count);
            // A code of -1 goes to the base CreateCatalogItem, which throws InvalidDataException
            // with the code as Value.
            var unknown = Assert.Throws<InvalidDataException>(() => catalog[-1]);
            Assert.Equal(-1, unknown.Value);
        }

        [Fact]
        public void LazyAttributeCatalogFindsAttributedTypesByKey()
        {
            ReportCatalog catalog = Singleton<ReportCatalog>.Instance;

            Assert.Same(catalog, Singleton<ReportCatalog>.Instance);
            Assert.Equal("nightly", catalog["nightly"].Key);
            Assert.IsType<TimedReport>(catalog["daily"]);
            // The same instance comes back twice, so each item is created once and then kept.
            Assert.Same(catalog["daily"], catalog["daily"]);
            Assert.IsType<PlainReport>(catalog["plain"]);
            Assert.Throws<InvalidDataException>(() => catalog["weekly"]);
            Assert.IsType<Red>(Singleton<ColorCatalog>.Instance["red"]);
            // Two types share "big", so the lookup throws ArgumentException. Asserting it twice
            // checks that the failed lookup leaves nothing behind for a second try to return.
            Assert.Throws<ArgumentException>(() => Singleton<SizeCatalog>.Instance["big"]);
            Assert.Throws<ArgumentException>(() => Singleton<SizeCatalog>.Instance["big"]);
            // The type has no parameterless constructor, so Singleton's type initializer fails,
            // and the cause is a BusinessLogicException.
            var failed = Assert.Throws<TypeInitializationException>(() => Singleton<NoDefaultConstructor>.Instance);
            Assert.IsType<BusinessLogicException>(failed.InnerException);
        }

        [Fact]
        public void WarningsCompareByMessageAndSourceAndAreFoundBySource()
        {
            var warning = new GenericWarning("Check the date", "Visit");
            var list = new EntityWarningEventArgs(new Warning[] { new GenericWarning("General"), warning }).Warnings;

            // == compares message and source: the same pair is equal, dropping the source makes
            // the warnings differ, and a comparison with null is false rather than an exception.
            Assert.True(warning == new GenericWarning("Check the date", "Visit"));
            Assert.True(warning != new GenericWarning("Check the date"));
            Assert.False(warning == null);
            Assert.Equal("Check the date", (string)warning);
            // The list indexer finds a warning by its source and gives null for an unknown source.
            Assert.Same(warning, list["Visit"]);
            Assert.Null(list["Other"]);
        }

        [Fact]
        public void ExceptionsBuildTheirMessages()
        {
            // Each message is built from the field names or values passed in. A null field array
            // prints <Unspecified>, and the params overload hands the names back as
            // InvalidDataFields.
            Assert.Equal("Code must be unique.", new NonUniqueDataException("Code").Message);
            Assert.Equal("Required field Name has not been specified.", new RequiredDataMissingException("Name").Message);
            Assert.Equal("The combination of data in fields From,To is not valid.", new InvalidDataCombinationException(new[] { "From", "To" }).Message);
            Assert.Equal("The combination of data in fields <Unspecified> is not valid.", new InvalidDataCombinationException((string[])null).Message);
            Assert.Equal(new[] { "From", "To" }, new InvalidDataCombinationException("From", "To").InvalidDataFields);
            var denied = new AuthorizationException("Billing");
            Assert.Equal("Access to Billing Permission is denied", denied.Message);
            // An AuthorizationException carries UNAUTHORIZED_ERROR_CODE, while a plain
            // BusinessLogicException has code 0.
            Assert.Equal(AuthorizationException.UNAUTHORIZED_ERROR_CODE, denied.Code);
            Assert.Equal(0, new BusinessLogicException("rule").Code);
            Assert.Equal("Domain Model mismatch.", new InvalidDomainModelException().Message);
            Assert.Equal("'x' is not a valid code.", new InvalidDataException("code", "x").Message);
        }

        public class Setting : AppSettingType
        {
            public Setting(string key) : base(key, AppSettingStorage.Environment) { }
        }

        public class SettingContext : ExampleExecutionContext
        {
            public SettingContext(TimeZoneInformation timeZone, params string[] roles) : base(timeZone, roles) { }

            /// <summary>
            /// Overriding the one-argument form is enough: the test's two-argument calls reach it,
            /// as the "stored" result shows.
            /// </summary>
            public override string GetAppSetting(AppSettingType setting)
            {
                return setting.Key == "known" ? "stored" : "";
            }
        }

        public class LicenseIdentity : ExecutionIdentity
        {
            public override string Name { get { return "licensed"; } }

            public override AuthorizationStatus CheckAuthorization(string role) { return AuthorizationStatus.ModuleNotLicensed; }
        }

        public class SquareCatalog : FlyweightCatalog<SquareCatalog, int, int>
        {
            /// <summary>
            /// Counts the items that CreateCatalogItem built, so the test can prove that each code
            /// is built only once.
            /// </summary>
            public int Created;

            protected override void PreloadCatalog(Dictionary<int, int> catalog) { catalog.Add(10, 100); }

            protected override int CreateCatalogItem(int catalogCode)
            {
                // Negative codes go to the base implementation, which the test shows throwing
                // InvalidDataException.
                if (catalogCode < 0)
                    return base.CreateCatalogItem(catalogCode);
                Created++;
                return catalogCode * catalogCode;
            }
        }

        public class NoDefaultConstructor
        {
            public NoDefaultConstructor(int value) { }
        }
    }
}
