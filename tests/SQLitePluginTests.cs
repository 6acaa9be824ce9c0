/*
 * Checks the SQLite plugin end to end, using a separate database file for each test. A new file
 * must get its tables, seed rows and version, and an older version number must trigger only the
 * later migrations. A password must encrypt the file, and the query, statement and batch calls
 * must return results and report errors as expected. RecordingCallback implements the JavaScript
 * callback interface, so the plugin can call it and tests can wait for what reached the success or
 * error handler. Scalar and Columns read results back through the JSON that ExecuteQuery returns.
 */
using CefSharp;
using Newtonsoft.Json.Linq;
using Plugin;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Keeps only the first argument of the first call; TrySetResult ignores later calls instead of
    /// throwing.
    /// </summary>
    class RecordingCallback : IJavascriptCallback
    {
        private readonly TaskCompletionSource<object> called = new TaskCompletionSource<object>();

        public Task ExecuteAsync(params object[] parms)
        {
            called.TrySetResult(parms[0]);
            return Task.CompletedTask;
        }

        public object Value()
        {
            // Waits up to 5 seconds and fails the test if nothing arrived.
            Assert.True(called.Task.Wait(5000), "callback not called");
            return called.Task.Result;
        }

        public bool WasCalled()
        {
            // Only a 300 ms wait, so false means not called within that window; used to assert
            // that the other callback stayed silent.
            return called.Task.Wait(300);
        }

        public void Dispose() { }
    }

    public class SQLitePluginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own file, which
        /// Dispose deletes again.
        /// </summary>
        private readonly string dbName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private const string ThisVersion = "1.5.0.0";

        public SQLitePluginTests()
        {
            // Makes relative paths resolve against the folder of the test binaries.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void Dispose()
        {
            File.Delete(dbName);
        }

        private SQLitePlugin Open(string password = "")
        {
            // Each call builds a new plugin on the same file, so calling Open again reopens the
            // database and reruns what opening does, such as migrations.
            SQLitePlugin plugin = new SQLitePlugin();
            plugin.OpenDatabase(dbName, password);
            return plugin;
        }

        private static string Scalar(SQLitePlugin plugin, string sql)
        {
            JArray rows = JArray.Parse(plugin.ExecuteQuery(sql));
            // Returns the first column of the first row as text, or null when there are no rows;
            // for example select count(*) from goods on a new file gives "3".
            return rows.Count == 0 ? null : ((JProperty)rows[0].First).Value.ToString();
        }

        private static string Columns(SQLitePlugin plugin, string table)
        {
            return string.Join(",", JArray.Parse(plugin.ExecuteQuery("pragma table_info(" + table + ")")).Select(column => column["name"]));
        }

        [Fact]
        public void NewDatabaseHasTablesSeedsMigrationsAndVersion()
        {
            SQLitePlugin plugin = Open();

            // These counts and values are the seed rows that every new file must get.
            Assert.Equal("3", Scalar(plugin, "select count(*) from goods"));
            Assert.Equal("31", Scalar(plugin, "select max(id) from units"));
            Assert.Equal("会员卡", Scalar(plugin, "select name from accounts where in_out=6"));
            Assert.Equal("3", Scalar(plugin, "select count(*) from templates"));
            Assert.Equal("2", Scalar(plugin, "select count(*) from advertisements"));
            Assert.Equal("0", Scalar(plugin, "select count(*) from record_bills"));
            Assert.Contains("item_disc", Columns(plugin, "sale_items"));
            Assert.Contains("vipmobile", Columns(plugin, "sales"));
            Assert.Contains("sortno", Columns(plugin, "types"));
            Assert.Equal(ThisVersion, Scalar(plugin, "select value from settings where key='version'"));
        }

        [Fact]
        public void OlderDatabaseRunsOnlyNewerMigrations()
        {
            SQLitePlugin plugin = Open();
            // Makes the file look like an older one: sale_items without its later columns, no
            // record_bills, and version 1.4.0.0700. Reopening must rerun only the migrations after
            // that version and then store 1.5.0.0.
            plugin.ExecuteSqlBatch_sqls("drop table sale_items; create table sale_items(id integer); drop table record_bills; update settings set value='1.4.0.0700' where key='version'");

            plugin = Open();
            Assert.Contains("item_disc", Columns(plugin, "sale_items"));
            Assert.Equal("0", Scalar(plugin, "select count(*) from record_bills"));
            Assert.Equal(ThisVersion, Scalar(plugin, "select value from settings where key='version'"));

            // With the version now current, reopening must not restore the deleted account row.
            plugin.ExecuteSql("delete from accounts where in_out=6");
            plugin = Open();
            Assert.Null(Scalar(plugin, "select name from accounts where in_out=6"));
        }

        [Fact]
        public void PasswordEncryptsTheFile()
        {
            Open("secret");

            byte[] head = new byte[16];
            using (FileStream file = File.OpenRead(dbName))
            {
                file.Read(head, 0, head.Length);
            }
            // An unencrypted SQLite file starts with the 16-byte header "SQLite format 3" and a
            // zero byte. With a password the file must not start that way, yet opening it with the
            // same password must still read the seeded goods.
            Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(head));
            Assert.Equal("3", Scalar(Open("secret"), "select count(*) from goods"));
        }

        [Fact]
        public void ExecuteQueryReturnsRowsOrReportsTheError()
        {
            SQLitePlugin plugin = Open();
            RecordingCallback success = new RecordingCallback(), error = new RecordingCallback();

            // The returned JSON text and the value passed to success must be the same string.
            string json = plugin.ExecuteQuery("select id, local_url from images order by id", success, error);

            JArray rows = JArray.Parse(json);
            Assert.Equal("1", rows[0]["id"].ToString());
            Assert.Equal("", rows[0]["local_url"].ToString());
            Assert.Equal(json, success.Value());
            Assert.False(error.WasCalled());

            success = new RecordingCallback();
            error = new RecordingCallback();
            // A failing query both throws and passes the error callback a JSON object with message
            // and code.
            Assert.ThrowsAny<Exception>(() => plugin.ExecuteQuery("select * from nowhere", success, error));
            JObject report = JObject.Parse((string)error.Value());
            Assert.Contains("nowhere", report["message"].ToString());
            Assert.NotNull(report["code"]);
            Assert.False(success.WasCalled());
        }

        [Fact]
        public void ExecuteSqlReportsAffectedRows()
        {
            SQLitePlugin plugin = Open();
            RecordingCallback success = new RecordingCallback();

            plugin.ExecuteSql("update goods set cur_stock = 7 where id <= 2", success);

            // The success callback gets the count of affected rows, here the two goods whose id is
            // at most 2.
            Assert.Equal(2, success.Value());
            Assert.Equal("2", Scalar(plugin, "select count(*) from goods where cur_stock = 7"));
        }

        [Fact]
        public void ExecuteSqlBatchRunsAllOrNothing()
        {
            SQLitePlugin plugin = Open();
            RecordingCallback success = new RecordingCallback(), error = new RecordingCallback();

            // A batch returns 1 and passes 1 to success; a batch of only whitespace also returns
            // 1.
            Assert.Equal(1, plugin.ExecuteSqlBatch_sqls("insert into units(name) values('a');insert into units(name) values('b');", success));
            Assert.Equal(1, success.Value());
            Assert.Equal("2", Scalar(plugin, "select count(*) from units where name in ('a','b')"));

            Assert.Equal(1, plugin.ExecuteSqlBatch_sqls("  "));
            // Semicolons inside quoted text must not split statements; SQLite reads the
            // double-quoted value as a string because no column has that name.
            plugin.ExecuteSqlBatch_sqls("insert into settings(key, remark) values('k1', 'paid; change given');insert into settings(key, remark) values('k2', \"it's; ok\")");
            Assert.Equal("paid; change given|it's; ok", Scalar(plugin, "select group_concat(remark, '|') from settings where key in ('k1','k2')"));

            // The second statement fails, so the batch throws and reports through the error
            // callback. The row c inserted before the failure must be gone too, so the batch runs
            // as one transaction.
            Assert.ThrowsAny<Exception>(() => plugin.ExecuteSqlBatch_sqls("insert into units(name) values('c');insert into nowhere values(1);insert into units(name) values('d')", null, error));
            Assert.Contains("nowhere", JObject.Parse((string)error.Value())["message"].ToString());
            Assert.Equal("0", Scalar(plugin, "select count(*) from units where name in ('c','d')"));
        }
    }
}
