/*
 * Tests the business objects' lazy loading, caching, copying and serialization against a counting
 * database helper placed in the static Common.DatabaseHelper. The constructor installs a fresh
 * CountingDatabaseHelper before each test, and xUnit runs it for every test. Dispose clears the
 * static slot afterwards, so recorded calls never carry over between tests. Most assertions
 * compare db.Calls, the ordered list of lookups the objects made. That shows which loads happen
 * and that repeated property reads reuse the first result. The other tests cover attribute
 * editing, value formatting by data type, deep copies, DataContract round trips and two value
 * types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ElneRel.SmartDispo.BusinessObjects;
using Xunit;
using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;

namespace PELLERIX.Tests.BusinessObjects
{
    /// <summary>
    /// Counts every lookup and answers with fresh objects carrying the requested ID.
    /// </summary>
    class CountingDatabaseHelper : IDatabaseHelper
    {
        /// <summary>
        /// Each lookup appends its prefix and arguments, so GetAttributes(5, etDelivery) records
        /// "Attributes5/" followed by the enum's int value; tests compare this list in order.
        /// </summary>
        public List<string> Calls = new List<string>();
        /// <summary>
        /// GetCategory answers only from this dictionary, so tests fill it first; an ID that is not
        /// present throws KeyNotFoundException from the indexer.
        /// </summary>
        public Dictionary<long, Category> Categories = new Dictionary<long, Category>();

        public User GetUser(long userID) { Calls.Add("User" + userID); return new User(); }
        /// <summary>
        /// Always answers with one attribute of type 7 and text "db", so any entity that loads its
        /// attributes shows that value.
        /// </summary>
        public List<Attribute> GetAttributes(long entityID, int entityType) { Calls.Add("Attributes" + entityID + "/" + entityType); return new List<Attribute> { new Attribute { AttributeTypeID = 7, TextAttribute = "db" } }; }
        /// <summary>
        /// Returns null, yet the delivery test expects an empty Documents collection, so it relies
        /// on the entity turning null into an empty collection.
        /// </summary>
        public ObservableCollection<Document> GetDocuments(long entityID, int entityType) { Calls.Add("Documents" + entityID + "/" + entityType); return null; }
        public AttributeType GetAttributeType(long attributeTypeID) { Calls.Add("AttributeType" + attributeTypeID); return new AttributeType { AttributeTypeID = attributeTypeID }; }
        /// <summary>
        /// Returns the stored object itself, so tests can check identity with Assert.Same.
        /// </summary>
        public Category GetCategory(long categoryID) { Calls.Add("Category" + categoryID); return Categories[categoryID]; }
        public void StoreCategoryIsExpanded(long categoryID, bool isExpanded) { Calls.Add("Expanded" + categoryID + isExpanded); }
        /// <summary>
        /// These lookups return a new object carrying the requested ID, so a test can tell from the
        /// ID which load an accessor made.
        /// </summary>
        public Location GetLocation(long locationID) { Calls.Add("Location" + locationID); return new Location { LocationID = locationID }; }
        public Delivery GetDelivery(long deliveryID) { Calls.Add("Delivery" + deliveryID); return new Delivery { DeliveryID = deliveryID }; }
        public Asset GetAsset(long assetID) { Calls.Add("Asset" + assetID); return new Asset { AssetID = assetID }; }
        public OrderItem GetOrderItem(long orderItemID) { Calls.Add("OrderItem" + orderItemID); return new OrderItem { OrderItemID = orderItemID }; }
    }

    /// <summary>
    /// Common.DatabaseHelper is static, so every test that sets it lives in this one class.
    /// </summary>
    public class BusinessObjectsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so Calls starts empty each time.
        /// </summary>
        readonly CountingDatabaseHelper db = new CountingDatabaseHelper();

        /// <summary>
        /// The objects reach the database only through this static, so it must be set before any
        /// lazy property is read.
        /// </summary>
        public BusinessObjectsTests() { ElneRel.SmartDispo.BusinessObjects.Common.DatabaseHelper = db; }
        /// <summary>
        /// Resets the static after each test so no later test sees this helper.
        /// </summary>
        public void Dispose() { ElneRel.SmartDispo.BusinessObjects.Common.DatabaseHelper = null; }

        [Fact]
        public void EntityLoadsAttributesDocumentsAndUsersOnce()
        {
            // CreatedBy is set but DeletedBy is not, so exactly one user lookup is expected.
            var d = new Delivery { DeliveryID = 5, CreatedBy = 3 };
            Assert.Equal("db", d.GetAttributeStringValue(7));
            Assert.Equal("db", d.Attributes.Single().TextAttribute);
            Assert.Empty(d.Documents);
            Assert.Empty(d.Documents);
            Assert.Same(d.CreatedByUser, d.CreatedByUser);
            Assert.Null(d.DeletedByUser);
            // Three lookups in this order: attributes on the first attribute read, documents once
            // despite two reads, and user 3 once despite two reads; the DeletedByUser read adds no
            // call.
            Assert.Equal(new[] { "Attributes5/" + (int)EntityTypes.etDelivery, "Documents5/" + (int)EntityTypes.etDelivery, "User3" }, db.Calls);
        }

        [Fact]
        public void ReferencedObjectsReloadWhenTheirIdChanges()
        {
            var d = new Delivery { SourceLocationID = 1, DestinationLocationID = 2 };
            Assert.Equal(1, d.SourceLocation.LocationID);
            Assert.Same(d.SourceLocation, d.SourceLocation);
            // Changing the ID drops the cached location, so the next read loads Location3.
            d.SourceLocationID = 3;
            Assert.Equal(3, d.SourceLocation.LocationID);
            Assert.Equal(2, d.DestinationLocation.LocationID);
            // Setting the referenced object to null clears its ID as well.
            d.DestinationLocation = null;
            Assert.Null(d.DestinationLocationID);

            var item = new DeliveryItem { DeliveryID = 9, ItemID = 4, RefOrderItemID = 6 };
            Assert.Same(item.Item, item.Item);
            // Item is loaded as an asset keyed by ItemID, so the new ID forces an Asset8 lookup.
            item.ItemID = 8;
            Assert.Equal(8, item.Item.AssetID);
            Assert.Equal(6, item.RefOrderItem.OrderItemID);
            Assert.Same(item.Delivery, item.Delivery);

            var type = new AttributeType { LinkedAttributeTypeID = 11 };
            Assert.Same(type.LinkedAttributeType, type.LinkedAttributeType);
            type.LinkedAttributeTypeID = 12;
            Assert.Equal(12, type.LinkedAttributeType.AttributeTypeID);

            // Location1 and Location3 come from the ID change and Location2 appears once. Each
            // other object shows one lookup per ID, so repeated reads were served from the cache.
            Assert.Equal(new[] { "Location1", "Location3", "Location2", "Asset4", "Asset8", "OrderItem6", "Delivery9", "AttributeType11", "AttributeType12" }, db.Calls);
        }

        [Fact]
        public void CategoryPathFollowsParentsAndStopsAtACycle()
        {
            var root = new Category { CategoryID = 1, Name = "Root" };
            var sub = new Category { CategoryID = 2, Name = "Sub", ParentID = 1 };
            var leaf = new Category { CategoryID = 3, Name = "Leaf", ParentID = 2 };
            db.Categories[1] = root;
            db.Categories[2] = sub;
            // The path walks ParentID lookups from leaf to Sub (2) to Root (1), which has no
            // parent, and joins the names from the top with " / ".
            Assert.Equal("Root / Sub / Leaf", leaf.CategoryPath);

            // Root's parent becomes Sub, closing the cycle 2 → 1 → 2; the path must still end at
            // Root instead of looping.
            root.ParentID = 2;
            Assert.Equal("Root / Sub / Leaf", leaf.CategoryPath);
            Assert.Contains("Category2", db.Calls);

            leaf.ParentID = 1;
            // ParentCategory follows the changed ParentID to the stored root; a category without
            // ParentID has no parent.
            Assert.Same(root, leaf.ParentCategory);
            Assert.Null(new Category { Name = "Top" }.ParentCategory);
        }

        [Fact]
        public void CategoryTreeChildrenListsCategoriesThenAssetsAndChildrenChangedDropsAssetParents()
        {
            var first = new Category { CategoryID = 1, Name = "First" };
            var second = new Category { CategoryID = 2, Name = "Second" };
            db.Categories[1] = first;
            db.Categories[2] = second;
            var asset = new Asset { AssetID = 10, CategoryID = 1 };
            var node = new Category { CategoryID = 3 };
            node.Children.Add(new Category { CategoryID = 4 });
            node.Assets.Add(asset);
            // TreeChildren lists child categories first and assets after them.
            Assert.Equal(new object[] { node.Children[0], asset }, node.TreeChildren);

            Assert.Same(first, asset.ParentCategory);
            // Replacing the stored category leaves the asset's cached parent in place. Only
            // ChildrenChanged on the owning node drops it, so the next read loads category 1 again
            // and gets second.
            db.Categories[1] = second;
            Assert.Same(first, asset.ParentCategory);
            node.ChildrenChanged();
            Assert.Same(second, asset.ParentCategory);

            // Setting IsExpanded is persisted through StoreCategoryIsExpanded, recorded here as
            // "Expanded3True".
            node.IsExpanded = true;
            Assert.Contains("Expanded3True", db.Calls);
        }

        [Fact]
        public void AttributesAreSetReadAndRemovedByTypeId()
        {
            var c = new Configuration();
            // An assigned attribute list means nothing is loaded, which the final empty db.Calls
            // confirms.
            c.Attributes = new List<Attribute>();
            c.SetAttributeValue(1, "one");
            c.SetAttributeValue(2, 2.5);
            // Setting type 1 again replaces its value rather than adding a second attribute.
            c.SetAttributeValue(1, "uno");
            Assert.Equal("uno", c.GetAttributeStringValue(1));
            Assert.Equal(2.5, c.GetAttributeDoubleValue(2));
            // A type with no attribute yields null.
            Assert.Null(c.GetAttributeIntValue(3));

            c.RemoveAttribute(2);
            Assert.Equal("uno", c.GetAttributeStringValue(1));
            Assert.Null(c.GetAttribute(2));
            Assert.Empty(db.Calls);
        }

        [Theory]
        [InlineData(AttributeDataTypes.adtText, "t")]
        [InlineData(AttributeDataTypes.adtDouble, "1.5")]
        [InlineData(AttributeDataTypes.adtInteger, "4")]
        [InlineData(AttributeDataTypes.adtDateTime, "01/02/2024 00:00:00")]
        public void ValueAsStringShowsTheFieldOfTheDataType(AttributeDataTypes type, string expected)
        {
            // The invariant culture renders 2 January 2024 as "01/02/2024 00:00:00" and 1.5 with a
            // dot; the finally block restores the caller's culture.
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var a = new Attribute { TextAttribute = "t", DoubleAttribute = 1.5, IntAttribute = 4, DateTimeAttribute = new DateTime(2024, 1, 2) };
                a.AttributeType = new AttributeType { DataType = type };
                Assert.Equal(expected, a.ValueAsString);
                // With the type's field unset the value shows as empty, and with no AttributeType
                // at all IntAttribute 4 still shows "4".
                Assert.Equal("", new Attribute { AttributeType = a.AttributeType }.ValueAsString);
                Assert.Equal("4", new Attribute { IntAttribute = 4 }.ValueAsString);
            }
            finally { CultureInfo.CurrentCulture = saved; }
        }

        [Fact]
        public void CopyConstructorsCopyDeeplyAndKeepIds()
        {
            var d = new Delivery { DeliveryID = 1, Name = "D", SourceAddress = new Address(), DestinationAddress = new Address() };
            d.DeliveryItems.Add(new DeliveryItem { DeliveryItemID = 2, Amount = 3 });
            var copy = new Delivery(d);
            // The copy counts as equal to the original while its addresses and items are distinct
            // objects.
            Assert.Equal(d, copy);
            Assert.Equal("D", copy.Name);
            Assert.NotSame(d.SourceAddress, copy.SourceAddress);
            Assert.NotNull(copy.DestinationAddress);
            Assert.NotSame(d.DeliveryItems[0], copy.DeliveryItems[0]);
            Assert.Equal(3, copy.DeliveryItems[0].Amount);
            // Clearing the copy's items leaves the original's one item in place, so the list
            // itself is new.
            copy.DeliveryItems.Clear();
            Assert.Single(d.DeliveryItems);

            Assert.Equal(4, new AttributeGroup(new AttributeGroup { AttributeGroupID = 4 }).AttributeGroupID);
            var node = new Category { CategoryID = 5 };
            node.Assets.Add(new Asset { AssetID = 6 });
            Assert.Equal(6, new Category(node).Assets[0].AssetID);
        }

        /// <summary>
        /// Writes with a DataContractSerializer and reads back with the same serializer; Position
        /// goes back to 0 because WriteObject leaves the stream at its end.
        /// </summary>
        static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, value);
            stream.Position = 0;
            return (T)serializer.ReadObject(stream);
        }

        [Fact]
        public void EntitiesSurviveADataContractRoundTrip()
        {
            var d = new Delivery { DeliveryID = 1, Name = "Load", SourceLocationID = 2, SourceAddress = new Address() };
            d.DeliveryItems.Add(new DeliveryItem { DeliveryItemID = 3, Amount = 4, Comment = "c" });
            var back = RoundTrip(d);
            Assert.Equal(1, back.DeliveryID);
            Assert.Equal("Load", back.Name);
            Assert.Equal(2, back.SourceLocationID);
            Assert.NotNull(back.SourceAddress);
            Assert.Equal("c", back.DeliveryItems.Single().Comment);
            Assert.Equal(4, back.DeliveryItems.Single().Amount);
            // The deserialized delivery still loads attributes through the counting helper and
            // gets its "db" attribute.
            Assert.Equal("db", back.Attributes.Single().TextAttribute);

            var type = RoundTrip(new AttributeType { AttributeTypeID = 50, Name = "Weight", DataType = AttributeDataTypes.adtDouble });
            Assert.Equal(50, type.AttributeTypeID);
            Assert.Equal("Weight", type.Name);
            Assert.Equal(AttributeDataTypes.adtDouble, type.DataType);

            var history = RoundTrip(new History { HistoryID = 5, Message = "gate opened", ResourceType = ResourceTypes.rtDeliveryNote, ResourceID = 7 });
            Assert.Equal(5, history.HistoryID);
            Assert.Equal("gate opened", history.Message);
            Assert.Equal(ResourceTypes.rtDeliveryNote, history.ResourceType);
            // ResourceTypeStrings is indexed by the enum's int value and gives its display label.
            Assert.Equal("Lieferschein", ElneRel.SmartDispo.BusinessObjects.Common.ResourceTypeStrings[(int)history.ResourceType]);
            Assert.Equal(7, history.ResourceID);
        }
    }

    /// <summary>
    /// These value types need no database helper, so their tests sit outside the class that sets
    /// the static.
    /// </summary>
    public class ValueTypesTests
    {
        [Fact]
        public void CoordinateTextFormPutsLatitudeFirst()
        {
            // The constructor takes longitude first and latitude second, while both text forms
            // print latitude first with seven decimals.
            var c = new Coordinate(11.5, 48.1);
            Assert.Equal("48.1000000 / 11.5000000", c.ToString());
            Assert.Equal("48.1000000, 11.5000000", c.GoogleCoord);
            Assert.True(c.Valid);
            // Latitude 90 counts as invalid, as does longitude 181.
            Assert.False(new Coordinate(0, 90).Valid);
            Assert.False(new Coordinate(181, 0).Valid);
            // Text without a slash parses to the 0, 0 coordinate.
            Assert.Equal(new Coordinate(0, 0), new Coordinate("no slash"));
        }

        [Fact]
        public void OrderByItemDefaultsAndCheckedColumn()
        {
            Assert.False(OrderByItem.GetDefault("A").Single().Descending);
            var item = OrderByItem.GetDefaultDescending("Created At").Single();
            Assert.True(item.Descending);
            // CheckedColumn drops the space, turning "Created At" into "CreatedAt".
            Assert.Equal("CreatedAt", item.CheckedColumn());
        }
    }
}
