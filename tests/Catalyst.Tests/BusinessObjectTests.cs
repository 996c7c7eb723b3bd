/*
 * Exercises BusinessObject against the seeded SQLite tables of DbTest: typed reads of mapped
 * columns, caching of values under lazy loading, writes through SetValue, and relations found by
 * foreign key, by referencing table or through a link table. The tests also cover loading from
 * each kind of source and saving with several kinds of user id. Objects are loaded from a query's
 * first row, and the results are checked with raw SQL through Execute. Each test starts from a
 * fresh database and an empty HttpRuntime cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using SubSonic;
using Xunit;

namespace Catalyst.Tests
{
    public class BusinessObjectTests : DbTest
    {
        /// <summary>
        /// Only the first row is used, so a query that returns no row throws.
        /// </summary>
        static T Load<T>(string sql) where T : BusinessObject<T>, new()
        {
            T item = new T();
            item.Load(Table(sql).Rows[0]);
            return item;
        }

        [Fact]
        public void GetObjectValue_gives_typed_enum_and_null_boolean_values_cached_while_lazy()
        {
            Owner ann = Load<Owner>("SELECT * FROM Owners WHERE OwnerID = 1");
            Owner bob = Load<Owner>("SELECT * FROM Owners WHERE OwnerID = 2");
            Assert.Equal("Ann", ann.GetObjectValue<string>("Name"));
            Assert.Equal(OwnerKind.Person, ann.GetObjectValue<OwnerKind>("Kind"));
            Assert.True(ann.GetObjectValue<bool>("Active"));
            Assert.Equal(OwnerKind.Company, bob.GetObjectValue("Kind"));
            // Bob's Active is NULL in the seed data and reads as false.
            Assert.Equal(false, bob.GetObjectValue("Active"));

            ann.SetColumnValue("Name", "Zed");
            // While UseLazyLoading is true, the value read earlier is served from cache and
            // ignores SetColumnValue. Once it is false, the column is read again.
            Assert.Equal("Ann", ann.GetObjectValue("Name"));
            ann.UseLazyLoading = false;
            Assert.Equal("Zed", ann.GetObjectValue("Name"));
            // Assert.Throws checks the exact type, so an unknown name must throw Exception itself
            // and not a subclass.
            Assert.Throws<Exception>(() => ann.GetObjectValue("Nope"));
        }

        [Fact]
        public void SetValue_writes_the_column_and_the_foreign_key_from_a_related_object()
        {
            Item item = new Item();
            item.SetValue("Title", "cup");
            // The lower-case "owner" must still find the Owner relation. Passing Cid's object
            // writes his key, 3, into OwnerID.
            item.SetValue("owner", Load<Owner>("SELECT * FROM Owners WHERE OwnerID = 3"));
            Assert.Equal("cup", item.GetColumnValue("Title"));
            // The expected 3 is an int, so the column value must be boxed as int and not as long.
            Assert.Equal(3, item.GetColumnValue("OwnerID"));
            Assert.Throws<Exception>(() => item.SetValue("Nope", 1));
        }

        [Fact]
        public void Related_objects_and_lists_load_lazily_by_foreign_key_referencing_table_and_link_table()
        {
            // Item 3 has OwnerID 2, and the foreign key leads to Bob.
            Owner bob = (Owner)Load<Item>("SELECT * FROM Items WHERE ItemID = 3").GetObjectValue("Owner");
            Assert.Equal("Bob", bob.GetObjectValue("Name"));

            // Owner 1 is found in Items.OwnerID, the referencing table, and its items come back in
            // seed order: pen, then ink.
            ItemList items = Load<Owner>("SELECT * FROM Owners WHERE OwnerID = 1").GetObjectValue<ItemList>("Items");
            Assert.Equal(new[] { "pen", "ink" }, items.Select(i => i.GetObjectValue<string>("Title")));

            // Groups has no key to Owners, so the owner comes from the Memberships row (1, 20),
            // which gives Ann.
            Owner member = (Owner)Load<Group>("SELECT * FROM Groups WHERE GroupID = 20").GetObjectValue("Owner");
            Assert.Equal("Ann", member.GetObjectValue("Name"));
        }

        [Fact]
        public void A_link_table_relation_finds_its_row_among_several_and_none_in_an_empty_table()
        {
            // After this insert Memberships has two rows, and group 10 must pick (3, 10), which
            // gives Cid.
            Execute("INSERT INTO Memberships VALUES (3, 10)");
            Owner cid = (Owner)Load<Group>("SELECT * FROM Groups WHERE GroupID = 10").GetObjectValue("Owner");
            Assert.Equal("Cid", cid.GetObjectValue("Name"));

            Execute("DELETE FROM Memberships");
            // The cached copy of Memberships is dropped so that the deleted rows are read again.
            // With no row found, the relation gives an Owner that is not loaded rather than null.
            HttpRuntime.Cache.Remove(CachedDataLoader.GetCacheKey(Schema("Memberships")));
            Assert.False(((Owner)Load<Group>("SELECT * FROM Groups WHERE GroupID = 20").GetObjectValue("Owner")).IsLoaded);
        }

        [Fact]
        public void LoadRelations_loads_every_named_relation()
        {
            Owner ann = Load<Owner>("SELECT * FROM Owners WHERE OwnerID = 1");
            ann.LoadRelations(new List<string> { "Items", "Memberships" });
            // Mappings holds the list from the last GetMappings call, and its Value is what
            // LoadRelations filled in.
            Assert.Equal(2, ((ItemList)ann.Mappings["Items"].Value).Count);
            Assert.Single((MembershipList)ann.Mappings["Memberships"].Value);

            Owner bob = Load<Owner>("SELECT * FROM Owners WHERE OwnerID = 2");
            // With no names given, every relation is loaded. Bob has one item, cap, and no
            // memberships.
            bob.LoadRelations();
            Assert.Equal("cap", ((ItemList)bob.Mappings["Items"].Value).Single().GetObjectValue("Title"));
            Assert.Empty((MembershipList)bob.Mappings["Memberships"].Value);

            Item pen = Load<Item>("SELECT * FROM Items WHERE ItemID = 1");
            pen.LoadRelations(new List<string> { "Notes" });
            Assert.Single((NoteList)pen.Mappings["Notes"].Value);
        }

        [Fact]
        public void Loads_from_a_table_a_reader_a_dictionary_column_settings_and_as_a_relation()
        {
            List<Owner> owners = new List<Owner>();
            Owner owner = new Owner();
            owner.Load(Table("SELECT * FROM Owners WHERE OwnerID = 2"));
            owners.Add(owner);

            owner = new Owner();
            using (IDataReader reader = Reader("SELECT * FROM Owners WHERE OwnerID = 2"))
            {
                reader.Read();
                owner.Load(reader);
            }
            owners.Add(owner);

            owner = new Owner();
            owner.Load(new Dictionary<string, object> { { "OwnerID", 2 }, { "Name", "Bob" } });
            owners.Add(owner);

            owner = new Owner();
            TableSchema.TableColumnSettingCollection settings = new TableSchema.TableColumnSettingCollection();
            settings.SetValue("OwnerID", 2);
            settings.SetValue("Name", "Bob");
            owner.Load(settings);
            owners.Add(owner);

            owner = new Owner();
            // This loads the Owners row whose Name column equals "Bob".
            owner.LoadAsRelation(Schema("Owners"), "Name", "Bob", null);
            owners.Add(owner);

            foreach (Owner loaded in owners)
            {
                Assert.Equal("Bob", loaded.GetObjectValue("Name"));
                // Every source must give Id as int, whether it came from a database row, a
                // dictionary or the column settings.
                Assert.Equal(2, loaded.GetObjectValue<int>("Id"));
            }
        }

        [Fact]
        public void Save_under_a_user_name_an_int_and_a_Guid_inserts_and_updates()
        {
            Owner dan = new Owner();
            dan.SetValue("Id", 4);
            dan.SetValue("Name", "Dan");
            dan.SetValue("Kind", OwnerKind.Company);
            dan.SetValue("Active", true);
            // No row 4 exists, so this inserts. Kind is stored as 2 and true as 1, and ModifiedBy
            // takes the user given to Save.
            dan.Save("alice");
            Assert.Equal("alice|Dan|2|1", Execute("SELECT ModifiedBy || '|' || Name || '|' || Kind || '|' || Active FROM Owners WHERE OwnerID = 4"));

            dan.SetValue("Name", "Dan2");
            dan.Save(42);
            Assert.Equal("42|Dan2", Execute("SELECT ModifiedBy || '|' || Name FROM Owners WHERE OwnerID = 4"));

            Guid user = Guid.NewGuid();
            dan.Save(user);
            Assert.Equal(user.ToString(), Execute("SELECT ModifiedBy FROM Owners WHERE OwnerID = 4"));
            // Three seeded owners plus Dan make 4, which shows that the later saves updated the
            // row and did not insert it again.
            Assert.Equal(4L, Execute("SELECT COUNT(*) FROM Owners"));
        }

        [Fact]
        public void Save_writes_unmapped_columns_as_null_and_saves_related_lists_first()
        {
            Owner ann = Load<Owner>("SELECT * FROM Owners WHERE OwnerID = 1");
            // Reading each mapping loads its value. Note is not mapped, and the save writes it as
            // NULL in place of 'n1', which IFNULL shows as empty.
            foreach (string name in new[] { "Id", "Name", "Kind", "Active" }) ann.GetObjectValue(name);
            ann.GetObjectValue<ItemList>("Items")[0].SetValue("Title", "quill");
            // Saving Ann also saves her already loaded Items list, which carries the changed
            // title.
            ann.Save("bob");

            Assert.Equal("Ann|bob|", Execute("SELECT Name || '|' || ModifiedBy || '|' || IFNULL(Note, '') FROM Owners WHERE OwnerID = 1"));
            Assert.Equal("quill", Execute("SELECT Title FROM Items WHERE ItemID = 1"));
        }

        [Fact]
        public void Save_right_after_Load_keeps_the_stored_values_and_foreign_keys()
        {
            // Neither object reads a value before saving. The stored columns must stay, and item 3
            // must keep OwnerID 2 even though its Owner relation is never loaded.
            Load<Owner>("SELECT * FROM Owners WHERE OwnerID = 1").Save("x");
            Load<Item>("SELECT * FROM Items WHERE ItemID = 3").Save("x");
            Assert.Equal("Ann|1|1", Execute("SELECT Name || '|' || Kind || '|' || Active FROM Owners WHERE OwnerID = 1"));
            Assert.Equal("2|cap", Execute("SELECT OwnerID || '|' || Title FROM Items WHERE ItemID = 3"));
        }

        [Fact]
        public void CreateTableSchema_tells_a_view_from_a_table()
        {
            Owner owner = new Owner();
            // OwnerNames is created as a view in the script, so its schema is typed as a view.
            Assert.Equal(TableType.View, owner.CreateTableSchema("Catalyst", "OwnerNames").TableType);
            TableSchema.Table owners = owner.CreateTableSchema("Catalyst", "Owners");
            Assert.Equal(TableType.Table, owners.TableType);
            Assert.Equal("OwnerID", owners.PrimaryKey.ColumnName);
        }
    }
}
