/*
 * Integration tests for QueryManager, run against a local PostgreSQL database. Most tests build
 * their table through the Table helper and then check one group of calls against exact expected
 * values: row counts, chunk sizes, result codes and the error state. Tests about logging build
 * their own QueryManager around a ListLogger and compare the log entries it records, in order. The
 * static constructor registers the provider once, so it is in place before any QueryManager is
 * created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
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
        /// <summary>
        /// This must match the server the tests run against; it is the same default that the
        /// example program uses.
        /// </summary>
        const string ConnectionString = "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

        static QueryManagerTests()
        {
            // A static constructor runs before the class is first used, so every test sees the
            // "Npgsql" factory already registered.
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
        }

        /// <summary>
        /// Keeps each entry it gets as "type/severity[/exception]: message".
        /// </summary>
        class ListLogger : ILogger
        {
            public List<string> Entries = new List<string>();

            public void Log(Exception e, ErrorType errortype, ErrorSeverity errorSeverity, string custommessage)
            {
                // A failed statement produces, for example, "Database/Critical/exception: SELECT *
                // FROM no_such_table", while a query-log entry has no exception part, for example
                // "Custom/Low: SELECT 1".
                Entries.Add(errortype + "/" + errorSeverity + (e == null ? "" : "/exception") + ": " + custommessage);
            }
        }

        /// <summary>
        /// Creates the table anew and fills it with the rows, through parameters.
        /// </summary>
        static QueryManager Table(string name, string columns, params object[][] rows)
        {
            // No loggers are given here, so any failure during setup shows only through the
            // assertion on each insert.
            QueryManager qm = new QueryManager("Npgsql", ConnectionString);
            qm.sqlCommand = "DROP TABLE IF EXISTS " + name + "; CREATE TABLE " + name + " (" + columns + ")";
            qm.ExecuteQuery();
            foreach (object[] row in rows)
            {
                // The list alternates names and values; the row { "B-4", 7 } becomes "p0", "B-4",
                // "p1", 7.
                ArrayList para = new ArrayList();
                for (int i = 0; i < row.Length; i++)
                {
                    para.Add("p" + i);
                    para.Add(row[i]);
                }
                // The placeholders follow the same numbering, so a two-column row gives "VALUES
                // (@p0, @p1)".
                qm.sqlCommand = "INSERT INTO " + name + " VALUES (" + string.Join(", ", row.Select((v, i) => "@p" + i)) + ")";
                Assert.Equal(1, qm.ExecuteQueryWithParameters(para));
            }
            // The returned manager still holds the last INSERT as its sqlCommand, so tests that
            // rely on sqlCommand set their own first.
            return qm;
        }

        [Fact]
        public void GetCount_CountsThroughNQueryMaker()
        {
            QueryManager qm = Table("t_count", "code text, qty int", new object[] { "B-4", 7 }, new object[] { "W-10", 40 }, new object[] { "N-2", 0 });

            // Only 7 and 40 pass qty > 0; a null or empty condition counts all three rows, and a
            // condition that matches nothing gives 0.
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
                // A new segment for each size keeps rows from the first pass out of the second
                // pass's check.
                NDataSegment segment = new NDataSegment(size);
                List<QueryResult> results = new List<QueryResult>();
                string firstColumn = null;

                qm.GetData("SELECT n FROM t_chunks ORDER BY n", schema => firstColumn = schema.Rows[0]["ColumnName"].ToString(),
                    chunk => { chunks.Add(chunk.Count); chunk.ForEach(segment.CopyRow); return false; }, results.Add, size);

                Assert.Equal("n", firstColumn);
                // Four rows give chunks of 2 and 2 at size 2 and of 3 and 1 at size 3, with no
                // empty chunk at the end.
                Assert.Equal(size == 2 ? new[] { 2, 2 } : new[] { 3, 1 }, chunks);
                Assert.Equal(new[] { 1, 2, 3, 4 }, segment.RowData.Select(r => (int)r[0]));
                // Each call reports exactly one result, Completed, once every row has been read.
                Assert.Equal(new[] { QueryResult.Completed }, results);
            }
        }

        [Fact]
        public void GetKeyValue_GivesEachColumnOfEachRow()
        {
            QueryManager qm = Table("t_keyvalue", "code text, qty int", new object[] { "B-4", 7 }, new object[] { "W-10", 40 });

            List<KeyValue<string, string>> pairs = qm.GetKeyValue<string, string>("SELECT code, qty FROM t_keyvalue ORDER BY code");

            Assert.Equal(new[] { "code=B-4", "qty=7", "code=W-10", "qty=40" }, pairs.Select(kv => kv.Key + "=" + kv.Value));
            // Rows is 4 here, one per key-value pair (2 rows times 2 columns), not the 2 rows of
            // the table.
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
            // An empty dictionary passes no argument, so the procedure falls back to its default
            // 'none'.
            qm.ExecuteSP("t_sp_add", new Dictionary<string, string>());

            Assert.False(qm.Error);
            Assert.Equal(new[] { "B-4", "none" }, qm.GetDataList("SELECT code FROM t_sp ORDER BY code").Select(r => (string)r[0]));
        }
        [Fact]
        public void GetSingleRow_ReadsOneRow_UpToOutColumns()
        {
            QueryManager qm = Table("t_row", "code text, qty int, price numeric", new object[] { "B-4", 7, 1.5m });
            const string query = "SELECT code, qty, price FROM t_row";

            Assert.Equal(new object[] { "B-4", 7, 1.5m }, qm.GetSingleRow(query));
            qm.sqlCommand = query;
            Assert.Equal(new object[] { "B-4", 7, 1.5m }, qm.GetSingleRow());
            // A column count of 2 keeps only code and qty.
            Assert.Equal(new object[] { "B-4", 7 }, qm.GetSingleRow(query, 2));
            // With no query, sqlCommand is used, and the test expects only the two columns of the
            // preceding limit of 2.
            Assert.Equal(new Dictionary<string, object> { { "code", "B-4" }, { "qty", 7 } }, qm.GetSingleRowWithName());
            // A count larger than the number of columns (5 against 3) gives the whole row.
            Assert.Equal(new object[] { "B-4", 7, 1.5m }, qm.GetSingleRow(query, 5));
            Assert.Equal("B-4", qm.GetFirstValueOfRowGen<string>(query));
            // After GetFirstValueOfRowGen, a plain GetSingleRow again gives all three columns.
            Assert.Equal(new object[] { "B-4", 7, 1.5m }, qm.GetSingleRow(query));
        }

        [Fact]
        public void GetFirstValuesOfRowGen_FillsTypedValues_OrGivesMinusOneWithoutRow()
        {
            QueryManager qm = Table("t_first", "a text, b int, c text, d int, e float8", new object[] { "B-4", 7, "x", 40, 2.5 });
            string a = null, c = null;
            int b = 0, d = 0;
            double e = 0;

            Assert.Equal(7, qm.GetFirstValueOfRowGen<int>("SELECT b FROM t_first"));
            // Each call returns the number of values it filled through ref: 2 here, up to 5 below.
            Assert.Equal(2, qm.GetFirst2ValuesOfRowGen("SELECT a, b FROM t_first", ref a, ref b));
            Assert.Equal(3, qm.GetFirst3ValuesOfRowGen("SELECT a, b, c FROM t_first", ref a, ref b, ref c));
            Assert.Equal(4, qm.GetFirst4ValuesOfRowGen("SELECT a, b, c, d FROM t_first", ref a, ref b, ref c, ref d));
            Assert.Equal(5, qm.GetFirst5ValuesOfRowGen("SELECT a, b, c, d, e FROM t_first", ref a, ref b, ref c, ref d, ref e));
            Assert.Equal(("B-4", 7, "x", 40, 2.5), (a, b, c, d, e));

            // With no matching row the call returns -1 and leaves the ref variables as the earlier
            // calls set them.
            Assert.Equal(-1, qm.GetFirst2ValuesOfRowGen("SELECT a, b FROM t_first WHERE b > 100", ref a, ref b));
            Assert.Equal(("B-4", 7), (a, b));
        }

        [Fact]
        public void ExecuteQuery_GivesRowsAffected()
        {
            QueryManager qm = Table("t_execute", "qty int", new object[] { 1 }, new object[] { 2 }, new object[] { 3 });

            qm.sqlCommand = "UPDATE t_execute SET qty = 0 WHERE qty > 1";

            // Only the rows with 2 and 3 match qty > 1, so two rows are affected.
            Assert.Equal(2, qm.ExecuteQuery());
        }

        [Fact]
        public void ExecuteQueryWithParameters_TakesPairsOrADictionary()
        {
            QueryManager qm = Table("t_parameters", "code text, qty int");
            qm.sqlCommand = "INSERT INTO t_parameters VALUES (@code, @qty)";

            // Parameter names go without the @ that the SQL text uses, both in pairs and as
            // dictionary keys.
            Assert.Equal(1, qm.ExecuteQueryWithParameters(new ArrayList { "code", "B-4", "qty", 7 }));
            Assert.Equal(1, qm.ExecuteQueryWithParameters(new Dictionary<string, object> { { "code", "W-10" }, { "qty", 40 } }));

            Assert.Equal(new[] { "B-4:7", "W-10:40" }, qm.GetDataList("SELECT code, qty FROM t_parameters ORDER BY code").Select(r => r[0] + ":" + r[1]));
        }

        [Fact]
        public void GetData_GivesATableAndSetsRows()
        {
            QueryManager qm = Table("t_data", "code text", new object[] { "B-4" }, new object[] { "W-10" });

            DataTable table = qm.GetData("SELECT code FROM t_data ORDER BY code");

            Assert.Equal(new[] { "B-4", "W-10" }, table.Rows.Cast<DataRow>().Select(r => (string)r["code"]));
            // Rows follows the size of the last result, here 2.
            Assert.Equal(2, qm.Rows);
        }

        [Fact]
        public void GetTableSchema_GivesColumnNamesAndKeys()
        {
            QueryManager qm = Table("t_schema", "id int PRIMARY KEY, code text");

            DataTable schema = qm.GetTableSchema("SELECT id, code FROM t_schema");

            // IsKey is True only for the PRIMARY KEY column.
            Assert.Equal(new[] { "id:True", "code:False" }, schema.Rows.Cast<DataRow>().Select(r => r["ColumnName"] + ":" + r["IsKey"]));
        }

        [Fact]
        public void GetData_InChunks_IsCancelledWhenStopped_AndErrorOnABadQuery()
        {
            QueryManager qm = Table("t_chunks_stop", "n int", new object[] { 1 }, new object[] { 2 }, new object[] { 3 });
            List<int> chunks = new List<int>();
            List<QueryResult> results = new List<QueryResult>();

            // The callback returns true after the first one-row chunk, so reading stops there and
            // the call reports Cancelled.
            qm.GetData("SELECT n FROM t_chunks_stop", schema => { }, chunk => { chunks.Add(chunk.Count); return true; }, results.Add, 1);
            // A failing query reports Error and never calls the chunk callback, so chunks keeps
            // its single entry.
            qm.GetData("SELECT n FROM no_such_table", schema => { }, chunk => false, results.Add, 1);

            Assert.Equal(new[] { 1 }, chunks);
            Assert.Equal(new[] { QueryResult.Cancelled, QueryResult.Error }, results);
        }

        [Fact]
        public void GetData_MapsRowsThroughTheCallback()
        {
            QueryManager qm = Table("t_map", "code text", new object[] { "B-4" }, new object[] { "W-10" });

            // The dictionary is passed to the mapping callback along with each row, so each code
            // gets the same prefix.
            IList<string> codes = qm.GetData<string, string, string>("SELECT code FROM t_map ORDER BY code",
                (row, prop) => prop["prefix"] + row.GetString(0), new Dictionary<string, string> { { "prefix", "part " } });

            Assert.Equal(new[] { "part B-4", "part W-10" }, codes);
        }

        [Fact]
        public void GetIData_ReadsOnlyWhenWalked()
        {
            QueryManager qm = Table("t_records", "code text");
            // Nothing is read yet; the row inserted below still appears once the enumeration is
            // walked.
            IEnumerable<IDataRecord> records = qm.GetIData("SELECT code FROM t_records ORDER BY code");
            qm.sqlCommand = "INSERT INTO t_records VALUES (@code)";
            qm.ExecuteQueryWithParameters(new ArrayList { "code", "B-4" });

            Assert.Equal(new[] { "B-4" }, records.Select(r => r.GetString(0)).ToList());
        }

        [Fact]
        public void GetDataList_GivesValuesOrNamedValuesPerRow()
        {
            QueryManager qm = Table("t_list", "code text, qty int", new object[] { "B-4", 7 }, new object[] { "W-10", 40 });
            const string query = "SELECT code, qty FROM t_list ORDER BY code";

            Assert.Equal(new[] { new object[] { "B-4", 7 }, new object[] { "W-10", 40 } }, qm.GetDataList(query));
            Assert.Equal(new[] { new Dictionary<string, object> { { "code", "B-4" }, { "qty", 7 } }, new Dictionary<string, object> { { "code", "W-10" }, { "qty", 40 } } },
                qm.GetDataListWithName(query));
        }

        [Fact]
        public void GetDataJsonString_GivesValidJson_WithTheWrappers()
        {
            // The code value holds a quote and a backslash to check escaping; note is DBNull so it
            // should come out as JSON null.
            QueryManager qm = Table("t_json", "code text, qty int, note text, ok bool, made timestamp",
                new object[] { "a\"b\\c", 7, DBNull.Value, true, new DateTime(2026, 12, 13, 10, 30, 0) });
            const string query = "SELECT code, qty, note, ok, made FROM t_json";

            JsonElement row = JsonDocument.Parse(qm.GetDataJsonString(query)).RootElement[0];
            // The wrappers go around the whole array and around each row object, so
            // "rows"[0]."row" must match the unwrapped row exactly.
            JsonElement wrapped = JsonDocument.Parse(qm.GetDataJsonString(query, "{\"rows\":", "}", "{\"row\":", "}")).RootElement;

            Assert.Equal("a\"b\\c", row.GetProperty("code").GetString());
            Assert.Equal(7, row.GetProperty("qty").GetInt32());
            Assert.Equal(JsonValueKind.Null, row.GetProperty("note").ValueKind);
            Assert.True(row.GetProperty("ok").GetBoolean());
            Assert.Equal(new DateTime(2026, 12, 13, 10, 30, 0), row.GetProperty("made").GetDateTime());
            Assert.Equal(row.GetRawText(), wrapped.GetProperty("rows")[0].GetProperty("row").GetRawText());
        }

        [Fact]
        public void ExecuteTransaction_CommitsAll_OrRollsBackAndLogsTheFailingStatement()
        {
            Table("t_transaction", "qty int");
            ListLogger logger = new ListLogger();
            // Table is called only to create the table; this separate manager carries the logger
            // with error logging on.
            QueryManager qm = new QueryManager("Npgsql", ConnectionString, new List<ILogger> { logger }, true);

            Assert.True(qm.ExecuteTransaction(new List<string> { "INSERT INTO t_transaction VALUES (1)", "INSERT INTO t_transaction VALUES (2)" }));
            // The second statement fails, so the insert of 3 is rolled back with it and the count
            // stays at 2.
            Assert.False(qm.ExecuteTransaction(new List<string> { "INSERT INTO t_transaction VALUES (3)", "INSERT INTO no_such_table VALUES (4)" }));

            Assert.Equal(2, qm.GetCount("SELECT COUNT(*) FROM t_transaction"));
            // The log entry's message is the statement that failed, not the whole batch.
            Assert.Equal(new[] { "Database/Critical/exception: INSERT INTO no_such_table VALUES (4)" }, logger.Entries);
        }

        [Fact]
        public void AFailingCall_SetsTheErrorState_AndIsLoggedWhileErrorLoggingIsOn()
        {
            ListLogger logger = new ListLogger();
            QueryManager qm = new QueryManager("Npgsql", ConnectionString, new List<ILogger> { logger }, true);

            // On failure the list comes back empty instead of an exception being thrown.
            Assert.Empty(qm.GetDataList("SELECT * FROM no_such_table"));
            Assert.True(qm.Error);
            Assert.True(qm.ExceptionOccure);
            Assert.Contains("no_such_table", qm.ErrorMessage);
            Assert.Equal(new[] { "Database/Critical/exception: SELECT * FROM no_such_table" }, logger.Entries);

            qm.EnableErrorLogging = false;
            // With error logging off, a failure still sets Error and gives 0, but no new entry
            // reaches the logger.
            Assert.Equal(0, qm.GetCount("SELECT COUNT(*) FROM no_such_table"));
            Assert.True(qm.Error);
            Assert.Single(logger.Entries);

            // A successful call clears Error and ExceptionOccure and resets ErrorMessage to an
            // empty string.
            Assert.Equal(1, qm.GetCount("SELECT 1"));
            Assert.False(qm.Error);
            Assert.False(qm.ExceptionOccure);
            Assert.Equal("", qm.ErrorMessage);
        }

        [Fact]
        public void QueryLogging_ReachesLoggersGivenThroughAddLogers_UntilDispose()
        {
            ListLogger logger = new ListLogger();
            QueryManager qm = new QueryManager("Npgsql", ConnectionString);
            // Loggers can also be added after construction, passed as a list of objects.
            qm.AddLogers(new List<object> { logger });
            qm.EnableQueryLogging = true;
            qm.EnableErrorLogging = true;

            qm.GetCount("SELECT 1");
            qm.GetCount("SELECT COUNT(*) FROM no_such_table");
            qm.Dispose();
            qm.GetCount("SELECT 2");

            // The failing query is logged first as a query, then as an error; after Dispose the
            // loggers are cleared, so "SELECT 2" is not logged.
            Assert.Equal(new[] { "Custom/Low: SELECT 1", "Custom/Low: SELECT COUNT(*) FROM no_such_table", "Database/Critical/exception: SELECT COUNT(*) FROM no_such_table" }, logger.Entries);
        }
    }
}
