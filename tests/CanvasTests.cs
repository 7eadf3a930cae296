/*
 * Runs the canvas upgrade steps end to end through Program.Main against a database reached with
 * MySqlConnector. Each test inserts rows, runs one step by name, and reads the stored Content
 * back. Unhashed checks that a fresh Hash was written and strips it, so the expected XML can be
 * compared literally. The constructor empties the table before every test.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProspectDirector.Tools.PDDBX.Tests
{
    /// <summary>
    /// Runs the steps through Program.Main against the SQL Server stand-in (stubs/sqlserver/start.sh).
    /// </summary>
    public class CanvasTests
    {
        private const String Connection = "Server=127.0.0.1;User ID=pddbx;Password=pddbx;Database=dbo";

        public CanvasTests()
        {
            Environment.SetEnvironmentVariable("PDDBX_PROVIDER", "MySqlConnector");
            Environment.SetEnvironmentVariable("PDDBX_CONNECTION", Connection);
            // Parallel runs are turned off for the assembly, so no other test can clear or add
            // rows mid-run.
            Sql("DELETE FROM [dbo].[Canvas_Document]");
        }

        [Fact]
        public void CanvasV11StripsResourcesAndClearsBlackLabels()
        {
            var id = Insert("<DocumentContent><ImageButtonElement ImageURL=\"/Resources/img/a.png\" /><FormField LabelColor=\"#000000\" /></DocumentContent>");
            Program.Main(new[] { "CanvasV11" });
            Assert.Equal("<DocumentContent><ImageButtonElement ImageURL=\"/img/a.png\" /><FormField /></DocumentContent>", Unhashed(Read(id)));
        }

        [Fact]
        public void CanvasV12AddsBorderUnitsAndMergesPadding()
        {
            var id = Insert("<DocumentContent><MarkupElement BorderWidth=\"3\" /><TextElement BorderWidth=\" 2 \" PaddingTop=\"5\" PaddingRight=\"5\" PaddingBottom=\"5\" PaddingLeft=\"5\" /></DocumentContent>");
            Program.Main(new[] { "CanvasV12" });
            // The trimmed width also gains px, and four equal sides collapse into one Padding
            // value written after the sides, which stay.
            Assert.Equal("<DocumentContent><MarkupElement BorderWidth=\"3px\" /><TextElement BorderWidth=\"2px\" PaddingTop=\"5\" PaddingRight=\"5\" PaddingBottom=\"5\" PaddingLeft=\"5\" Padding=\"5px\" /></DocumentContent>", Unhashed(Read(id)));
        }

        [Fact]
        public void CanvasV11SavesUnmatchedValuesAsTheyAreAndSkipsBlankRows()
        {
            // Each value misses the first test's match: lowercase resources not at the start,
            // three-digit black, and black on a plain Element. The saved text must equal the input
            // apart from the new Hash.
            const String xml = "<DocumentContent><ImageButtonElement ImageURL=\"/img/resources/a.png\" /><FormField LabelColor=\"#000\" /><Element LabelColor=\"#000000\" /></DocumentContent>";
            var id = Insert(xml);
            var blank = Insert(" ");
            Program.Main(new[] { "CanvasV11" });
            Assert.Equal(xml, Unhashed(Read(id)));
            // The whitespace-only row stays exactly as it was inserted, with no Hash added.
            Assert.Equal(" ", Read(blank));
        }

        [Fact]
        public void CanvasV12UpgradesOnlyMatchingValuesAndRehashesOnlyChangedDocuments()
        {
            var id = Insert("<DocumentContent><MarkupElement BorderWidth=\"0\" /><MarkupElement BorderWidth=\"2px\" /><Element BorderWidth=\"2\" />"
                + "<TextElement /><TextElement PaddingTop=\"5\" PaddingRight=\"0\" PaddingBottom=\"5\" PaddingLeft=\"10\" /><TextElement PaddingTop=\"4\" /><TextElement Padding=\"1px\" PaddingTop=\"5\" /></DocumentContent>");
            const String unchanged = "<DocumentContent Hash=\"stale\"><TextElement Padding=\"0\" /></DocumentContent>";
            var same = Insert(unchanged);
            Program.Main(new[] { "CanvasV12" });
            // BorderWidth 0, an existing 2px and a plain Element's 2 stay. No sides gives Padding
            // 0. Sides 5,0,5,10 give 5px 0 5px 10px, where zero takes no unit. A lone top of 4
            // fills the rest with 0. An existing Padding blocks the merge.
            Assert.Equal("<DocumentContent><MarkupElement BorderWidth=\"0\" /><MarkupElement BorderWidth=\"2px\" /><Element BorderWidth=\"2\" /><TextElement Padding=\"0\" />"
                + "<TextElement PaddingTop=\"5\" PaddingRight=\"0\" PaddingBottom=\"5\" PaddingLeft=\"10\" Padding=\"5px 0 5px 10px\" /><TextElement PaddingTop=\"4\" Padding=\"4px 0 0 0\" /><TextElement Padding=\"1px\" PaddingTop=\"5\" /></DocumentContent>", Unhashed(Read(id)));
            // Nothing in this document changes, so its text, stale Hash included, is the same as
            // before.
            Assert.Equal(unchanged, Read(same));
        }

        [Theory]
        [InlineData("CanvasV11")]
        [InlineData("CanvasV12")]
        public void ContentThatIsNotXmlStopsTheRunAndIsWrittenToFiles(String step)
        {
            var id = Insert("not xml");
            // The file names use a ! prefix and the id in hyphenated D format, and they are
            // resolved against the working directory.
            var files = new[] { String.Format("!{0:D}-new.xml", id), String.Format("!{0:D}-old.xml", id) };
            try
            {
                // Unparseable content throws XmlException out of Program.Main, which stops the
                // run.
                Assert.Throws<XmlException>(() => Program.Main(new[] { step }));
                Assert.All(files, f => Assert.Equal("not xml", File.ReadAllText(f)));
            }
            finally
            {
                // File.Delete ignores missing files, so cleanup works even when the step wrote
                // nothing.
                Array.ForEach(files, File.Delete);
            }
        }

        private static Guid Insert(String content)
        {
            var id = Guid.NewGuid();
            Sql("INSERT INTO [dbo].[Canvas_Document] VALUES (@id, @content)", new MySqlParameter("@id", id), new MySqlParameter("@content", content));
            return id;
        }

        private static String Read(Guid id)
        {
            return (String)Sql("SELECT [Content] FROM [dbo].[Canvas_Document] WHERE [DocumentID] = @id", new MySqlParameter("@id", id));
        }

        private static Object Sql(String sql, params MySqlParameter[] parameters)
        {
            using (var conn = new MySqlConnection(Connection))
            using (var cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Asserts that the document has a hash and returns it without.
        /// </summary>
        private static String Unhashed(String xml)
        {
            // UpdateHash writes the hash with Convert.ToHexString over SHA-256, which gives 64
            // uppercase hex digits.
            Assert.Matches(" Hash=\"[0-9A-F]{64}\"", xml);
            return Regex.Replace(xml, " Hash=\"[0-9A-F]{64}\"", "");
        }
    }
}
