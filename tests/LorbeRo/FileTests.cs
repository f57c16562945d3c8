using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using LorbeRo;
using Xunit;

namespace Back.Tests.LorbeRo
{
    /// <summary>
    /// Each test instance gets its own temp folder, deleted recursively in Dispose, so PROCESSD
    /// folders and zips made by one test never reach another.
    /// </summary>
    public class FileTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "back-files-" + Guid.NewGuid().ToString("N"));

        public FileTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        [Fact]
        public void Pipe_text_becomes_a_table_and_a_table_is_written_with_the_delimiter_setting()
        {
            // The blank line between header and rows must be skipped. The first line supplies the
            // column names.
            var table = CommonUtils.ConvertByteArrayToDataTable(Encoding.UTF8.GetBytes("BatchId|Item\r\n\r\nB1|Para\r\nB1|Crocin\r\n"));
            Assert.Equal(new[] { "BatchId", "Item" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Crocin", table.Rows[1]["Item"]);

            // The "out" folder does not exist yet, so WriteCSV has to create it. The returned text
            // has no trailing line break.
            var file = Path.Combine(folder, "out", "orders.000");
            Assert.Equal("BatchId|Item\r\nB1|Para\r\nB1|Crocin", CommonUtils.WriteCSV(table, file));
            Assert.Equal(new[] { "BatchId|Item", "B1|Para", "B1|Crocin" }, File.ReadAllLines(file));

            // Dates are shifted in what is written, never in the caller's table.
            var dated = new DataTable();
            dated.Columns.Add("Day", typeof(DateTime));
            dated.Rows.Add(new DateTime(2024, 4, 1, 12, 0, 0));
            // With a null path the text is still returned. Two calls giving equal text shows the
            // date shift is not applied twice to the table.
            var written = CommonUtils.WriteCSV(dated, null, "|");
            Assert.Equal(written, CommonUtils.WriteCSV(dated, null, "|"));
            Assert.Equal(new DateTime(2024, 4, 1, 12, 0, 0), dated.Rows[0]["Day"]);
        }

        [Fact]
        public void CSV_files_are_read_with_quotes_and_separators()
        {
            var file = Path.Combine(folder, "in.csv");
            // A quoted field keeps its comma, and a doubled quote inside quotes reads as one quote
            // character.
            File.WriteAllText(file, "Code,Name,Qty\n1,\"Sharma, Medicals\",5\n2,Gupta,7\n3,\"12\"\", Tube\",9\n");
            var table = CommonUtils.CSVtoDataTable(file);
            Assert.Equal("Sharma, Medicals", table.Rows[0]["Name"]);
            Assert.Equal(("12\", Tube", "9"), (table.Rows[2]["Name"], table.Rows[2]["Qty"]));
            Assert.Equal("7", table.Rows[1]["Qty"]);
            // CSVReader also takes the text itself with any separator. Passing true makes the
            // first line the header, which is why column "B" exists.
            using (var reader = new CSVReader("A;B\n1;2\n", ';'))
                Assert.Equal("2", reader.CreateDataTable(true).Rows[0]["B"]);
        }

        [Fact]
        public void RemoveInvalids_strips_pipes_and_non_printable_characters()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            // The accented e and the trailing tab are dropped as well as the pipe.
            table.Rows.Add("Sharma|Medi\u00e9cals\t");
            Assert.Equal("SharmaMedicals", CommonUtils.RemoveInvalids(table).Rows[0]["Name"]);
        }

        /// <summary>Mono reads a file's creation time as the earlier of its change and write times.</summary>
        static void Age(string file, int days)
        {
            // Both times are set. Setting only the creation time would leave the write time at
            // now, and the earlier of the two would still be today.
            File.SetCreationTime(file, DateTime.Now.AddDays(-days));
            File.SetLastWriteTime(file, DateTime.Now.AddDays(-days));
        }

        [Fact]
        public void Archive_zips_earlier_days_and_drops_old_zips()
        {
            var old = Path.Combine(folder, "a.txt");
            File.WriteAllText(old, "old");
            Age(old, 2);
            File.WriteAllText(Path.Combine(folder, "b.txt"), "today");
            var stale = Path.Combine(folder, "20200101.zip");
            File.WriteAllText(stale, "zip");
            Age(stale, 10);

            CommonUtils.Archive(folder);

            // The zip is named after the day the file was aged to, not the day the archive ran.
            var zip = Path.Combine(folder, DateTime.Now.AddDays(-2).ToString("yyyyMMdd") + ".zip");
            Assert.True(File.Exists(zip));
            Assert.False(File.Exists(old));
            // The ten-day-old zip is deleted, while the file written today stays unzipped.
            Assert.False(File.Exists(stale));
            Assert.True(File.Exists(Path.Combine(folder, "b.txt")));
            using (var archive = Ionic.Zip.ZipFile.Read(zip))
                Assert.Contains(archive.Entries, e => e.FileName.EndsWith("a.txt"));
        }

        [Fact]
        public void Files_move_into_ensured_folders_and_a_locked_file_is_in_use()
        {
            var file = Path.Combine(folder, "x.txt");
            File.WriteAllText(file, "x");
            CommonUtils.EnsureFolder(folder, "PROCESSD");
            Assert.True(CommonUtils.FileUnused(file));
            // FileShare.None makes any second open fail, and FileUnused reports that as false.
            using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.False(CommonUtils.FileUnused(file));
            CommonUtils.MoveFile(folder, "PROCESSD", file);
            Assert.True(File.Exists(Path.Combine(folder, "PROCESSD", "x.txt")));
            Assert.False(File.Exists(file));
        }
    }
}
