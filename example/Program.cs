/*
 * Registers Npgsql under the name "Npgsql", opens a QueryManager that logs to the console, and
 * rebuilds a small parts table, filling it through named parameters. It then prints a filtered
 * count, prints the rows as JSON, and reads them in chunks of two into an NDataSegment. The last
 * call queries a table that does not exist, so the failure shows up through the console logger
 * rather than as a thrown exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using NLogger;
using Npgsql;

namespace NQueryManager.Example
{
    /// <summary>
    /// Writes each log entry to the console.
    /// </summary>
    class ConsoleLogger : ILogger
    {
        public void Log(Exception e, ErrorType errortype, ErrorSeverity errorSeverity, string custommessage)
        {
            // Entries from the query log carry no exception, so e can be null; the message part is
            // then printed empty.
            Console.WriteLine("log: {0}/{1}: {2} ({3})", errortype, errorSeverity, e == null ? "" : e.Message, custommessage);
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            // QueryManager looks up its provider by this name, so the registration has to happen
            // before the constructor call below.
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            // The first command-line argument, if given, replaces the local default connection
            // string.
            string connectionString = args.Length > 0 ? args[0] : "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

            // With the last argument set to true, failed calls reach the ConsoleLogger, as the
            // call at the end relies on.
            using (QueryManager qm = new QueryManager("Npgsql", connectionString, new List<ILogger> { new ConsoleLogger() }, true))
            {
                // DROP TABLE IF EXISTS lets repeated runs start from an empty table instead of
                // failing on CREATE.
                qm.sqlCommand = "DROP TABLE IF EXISTS example_parts; CREATE TABLE example_parts (code varchar(10), qty int)";
                qm.ExecuteQuery();
                qm.sqlCommand = "INSERT INTO example_parts (code, qty) VALUES (@code, @qty)";
                foreach (var part in new Dictionary<string, int> { { "B-4", 7 }, { "W-10", 40 }, { "N-2", 0 } })
                    qm.ExecuteQueryWithParameters(new Dictionary<string, object> { { "code", part.Key }, { "qty", part.Value } });

                // Only B-4 (7) and W-10 (40) have qty > 0, so this prints 2.
                Console.WriteLine("count: {0}", qm.GetCount("code", "example_parts", "qty > 0"));
                Console.WriteLine("json: {0}", qm.GetDataJsonString("SELECT code, qty FROM example_parts ORDER BY code"));

                NDataSegment segment = new NDataSegment(2);
                qm.GetData("SELECT code, qty FROM example_parts ORDER BY code",
                    schema => Console.WriteLine("columns: {0}", schema.Rows.Count),
                    chunk =>
                    {
                        Console.WriteLine("chunk of {0}", chunk.Count);
                        chunk.ForEach(segment.CopyRow);
                        // Returning false asks for the next chunk; here three rows in chunks of 2
                        // come as 2 then 1, and the result is Completed.
                        return false;
                    },
                    result => Console.WriteLine("result: {0}, rows kept: {1}", result, segment.RowData.Count),
                    2);

                qm.GetCount("SELECT COUNT(*) FROM no_such_table");
            }
        }
    }
}
