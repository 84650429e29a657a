using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using NLogger;
using Npgsql;
using Xunit;

namespace NQueryManager.Tests
{
    /// <summary>
    /// The jobs of QueryManager against the local PostgreSQL that stubs/postgres.sh starts. Each test
    /// makes its own table, so none depends on another or on their order.
    /// </summary>
    public class QueryManagerTests
    {
        const string ConnectionString = "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

        static QueryManagerTests()
        {
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
        }

        /// <summary>
        /// Creates the table anew and fills it with the rows, through parameters.
        /// </summary>
        static QueryManager Table(string name, string columns, params object[][] rows)
        {
            QueryManager qm = new QueryManager("Npgsql", ConnectionString);
            qm.sqlCommand = "DROP TABLE IF EXISTS " + name + "; CREATE TABLE " + name + " (" + columns + ")";
            qm.ExecuteQuery();
            foreach (object[] row in rows)
            {
                ArrayList para = new ArrayList();
                for (int i = 0; i < row.Length; i++)
                {
                    para.Add("p" + i);
                    para.Add(row[i]);
                }
                qm.sqlCommand = "INSERT INTO " + name + " VALUES (" + string.Join(", ", row.Select((v, i) => "@p" + i)) + ")";
                Assert.Equal(1, qm.ExecuteQueryWithParameters(para));
            }
            return qm;
        }

        [Fact]
        public void GetCount_CountsThroughNQueryMaker()
        {
            QueryManager qm = Table("t_count", "code text, qty int", new object[] { "B-4", 7 }, new object[] { "W-10", 40 }, new object[] { "N-2", 0 });

            Assert.Equal(2, qm.GetCount("code", "t_count", "qty > 0"));
            Assert.Equal(3, qm.GetCount("code", "t_count", null));
            Assert.Equal(3, qm.GetCount("code", "t_count", ""));
            Assert.Equal(0, qm.GetCount("code", "t_count", "qty > 100"));
            Assert.False(qm.Error);
        }
        [Fact]
        public void GetData_InChunks_CompletesWhenEveryRowWasRead()
        {
            QueryManager qm = Table("t_chunks", "n int", new object[] { 1 }, new object[] { 2 }, new object[] { 3 }, new object[] { 4 });
            foreach (int size in new[] { 2, 3 })
            {
                List<int> chunks = new List<int>();
                NDataSegment segment = new NDataSegment(size);
                List<QueryResult> results = new List<QueryResult>();
                string firstColumn = null;

                qm.GetData("SELECT n FROM t_chunks ORDER BY n", schema => firstColumn = schema.Rows[0]["ColumnName"].ToString(),
                    chunk => { chunks.Add(chunk.Count); chunk.ForEach(segment.CopyRow); return false; }, results.Add, size);

                Assert.Equal("n", firstColumn);
                Assert.Equal(size == 2 ? new[] { 2, 2 } : new[] { 3, 1 }, chunks);
                Assert.Equal(new[] { 1, 2, 3, 4 }, segment.RowData.Select(r => (int)r[0]));
                Assert.Equal(new[] { QueryResult.Completed }, results);
            }
        }

        [Fact]
        public void GetKeyValue_GivesEachColumnOfEachRow()
        {
            QueryManager qm = Table("t_keyvalue", "code text, qty int", new object[] { "B-4", 7 }, new object[] { "W-10", 40 });

            List<KeyValue<string, string>> pairs = qm.GetKeyValue<string, string>("SELECT code, qty FROM t_keyvalue ORDER BY code");

            Assert.Equal(new[] { "code=B-4", "qty=7", "code=W-10", "qty=40" }, pairs.Select(kv => kv.Key + "=" + kv.Value));
            Assert.Equal(4, qm.Rows);
            Assert.False(qm.Error);
        }

        [Fact]
        public void ExecuteSP_RunsWithAndWithoutParameters()
        {
            QueryManager qm = Table("t_sp", "code text");
            qm.sqlCommand = "CREATE OR REPLACE PROCEDURE t_sp_add(code text DEFAULT 'none') LANGUAGE sql AS 'INSERT INTO t_sp VALUES (code)'";
            qm.ExecuteQuery();

            qm.ExecuteSP("t_sp_add", new Dictionary<string, string> { { "code", "B-4" } });
            qm.ExecuteSP("t_sp_add", new Dictionary<string, string>());

            Assert.False(qm.Error);
            Assert.Equal(new[] { "B-4", "none" }, qm.GetDataList("SELECT code FROM t_sp ORDER BY code").Select(r => (string)r[0]));
        }
    }
}
