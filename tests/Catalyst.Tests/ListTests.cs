/*
 * Checks OwnerList against the Owners rows that DbTest provides. The asserts show those rows as
 * Ann, Bob and Cid, with Bob and Cid of Kind 2. The tests cover loading with an ordering,
 * reloading after an insert, copying from a reader, a table or another list, and saving edited
 * items. The names helper keeps list order, so each array comparison also checks ordering.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using Xunit;

namespace Catalyst.Tests
{
    public class ListTests : DbTest
    {
        static string[] names(OwnerList list)
        {
            return list.Select(o => o.GetObjectValue<string>("Name")).ToArray();
        }

        [Fact]
        public void LoadAll_orders_from_the_cache_and_ReloadAll_reads_again_inside_an_HttpContext()
        {
            // Sorting Name in descending order turns Ann, Bob, Cid into Cid, Bob, Ann.
            OwnerList byName = new OwnerList().LoadAll(new Dictionary<string, OrderByDirection> { { "Name", OrderByDirection.Desc } });
            Assert.Equal(new[] { "Cid", "Bob", "Ann" }, names(byName));

            Execute("INSERT INTO Owners (OwnerID, Name) VALUES (5, 'Eve')");
            // Eve is now in the table, yet a new list's LoadAll still counts 3, so LoadAll answers
            // from data loaded earlier while ReloadAll below reads the table again.
            Assert.Equal(3, new OwnerList().LoadAll().Count);
            // A bare HttpContext over a local address, writing its output to a StringWriter, lets
            // ReloadAll run as it would inside a web request; the finally block clears it so later
            // tests run without one.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            try
            {
                Assert.Equal(4, new OwnerList().ReloadAll().Count);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ReloadAll_replaces_the_loaded_items_outside_an_HttpContext_too()
        {
            OwnerList all = new OwnerList().LoadAll();
            Execute("INSERT INTO Owners (OwnerID, Name) VALUES (5, 'Eve')");
            Assert.Equal(4, all.ReloadAll().Count);
        }

        [Fact]
        public void Lists_load_from_a_reader_a_table_and_items_and_save_every_item()
        {
            OwnerList fromReader = new OwnerList();
            fromReader.Load(Reader("SELECT * FROM Owners ORDER BY OwnerID"));
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, names(fromReader));

            IDataReader reader = Reader("SELECT * FROM Owners");
            OwnerList closing = new OwnerList();
            closing.LoadAndCloseReader(reader);
            Assert.Equal(3, closing.Count);
            Assert.True(reader.IsClosed);

            OwnerList fromTable = new OwnerList();
            fromTable.Load(Table("SELECT * FROM Owners WHERE Kind = 2"));
            OwnerList copy = new OwnerList();
            copy.Load(fromTable);
            Assert.Equal(new[] { "Bob", "Cid" }, names(copy));
            // Loading from another list shares the same Owner instances instead of making new
            // ones.
            Assert.Same(fromTable[0], copy[0]);

            foreach (Owner owner in fromReader)
            {
                foreach (string name in new[] { "Id", "Kind", "Active" }) owner.GetObjectValue(name);
                owner.SetValue("Name", owner.GetObjectValue<string>("Name") + "!");
            }
            // Save records the given user in ModifiedBy; the unchanged total of 3 shows the edits
            // updated rows and inserted none.
            fromReader.Save("carl");
            Assert.Equal(3L, Execute("SELECT COUNT(*) FROM Owners WHERE Name LIKE '%!' AND ModifiedBy = 'carl'"));
            Assert.Equal(3L, Execute("SELECT COUNT(*) FROM Owners"));
        }
    }
}
