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
    }
}
