/*
 * Runs SQL against one SQLite file. OpenDatabase stores its connection string in a static field
 * shared by every instance, so it must run before any other call. Each call opens its own
 * connection and closes it when it is done. The exceptions are ExecuteReader, which hands closing
 * over to the returned reader, and ExecuteNonQueryBatch, which runs all its statements in one
 * transaction on one connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Plugin
{
    public class SQLiteHelper
    {
        private static string connectionString;

        /// <summary>
        /// 保存连接参数,不创建也不打开数据库文件
        /// </summary>
        public static void OpenDatabase(string dbName, string password, int dbVersion)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = dbName;
            builder.Version = dbVersion;
            // A null or empty password adds no Password key, so the file is opened without one.
            if (!string.IsNullOrEmpty(password))
            {
                builder.Password = password;
            }
            connectionString = builder.ToString();
        }

        private SQLiteConnection Open()
        {
            SQLiteConnection connection = new SQLiteConnection(connectionString);
            connection.Open();
            return connection;
        }

        public int ExecuteNonQuery(string sql)
        {
            using (SQLiteConnection connection = Open())
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 返回的reader释放时关闭连接
        /// </summary>
        public SQLiteDataReader ExecuteReader(string sql)
        {
            SQLiteConnection connection = Open();
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    // With CloseConnection the connection lives as long as the reader, so the
                    // caller must dispose the reader to release it.
                    return command.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
            catch
            {
                // The connection is disposed here only on failure; on success it belongs to the
                // returned reader.
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 在一个事务中执行,失败时回滚并抛出
        /// </summary>
        public void ExecuteNonQueryBatch(List<KeyValuePair<string, SQLiteParameter[]>> sqlParamsList)
        {
            using (SQLiteConnection connection = Open())
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    foreach (KeyValuePair<string, SQLiteParameter[]> item in sqlParamsList)
                    {
                        using (SQLiteCommand command = new SQLiteCommand(item.Key, connection, transaction))
                        {
                            // A null parameter array means the statement runs with no parameters.
                            if (item.Value != null)
                            {
                                command.Parameters.AddRange(item.Value);
                            }
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch
                {
                    // A failing statement undoes all earlier ones in the batch before the
                    // exception is rethrown. An empty list commits an empty transaction.
                    transaction.Rollback();
                    throw;
                }
            }
        }
    }
}
