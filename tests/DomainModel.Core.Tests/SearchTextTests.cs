/*
 * Pins the exact SQL text that search parameters, parameter sets and sort fields produce, and the
 * JSON and XML that result DTOs and serialization contexts write. Most tests build a parameter or
 * sort on a DBField and compare its ToString or clause property to a literal, so any change in
 * spacing, quoting or operator wording fails here. The date test swaps the thread culture and
 * opens an ExampleExecutionContext with a time zone, then restores both, because the generated
 * text depends on them. The serialization test drives the JSON and XML contexts through one shared
 * Write routine, so both outputs describe the same tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using DomainModel.Core.Common;
using DomainModel.Core.Context;
using DomainModel.Core.DTOs;
using DomainModel.Core.Searching;
using DomainModel.Core.Serialization;
using Example;
using Newtonsoft.Json;
using Xunit;

namespace DomainModel.Core.Tests
{
    /// <summary>Search parameter and sort text, result DTOs, serialization contexts.</summary>
    public class SearchTextTests
    {
        /// <summary>
        /// Default column for the Where helper; its table-qualified form appears in most expected
        /// strings below.
        /// </summary>
        private static readonly DBField NameField = new DBField("Customer", "Name");

        /// <summary>
        /// Builds a one-off SearchParameter and returns its WHERE fragment. The third constructor
        /// argument is always null here, and field falls back to NameField when omitted. The class
        /// constraint lets the same helper take both strings and Key objects.
        /// </summary>
        private static string Where<T>(Operator op, T value, DBField field = null) where T : class
        {
            return new SearchParameter<T>("p", op, null, field ?? NameField, value).ToString();
        }

        [Fact]
        public void ParametersWriteTheirWhereTextForEachOperator()
        {
            // A single quote inside the value is doubled, so the literal stays valid SQL.
            Assert.Equal("Customer.Name = 'O''Brien'", Where(Operator.Equal, "O'Brien"));
            Assert.Equal("Customer.Name <> 'a'", Where(Operator.NotEqual, "a"));
            Assert.Equal("Customer.Name LIKE 'a%'", Where(Operator.StartsWith, "a"));
            Assert.Equal("Customer.Name LIKE '%a%'", Where(Operator.Contains, "a"));
            Assert.Equal("(Customer.Name IS NULL OR Customer.Name = 'a')", Where(Operator.IsNullOrEqual, "a"));
            Assert.Equal("SOUNDEX(Customer.Name) = SOUNDEX('a')", Where(Operator.SoundsLike, "a"));
            // Null and emptiness operators ignore the value passed, which is why a placeholder
            // value is given.
            Assert.Equal("Customer.Name IS NULL", Where(Operator.IsNull, "x"));
            Assert.Equal("Customer.Name IS NOT NULL", Where(Operator.IsNotNull, "x"));
            Assert.Equal("(Customer.Name IS NULL OR Customer.Name = '')", Where(Operator.IsEmpty, "x"));
            Assert.Equal("(Customer.Name IS NOT NULL AND Customer.Name <> '')", Where(Operator.IsNotEmpty, "x"));
            // A field built from a single name writes no table prefix.
            Assert.Equal("Name IN ('a')", Where(Operator.In, "a", new DBField("Name")));
            // Key values are written according to what they wrap: a Guid or a string is quoted,
            // with quotes doubled, and an integer is written bare.
            Assert.Equal("Customer.ID = '0f8fad5b-d9cb-469f-a165-70867728950e'", Where(Operator.Equal, new BLToolkit.EditableObjects.Key(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e")), new DBField("Customer", "ID")));
            Assert.Equal("Customer.Name = 'O''Hare'", Where(Operator.Equal, new BLToolkit.EditableObjects.Key("O'Hare")));
            Assert.Equal("Customer.Name = 4711", Where(Operator.Equal, new BLToolkit.EditableObjects.Key(4711)));
        }

        [Fact]
        public void ScalarAndMultiValueParametersFormatTheirValues()
        {
            // Scalar parameters format by value type: numbers bare, DateTime quoted as
            // month/day/year on a 12-hour clock, enums as their underlying integer.
            var age = new ScalarSearchParameter<int>("age", Operator.GreaterThanOrEqual, new DBField("Customer", "Age")) { Value = 18 };
            var born = new ScalarSearchParameter<DateTime>("born", Operator.LessThan, new DBField("Customer", "Born")) { Value = new DateTime(2024, 1, 2, 15, 4, 5) };
            var hue = new ScalarSearchParameter<EntityReferenceTests.Hue>("hue", Operator.Equal, new DBField("Customer", "Hue")) { Value = EntityReferenceTests.Hue.Dark };
            var codes = new MultiValueSearchParameter<string>("codes", Operator.In, new DBField("Customer", "Code"));
            codes.Values.Add("a'b");
            codes.Values.Add("c");
            var ids = new MultiValueSearchParameter<int>("ids", Operator.NotIn, new DBField("Customer", "ID"));
            ids.Values.Add(1);
            ids.Values.Add(2);

            Assert.Equal("Customer.Age >= 18", age.ToString());
            // The time 15:04:05 is written as 03:04:05 PM.
            Assert.Equal("Customer.Born < '01/02/2024 03:04:05 PM'", born.ToString());
            Assert.Equal("Customer.Hue = 2", hue.ToString());
            Assert.Equal("Customer.Code IN ('a''b', 'c')", codes.ToString());
            Assert.Equal("Customer.ID NOT IN (1, 2)", ids.ToString());
            // A multi-value parameter accepts only list operators such as In and NotIn; Equal is
            // rejected in the constructor.
            Assert.Throws<ArgumentException>(() => new MultiValueSearchParameter<int>("ids", Operator.Equal, NameField));
        }

        [Fact]
        public void HasValueClearAndResetFollowTheValue()
        {
            var name = new SearchParameter<string>("name", Operator.Equal, null, NameField, "Ann");
            var flag = new IsActiveSearchParameter("active", "Active", new DBField("Customer", "IsActive"), true);
            // The set is built with false, and the expected clause joins its members with OR.
            var set = new SearchParameterSet(false) { name, flag };

            // The IsActive flag writes its true value as 1, wrapped in its own parentheses.
            Assert.Equal("(Customer.Name = 'Ann' OR (Customer.IsActive = 1) )", set.CreateWhereClause());
            // Clear empties the values but keeps the parameters in the set, so they can still be
            // fetched and reset below.
            set.Clear();
            Assert.False(set.HasValue);
            Assert.Equal("", set.CreateWhereClause());
            // An empty string counts as no value, just as null does.
            name.Value = "";
            Assert.False(name.HasValue);
            // Reset brings back the value given at construction rather than clearing it, for both
            // the string parameter and the flag.
            name.Reset();
            flag.Reset();
            Assert.Equal("Ann", name.Value);
            Assert.True(flag.Value);
            // FriendlyName uses the explicit display name when one is given and falls back to the
            // parameter name otherwise.
            Assert.Equal("Active", flag.FriendlyName);
            Assert.Equal("name", name.FriendlyName);
            Assert.Same(name, set.GetParameter<string>("name"));
            // Lookup also checks the parameter kind: "active" exists but is not a scalar int
            // parameter, so null comes back.
            Assert.Null(set.GetScalarParameter<int>("active"));
        }

        [Fact]
        public void DateAndSubTypeParametersWriteTheirRanges()
        {
            // Saved so the finally block can restore the thread culture for other tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Dates are written the same way whatever the culture of the server thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The execution context supplies the time zone name, "EST", that the local-time
                // SQL functions receive.
                using (new ExampleExecutionContext(new TimeZoneInformation("EST", TimeZoneInfo.Utc)))
                {
                    // With these constructor flags and IsToDateInclusive set to false, the
                    // expected text has a strict upper bound and no IS NULL branch. The one-date
                    // form below instead allows nulls and compares the column converted to a local
                    // day.
                    var range = new DateRangeSearchParameter("d", new DBField("Visit", "On"), new DateTime(2024, 1, 2), new DateTime(2024, 2, 3), false, true) { IsToDateInclusive = false };
                    var local = new DateRangeSearchParameter("d", new DBField("Visit", "On"), new DateTime(2024, 1, 2));
                    var times = new DateTimeRangeSearchParameter("t", new DBField("Visit", "At"), true, true) { FromDateTime = new DateTime(2024, 1, 2, 13, 0, 0) };
                    var effective = new EffectiveOnDateTimeSearchParameter("e", new DBField("Plan", "Starts"), new DBField("Plan", "Ends"), false, true) { Value = new DateTime(2024, 1, 2, 9, 0, 0) };
                    // KindParameter maps the assigned type to a discriminator through
                    // GetTypeDescriminator, giving 7 for SpecialCustomer.
                    var kind = new KindParameter("kind", new DBField("Customer", "Kind")) { Value = typeof(SpecialCustomer) };

                    Assert.Equal("(Visit.On >= '01/02/2024')  AND (Visit.On < '02/03/2024') ", range.ToString());
                    Assert.Equal("(Visit.On IS NULL OR dbo.ufn_GetDay(dbo.ufn_GMTToLocal(Visit.On, 'EST')) >= '01/02/2024') ", local.ToString());
                    Assert.Equal("(Visit.At IS NULL OR Visit.At >= '01/02/2024 01:00:00 PM') ", times.ToString());
                    Assert.Equal("(Plan.Starts IS NULL OR Plan.Starts <= dbo.ufn_LocalToGMT('01/02/2024', 'EST')) AND (Plan.Ends IS NULL OR Plan.Ends >= dbo.ufn_LocalToGMT('01/02/2024', 'EST'))", effective.ToString());
                    Assert.Equal("Customer.Kind = 7", kind.ToString());
                    // A type outside the Customer hierarchy is refused on assignment.
                    Assert.Throws<InvalidOperationException>(() => kind.Value = typeof(string));
                    // Clear drops both ends of the range, so HasValue turns false.
                    range.Clear();
                    Assert.False(range.HasValue);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SortsWriteOrderByTextReversedAndReversedFirstOnly()
        {
            // The third DBSortField argument picks ascending (true) or descending (false), as the
            // expected clauses show.
            var sort = new Sort("s", new DBSortField("Customer", "Name", true, true), new DBSortField("Customer", "ID", false, true));
            // The leading true makes ReverseSortClause flip only the first field; ID keeps its
            // ASC.
            var firstOnly = new Sort("f", true, new DBSortField("Customer", "Name", true, true), new DBSortField("ID", true));

            Assert.Equal("Customer.Name ASC,Customer.ID DESC", sort.SortClause);
            Assert.Equal("Customer.Name DESC,Customer.ID ASC", sort.ReverseSortClause);
            Assert.Equal("Customer.Name DESC,ID ASC", firstOnly.ReverseSortClause);
            // A CTE sort field sorts by its alias, and the final false gives DESC.
            Assert.Equal("Total DESC", new CTESortField("Totals", "Amount", "Total", false).Sort);
            // Built without an alias, the field reports that it must be included in the select
            // list.
            Assert.True(new CTESortField("Totals", "Amount").MustIncludeInSelectList);
        }

        [Fact]
        public void CodeAndEnumSortFieldsSortByDescriptions()
        {
            // Code sort fields sort on the description column of a CodeEntry_ table named after
            // the code. The generic form takes the table suffix from the enum's
            // LookupTableEquivalent attribute, here Regions, and false selects DESC.
            var code = new CodeSortField("State");
            var typed = new CodeSortField<Region>(false);
            // Enum sort fields turn the column into a CASE expression that maps each underlying
            // value to its name, so rows sort by text. ReverseSort uses the alias.
            var byEnum = new EnumSortField<EntityReferenceTests.Hue>(new DBField("Customer", "Hue"), "HueText");
            // The object-based variant builds its CASE from AllValues, writing each
            // UnderlyingValue exactly as given (already quoted here) and each SortValue as a
            // quoted label.
            var byObject = new SizeSortField(new DBField("Customer", "Size"), "SizeText");

            Assert.Equal("CodeEntry_Description ASC", code.Sort);
            Assert.Equal("CodeEntry_State", code.TableName);
            Assert.Equal("State", code.SortTableName);
            Assert.Equal("CodeEntry_Regions", typed.TableName);
            Assert.Equal("CodeEntry_Description DESC", typed.Sort);
            Assert.Equal("CASE Customer.Hue WHEN 1 THEN 'Light' WHEN 2 THEN 'Dark' WHEN 9 THEN 'Unspecified' END", byEnum.FieldName);
            Assert.Equal("HueText DESC", byEnum.ReverseSort);
            Assert.True(byEnum.IsCalculated);
            Assert.Equal("CASE Customer.Size WHEN 'S' THEN 'Small' WHEN 'L' THEN 'Large' END", byObject.FieldName);
        }

        [Fact]
        public void SearchResultDtoWritesItemsAsArraysOfFieldValues()
        {
            // Secret carries JsonIgnore, but MaskedSecret is renamed to Secret, so the masked text
            // fills that slot. The second row leaves Extra at its default false.
            var items = new RowDto[] { new RowDto { Id = 1, Name = "Ann", Secret = "x", Extra = true }, new RowDto { Id = 2, Name = "Bob", Secret = "y" } };
            var writer = new StringWriter();

            // ToJSON writes each item as an array of values with no property names. The base-class
            // field comes first, and the masked value takes the position of the ignored Secret
            // field.
            new SearchResultDTO<RowDto>(items).ToJSON(writer);

            Assert.Equal("[[1,\"Ann\",\"masked x\",true],[2,\"Bob\",\"masked y\",false]]", writer.ToString());
            // Count comes from the items passed in, while TotalRows and MoreResultsExist come from
            // the constructor arguments.
            var page = new DTOPagedSearchResult<RowDto>(items, null, true, 10, 5);
            Assert.Equal(2, page.Count);
            Assert.Equal(10L, page.TotalRows);
            Assert.True(page.MoreResultsExist);
        }

        [Fact]
        public void SerializationContextsWriteNodesPropertiesAndChildrenAndJsonReadsBack()
        {
            var json = new StringWriter();
            Write(new JsonSerializationContext(new JsonTextWriter(json)));
            var xml = new StringBuilder();
            // The XML declaration is omitted so the output can be compared as a bare element.
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Write(new XmlSerializationContext(writer));

            // In JSON the node names customer and item do not appear: nodes become objects and
            // children become an array under the children name. XML writes properties as
            // attributes and wraps the children in an element named for the list.
            Assert.Equal("{\"name\":\"Ann\",\"items\":[{\"n\":1},{\"n\":2}]}", json.ToString());
            Assert.Equal("<customer name=\"Ann\"><items><item n=\"1\" /><item n=\"2\" /></items></customer>", xml.ToString());

            // Reads the same text back: ReadNode returns the top-level object as a dictionary, and
            // ReadNodeList returns the array under the given key.
            var read = new JsonDeserializationContext(json.ToString());
            Assert.Equal("Ann", read.ReadNode()["name"]);
            List<object> children = read.ReadNodeList("items");
            // JSON integers come back as long, hence 2L.
            Assert.Equal(2L, ((IDictionary)children[1])["n"]);
            // A top-level array is not an object, so the constructor throws.
            Assert.Throws<InvalidCastException>(() => new JsonDeserializationContext("[1]"));
        }

        /// <summary>
        /// Every WriteStart call is paired with its matching End in nested order. The output
        /// follows the order of the calls, so this sequence shapes both documents.
        /// </summary>
        private static void Write(SerializationContext context)
        {
            context.WriteStartNode("customer");
            context.WriteProperty("name", "Ann");
            context.WriteStartChildren("items");
            for (int n = 1; n <= 2; n++)
            {
                context.WriteStartNode("item");
                context.WriteProperty("n", n);
                context.WriteEndNode();
            }
            context.WriteEndChildren();
            context.WriteEndNode();
        }

        public class BaseDto : DTOBase
        {
            /// <summary>
            /// Declared on the base class; it is written first in each row array.
            /// </summary>
            public int Id;
        }

        public class RowDto : BaseDto
        {
            public string Name;
            [JsonIgnore]
            public string Secret;
            public bool Extra;

            /// <summary>
            /// Named Secret for JSON, so it takes the slot of the ignored field of the same name.
            /// </summary>
            [JSONPropertyName("Secret")]
            public string MaskedSecret { get { return "masked " + Secret; } }
        }

        /// <summary>
        /// Abstract subtype used only as the type that KindParameter maps to a discriminator.
        /// </summary>
        public abstract class SpecialCustomer : Customer
        {
            protected SpecialCustomer(BLToolkit.Reflection.InitContext ctx) : base(ctx) { }
        }

        public class KindParameter : SubTypeSearchParameter<Customer>
        {
            public KindParameter(string name, DBField field) : base(name, field) { }

            /// <summary>
            /// Any other type gives 0.
            /// </summary>
            protected override int GetTypeDescriminator(Type type) { return type == typeof(SpecialCustomer) ? 7 : 0; }
        }

        /// <summary>
        /// The attribute supplies the Regions suffix of the code table name that
        /// CodeSortField&lt;Region&gt; reports.
        /// </summary>
        [LookupTableEquivalent("Regions")]
        public enum Region { North, South }

        /// <summary>
        /// Supplies the SQL literal and the display text for one CASE branch of SizeSortField.
        /// </summary>
        public class Size : ISortAliasProvider
        {
            public string UnderlyingValue { get; set; }
            public string SortValue { get; set; }
        }

        public class SizeSortField : EnumObjectSortField<Size>
        {
            public SizeSortField(DBField field, string alias) : base(field, alias) { }

            protected override IEnumerable<Size> AllValues
            {
                get { return new[] { new Size { UnderlyingValue = "'S'", SortValue = "Small" }, new Size { UnderlyingValue = "'L'", SortValue = "Large" } }; }
            }
        }
    }
}
