/*
 * Gives each Catalyst test a freshly built SQLite database in a temporary folder, reached through
 * the "Catalyst" provider. The constructor points DataDirectory at that folder, deletes the
 * previous database file and runs the script to rebuild the tables. It then empties the
 * HttpRuntime cache so that nothing cached from the previous database survives. The static helpers
 * read and run raw SQL and fetch table schemas. The business object classes below map those tables
 * for the tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using Catalyst;
using Mono.Data.Sqlite;
using SubSonic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Catalyst.Tests
{
    /// <summary>A fresh SQLite database (temp file) for each test, reached through the "Catalyst" provider of App.config.</summary>
    public abstract class DbTest
    {
        /// <summary>
        /// The folder is static, so all tests in one run share it and differ only by the file
        /// deleted and rebuilt in the constructor.
        /// </summary>
        static readonly string folder = Path.Combine(Path.GetTempPath(), "catalyst-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Items gets AUTOINCREMENT keys, Notes has no primary key, and Memberships is a link table
        /// with a two-column key. Bob's Active is NULL and only Ann has a Note, and the tests rely
        /// on both.
        /// </summary>
        const string Script = @"
CREATE TABLE Owners (OwnerID INT PRIMARY KEY, Name NVARCHAR(50), Kind INT, Active BIT, ModifiedBy NVARCHAR(50), Note NVARCHAR(50));
CREATE TABLE Items (ItemID INTEGER PRIMARY KEY AUTOINCREMENT, OwnerID INT REFERENCES Owners(OwnerID), Title NVARCHAR(50));
CREATE TABLE Notes (ItemID INTEGER REFERENCES Items(ItemID), Text NVARCHAR(50));
CREATE TABLE Groups (GroupID INT PRIMARY KEY, Title NVARCHAR(50));
CREATE TABLE Memberships (OwnerID INT REFERENCES Owners(OwnerID), GroupID INT REFERENCES Groups(GroupID), PRIMARY KEY (OwnerID, GroupID));
CREATE VIEW OwnerNames AS SELECT OwnerID, Name FROM Owners;
INSERT INTO Owners VALUES (1, 'Ann', 1, 1, NULL, 'n1'), (2, 'Bob', 2, NULL, NULL, NULL), (3, 'Cid', 2, 0, NULL, NULL);
INSERT INTO Items VALUES (1, 1, 'pen'), (2, 1, 'ink'), (3, 2, 'cap');
INSERT INTO Notes VALUES (1, 'blue');
INSERT INTO Groups VALUES (10, 'Red'), (20, 'Blue');
INSERT INTO Memberships VALUES (1, 20);";

        /// <summary>
        /// xUnit creates a new instance for every test, so this rebuild runs before each one.
        /// </summary>
        protected DbTest()
        {
            Directory.CreateDirectory(folder);
            // A connection string that names |DataDirectory| points into this folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            // File.Delete does nothing when the file is missing. Without the delete, the CREATE
            // TABLE statements would fail against the old file.
            File.Delete(Path.Combine(folder, "catalyst.db"));
            Execute(Script);
            List<string> keys = new List<string>();
            // The keys are copied first and removed afterwards, so the cache is not changed while
            // it is being enumerated.
            foreach (DictionaryEntry entry in HttpRuntime.Cache) keys.Add((string)entry.Key);
            foreach (string key in keys) HttpRuntime.Cache.Remove(key);
        }

        public static DataProvider Provider { get { return DataService.Providers["Catalyst"]; } }
        public static TableSchema.Table Schema(string name) { return Provider.GetTableSchema(name, TableType.Table); }
        /// <summary>
        /// This gives null when the table has no such column.
        /// </summary>
        public static TableSchema.TableColumn Column(string table, string column) { return Schema(table).GetColumn(column); }

        protected static IDataReader Reader(string sql)
        {
            SqliteConnection connection = new SqliteConnection(Provider.ConnectionString);
            connection.Open();
            // CloseConnection ties the connection to the reader, so whoever disposes the reader
            // also closes the connection.
            return new SqliteCommand(sql, connection).ExecuteReader(CommandBehavior.CloseConnection);
        }

        protected static DataTable Table(string sql)
        {
            DataTable table = new DataTable();
            // Load reads every row before the reader, and with it the connection, is disposed.
            using (IDataReader reader = Reader(sql)) table.Load(reader);
            return table;
        }

        protected static object Execute(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection(Provider.ConnectionString))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row. SQLite gives COUNT as
                // long, which is why the tests expect 4L.
                return new SqliteCommand(sql, connection).ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// These values match the Kind column of the seed data: 1 for Ann, 2 for Bob and Cid.
    /// </summary>
    public enum OwnerKind { Person = 1, Company = 2 }

    public class Owner : BusinessObject<Owner>
    {
        /// <summary>
        /// Keeps the last list built so the tests can inspect the relation values that loading
        /// filled in.
        /// </summary>
        public MappingList Mappings;
        public override MappingList GetMappings()
        {
            MappingList list = new MappingList();
            list.Add<int>(new DataMapping("Id", DbTest.Column("Owners", "OwnerID")));
            list.Add<string>(new DataMapping("Name", DbTest.Column("Owners", "Name")));
            list.Add<OwnerKind>(new DataMapping("Kind", DbTest.Column("Owners", "Kind")));
            list.Add<bool>(new DataMapping("Active", DbTest.Column("Owners", "Active")));
            // Items and Memberships both hold an OwnerID that references Owners, so each relation
            // is found through the referencing table.
            list.AddRelation<ItemList>(new DataRelationMapping("Items", DbTest.Schema("Items")));
            list.AddRelation<MembershipList>(new DataRelationMapping("Memberships", DbTest.Schema("Memberships")));
            return Mappings = list;
        }
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Owners"); }
    }

    public class OwnerList : BusinessObjectList<Owner, OwnerList>
    {
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Owners"); }
    }

    public class Item : BusinessObject<Item>
    {
        public MappingList Mappings;
        public override MappingList GetMappings()
        {
            MappingList list = new MappingList();
            // ItemID is an INTEGER PRIMARY KEY, so its Id is mapped as long, unlike the int Id of
            // Owners.
            list.Add<long>(new DataMapping("Id", DbTest.Column("Items", "ItemID")));
            list.Add<string>(new DataMapping("Title", DbTest.Column("Items", "Title")));
            // This relation follows Items.OwnerID, the foreign key to Owners.
            list.AddRelation<Owner>(new DataRelationMapping("Owner", DbTest.Schema("Owners")));
            list.AddRelation<NoteList>(new DataRelationMapping("Notes", DbTest.Schema("Notes")));
            return Mappings = list;
        }
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Items"); }
    }

    public class ItemList : BusinessObjectList<Item, ItemList>
    {
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Items"); }
    }

    /// <summary>Related to its item through a key read as long.</summary>
    public class Note : BusinessObject<Note>
    {
        /// <summary>
        /// Notes maps no columns, and the tests read its rows only as a related list.
        /// </summary>
        public override MappingList GetMappings() { return new MappingList(); }
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Notes"); }
    }

    public class NoteList : BusinessObjectList<Note, NoteList>
    {
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Notes"); }
    }

    public class Membership : BusinessObject<Membership>
    {
        public override MappingList GetMappings()
        {
            MappingList list = new MappingList();
            // Only GroupID is mapped, and OwnerID is used just to relate memberships to their
            // owner.
            list.Add<int>(new DataMapping("GroupId", DbTest.Column("Memberships", "GroupID")));
            return list;
        }
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Memberships"); }
    }

    public class MembershipList : BusinessObjectList<Membership, MembershipList>
    {
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Memberships"); }
    }

    /// <summary>Related to its owner through the Memberships link table.</summary>
    public class Group : BusinessObject<Group>
    {
        public override MappingList GetMappings()
        {
            MappingList list = new MappingList();
            list.Add<string>(new DataMapping("Title", DbTest.Column("Groups", "Title")));
            list.AddRelation<Owner>(new DataRelationMapping("Owner", DbTest.Schema("Owners")));
            return list;
        }
        public override TableSchema.Table GetTableSchema() { return DbTest.Schema("Groups"); }
    }
}
