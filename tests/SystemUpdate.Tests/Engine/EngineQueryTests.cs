using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parser.Relative;
using Xunit;

namespace SystemUpdate.Tests.Engine
{
    // The engine reads "metadata.xml" from the current directory: the tests run in a scratch one.
    [Collection("CurrentDirectory")]
    public class EngineQueryTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
        private readonly string oldDir = Environment.CurrentDirectory;
        private readonly string snapshot;

        public EngineQueryTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "metadata.xml"),
                "<METADATA>\n<SECTION ID=\"HARDWARE\" CLTNAME=\"hw\" CLTTYPE=\"0\">\n<TABLE ID=\"Disks\">\n" +
                "<ITEM ID=\"Name\" type=\"3\"/>\n<ITEM ID=\"Vendor\" type=\"3\"/>\n<ITEM ID=\"Size\" type=\"1\"/>\n" +
                "</TABLE>\n</SECTION>\n</METADATA>\n");
            var xml = new System.Text.StringBuilder("<GATHERED_DATA>\n<SECTION ID=\"HARDWARE\">\n<TABLE ID=\"Disks\">\n");
            string[,] rows = { { "disk1", "ACME", "100" }, { "disk2", "ACME", "250" }, { "disk3", "Zeta", "50" }, { "disk4", "Zeta", "500" }, { "disk5", "Beta", "120" } };
            for (int i = 0; i < rows.GetLength(0); i++)
                xml.AppendFormat("<ROW ID=\"{0}\">\n<STR ID=\"Name\">{1}</STR>\n<ASC ID=\"Vendor\">{2}</ASC>\n<DEC ID=\"Size\">{3}</DEC>\n</ROW>\n",
                    i + 1, rows[i, 0], rows[i, 1], rows[i, 2]);
            snapshot = Path.Combine(dir, "snapshot.xml");
            File.WriteAllText(snapshot, xml.Append("</TABLE>\n</SECTION>\n</GATHERED_DATA>\n").ToString());
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        private List<string> Query(string sql)
        {
            IResultSet rs = new Parser.Engine(snapshot).Query(sql);
            var rows = new List<string>();
            int cols = rs.GetMetaData().GetColumnCount();
            while (rs.Next())
            {
                var cells = new string[cols];
                for (int c = 0; c < cols; c++)
                    cells[c] = rs.GetString(c);
                rows.Add(string.Join("|", cells));
            }
            return rows;
        }

        private const string FromDisks = " FROM hardware.disks";

        [Fact]
        public void SelectWhereOrderByDesc()
        {
            Assert.Equal(new[] { "disk4|500", "disk2|250", "disk5|120", "disk1|100" },
                Query("SELECT hardware.disks.name, hardware.disks.size" + FromDisks + " WHERE hardware.disks.size > 90 ORDER BY hardware.disks.size DESC"));
        }

        [Fact]
        public void GroupByHavingWithAggregates()
        {
            Assert.Equal(new[] { "ACME|2|350|175|100|250", "Zeta|2|550|275|50|500" },
                Query("SELECT hardware.disks.vendor, count(*), sum(hardware.disks.size), avg(hardware.disks.size), min(hardware.disks.size), max(hardware.disks.size)"
                    + FromDisks + " GROUP BY hardware.disks.vendor HAVING count(*) > 1"));
            // An expression over the groups that HAVING keeps.
            Assert.Equal(new[] { "ACME|352", "Zeta|552" },
                Query("SELECT hardware.disks.vendor, sum(hardware.disks.size + 1)" + FromDisks + " GROUP BY hardware.disks.vendor HAVING count(*) > 1"));
        }

        [Fact]
        public void LikeNotLikeAndEscape()
        {
            Assert.Equal(new[] { "disk4", "disk5" }, Query("SELECT hardware.disks.name" + FromDisks + " WHERE hardware.disks.vendor LIKE '%ta'"
                + " AND hardware.disks.name NOT LIKE '%3' AND 'a%b' LIKE 'a!%_' ESCAPE '!'"));
        }

        [Fact]
        public void NotOfAConditionInParentheses()
        {
            Assert.Equal(new[] { "disk3", "disk5" },
                Query("SELECT hardware.disks.name" + FromDisks + " WHERE NOT (hardware.disks.vendor = 'ACME' OR hardware.disks.size = 500)"));
        }

        [Fact]
        public void AggregateColumnsAreNamedByTheirExpression()
        {
            IResultSetMetaData meta = new Parser.Engine(snapshot).Query("SELECT hardware.disks.vendor, sum(hardware.disks.size), max(hardware.disks.size) big"
                + FromDisks + " GROUP BY hardware.disks.vendor").GetMetaData();
            Assert.Equal(new[] { "vendor", "sum(hardware.disks.size)", "big" }, Enumerable.Range(0, meta.GetColumnCount()).Select(meta.GetColumnName));
        }

        [Fact]
        public void DistinctStarAndTableStar()
        {
            Assert.Equal(new[] { "ACME", "Zeta", "Beta" }, Query("SELECT DISTINCT hardware.disks.vendor" + FromDisks));
            List<string> all = Query("SELECT *" + FromDisks);
            Assert.Equal(new[] { "disk1|ACME|100", "disk2|ACME|250", "disk3|Zeta|50", "disk4|Zeta|500", "disk5|Beta|120" }, all);
            Assert.Equal(all, Query("SELECT hardware.disks.*" + FromDisks));
        }

        [Fact]
        public void SyntaxErrorAndMissingTableFailWithEngineMessage()
        {
            Assert.Throws<SQLException>(() => Query("SELECT" + FromDisks));
            Assert.Equal("Section: nosuch cannot be found",
                Assert.Throws<SQLException>(() => Query("SELECT nosuch.disks.name FROM nosuch.disks")).Message);
        }

        // The lexer: keywords in any case, quoted identifiers, N'..' and '..' strings, hex and real literals, comments.
        [Fact]
        public void LexerLiteralForms()
        {
            Assert.Equal(new[] { "disk1", "disk3" },
                Query("SeLeCt \"hardware\".[disks].name" + FromDisks + " /* c */ WHERE hardware.disks.vendor = N'Zeta' AND hardware.disks.size >= 0x32"
                    + " AND hardware.disks.size < 1.2e2 OR hardware.disks.name = 'disk1' -- c"));
        }
    }
}
