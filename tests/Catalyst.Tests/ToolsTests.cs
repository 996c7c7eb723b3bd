/*
 * Exercises helper pieces on their own: a CustomBusinessObject fed by a loader delegate,
 * MappingList typing and relation targets, Tools.ConvertType, distinct-value queries in
 * Tools.Data, the gzip layout that CompressionService writes, and FileService writing into new
 * folders. Clock exposes its loader-call count so caching can be seen from the returned value.
 */
using System;
using System.IO;
using System.IO.Compression;
using Catalyst.Compression;
using Catalyst.IO;
using Xunit;

namespace Catalyst.Tests
{
    /// <summary>
    /// Tick's loader increments Calls and returns the new count, so each value read tells how many
    /// times the loader has run.
    /// </summary>
    public class Clock : CustomBusinessObject<Clock>
    {
        public int Calls;
        public override MappingList GetMappings()
        {
            return new MappingList(new Mapping[] { new CustomMapping("Tick", () => ++Calls) });
        }
    }

    public class ToolsTests : DbTest
    {
        [Fact]
        public void CustomBusinessObject_values_come_from_loaders_cached_while_lazy()
        {
            Clock clock = new Clock();
            Assert.Equal(1, clock.GetObjectValue<int>("Tick"));
            // The repeated read still returns 1 because, with lazy loading on, the first loaded
            // value is kept.
            Assert.Equal(1, clock.GetObjectValue<int>("Tick"));
            clock.UseLazyLoading = false;
            // With lazy loading off the loader runs again and gives 2; an unmapped name such as
            // Tock throws.
            Assert.Equal(2, clock.GetObjectValue<int>("Tick"));
            Assert.Throws<Exception>(() => clock.GetObjectValue("Tock"));
        }

        [Fact]
        public void MappingList_types_mappings_creates_relation_targets_and_lists_names_sorted()
        {
            MappingList list = new MappingList();
            list.Add<int>(new DataMapping("Size", Column("Owners", "Kind")));
            list.AddRelation<Owner>(new DataRelationMapping("Owner", Schema("Owners")));
            Assert.Equal(typeof(int), list["Size"].Type);
            Assert.IsType<Owner>(list["Owner"].Value);
            // Names comes back sorted and holds Active, Id, Items, Kind, Memberships and Name
            // besides the two mappings added here.
            Assert.Equal(new[] { "Active", "Id", "Items", "Kind", "Memberships", "Name", "Owner", "Size" }, list.Names);
            // A relation mapping added through the plain Add<T> throws; relations go through
            // AddRelation.
            Assert.Throws<Exception>(() => list.Add<Owner>(new DataRelationMapping("Other", Schema("Owners"))));
        }

        [Fact]
        public void ConvertType_handles_enums_nullables_and_other_types()
        {
            Tools tools = new Tools();
            // Enum conversion accepts the member name in lower case as well as a long value, here
            // 1 for Person.
            Assert.Equal(OwnerKind.Company, tools.ConvertType<OwnerKind>("company"));
            Assert.Equal(OwnerKind.Person, tools.ConvertType<OwnerKind>(1L));
            Assert.Equal(5, tools.ConvertType<int?>(5));
            Assert.Equal(7, tools.ConvertType<int>(7L));
            Assert.Equal("12", tools.ConvertType<string>(12));
        }

        [Fact]
        public void GetInObjects_gives_distinct_column_values_filtered_by_CreateWhere()
        {
            Assert.Equal(new object[] { 1, 2 }, Tools.Data.GetInObjects(Schema("Owners"), "Kind"));
            // CreateWhere("Kind", 2) narrows the distinct Name values to Bob and Cid.
            Assert.Equal(new object[] { "Bob", "Cid" }, Tools.Data.GetInObjects(Schema("Owners"), "Name", Tools.Data.CreateWhere("Kind", 2)));
        }

        static string gunzip(string path)
        {
            using (GZipStream gzip = new GZipStream(File.OpenRead(path), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gzip))
                return reader.ReadToEnd();
        }

        [Fact]
        public void Compress_writes_a_file_or_a_folder_tree_into_one_gzip_stream()
        {
            string dir = Path.Combine(Path.GetTempPath(), "catalyst-zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
            File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(dir, "src", "sub", "b.txt"), "beta");

            CompressionInfo tree = CompressionService.Compress(Path.Combine(dir, "src"), Path.Combine(dir, "tree.gz"));
            Assert.Equal(2, tree.Files.Count);
            // The 9 bytes are the text of both files: 5 for alpha plus 4 for beta.
            Assert.Equal(9, tree.SizeUncompressed);
            Assert.Equal(new FileInfo(Path.Combine(dir, "tree.gz")).Length, tree.SizeCompressed);
            // CompressionPercent is (uncompressed minus compressed) divided by uncompressed, times
            // 100, so a 30-byte archive of these 9 bytes gives about -233.3.
            Assert.Equal((9.0 - tree.SizeCompressed) / 9 * 100, tree.CompressionPercent, 6);
            string text = gunzip(Path.Combine(dir, "tree.gz"));
            // Each file is written as a header line, then its content and a newline. The header
            // holds a digit, the file's path from the source folder with a leading slash, a
            // number, and the file's length. The two files may come in either order.
            Assert.Matches(@"^\d,/a\.txt,\d+,5\nalpha\n\d,/sub/b\.txt,\d+,4\nbeta\n$|^\d,/sub/b\.txt,\d+,4\nbeta\n\d,/a\.txt,\d+,5\nalpha\n$", text);

            File.WriteAllText(Path.Combine(dir, "n.txt"), "42");
            CompressionInfo single = CompressionService.Compress(Path.Combine(dir, "n.txt"), Path.Combine(dir, "n.gz"));
            Assert.Single(single.Files);
            // A single file gets 0 as its first field and just its own name as the path.
            Assert.Matches(@"^0,/n\.txt,\d+,2\n42\n$", gunzip(Path.Combine(dir, "n.gz")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileService_writes_bytes_and_text_creating_folders()
        {
            string dir = Path.Combine(Path.GetTempPath(), "catalyst-io-" + Guid.NewGuid().ToString("N"));
            FileService.WriteFile(Path.Combine(dir, "x", "y"), "a.bin", new byte[] { 1, 2, 3 });
            // Both writes create the missing folders, and the non-ASCII text reads back unchanged.
            FileService.WriteTextFile(Path.Combine(dir, "z"), "t.txt", "h\u00e9llo");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "x", "y", "a.bin")));
            Assert.Equal("h\u00e9llo", File.ReadAllText(Path.Combine(dir, "z", "t.txt")));
            Directory.Delete(dir, true);
        }
    }
}
