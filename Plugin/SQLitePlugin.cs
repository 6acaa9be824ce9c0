/*
 * Opens a local SQLite database and exposes query and statement execution to browser-hosted
 * JavaScript, which receives results through CefSharp callbacks. OpenDatabase decides, from
 * whether the file exists and from the version row in settings, whether to build the full schema
 * with InitData, run the incremental UpdateData steps, or do nothing. It then stores the running
 * executable's file version so later starts can compare against it. ExecuteQuery, ExecuteSql and
 * the two batch methods all use one shared helper instance. Each method returns its result
 * directly and also fires the matching callback on a background task. Errors are reported to the
 * error callback as JSON and are also rethrown to the caller.
 */
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Plugin
{
    /// <summary>
    /// Every schema creation, upgrade and script-issued statement in the class goes through the
    /// single helper field, so all of them share whatever connection state that helper keeps.
    /// </summary>
    public class SQLitePlugin
    {
        /// <summary>
        /// The one helper instance behind ExecuteQuery, ExecuteSql and ExecuteNonQueryBatch; the
        /// static SQLiteHelper.OpenDatabase call in OpenDatabase is made before any statement here
        /// uses it.
        /// </summary>
        private readonly SQLiteHelper helper = new SQLiteHelper();
        /// <summary>
        /// Read once when the type initializes; it is the prefix concatenated into the seeded image
        /// and advertisement URLs, so changing the config later does not change rows built in this
        /// process.
        /// </summary>
        private static readonly string httpUrl = POS.Config.PosConfig.httpUrl;

        public SQLitePlugin() { }

        /// <summary>
        /// Version-driven setup. With no file, it creates the schema and seed data, then applies
        /// every upgrade step. With a file but no version row, it applies every upgrade step. With
        /// a stored version older than the executable, it applies only the steps newer than that
        /// version. With an equal or newer stored version, or a blank one, it changes nothing. Each
        /// path that changes the schema ends by writing the current version.
        /// </summary>
        public void OpenDatabase(string dbName, string password = "", int dbVersion = 3)
        {
            // Runs before any query in this method; the file-existence test below is made only
            // after this call.
            SQLiteHelper.OpenDatabase(dbName, password, dbVersion);

            // The version is taken from the executable's file version resource, resolved relative
            // to the current working directory, and must have four dot-separated numeric parts for
            // VerCompare to parse it.
            string this_version = FileVersionInfo.GetVersionInfo(".\\lanrilin.exe").FileVersion;
            string pre_version = "0.0.0.0";//初始版本设为一个不可能的值

            // Existence of the file is the only signal used to choose between full initialization
            // and upgrade.
            bool isExistDb = File.Exists(dbName);
            if (!isExistDb)
            {
                // CreateFile writes an empty database file, which InitData then fills with tables,
                // indexes and seed rows.
                SQLiteConnection.CreateFile(dbName);
                // InitData returns 1 whenever it returns at all; a failing statement throws out of
                // it, so the version row below is never written for a half-built database.
                int ret = InitData();
                if (ret == 1)
                {
                    UpdateData(pre_version);

                    // settings.key is the primary key, so REPLACE overwrites any existing version
                    // row instead of adding a second one.
                    helper.ExecuteNonQuery("replace into settings (key, value, remark) values ('version', '" + this_version + "', '版本号')");
                }
            }
            else
            {
                // The lookup goes through ExecuteQuery without callbacks and parses its JSON text
                // back into rows; every value arrives as a string.
                JArray settings = JArray.Parse(ExecuteQuery("select * from settings where key='version'"));
                if (settings.Count > 0)
                {
                    JToken row = settings[0];
                    // ExecuteQuery maps SQL NULL to an empty string, so a NULL version and a blank
                    // version both land here as empty and skip all upgrade work.
                    if (row["value"] != null && !string.Empty.Equals(row["value"].ToString().Trim()))
                    {
                        //原版本号
                        string stored_version = row["value"].ToString().Trim();
                        // Only a strictly newer executable triggers an upgrade; an equal version,
                        // or a stored version newer than the executable, leaves the database
                        // untouched and the stored version unchanged.
                        if (VerCompare(this_version, stored_version))
                        {
                            UpdateData(stored_version);

                            helper.ExecuteNonQuery("replace into settings (key, value, remark) values ('version', '" + this_version + "', '版本号')");
                        }
                    }
                }
                else
                {
                    // A database file without a version row is treated as never upgraded, so every
                    // gated step is attempted before the version is recorded.
                    UpdateData(pre_version);

                    helper.ExecuteNonQuery("replace into settings (key, value, remark) values ('version', '" + this_version + "', '版本号')");
                }

            }
        }

        //判断是否需要更新数据库
        private bool VerCompare(string this_version, string pre_version)
        {
            // Both strings must split into at least four parts and each of the first four must
            // parse as an int; fewer parts make the indexing throw and non-numeric parts make
            // int.Parse throw. Parts after the fourth are ignored.
            List<string> this_parts = this_version.Trim().Split('.').ToList();
            List<string> pre_parts = pre_version.Trim().Split('.').ToList();

            // Parsing as integers drops leading zeros and compares numerically: 0417 becomes 417,
            // so 1.2.3.0417 is lower than 1.2.3.500.
            int v1 = int.Parse(this_parts[0]);
            int v2 = int.Parse(this_parts[1]);
            int v3 = int.Parse(this_parts[2]);
            int v4 = int.Parse(this_parts[3]);

            int p1 = int.Parse(pre_parts[0]);
            int p2 = int.Parse(pre_parts[1]);
            int p3 = int.Parse(pre_parts[2]);
            int p4 = int.Parse(pre_parts[3]);

            // Lexicographic comparison of the four numbers, returning true only when the first
            // argument is strictly greater. For 1.2.4.0423 against 1.2.3.0500, v1 and v2 tie and 4
            // > 3 decides true. Equal versions return false.
            if (v1 > p1 || (v1 == p1 && v2 > p2) || (v1 == p1 && v2 == p2 && v3 > p3) || (v1 == p1 && v2 == p2 && v3 == p3 && v4 > p4))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //错误回调的JSON,message经JSON转义
        private static string ErrorJson(Exception ex)
        {
            // Produces {"code":"<HResult>","message":<text>}. The code is quoted as a string, and
            // JsonConvert.ToString adds the surrounding quotes and escapes the message, so a
            // message containing a double quote still yields valid JSON.
            return "{\"code\":\"" + ex.HResult.ToString() + "\",\"message\":" + JsonConvert.ToString(ex.Message) + "}";
        }

        /// <summary>
        /// Runs a query and turns every row into a JSON object keyed by column name, with all
        /// values as strings. The array text is both returned and passed to successback. On failure
        /// the error JSON goes only to errorBack, and the exception is rethrown, so no value is
        /// returned.
        /// </summary>
        public string ExecuteQuery(string sql, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            string results;
            try
            {
                // The reader is disposed as soon as the rows are copied, before any callback is
                // scheduled, so the callback never holds the reader open.
                using (var reader = helper.ExecuteReader(sql))
                {
                    JArray aRows = new JArray();
                    while (reader.Read())
                    {
                        // FieldCount is read per row, but the same query gives the same columns,
                        // so every object has the same keys.
                        int count = reader.FieldCount;
                        JObject oItem = new JObject();
                        for (int i = 0; i < count; i++)
                        {
                            if (!reader.IsDBNull(i))
                            {
                                // Values are stored through ToString, so numbers and dates reach
                                // JavaScript as text; callers must convert them back, as
                                // OpenDatabase does when it trims the version string.
                                oItem.Add(reader.GetName(i), reader.GetValue(i).ToString());
                            }
                            else
                            {
                                // NULL is stored as an empty string rather than JSON null, so
                                // callers cannot tell NULL apart from an empty text column.
                                oItem.Add(reader.GetName(i), "");
                            }
                        }

                        aRows.Add(oItem);
                    }
                    // JArray.ToString produces indented output; removing CRLF leaves one line with
                    // the indentation spaces still present. An empty result is the text of an
                    // empty array.
                    results = aRows.ToString().Replace("\r\n", "");
                }
                if (successback != null)
                {
                    // The callback runs on a thread-pool task that is not awaited, so this method
                    // returns before the JavaScript side receives the data, and a failure inside
                    // the callback is not seen by the caller.
                    Task.Factory.StartNew(async () =>
                    {
                        // The using disposes the callback after its single invocation, so a
                        // callback object passed here serves one call only.
                        using (successback)
                        {
                            await successback.ExecuteAsync(results);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // The error JSON is assigned to results only to hand it to errorBack; the rethrow
                // below means callers never receive it as a return value.
                results = ErrorJson(ex);
                if (errorBack != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (errorBack)
                        {
                            await errorBack.ExecuteAsync(results);
                        }
                    });
                }

                // The exception is rethrown after errorBack has been scheduled, so a .NET caller
                // sees the failure while the JavaScript side is notified asynchronously.
                throw ex;
            }

            // Reached only on success, so the returned text is always the row array.
            return results;
        }

        /// <summary>
        /// Executes one non-query statement. successback receives the affected-row count from
        /// ExecuteNonQuery, errorBack receives the ErrorJson text, and the exception is rethrown.
        /// Nothing is returned to a .NET caller.
        /// </summary>
        public void ExecuteSql(string sql, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            int result;
            try
            {
                // The count is kept in a local so the lambda below captures a fixed value.
                result = helper.ExecuteNonQuery(sql);
                if (successback != null)
                {
                    // Scheduled without awaiting, like the other callbacks, so the count reaches
                    // JavaScript after this method has returned.
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                        {
                            await successback.ExecuteAsync(result);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                if (errorBack != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (errorBack)
                        {
                            // ErrorJson is built inside the task from the captured exception,
                            // producing the same shape that ExecuteQuery sends.
                            await errorBack.ExecuteAsync(ErrorJson(ex));
                        }
                    });
                }

                // The rethrow follows the callback scheduling, so errorBack is queued even though
                // the caller also receives the exception.
                throw ex;
            }
        }

        /// <summary>
        /// Accepts a script of semicolon-separated statements from JavaScript, splits it into
        /// single statements, and delegates to ExecuteSqlBatch. It therefore shares that method's
        /// return value of 1 and its callback and exception behaviour.
        /// </summary>
        public int ExecuteSqlBatch_sqls(string sqls, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            //sql以引号外的;分割，要处理最后一个sql末尾可能自带有;可能没有
            sqls = sqls.Trim();
            // A script that is blank after trimming counts as a successful empty batch:
            // successback gets 1 and 1 is returned without touching the database.
            if (String.IsNullOrEmpty(sqls))
            {
                if (successback != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                        {
                            await successback.ExecuteAsync(1);
                        }
                    });
                }
                return 1;
            }

            // Only one trailing semicolon is removed; the regex below would not produce an empty
            // piece for it either, because each match needs at least one character.
            if (sqls.EndsWith(";"))
            {
                sqls = sqls.Substring(0, sqls.Length - 1);
            }

            // Each match is a run of quoted text or non-semicolon characters, so semicolons inside
            // '...' or "..." stay in the statement. Example: insert into t values('a;b');update t
            // set x=1 gives two statements, the first keeping 'a;b'. Text after a semicolon keeps
            // its leading spaces, and consecutive semicolons produce no empty statement.
            List<string> sqlList = Regex.Matches(sqls, "(?:'[^']*'|\"[^\"]*\"|[^;])+").Cast<Match>().Select(match => match.Value).ToList();

            // The split pieces are passed on unchanged, in source order, which is the order the
            // batch executes them.
            return ExecuteSqlBatch(sqlList, successback, errorBack);
        }

        /// <summary>
        /// Runs a list of statements through one ExecuteNonQueryBatch call. It returns 1 whenever
        /// it returns, and failures surface only as the rethrown exception plus the ErrorJson text
        /// sent to errorBack. successback always receives 1, not a row count.
        /// </summary>
        public int ExecuteSqlBatch(List<string> sqlList, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            // A null or empty list is treated as success: successback gets 1 and 1 is returned
            // without calling the helper.
            if (sqlList == null || sqlList.Count <= 0)
            {
                if (successback != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                        {
                            await successback.ExecuteAsync(1);
                        }
                    });
                }
                return 1;
            }

            int rets = 0;
            try
            {
                // Each statement is paired with a null parameter array, so every statement must be
                // complete SQL text with its values already inlined.
                List<KeyValuePair<string, SQLiteParameter[]>> sqlParamsList = new List<KeyValuePair<string, SQLiteParameter[]>>();
                foreach (string sql in sqlList)
                {
                    KeyValuePair<string, SQLiteParameter[]> kp = new KeyValuePair<string, SQLiteParameter[]>(sql, null);
                    sqlParamsList.Add(kp);
                }
                // The whole list goes to the helper in one call; success is signalled only after
                // that call returns without throwing.
                helper.ExecuteNonQueryBatch(sqlParamsList);
                if (successback != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                        {
                            await successback.ExecuteAsync(1);
                        }
                    });
                }

                // Set only after the batch and callback scheduling succeed; the catch rethrows, so
                // the initial 0 is never returned.
                rets = 1;
            }
            catch (Exception ex)
            {
                if (errorBack != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (errorBack)
                        {
                            await errorBack.ExecuteAsync(ErrorJson(ex));
                        }
                    });
                }

                // Rethrowing is what lets InitData and UpdateData abort OpenDatabase before the
                // version row is written.
                throw ex;
            }

            // Always 1 at this point, because every failure path has already thrown.
            return rets;
        }

        /// <summary>
        /// Builds the full schema for an empty file: tables, then indexes, then seed rows. The
        /// order matters because each index and insert needs its table to exist first. All
        /// statements run as one ExecuteSqlBatch call without callbacks, so a failure throws to
        /// OpenDatabase.
        /// </summary>
        public int InitData()
        {
            List<string> sqlList = new List<string>();
            string sql;

            // Tables share createtime, revisetime, is_deleted, is_synced and fingerprint columns.
            // Seed rows set is_synced to 1 and give each row a fixed fingerprint, which the
            // upgrade inserts later use as their existence key.
            sql = @"CREATE TABLE ""accounts"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""name"" text,
                  ""in_out"" integer DEFAULT 1,
                  ""init_amt"" real DEFAULT 0.0,
                  ""cur_amt"" real DEFAULT 0.0,
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE clerks
                (
                id integer primary key autoincrement,
                uid integer default 0 unique,
                name text default '',
                role integer default 0,
                status integer default 0,
                privilege text default '',
                phone text default '',
                email text default '',
                gender text,
                avatar text default ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""goods"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""name"" text NOT NULL,
                  ""pinyin"" text DEFAULT '',
                  ""code"" text DEFAULT '',
                  ""supplier_id"" integer DEFAULT 0,
                  ""unit_id"" integer DEFAULT 0,
                  ""type_id"" integer DEFAULT 0,
                  ""pur_price"" real DEFAULT 0.0,
                  ""sale_price"" real DEFAULT 0.0,
                  ""vip_price"" real DEFAULT 0.0,
                  ""cur_stock"" real DEFAULT 0.0,
                  ""init_stock"" real DEFAULT 0.0,
                  ""init_price"" real DEFAULT 0.0,
                  ""init_amt"" real DEFAULT 0.0,
                  ""min_stock"" real DEFAULT 0.0,
                  ""max_stock"" real DEFAULT 0.0,
                  ""has_image"" integer DEFAULT 0,
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""images"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""good_id"" integer NOT NULL,
                  ""url"" text DEFAULT '',
                  ""local_url"" text DEFAULT '',
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""inventories"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""uid"" integer NOT NULL DEFAULT 0,
                  ""opt_date"" date NOT NULL,
                  ""code"" text DEFAULT '',
                  ""account_qty"" real DEFAULT 0.0,
                  ""actual_qty"" real DEFAULT 0.0,
                  ""diff_qty"" real DEFAULT 0.0,
                  ""diff_amt"" real DEFAULT 0.0,
                  ""remark"" text DEFAULT '',
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE inventory_items
                (
                id integer primary key autoincrement,
                inventory_id integer not null,
                good_id integer not null,
                in_out integer default 1 not null,
                account_qty real default 0.0,
                actual_qty real default 0.0,
                diff_qty real default 0.0,
                price real default 0.0,
                diff_amt real default 0.0,
                remark text default '',
                is_deleted integer default 0,
                is_synced integer default 0 not null,
                fingerprint text default '' not null,
                inventory_fingerprint text default '1' not null
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE purchase_items
                (
                id integer primary key autoincrement,
                pur_id integer not null,
                good_id integer not null,
                in_out integer default 1 not null,
                oprice real default 0.0,
                disc real default 1,
                price real default 0.0,
                qty real default 0.0,
                amt real default 0.0,
                remark text default '',
                is_deleted integer default 0,
                is_synced integer default 0 not null,
                fingerprint text default '' not null
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""purchases"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""uid"" integer NOT NULL DEFAULT 0,
                  ""opt_date"" date NOT NULL,
                  ""code"" text DEFAULT '',
                  ""in_out"" integer DEFAULT 1,
                  ""bill_amt"" real DEFAULT 0.0,
                  ""disc_amt"" real DEFAULT 0.0,
                  ""disc"" real DEFAULT 1,
                  ""pay_amt"" real DEFAULT 0.0,
                  ""owe_amt"" real DEFAULT 0.0,
                  ""remark"" text DEFAULT '',
                  ""supplier_id"" integer DEFAULT 0,
                  ""account_id"" integer DEFAULT 0,
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE sale_items
                (
                id integer primary key autoincrement,
                sale_id integer not null,
                good_id integer not null,
                in_out integer default 1 not null,
                oprice real default 0.0,
                disc real default 1,
                price real default 0.0,
                qty real default 0.0,
                amt real default 0.0,
                remark text default '',
                is_deleted integer default 0,
                is_synced integer default 0 not null,
                fingerprint text default '' not null,
                sale_fingerprint text default '1' not null
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""sales"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""uid"" integer NOT NULL DEFAULT 0,
                  ""opt_date"" date NOT NULL,
                  ""code"" text DEFAULT '',
                  ""in_out"" integer DEFAULT 1,
                  ""supplier_id"" integer DEFAULT 0,
                  ""bill_amt"" real DEFAULT 0.0,
                  ""disc_amt"" real DEFAULT 0.0,
                  ""disc"" real DEFAULT 1,
                  ""pay_amt"" real DEFAULT 0.0,
                  ""owe_amt"" real DEFAULT 0.0,
                  ""change_amt"" real DEFAULT 0.0,
                  ""remark"" text DEFAULT '',
                  ""account_id"" integer DEFAULT 0,
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE settings
                (
                key text not null
                primary key,
                value text default '',
                remark text default ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""stocks"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""opt_date"" date DEFAULT '1970-01-01',
                  ""in_out"" integer NOT NULL,
                  ""code"" text DEFAULT '',
                  ""good_id"" integer NOT NULL DEFAULT 0,
                  ""supplier_id"" integer DEFAULT 0,
                  ""in_qty"" real DEFAULT 0.0,
                  ""in_price"" real DEFAULT 0.0,
                  ""in_amt"" real DEFAULT 0.0,
                  ""out_qty"" real DEFAULT 0.0,
                  ""out_price"" real DEFAULT 0.0,
                  ""out_amt"" real DEFAULT 0.0,
                  ""cost_price"" real DEFAULT 0.0,
                  ""cost_amt"" real DEFAULT 0.0,
                  ""last_qty"" real DEFAULT 0.0,
                  ""last_price"" real DEFAULT 0.0,
                  ""last_amt"" real DEFAULT 0.0,
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""storeinfo"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""guid"" text NOT NULL DEFAULT '',
                  ""name"" text DEFAULT '',
                  ""addr"" text DEFAULT '',
                  ""industry"" text DEFAULT '',
                  ""contacter"" text DEFAULT '',
                  ""tel"" text DEFAULT '',
                  ""phone"" text DEFAULT '',
                  ""qq"" text DEFAULT '',
                  ""wechat"" text DEFAULT '',
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""suppliers"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""name"" text NOT NULL,
                  ""contacter"" text DEFAULT '',
                  ""tel"" text DEFAULT '',
                  ""mobile"" text DEFAULT '',
                  ""birthday"" text DEFAULT '',
                  ""wechat"" text DEFAULT '',
                  ""qq"" text DEFAULT '',
                  ""mail"" text DEFAULT '',
                  ""addr"" text DEFAULT '',
                  ""postcode"" text DEFAULT '',
                  ""init_amt"" real DEFAULT 0.0,
                  ""cur_amt"" real DEFAULT 0.0,
                  ""disc"" real DEFAULT 1.0,
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""types"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""parent_id"" integer NOT NULL DEFAULT 0,
                  ""name"" text NOT NULL,
                  ""pinyin"" text DEFAULT '',
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            sql = @"CREATE TABLE ""units"" (
                  ""id"" integer PRIMARY KEY AUTOINCREMENT,
                  ""name"" text NOT NULL,
                  ""pinyin"" text DEFAULT '',
                  ""createtime"" timestamp DEFAULT (datetime('now', 'localtime')),
                  ""revisetime"" timestamp DEFAULT '1970-01-01 00:00:00',
                  ""is_deleted"" integer DEFAULT 0,
                  ""is_synced"" integer NOT NULL DEFAULT 0,
                  ""fingerprint"" text NOT NULL DEFAULT ''
                );";
            sqlList.Add(sql);

            // Index names are qualified with the main schema; they are created after their tables
            // in the same batch.
            sql = @"CREATE INDEX ""main"".""idx$inventories$opt_date""
                ON ""inventories"" (
                  ""opt_date"" ASC
                );";
            sqlList.Add(sql);

            sql = @"CREATE INDEX ""main"".""idx$inventory_items$inventory_id$good_id""
                ON ""inventory_items"" (
                  ""inventory_id"" ASC,
                  ""good_id"" ASC
                );";
            sqlList.Add(sql);

            sql = @"CREATE INDEX ""main"".""idx$purchase_items$pur_id$good_id""
                ON ""purchase_items"" (
                  ""pur_id"" ASC,
                  ""good_id"" ASC
                );";
            sqlList.Add(sql);

            sql = @"CREATE INDEX ""main"".""idx$purchases$opt_date""
                ON ""purchases"" (
                  ""opt_date"" ASC
                );";
            sqlList.Add(sql);

            sql = @"CREATE INDEX ""main"".""idx$sale_items$sale_fingerprint""
                ON ""sale_items"" (
                  ""sale_fingerprint"" ASC
                );";
            sqlList.Add(sql);

            sql = @"CREATE INDEX ""main"".""idx$sale_items$sale_id$good_id""
                ON ""sale_items"" (
                  ""sale_id"" ASC,
                  ""good_id"" ASC
                );";
            sqlList.Add(sql);

            sql = @"CREATE INDEX ""main"".""idx$sales$opt_date""
                ON ""sales"" (
                  ""opt_date"" ASC
                );";
            sqlList.Add(sql);

            sql = @"CREATE INDEX ""main"".""idx$stocks$good_id$opt_date""
                ON ""stocks"" (
                  ""good_id"" ASC,
                  ""opt_date"" ASC
                );";
            sqlList.Add(sql);

            sql = @"CREATE INDEX ""main"".""idx$stocks$opt_date$good_id""
                ON ""stocks"" (
                  ""opt_date"" ASC,
                  ""good_id"" ASC
                );";
            sqlList.Add(sql);

            // Seed rows use explicit ids, so later rows inserted without an id continue the
            // AUTOINCREMENT sequence after the highest seeded id.
            sql = @"INSERT INTO ""main"".""accounts"" (""id"",""name"",""in_out"",""init_amt"",""cur_amt"",""createtime"",""revisetime"",""is_deleted"",""is_synced"",""fingerprint"") VALUES (1, '现金', 1, 0.0, 0.0, '2020-01-06 14:54:02', '1970-01-01 00:00:00', 0, 1, 'e7c0908c7bcffc853312bc0651ca3950'),(2, '银行存款', 2, 0.0, 0.0, '2020-01-06 14:54:02', '1970-01-01 00:00:00', 0, 1, '54b4fb738d12c92b73677f12873642e5'),(3, 'POS收银账户', 3, 0.0, 0.0, '2020-01-06 14:54:02', '1970-01-01 00:00:00', 0, 1, '6a1a281fe91bdc55d1ab7a0a050ed214'),(4, '微信', 4, 0.0, 0.0, '2020-01-06 14:54:02', '1970-01-01 00:00:00', 0, 1, 'cfbf6f4c8292010ff4193c507b2d9f80'),(5, '支付宝', 5, 0.0, 0.0, '2020-01-06 14:54:02', '1970-01-01 00:00:00', 0, 1, 'ccd097a7b57abdd91d882ff55cda3209');";
            sqlList.Add(sql);

            sql = @"INSERT INTO ""main"".""goods"" (""id"",""name"",""pinyin"",""code"",""supplier_id"",""unit_id"",""type_id"",""pur_price"",""sale_price"",""vip_price"",""cur_stock"",""init_stock"",""init_price"",""init_amt"",""min_stock"",""max_stock"",""has_image"",""createtime"",""revisetime"",""is_deleted"",""is_synced"",""fingerprint"") VALUES (1, '农夫山泉天然水550ml', '农夫山泉', '6921168509256', 0, 2, 6, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, '2000-01-01 00:00:00.000', '2000-01-01 00:00:00.000', 0, 1, '612d738f5ee9090b3b22a4490f68aab3'), (2, '益达木糖醇香橙味40粒瓶装56g', '益达香橙', '6923450656860', 0, 3, 3, 0, 9, 0, 0, 0, 0, 0, 0, 0, 0, '2000-01-01 00:00:00.000', '2000-01-01 00:00:00.000', 0, 1, '29f3f193a809cf0333ea7b7b2b9fa7e6'), (3, '散装瓜子', '散装瓜子', '2200020000006', 0, 21, 3, 0, 15, 0, 0, 0, 0, 0, 0, 0, 0, '2000-01-01 00:00:00.000', '2000-01-01 00:00:00.000', 0, 1, 'e834481a87e10a225bdfa04511a1b2a1');";
            sqlList.Add(sql);

            // Built with string concatenation rather than a verbatim literal because httpUrl is
            // spliced into each URL; local_url is left NULL.
            sql = "INSERT INTO \"main\".\"images\" (\"id\",\"good_id\",\"url\",\"local_url\",\"createtime\",\"revisetime\",\"is_deleted\",\"is_synced\",\"fingerprint\") VALUES (1, 1, '" + httpUrl + "/upload/products/466c137b191679c36be276bbb14bb937.jpg', NULL, '2020-01-01 00:00:00.000', '2020-01-01 00:00:00.000', 0, 1, '0aa90ecd05df4b1c5e497988b16cfebb'), (2, 2, '" + httpUrl + "/upload/products/6ce29b8419ceeaec3a77616d88802c93.jpg', NULL, '2020-01-01 00:00:00.000', '2020-01-01 00:00:00.000', 0, 1, 'afd43cc3aedd4da441034b13d14f99d4');";
            sqlList.Add(sql);

            // Seeds the non-version settings; the version row is written by OpenDatabase only
            // after UpdateData has also succeeded.
            sql = @"INSERT INTO ""main"".""settings"" (""key"",""value"",""remark"") VALUES ('stock', '1', ''), ('cutsmallmoney', '0', '抹零设置');";
            sqlList.Add(sql);

            sql = @"INSERT INTO ""main"".""suppliers"" (""id"",""name"",""contacter"",""tel"",""mobile"",""birthday"",""wechat"",""qq"",""mail"",""addr"",""postcode"",""init_amt"",""cur_amt"",""disc"",""createtime"",""revisetime"",""is_deleted"",""is_synced"",""fingerprint"") VALUES (1, '零散供应商', '', '', '', '', '', '', '', '', '', 0.0, 0.0, 1.0, '2020-01-06 14:58:31', '1970-01-01 00:00:00', 0, 1, 'a812adcad0da5076388a48e6866258bd'),(2, '零售客户', '', '', '', '', '', '', '', '', '', 0.0, 0.0, 1.0, '2020-01-06 14:58:31', '1970-01-01 00:00:00', 0, 1, '3380922606ba526531c21de524fd584d'),(3, '批发客户', '', '', '', '', '', '', '', '', '', 0.0, 0.0, 1.0, '2020-01-06 14:58:31', '1970-01-01 00:00:00', 0, 1, '7959f6f599737617774d304e323e6927');";
            sqlList.Add(sql);

            sql = @"INSERT INTO ""main"".""types"" (""id"",""parent_id"",""name"",""pinyin"",""createtime"",""revisetime"",""is_deleted"",""is_synced"",""fingerprint"") VALUES (1, 0, '全部类别', 'qblb', '2020-01-06 15:09:49', '1970-01-01 00:00:00', 0, 1, '7d25b431d618697caf9ed80a2ae3b61e'),(2, 1, '其他类别', 'qtlb', '2020-01-06 15:09:49', '1970-01-01 00:00:00', 0, 1, '16c8c8f0082449d33ff8d1a2ada934f5'),(3, 1, '食品', 'sp', '2020-01-06 15:09:49', '1970-01-01 00:00:00', 0, 1, '84b0a8ebc32737f89c2a96be381ed6a1'),(4, 1, '酒类', 'jl', '2020-01-06 15:09:49', '1970-01-01 00:00:00', 0, 1, 'afaa2eb95eca0d1adab9f99481c41fa4'),(5, 1, '日用品', 'ryp', '2020-01-06 15:09:49', '1970-01-01 00:00:00', 0, 1, 'ce37f66495e8735956e49ef17ad4b6f4'),(6, 1, '饮料', 'yl', '2020-01-06 15:09:49', '1970-01-01 00:00:00', 0, 1, '31c325eebb588658a261dd5db2cb09c8'),(7, 1, '调味品', 'dwp-twp', '2020-01-06 15:09:49', '1970-01-01 00:00:00', 0, 1, '858a990acfaf8f0b8d0978ce3fc7420f'),(8, 1, '香烟', 'xy', '2020-01-06 15:09:49', '1970-01-01 00:00:00', 0, 1, '0f9ead5b97f9dc03477b22ad41473539');";
            sqlList.Add(sql);

            sql = @"INSERT INTO ""main"".""units"" (""id"",""name"",""pinyin"",""createtime"",""revisetime"",""is_deleted"",""is_synced"",""fingerprint"") VALUES (1, '桶', 't', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '49e5211320e5c5dd8b7063f4b9d785a0'),(2, '瓶', 'p', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '0c88bfc874afbba17eeff5139390d2c4'),(3, '盒', 'h', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '4051db50b9374683961ba1f1f9d2d318'),(4, '罐', 'g', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '21427cf5eca1847bd529c48edc8fb53e'),(5, '根', 'g', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '99ef7b0d0959faa61bef232697dae9c4'),(6, '个', 'g', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '930882bb0a8c7b53565de4f4d59f5ca7'),(7, '袋', 'd', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'e77b1f9bd572be5f589c75552be357db'),(8, '杯', 'b', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '86296f5a974ec0ae7db5e0ab00bd622e'),(9, '包', 'b', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '5442dfce9bae4548d3851889266c5381'),(10, '听', 't', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '8cbe1c93ad66a95e65967982465b3064'),(11, '张', 'z', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '6499fc7409049355527ef6a2ba5706b8'),(12, '支', 'z', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '3e8ecac2d9775b0604dd197a441dda3e'),(13, '条', 't', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'cc1bacb5117aa3f27e5e430cd28dbaed'),(14, '提', 't', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '5aceffe46dead2663d2126dfadddf777'),(15, '盘', 'p', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'ff4efcaf1f0b845e973be50d57ccbe53'),(16, '对', 'd', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '00447bbe5e22ceccd0427b121549f82c'),(17, '板', 'b', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '19aefe96dd65a90040f690099225c099'),(18, '件', 'j', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'f7edf5acc70b6428abb8c93da78e9441'),(19, '把', 'b', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'a37a9be784a431e193ac3d73e1f50a3b'),(20, '克', 'k', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'f18c57a7f24744e192aed7410fe9fcc7'),(21, '千克', 'kg', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '181ba9e28338c4174331a6d2d0407465'),(22, '本', 'b', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'a4fb8425cd19033f465cd47d09504b62'),(23, '块', 'k', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '7084eb1b158c90d066fd8d4ddd4cb2a9'),(24, '双', 's', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'ff8f4688ff3fae8b0c163671fec8d125'),(25, '套', 't', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '7ac6cc82d06be365952207c9edf0fec3'),(26, '台', 't', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'f923606a39e1c3ac0d65fddb97da80f1'),(27, '只', 'z', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, 'f4a0476b2161d8231c9ea174ca5a060f'),(29, '斤', 'j', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '3bcc941502f2b6fed99ca827abe376dd'),(30, '打', 'd', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '0e1ceeea4671010ed3125100bd726293'),(31, '两', 'l', '2020-01-06 15:11:10', '1970-01-01 00:00:00', 0, 1, '0bff8e5ca64a100c5ba8f6ac7a8e8276');";
            sqlList.Add(sql);

            // Any failing statement throws out of here, so the method returns 1 or nothing.
            return ExecuteSqlBatch(sqlList);
        }

        /// <summary>
        /// Upgrade steps collected into one batch. Unconditional statements are written to be
        /// repeatable through WHERE NOT EXISTS or IF NOT EXISTS, so they run on every upgrade
        /// without duplicating rows. ALTER and CREATE TABLE steps that cannot be repeated are gated
        /// by VerCompare against the version passed in.
        /// </summary>
        public void UpdateData(string version)
        {
            List<string> sqlList = new List<string>();
            string sql;

            // Inserts the row only when no account has that name, so reruns and databases that
            // already have it are unaffected; id comes from AUTOINCREMENT.
            sql = @"INSERT INTO accounts (""name"", in_out, createtime, fingerprint) SELECT '会员卡', 6, '2020-01-06 14:54:02', '920a797d51c97d1ffa1f5a0c492196a9' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='会员卡');";
            sqlList.Add(sql);

            sql = @"INSERT INTO accounts (""name"", in_out, createtime, fingerprint) SELECT '微信(扫码付)', 7, '2020-01-06 14:54:02', 'd95816089e08b0829ce6cea87d1872d0' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='微信(扫码付)');";
            sqlList.Add(sql);

            sql = @"INSERT INTO accounts (""name"", in_out, createtime, fingerprint) SELECT '支付宝(扫码付)', 8, '2020-01-06 14:54:02', '2697a5e3a8661048075bc86f8374e2a8' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='支付宝(扫码付)');";
            sqlList.Add(sql);

            // InitData already inserts a goods row with this same fingerprint, so on a fresh
            // database the NOT EXISTS check skips it; it only adds the row to older databases that
            // lack it.
            sql = @"INSERT INTO ""main"".""goods"" (""name"",""pinyin"",""code"",""supplier_id"",""unit_id"",""type_id"",""pur_price"",""sale_price"",""vip_price"",""cur_stock"",""init_stock"",""init_price"",""init_amt"",""min_stock"",""max_stock"",""has_image"",""createtime"",""revisetime"",""is_deleted"",""is_synced"",""fingerprint"") select '散装瓜子', '散装瓜子', '2200020000006', 0, 21, 3, 0, 15, 0, 0, 0, 0, 0, 0, 0, 0, '2000-01-01 00:00:00.000', '2000-01-01 00:00:00.000', 0, 1, 'e834481a87e10a225bdfa04511a1b2a1' where not exists(select 1 from ""main"".""goods"" where ""fingerprint""='e834481a87e10a225bdfa04511a1b2a1');";
            sqlList.Add(sql);

            // ADD COLUMN fails in SQLite if the column already exists, so this runs only for
            // databases whose recorded version is below 1.2.3.0417, or for 0.0.0.0.
            if (VerCompare("1.2.3.0417", version))
            {
                sql = "ALTER TABLE types ADD sortno INTEGER;";
                sqlList.Add(sql);
            }

            // The three vipid/vipname/vipmobile columns are added together under one threshold, so
            // a database either gets all three in this batch or none.
            if (VerCompare("1.2.4.0423", version))
            {
                sql = "ALTER TABLE sales ADD vipid INTEGER;";
                sqlList.Add(sql);
                sql = "ALTER TABLE sales ADD vipname TEXT;";
                sqlList.Add(sql);
                sql = "ALTER TABLE sales ADD vipmobile TEXT;";
                sqlList.Add(sql);
            }

            // IF NOT EXISTS makes this safe to repeat on every upgrade, unlike the gated ALTERs.
            sql = @"create table if not exists ""advertisements""
                (
                    ""id""          integer primary key autoincrement,
                    ""template_id""  integer   not null,
                    ""picture_path_pc"" text      not null,
                    ""picture_path_mobile"" text      not null,
                    ""comments""     text,
                    ""start_time""   timestamp not null default (datetime('now', 'localtime')),
                    ""end_time""     timestamp,
                    ""is_deleted""   integer   not null default 0,
                    ""is_synced""    integer   not null default 0,
                    ""createtime""   timestamp          default (datetime('now', 'localtime')),
                    ""revisetime""   timestamp          default '1970-01-01 00:00:00',
                    ""fingerprint""  text      not null default '',
                    ""is_default""   integer   not null default 0
                );";
            sqlList.Add(sql);

            // The fingerprint is the existence key, so the default advertisement is inserted once
            // even though this statement runs on every upgrade.
            sql = "insert into advertisements(template_id,picture_path_pc,picture_path_mobile,fingerprint,is_default) select 3,'" + httpUrl + "/upload/ads/common/ad1.png','" + httpUrl + "/upload/ads/common/ad1.png','4a2363dc34a9bd544a03aca09fa77fcd',1 where not exists (select 1 from advertisements where fingerprint='4a2363dc34a9bd544a03aca09fa77fcd')";
            sqlList.Add(sql);

            sql = "insert into advertisements(template_id,picture_path_pc,picture_path_mobile,fingerprint,is_default) select 3,'" + httpUrl + "/upload/ads/common/ad2.png','" + httpUrl + "/upload/ads/common/ad2.png','f81532c866e91673edaa77762ea450a6',1 where not exists (select 1 from advertisements where fingerprint='f81532c866e91673edaa77762ea450a6')";
            sqlList.Add(sql);

            sql = @"create table if not exists ""templates""
                (
                    ""template_id"" integer primary key autoincrement,
                    ""html"" text not null,
                    ""is_deleted""  int       default 0 not null,
                    ""is_synced""   int       default 0 not null,
                    ""createtime"" timestamp default (datetime('now', 'localtime')),
                    ""revisetime"" timestamp default '1970-01-01 00:00:00',
                    ""fingerprint"" text      default '' not null,
                    ""is_default""   integer   not null default 0
                );";
            sqlList.Add(sql);

            // The HTML is wrapped in double quotes so its single quotes need no escaping; SQLite
            // takes the double-quoted text as a string value because no column has that name. The
            // {picture_path} and {comments} tokens are stored literally.
            sql = @"insert into templates(html,fingerprint,is_default) select ""<div class='slide-show'><div class='slide-img'><img src='{picture_path}' /></div><p>{comments}</p></div>"",'fb9944f8cda14b1d335b92753ed466a6',1 where not exists (select 1 from templates where fingerprint='fb9944f8cda14b1d335b92753ed466a6')";
            sqlList.Add(sql);

            sql = @"insert into templates(html,fingerprint,is_default) select ""<div class='ad2_container'><img src='{picture_path}' style='width:100%;height:100%;' /><div class='ellipse'><div><p>{comments}</p></div></div></div>"",'b39a980c23040523ea9743ef9dcd1fa9',1 where not exists (select 1 from templates where fingerprint='b39a980c23040523ea9743ef9dcd1fa9')";
            sqlList.Add(sql);

            sql = "insert into templates(html,fingerprint,is_default) select \"<img src='{picture_path}' style='width:100%;height:100%;' />\",'3a3a66bcf009e7a622b4773704599f11',1 where not exists (select 1 from templates where fingerprint='3a3a66bcf009e7a622b4773704599f11')";
            sqlList.Add(sql);

            // Both the sale_items column and the record_bills table are created under one
            // threshold; CREATE TABLE here has no IF NOT EXISTS, so it relies on the gate to run
            // only once.
            if (VerCompare("1.4.0.0731", version))
            {
                sql = "ALTER TABLE sale_items ADD item_disc REAL DEFAULT 1;";
                sqlList.Add(sql);
                // revisetime defaults to the current local time here, unlike the other tables,
                // which default it to a fixed epoch value.
                sql = @"CREATE TABLE record_bills (
	                    id integer PRIMARY KEY AUTOINCREMENT,
	                    info text,
	                    createtime timestamp DEFAULT (datetime('now', 'localtime')),
	                    revisetime timestamp DEFAULT (datetime('now', 'localtime'))
                    );";
                sqlList.Add(sql);
            }

            // The list always holds the unconditional statements, so this check always passes as
            // written; any failure propagates to OpenDatabase before it writes the new version.
            if (sqlList.Count > 0)
            {
                ExecuteSqlBatch(sqlList);
            }
        }
    }

}
