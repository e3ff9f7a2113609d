/*
 * Static wrapper over ADO.NET for SQL Server. Every call opens a fresh connection from the shared
 * connStr through GetConn, runs one command, query, adapter fill or bulk copy, and disposes the
 * connection in a using block. connStr must be set before any call. GetConn reports an open
 * failure in a message box once per process and still returns the unopened connection, so the
 * failure surfaces later in the method that uses it. The bulk-insert helpers map DataTable columns
 * to fixed tables and report failure either through a return code or by rethrowing.
 */
using PLCBaseFunction;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DAL
{
    public class SQLHelper
    {
        #region 连接语句声明

        /// <summary>
        /// Shared by every method; RunProcedure reads it directly instead of going through GetConn.
        /// </summary>
        public static string connStr = "";
        /// <summary>
        /// Counts connection failures already reported; once it reaches 1 no further message boxes
        /// appear, since nothing here resets it.
        /// </summary>
        public static int iFlag = 0;
        private static SqlConnection GetConn()
        {
            // connStr is read at call time, so a change affects only later calls.
            SqlConnection conn = new SqlConnection(connStr);
            // A newly created connection is always Closed, so Open is attempted on every call.
            if (conn.State == ConnectionState.Closed)
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    if (iFlag == 0)
                    {
                        iFlag = iFlag + 1;
                        MyBase.TraceWriteLine(" 数据库打开连接失败" + ex.ToString());
                        MessageBox.Show("数据库打开连接失败，请检查数据库是否正确连接！" + "原因：" + ex.ToString(), "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    // Hands back the unopened connection, so the error appears later in whichever
                    // method uses it.
                    return conn;
                }

            }
            return conn;
        }

        #endregion
        #region 执行操作语句
        /// <summary>
        /// 执行操作语句，返回受影响的行数
        /// （包括增、删、改）
        /// </summary>
        /// <param name="cmdText">SQL语句</param>
        /// <returns>受影响的行数</returns>
        public static int ExecuteNonQuery(string cmdText, CommandType ct)
        {
            int reValue = 0;
            try
            {
                // Both using blocks dispose the command and the connection even when
                // ExecuteNonQuery throws, before the catch below runs.
                using (SqlConnection conn = GetConn())
                {
                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        cmd.CommandType = ct;
                        reValue = cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception and rethrows with throw, keeping the original stack
                // trace for the caller.
                MyBase.TraceWriteLine("ExecuteNonQuery异常: " + ex.ToString());
                throw;
            }
          
            return reValue;
        }

        /// <summary>
        /// 执行操作语句，返回受影响的行数
        /// （包括增、删、改）
        /// </summary>
        /// <param name="cmdText">SQL语句</param>
        /// <param name="paras">一个参数数组</param>
        /// <returns>受影响的行数</returns>
        public static int ExecuteNonQuery(string cmdText, SqlParameter[] paras, CommandType ct)
        {
            int reValue = 0;
            // The connection is disposed by the using block.
            using (SqlConnection conn = GetConn())
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                cmd.CommandType = ct;
                // There is no try here, so errors reach the caller unlogged; a null paras array
                // makes AddRange throw.
                cmd.Parameters.AddRange(paras);
                reValue = cmd.ExecuteNonQuery();
            }

            return reValue;
        }

        #endregion
        #region 执行单个操作
        /// <summary>
        /// 执行查询语句，返回一个DataTable,参数为CommandType.Text
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public static DataTable ExecuteQuery(string cmdText, CommandType ct)
        {
            DataTable dt = new DataTable();
            // The using block closes the connection, also when ExecuteReader throws.
            using (SqlConnection conn = GetConn())
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                cmd.CommandType = ct;
                // CloseConnection closes the connection when the reader is disposed, ahead of the
                // outer using; DataTable.Load builds the columns and rows from the result.
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    dt.Load(reader);
                }
            }
            return dt;
        }
        /// <summary>
        /// 执行查询语句，返回一个DataTable
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public static DataTable ExecuteQuery(string cmdText, SqlParameter[] paras, CommandType ct)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = GetConn())
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                cmd.CommandType = ct;
                cmd.Parameters.AddRange(paras);
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    dt.Load(reader);
                }
            }
            return dt;
        }
        #endregion
        #region 执行DataSet对象
        /// <summary>
        /// 执行查询返回DataSet
        /// </summary>
        /// <param name="Sqlstr"></param>
        /// <returns></returns>
        public static DataSet ExecuteDs(string Sqlstr)
        {
            // GetConn already opened the connection, so Fill leaves it open and the using block
            // closes it.
            using (SqlConnection conn = GetConn())
            using (SqlDataAdapter adapter = new SqlDataAdapter(Sqlstr, conn))
            {
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                // The adapter names the tables of the returned DataSet Table, Table1 and so on,
                // one per result set.
                return dataSet;
            }
        }
        #endregion
        #region 执行存储过程返回DataSet
        /// <summary>
        /// 创建SqlCommand对象以用于查询数据。 
        /// </summary>
        /// <param name="connection">SqlCommand对象维护的活动连接</param>
        /// <param name="storedProcName">存储过程名称</param>
        /// <param name="parameters">存储过程参数</param>
        /// <returns>  SqlCommand对象</returns> 
        private static SqlCommand BuildQueryCommand(SqlConnection connection, string storedProcName, SqlParameter[] parameters)
        {
            // The command is bound to the caller's connection and is not disposed here;
            // RunProcedure hands it to the adapter.
            SqlCommand command = new SqlCommand(storedProcName, connection);
            command.CommandType = CommandType.StoredProcedure;

            // Null entries in the array are skipped, but a null parameters array itself throws
            // here.
            foreach (SqlParameter parameter in parameters)
            {
                if (parameter != null)
                {
                    // 检查未分配值的输入参数
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                    {
                        // Replaces an unassigned Value with DBNull.Value so the parameter is
                        // passed as SQL NULL.
                        parameter.Value = DBNull.Value;
                    }
                    command.Parameters.Add(parameter);
                }
            }

            return command;
        }
        /// <summary>
        /// 执行存储过程返回DataSet
        /// </summary>
        /// <param name="storedProcName">存储过程名称</param>
        /// <param name="parameters">存储过程参数</param>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public static DataSet RunProcedure(string storedProcName, SqlParameter[] parameters, string tableName)
        {
            // Opens its own connection, so an open failure throws to the caller instead of taking
            // the message-box path in GetConn.
            using (SqlConnection connection = new SqlConnection(connStr))
            {
                DataSet dataSet = new DataSet();
                connection.Open();
                SqlDataAdapter sqlDA = new SqlDataAdapter();
                sqlDA.SelectCommand = BuildQueryCommand(connection, storedProcName, parameters);
                // The first result set is stored under tableName, and any later ones as
                // tableName1, tableName2 and so on.
                sqlDA.Fill(dataSet, tableName);
                connection.Close();
                return dataSet;
            }
        }
        #endregion
        #region 批量插入数据
        //批量插入
        public static int InsertMeasureDataToDB(DataTable InsertDT)
        {
            // Returns 1 on success and -1 after any bulk-copy error, which is shown in a message
            // box rather than thrown.
            int iResult = 1;
            // SqlBulkCopy does not close the connection passed to it; the using block does.
            using (SqlConnection conn = GetConn())
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
            {
                try
                {
                    //批量数据表名
                    bulkCopy.DestinationTableName = "TMeasureData";
                    //列映射关系
                    bulkCopy.ColumnMappings.Add("CarID", "CarID");
                    // Columns are matched by name, so InsertDT must contain each listed column;
                    // only mapped columns are copied, and other DataTable columns are ignored.
                    bulkCopy.ColumnMappings.Add("CarType", "CarType");
                    bulkCopy.ColumnMappings.Add("MeasPointName", "MeasPointName");
                    bulkCopy.ColumnMappings.Add("DimensionName", "DimensionName");
                    bulkCopy.ColumnMappings.Add("NormalValue", "NormalValue");
                    bulkCopy.ColumnMappings.Add("LowerTolVal", "LowerTolVal");
                    bulkCopy.ColumnMappings.Add("UpperTolVal", "UpperTolVal");
                    bulkCopy.ColumnMappings.Add("MeasureValue", "MeasureValue");
                    bulkCopy.ColumnMappings.Add("MeasureItemResult", "MeasureItemResult");
                    bulkCopy.ColumnMappings.Add("MeasureDate", "MeasureDate");
                    bulkCopy.ColumnMappings.Add("Remark", "Remark");

                    bulkCopy.WriteToServer(InsertDT);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("批量插入测量数据到数据库失败！" + "原因：" + ex.ToString(), "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    iResult = -1;
                }
            }
            return iResult;
        }
        public static int InsertRangeDataToDB(DataTable InsertDT)
        {
            // Same contract as InsertMeasureDataToDB, but targeting TRangeData with its own column
            // list: 1 on success, -1 after a shown error.
            int iResult = 1;
            using (SqlConnection conn = GetConn())
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
            {
                try
                {
                    //批量数据表名
                    bulkCopy.DestinationTableName = "TRangeData";
                    //列映射关系
                    bulkCopy.ColumnMappings.Add("CarID", "CarID");
                    bulkCopy.ColumnMappings.Add("RangeName", "RangeName");
                    bulkCopy.ColumnMappings.Add("RangeValue", "RangeValue");
                    bulkCopy.ColumnMappings.Add("RangeLowUpp", "RangeLowUpp");
                    bulkCopy.ColumnMappings.Add("Result", "Result");
                    bulkCopy.ColumnMappings.Add("CreateTime", "CreateTime");
                    bulkCopy.ColumnMappings.Add("Remark", "Remark");

                    bulkCopy.WriteToServer(InsertDT);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("批量插入RangeData数据到数据库失败！" + "原因：" + ex.ToString(), "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    iResult = -1;
                }
            }
            return iResult;
        }



        /// <summary>
        /// Unlike the two methods above, this one returns nothing and lets errors propagate.
        /// </summary>
        public static void TWorkpieceListToSQLServer(DataTable InsertDT)
        {

            // Failures are written to the console and rethrown to the caller.
            using (SqlConnection conn = GetConn())
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
            {
                try
                {
                    //批量数据表名
                    bulkCopy.DestinationTableName = "TWorkpieceList";
                    //列映射关系
                    bulkCopy.ColumnMappings.Add("WorkpieceID", "WorkpieceID");
                    // Only these six columns are copied, matched by name in InsertDT.
                    bulkCopy.ColumnMappings.Add("DrawerID", "DrawerID");
                    bulkCopy.ColumnMappings.Add("WorkpieceType", "WorkpieceType");
                    bulkCopy.ColumnMappings.Add("TrayType", "TrayType");
                    bulkCopy.ColumnMappings.Add("WorkpieceStatus", "WorkpieceStatus");
                    bulkCopy.ColumnMappings.Add("WorkpiecePos", "WorkpiecePos");
                    // Every row of InsertDT is sent as a new insert; existing rows in
                    // TWorkpieceList are not checked.
                    bulkCopy.WriteToServer(InsertDT);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    throw;
                }
            }
        }
        /// <summary>
        /// Copies into any named table without column mappings, so InsertDataTable columns are
        /// matched to the destination by ordinal position and must follow the table's column order.
        /// </summary>
        public static void SqlBulkCopyInsert(string strDBTableName, DataTable InsertDataTable)
        {

            try
            {
                using (SqlConnection conn = GetConn())
                using (SqlBulkCopy sqlBC = new SqlBulkCopy(conn))
                {
                    //批量数据表名
                    sqlBC.DestinationTableName = strDBTableName;
                    //完成后由位置NotifyAfter指定的添加到数据库的行数 
                    sqlBC.NotifyAfter = InsertDataTable.Rows.Count;
                    //完成一批行的复制写入数据表中 

                    sqlBC.WriteToServer(InsertDataTable);
                    sqlBC.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("数据库处理出错，SqlBulkCopyInsert，原因：" + ex.Message);
                // Writes only the message to the console, then rethrows the same exception object
                // to the caller.
                throw ex;
            }

        }
        #endregion
    }
}
