/*
 * Exercises entity references, lazy list proxies and member mappers. Customers are stored with raw
 * SQL; Items are in-memory editable objects. Proxies resolve their value from a registered handler
 * or through the manager by ID. They remember the original ID and value so RejectChanges can
 * restore them. List proxies load through their handler on first item access and report new,
 * deleted and modified items. Mappers convert DataRow columns to Key, XmlDocument and enum values,
 * giving Unspecified for null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using DomainModel.Core.Common;
using Example;
using Xunit;

namespace DomainModel.Core.Tests
{
    /// <summary>Entity references, lazy lists and member mappers.</summary>
    public class EntityReferenceTests : DatabaseTest
    {
        private Customer Stored(string name)
        {
            Sql(string.Format("INSERT INTO Customer (Name) VALUES ('{0}')", name));
            // The customer is loaded through the manager, so the returned object is the cached
            // instance that proxy lookups also return.
            return (Customer)Manager[new Key(Convert.ToInt32(Sql(string.Format("SELECT ID FROM Customer WHERE Name = '{0}'", name))))];
        }

        [Fact]
        public void ProxyLoadsThroughTheManagerAndTracksItsKey()
        {
            Customer ann = Stored("Ann"), bea = Stored("Bea");
            var proxy = new DomainEntityProxy<Customer>();
            var events = new List<string>();
            proxy.IDChanging += (s, e) => events.Add("changing");
            proxy.IDChanged += (s, e) => events.Add("changed");
            proxy.ValueChanged += (s, e) => events.Add("value");

            // Setting only the ID leaves the proxy unloaded.
            proxy.ID = ann.ID;
            Assert.False(proxy.IsLoaded);
            Assert.Same(ann, proxy.Peek());
            // Value resolves the customer through the manager and then marks the proxy loaded.
            Assert.Same(ann, proxy.Value);
            Assert.True(proxy.IsLoaded);
            // Accepting makes Ann the original, so the assignment below counts as a change.
            proxy.AcceptChanges();

            proxy.Value = bea;
            // Assigning Value fires IDChanging, then IDChanged, then ValueChanged.
            Assert.Equal(new[] { "changing", "changed", "value" }, events);
            Assert.True(proxy.IsDirty);
            Assert.Equal(ann.ID, proxy.OriginalID);
            Assert.Same(ann, proxy.OriginalValue);

            // Rejecting restores the original ID and value.
            proxy.RejectChanges();
            Assert.False(proxy.IsDirty);
            Assert.Same(ann, proxy.Value);
        }

        [Fact]
        public void ProxyPrefersARegisteredHandlerAndEmptyReferencesHaveNoValue()
        {
            Customer ann = Customer.Create(Model, "Ann");
            var proxy = new ReadOnlyDomainEntityProxy<Customer>();
            int calls = 0;
            proxy.RegisterHandler(p => { calls++; return ann; });

            Assert.Same(ann, proxy.Value);
            Assert.Same(ann, proxy.Value);
            // A registered handler is used instead of the manager. Its result is kept, so the
            // handler runs once.
            Assert.Equal(1, calls);

            var described = new DescribedDomainEntityProxy<NamedCustomer> { Description = "kept" };
            var named = (NamedCustomer)TypeAccessor.CreateInstanceEx(typeof(NamedCustomer), Core.DomainModel.CreateInitContext(Model));
            named.Name = "Named";
            described.RegisterHandler(p => named);
            described.ID = new Key(5);
            // Until the value is resolved, the proxy keeps the description that was set on it.
            Assert.Equal("kept", described.Description);
            Assert.Same(named, described.Value);
            // After resolving, the description comes from the IDescriptionSource entity. The
            // handler ignores the ID of 5 and returns named.
            Assert.Equal("Named", described.Description);

            var empty = new DomainEntityProxy<Customer>();
            Assert.False(empty.HasValue);
            Assert.Null(empty.Value);
            // The shared null reference has no value and an invalid or null ID.
            IEntityReference<Customer> none = NullProxy<Customer>.Instance;
            Assert.Null(none.Value);
            Assert.False(none.HasValue);
            Assert.True(Key.IsInvalidOrNull(none.ID));
        }

        [Fact]
        public void ListLoadsThroughItsHandlerOnceAndCountsBeforeLoading()
        {
            var list = new ItemList();
            int loads = 0;
            list.RegisterHandler(p => { loads++; return Items("a", "b", "c"); });
            list.RegisterGetCountHandler(p => 7);

            // The count handler answers Count without loading, so it reports 7 even though the
            // list will hold 3.
            Assert.Equal(7, list.Count);
            Assert.False(list.IsListLoaded);
            // Indexing loads the list. From then on Count and enumeration give the real 3 items,
            // and the handler has run once.
            Assert.Equal("b", list[1].Name);
            Assert.Equal(3, list.Count);
            Assert.Equal(3, list.Count());
            Assert.Equal(1, loads);
            // Loading does not make the list dirty.
            Assert.False(list.IsDirty);
        }

        [Fact]
        public void ListReportsNewDeletedAndModifiedItemsAndRejectsThem()
        {
            var list = new ItemList();
            list.RegisterHandler(p => Items("a", "b"));
            IListProxy<Item> view = list;

            list.Add(Item.Create("c"));
            // RemoveAt(0) deletes "a", so list[0] is now "b", which is then renamed to "B".
            list.RemoveAt(0);
            list[0].Name = "B";

            Assert.Equal(new[] { "c" }, view.NewItems.Select(i => i.Name));
            Assert.Equal(new[] { "a" }, view.DeletedItems.Select(i => i.Name));
            Assert.Equal(new[] { "B" }, view.ModifiedItems.Select(i => i.Name));
            Assert.True(list.IsDirty);

            // Rejecting drops the added item, restores the deleted one and undoes the rename.
            list.RejectChanges();
            Assert.Equal(new[] { "a", "b" }, list.Select(i => i.Name));
            Assert.Empty(view.NewItems);
            list[1].Name = "B";
            // Accepting makes the renamed "b" the new baseline, so the list is clean again.
            list.AcceptChanges();
            Assert.False(list.IsDirty);
        }

        [Fact]
        public void ReadOnlyListRefusesAddsAndPositionSensitiveListIsDirtyAfterReordering()
        {
            var readOnly = new ReadOnlyItemList();
            readOnly.RegisterHandler(p => Items("a"));
            // A read-only list refuses Add whether it was filled by a handler or by InitRange.
            Assert.Throws<InvalidOperationException>(() => readOnly.Add(Item.Create("b")));
            var initialized = new ReadOnlyItemList();
            initialized.InitRange(Items("a"));
            Assert.Throws<InvalidOperationException>(() => initialized.Add(Item.Create("b")));

            var ordered = new OrderedItemList();
            ordered.RegisterHandler(p => Items("b", "a"));
            var plain = new ItemList();
            plain.RegisterHandler(p => Items("b", "a"));

            // Both lists are loaded before sorting so the sort reorders the loaded items.
            ordered.EnsureLoaded();
            plain.EnsureLoaded();
            ordered.Sort((x, y) => string.CompareOrdinal(x.Name, y.Name));
            plain.Sort((x, y) => string.CompareOrdinal(x.Name, y.Name));

            Assert.Equal("a", ordered[0].Name);
            Assert.True(ordered.IsDirty);
            // Only the position-sensitive list counts a reordering as a change.
            Assert.False(plain.IsDirty);
        }

        [Fact]
        public void MemberMappersConvertColumnsToKeysXmlAndUnspecifiedEnums()
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("Document", typeof(string));
            table.Columns.Add("Color", typeof(string));
            table.Columns.Add("Shade", typeof(string));
            // Color is null so its mapper falls back to Unspecified; Shade holds the lowercase
            // name "dark".
            table.Rows.Add(5, "<a><b/></a>", null, "dark");

            var row = (MappedRow)Map.DataRowToObject(table.Rows[0], typeof(MappedRow));
            MemberMapper[] mappers = Map.GetObjectMapper(typeof(MappedRow));

            Assert.Equal(new Key(5), row.ID);
            Assert.Equal("b", row.Document.DocumentElement.FirstChild.Name);
            // Null maps to Hue.Unspecified and "dark" maps to Hue.Dark.
            Assert.Equal(Hue.Unspecified, row.Color);
            Assert.Equal(Hue.Dark, row.Shade);
            // GetValue reverses each mapping: Key back to int 5, XML back to text (re-serialized
            // as "<b />"), Unspecified back to null.
            Assert.Equal(5, mappers.Single(m => m.Name == "ID").GetValue(row));
            Assert.Equal("<a><b /></a>", mappers.Single(m => m.Name == "Document").GetValue(row));
            Assert.Null(mappers.Single(m => m.Name == "Color").GetValue(row));
            Assert.Equal(Hue.Dark, mappers.Single(m => m.Name == "Shade").GetValue(row));
        }

        private static EditableList<Item> Items(params string[] names)
        {
            var list = new EditableList<Item>();
            foreach (string name in names)
                list.Add(Item.Create(name), false);
            return list;
        }

        public abstract class Item : EditableObject
        {
            public abstract string Name { get; set; }

            public static Item Create(string name)
            {
                // CreateInstanceEx builds a concrete subclass of the abstract Item. AcceptChanges
                // makes the name the original value, so new items start clean.
                Item item = TypeAccessor<Item>.CreateInstanceEx();
                item.Name = name;
                item.AcceptChanges();
                return item;
            }
        }

        public abstract class NamedCustomer : Customer, IDescriptionSource
        {
            protected NamedCustomer(InitContext ctx) : base(ctx) { }

            /// <summary>
            /// The described proxy takes its text from here once the entity is resolved.
            /// </summary>
            public string Description { get { return Name; } }
        }

        public class ItemList : EditableListProxy<Item> { }

        public class ReadOnlyItemList : ReadOnlyEditableListProxy<Item> { }

        public class OrderedItemList : PositionSensitiveEditableListProxy<Item> { }

        public enum Hue { Light = 1, Dark = 2, Unspecified = 9 }

        public abstract class MappedRow : EditableObject
        {
            [MemberMapper(typeof(KeyValueMemberMapper))]
            public abstract Key ID { get; set; }

            [MemberMapper(typeof(XmlDocumentMemberMapper))]
            public abstract XmlDocument Document { get; set; }

            [MemberMapper(typeof(DefaultUnspecifiedEnumMemberMapper))]
            public abstract Hue Color { get; set; }

            [MemberMapper(typeof(DefaultUnspecifiedEnumMemberMapper))]
            public abstract Hue Shade { get; set; }
        }
    }
}
