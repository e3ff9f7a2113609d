/*
 * Runs SQL against a SQLite database through static methods that each open a fresh connection from
 * connStr, run one command and dispose the connection before returning, so connStr must be set
 * before the first call. ExecuteMutliQuery binds every column of each DataTable row by name and
 * writes all rows in one transaction. ExecuteDataTable fills a new DataTable from a reader.
 */
using System.Data;
using System.Data.SQLite;

namespace DAL
{
    /// <summary>
    /// SQLite的数据库操作类，与SQLHelper对应
    /// </summary>
    public class SQLiteHelper
    {
        #region 连接语句声明

        /// <summary>
        /// 例如 "Data Source=TMeasure.db"
        /// </summary>
        public static string connStr = "";

        /// <summary>
        /// The caller owns the opened connection. Every method here disposes it with using, so a
        /// connection lives for one call only.
        /// </summary>
        private static SQLiteConnection GetConn()
        {
            SQLiteConnection conn = new SQLiteConnection(connStr);
            conn.Open();
            return conn;
        }

        #endregion
        #region 执行操作语句
        /// <summary>
        /// 执行操作语句，返回受影响的行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>受影响的行数</returns>
        public static int ExecuteNonQuery(string sql)
        {
            // The text goes to SQLite as given, with no parameters, so one call can run several
            // statements, as a schema script does.
            using (SQLiteConnection conn = GetConn())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 执行带参数的操作语句，返回受影响的行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="parameters">一个参数数组</param>
        /// <returns>受影响的行数</returns>
        public static int ExecuteNonQuery(string sql, SQLiteParameter[] parameters, CommandType ct)
        {
            using (SQLiteConnection conn = GetConn())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.CommandType = ct;
                    cmd.Parameters.AddRange(parameters);
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 对DataTable的每一行执行一次同一条语句，每列按 @列名 绑定，在一个事务里完成
        /// </summary>
        /// <param name="sql">带参数的SQL语句</param>
        /// <param name="dt">数据</param>
        /// <returns>写入的行数</returns>
        public static int ExecuteMutliQuery(string sql, DataTable dt)
        {
            int reValue = 0;
            using (SQLiteConnection conn = GetConn())
            {
                using (SQLiteTransaction tran = conn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn, tran))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // AddWithValue appends, so the previous row's parameters are cleared
                            // first. Each column binds as @ plus its name, e.g. column CarID as
                            // @CarID.
                            cmd.Parameters.Clear();
                            foreach (DataColumn col in dt.Columns)
                            {
                                cmd.Parameters.AddWithValue("@" + col.ColumnName, row[col]);
                            }
                            // The counts of the rows add up, so one insert per row returns
                            // dt.Rows.Count. An empty table runs nothing and returns 0.
                            reValue += cmd.ExecuteNonQuery();
                        }
                    }
                    // The commit comes only after every row has run. If a row throws, the
                    // transaction is disposed uncommitted and none of the rows stay.
                    tran.Commit();
                }
            }
            return reValue;
        }

        #endregion
        #region 执行查询
        /// <summary>
        /// 执行查询语句，返回一个DataTable
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string sql)
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection conn = GetConn())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // A query that matches no rows still gives a table with its columns and no
                        // rows.
                        dt.Load(reader);
                    }
                }
            }
            return dt;
        }
        #endregion
    }
}
