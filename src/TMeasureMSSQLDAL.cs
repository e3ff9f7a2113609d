/*
 * Reads and writes SQL Server tables for measurement results, per-point measurement data,
 * tolerances, ranges, station part IDs and several log tables. Each public method builds one SQL
 * text and passes it, usually with SqlParameter values, to the static SQLHelper.ExecuteQuery or
 * ExecuteNonQuery. Lookups return a DataTable, a value taken from its first cell, or a sentinel
 * string such as "NoFind", "unknown" or "empty" when nothing matches. The class keeps no fields,
 * so calls share state only through the database. PlcCarStationLog rows are inserted on arrival
 * and then updated by CarID, and IOTUploadLog rows are inserted, read back while IsUploaded is 0,
 * and flagged by Id.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>
    /// Has no fields or constructor logic. Every result depends only on the arguments and the
    /// current database contents, so the order in which methods are called matters only through the
    /// rows they write.
    /// </summary>
    public class TMeasureMSSQLDAL
    {
        #region 首页
        /// <summary>
        /// Counts every TMeasureResult row. COUNT(*) always yields exactly one row, so Rows[0][0]
        /// exists even on an empty table, where the result is 0.
        /// </summary>
        public int SelectTMeasureResultCount()
        {
            
            string strSQL = "select COUNT(*) from TMeasureResult";
            DataTable dataTable = SQLHelper.ExecuteQuery(strSQL, CommandType.Text);
            return int.Parse(dataTable.Rows[0][0].ToString());
        }

        /// <summary>
        /// Returns the CarID of the sixth-newest result by MeasureDate. The query keeps the six
        /// newest rows in descending date order, and index 5 is the last of them. TMeasureResult
        /// must hold at least six rows, because Rows[5] is read without a count check.
        /// </summary>
        public string SelectNo6MeasureResult()
        {

            string strSQL = "select top 6 CarID from TMeasureResult order by MeasureDate desc";
            DataTable dataTable = SQLHelper.ExecuteQuery(strSQL, CommandType.Text);
            return dataTable.Rows[5][0].ToString();
        }

        /// <summary>
        /// Returns at most one row: the newest result by MeasureDate, with its Id, CarID and
        /// Remark. On an empty table the returned DataTable has no rows.
        /// </summary>
        public DataTable SelectNewestTMeasureResult()
        {

            string strSQL = "select top(1) Id,CarID,MeasureDate,Remark from TMeasureResult order by MeasureDate DESC";
            DataTable dataTable = SQLHelper.ExecuteQuery(strSQL, CommandType.Text);
            return dataTable;
        }

        /// <summary>
        /// Returns every TMeasureData row whose CarID equals strVIN exactly. A null strVIN is sent
        /// as DBNull, and under SQL Server's default ANSI_NULLS setting CarID = NULL matches
        /// nothing, so the table comes back empty.
        /// </summary>
        public DataTable SelectTMeasureDataByVIN( string strVIN)
        {
            
            string strSQL = "select * from TMeasureData where CarID = @CarID";
            // The cast to object lets ?? fall back to DBNull.Value, which SqlClient sends as SQL
            // NULL. A parameter whose Value is a plain C# null is treated by SqlClient as not
            // supplied.
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strVIN ?? DBNull.Value)
            };
            DataTable dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }

        /// <summary>
        /// Looks up one measured value by exact CarID, measure point and dimension; the dimension
        /// defaults to "G" when the caller passes only two arguments. It returns the first row's
        /// MeasureValue as text, or the sentinel "NoFind" when no row matches. Callers therefore
        /// compare against that literal rather than testing for null or empty.
        /// </summary>
        public string SelectOneMeasureValueByCondition(string strCarID, string strMeaPointName, string strDimensionName = "G")
        {
            DataTable dataTable = new DataTable();
           
            
            string strSQL = "select MeasureValue from   TMeasureData where CarID = @CarID" +
                " and MeasPointName =  @MeasPointName and DimensionName = @DimensionName";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strCarID ?? DBNull.Value),
                            new SqlParameter("@MeasPointName", (object)strMeaPointName ?? DBNull.Value),
                            new SqlParameter("@DimensionName", (object)strDimensionName ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            if (dataTable.Rows.Count >=1)
            {
                // With several matching rows there is no ORDER BY, so the server decides which row
                // comes first. A database NULL becomes an empty string here, because
                // DBNull.ToString returns String.Empty.
                return dataTable.Rows[0][0].ToString();
            }
            else
            {
                return "NoFind";
            }
            
        }

        /// <summary>
        /// Checks TMeasureResult for rows with exactly this CarID. The decision rests on the number
        /// of matching rows alone; the Id values are never read.
        /// </summary>
        public bool CheckVINExistInDB(string strVIN)
        {
            bool bResult = false;
            string strSQL = "select Id from   TMeasureResult  where CarID = @CarID";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strVIN ?? DBNull.Value)
            };
            DataTable dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            if (dataTable.Rows.Count >= 2)
            {
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Returns the CarType of the first TMeasureResult row with exactly this CarID, or the
        /// sentinel "unknown" when none exists. If a car has several result rows, any one of their
        /// CarType values may come back, since there is no ORDER BY.
        /// </summary>
        public string SelectCarTypeByVIN( string strVIN)
        {
            string strSQL = "select CarType from   TMeasureResult  where CarID = @CarID";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strVIN ?? DBNull.Value)
            };
            DataTable dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            if (dataTable.Rows.Count >= 1)
            {
                return dataTable.Rows[0][0].ToString();
            }
            else
            {
                return "unknown";
            }
        }

        /// <summary>
        /// Fetches the newest topCount rows for one measure point and dimension across all cars,
        /// newest MeasureDate first, with measured, nominal and tolerance values. topCount is
        /// written into the SQL text itself: a value of 20 gives "select top 20 MeasureValue,...",
        /// and 0 returns no rows.
        /// </summary>
        public DataTable SelectMeasureValuebyMeasureNameAndSize(string strMeasureName, string strSizeName, int topCount)
        {
                        
            string strSQL = "select top " + topCount.ToString() +
                " MeasureValue,NormalValue ,LowerTolVal,UpperTolVal  from TMeasureData where MeasPointName=@MeasPointName and DimensionName=@DimensionName"
                + " order by MeasureDate DESC ";
            SqlParameter[] paramss = {
                            new SqlParameter("@MeasPointName", (object)strMeasureName ?? DBNull.Value),
                            new SqlParameter("@DimensionName", (object)strSizeName ?? DBNull.Value)
            };
            return SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
        }


        /// <summary>
        /// Lists each distinct MeasPointName found in TMeasureData, one row per name. There is no
        /// ORDER BY, so the order of names is not fixed.
        /// </summary>
        public DataTable SelectAllMeasPointName()
        {
            string strSQL = "select distinct MeasPointName from TMeasureData";
            return SQLHelper.ExecuteQuery(strSQL, CommandType.Text);
        }
        #endregion

        #region 查询界面
        /// <summary>
        /// Filters TMeasureData by partial CarID and an inclusive MeasureDate window. Both time
        /// bounds are sent as strings and compared with MeasureDate by SQL Server; because both
        /// ends are inclusive, a row stamped exactly at strEndTime is kept.
        /// </summary>
        public DataTable SelectTMeasureDataByCarIDAndTime(string strCarID, string strStartTime, string strEndTime)
        {
            DataTable dataTable = new DataTable();
            
            
            // The pattern is built in SQL as '%' + @CarID + '%'. So "123" matches any CarID
            // containing 123, and an empty string gives '%%', which matches every non-null CarID.
            // A null argument makes '%' + NULL + '%' yield NULL under the default
            // CONCAT_NULL_YIELDS_NULL setting, so no row matches at all.
            string strSQL = "select CarID, MeasPointName,DimensionName,NormalValue ,LowerTolVal,UpperTolVal,MeasureValue, MeasureDate, MeasureItemResult from   TMeasureData where CarID like '%' + @CarID + '%'"
                + " and MeasureDate >= @StartTime and MeasureDate <= @EndTime";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strCarID ?? DBNull.Value),
                            new SqlParameter("@StartTime", (object)strStartTime ?? DBNull.Value),
                            new SqlParameter("@EndTime", (object)strEndTime ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
            
        }

        /// <summary>
        /// 按照VIN和MeaPointName查找测量数据表格
        /// </summary>
        /// <param name="strCarID"></param>
        /// <param name="strMeaPointName"></param>
        /// <returns></returns>
        public DataTable SelectTMeasureDataByCarIDAndMPN(string strCarID, string strMeaPointName)
        {
            DataTable dataTable = new DataTable();


            // Both CarID and MeasPointName are partial matches. The explicit COLLATE makes the
            // point-name comparison use Chinese_PRC_CS_AI_WS, which is case-sensitive,
            // accent-insensitive and width-sensitive. So "ab" does not match "AB" there, whatever
            // the column's own collation, while the CarID match keeps the column collation.
            string strSQL = "select  MeasPointName,DimensionName,LowerTolVal,UpperTolVal,MeasureValue,  MeasureItemResult,Remark from   TMeasureData where CarID like '%' + @CarID + '%'"
                + " and MeasPointName like  '%' + @MeasPointName + '%' COLLATE Chinese_PRC_CS_AI_WS ";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strCarID ?? DBNull.Value),
                            new SqlParameter("@MeasPointName", (object)strMeaPointName ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }

        /// <summary>
        /// 测量项目查找
        /// </summary>
        /// <param name="strCarID"></param>
        /// <param name="strMeaPointName"></param>
        /// <returns></returns>
        public DataTable SelectMeasureItems(string strCarID, string strMeaPointName)
        {
            DataTable dataTable = new DataTable();
            
            // Uses the same partial CarID and case-sensitive point-name filter as
            // SelectTMeasureDataByCarIDAndMPN but returns only distinct point names. A point
            // measured on many matching cars therefore appears once.
            string strSQL = "select  distinct MeasPointName from   TMeasureData where CarID like '%' + @CarID + '%'"
                + " and MeasPointName like  '%' + @MeasPointName + '%' COLLATE Chinese_PRC_CS_AI_WS ";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strCarID ?? DBNull.Value),
                            new SqlParameter("@MeasPointName", (object)strMeaPointName ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }


        /// <summary>
        /// 查找全部综合结果数据
        /// </summary>
        /// <returns></returns>
        public DataTable SelectAllTMeasureResult()
        {
            DataTable dataTable = new DataTable();


            // Returns every column of every TMeasureResult row, with no filter or ordering, so the
            // result grows with the table.
            string strSQL = "select * from   TMeasureResult";
            dataTable = SQLHelper.ExecuteQuery(strSQL, CommandType.Text);
            return dataTable;
        }
        /// <summary>
        /// 查表综合结果数据
        /// </summary>
        /// <param name="strCarID"></param>
        /// <param name="strStartTime"></param>
        /// <param name="strEndTime"></param>
        /// <returns></returns>
        public DataTable SelectTMeasureResultByTime(string strCarID, string strStartTime, string strEndTime)
        {
            DataTable dataTable = new DataTable();
            
            // Filters results by partial CarID and an inclusive MeasureDate window, like the data
            // query above. The CASE turns Result into display text: 1 becomes '合格' (pass), and any
            // other value becomes '不合格' (fail). That includes NULL, since NULL never equals 1. The
            // returned Result column is therefore text, not a number.
            string strSQL = "select CarID,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,case Result when 1 then '合格' else '不合格' end as Result from   TMeasureResult  where CarID like '%' + @CarID + '%'"
                + " and MeasureDate >= @StartTime and MeasureDate <= @EndTime";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strCarID ?? DBNull.Value),
                            new SqlParameter("@StartTime", (object)strStartTime ?? DBNull.Value),
                            new SqlParameter("@EndTime", (object)strEndTime ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }
        #endregion

        #region 维修界面

        /// <summary>
        /// Reads Station7PartID from the MaintenanceInfo row with Id 1, which must exist because
        /// Rows[0] is read directly. A NULL cell comes back here as an empty string, whereas
        /// SelectMaintenanceStationVINbyStationNo(7) reports the same cell as "empty".
        /// </summary>
        public string SelectMaintenanceStation7VIN()
        {
            DataTable dataTable = new DataTable();


            string strSQL = "select  Station7PartID from   MaintenanceInfo where Id=1";
            dataTable = SQLHelper.ExecuteQuery(strSQL, CommandType.Text);

            return dataTable.Rows[0][0].ToString();
        }

        /// <summary>
        /// Maps station numbers 1 to 7 to the matching StationNPartID column of the single
        /// MaintenanceInfo row with Id 1. A column name cannot be bound as a parameter, so each
        /// case carries its own full statement.
        /// </summary>
        public string SelectMaintenanceStationVINbyStationNo(int sno)
        {
            DataTable dataTable = new DataTable();

            string strSQL = "";
            switch (sno)
            {
                case 1:
                    strSQL = "select  Station1PartID from   MaintenanceInfo where Id=1";
                    break;
                case 2:
                    strSQL = "select  Station2PartID from   MaintenanceInfo where Id=1";
                    break;
                case 3:
                    strSQL = "select  Station3PartID from   MaintenanceInfo where Id=1";
                    break;
                case 4:
                    strSQL = "select  Station4PartID from   MaintenanceInfo where Id=1";
                    break;
                case 5:
                    strSQL = "select  Station5PartID from   MaintenanceInfo where Id=1";
                    break;
                case 6:
                    strSQL = "select  Station6PartID from   MaintenanceInfo where Id=1";
                    break;
                case 7:
                    strSQL = "select  Station7PartID from   MaintenanceInfo where Id=1";
                    break;
            }

            // Any sno outside 1 to 7 leaves strSQL empty, so the method returns "empty" without
            // touching the database. For example, sno 0 or 8 gives "empty".
            if (strSQL == "")
            {
                return "empty";
            }
            else
            {
                dataTable = SQLHelper.ExecuteQuery(strSQL, CommandType.Text);
                // A NULL cell is reported with the same "empty" text that updateMaintenceInfoEmpty
                // writes into every station column, so callers see one value for a cleared station
                // and an unset one. Row Id 1 must exist, since Rows[0] is read without a count
                // check.
                if (dataTable.Rows[0][0] == null || dataTable.Rows[0][0] == DBNull.Value)
                {
                    return "empty";
                }
                else
                {
                    return dataTable.Rows[0][0].ToString();
                }
            }
        }
        #endregion

        #region 公差管理界面
        /// <summary>
        /// Searches TTolerance with three partial matches, each built as '%' + parameter + '%'.
        /// Passing empty strings for all three returns every row whose three columns are non-null,
        /// while a null argument makes its own filter match nothing. No COLLATE is given, so case
        /// sensitivity follows the columns' collation.
        /// </summary>
        public DataTable SelectAllToleranceByCondition(string strCartType, string strMeaPointName, string strDimensionName)
        {
            DataTable dataTable = new DataTable();


            string strSQL = "select  Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,  Remark from   TTolerance where CarType like '%' + @CarType + '%'"
                + " and MeasurePointName like  '%' + @MeasurePointName + '%'"
                + " and DimensionName like '%' + @DimensionName + '%'";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarType", (object)strCartType ?? DBNull.Value),
                            new SqlParameter("@MeasurePointName", (object)strMeaPointName ?? DBNull.Value),
                            new SqlParameter("@DimensionName", (object)strDimensionName ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }

        /// <summary>
        /// Searches TRange by partial CarType and partial RangeName. The second argument, though
        /// named for a measure point, is the text matched against RangeName.
        /// </summary>
        public DataTable SelectAllRangeByCondition(string strCartType, string strMeaPointName)
        {
            DataTable dataTable = new DataTable();


            string strSQL = "select  Id,CarType,RangeName,RangePoint,RangeLower,RangeUpper,  Remark from   TRange  where CarType like '%' + @CarType + '%'"
                + " and RangeName like  '%' + @RangeName + '%' ";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarType", (object)strCartType ?? DBNull.Value),
                            new SqlParameter("@RangeName", (object)strMeaPointName ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }

        /// <summary>
        /// Exact three-way match on TTolerance, returning only TolLower and TolUpper. An empty
        /// table means no tolerance is defined for that combination; if duplicate rows exist, they
        /// all come back unsorted.
        /// </summary>
        public DataTable SelectOneToleranceByCondition(string strCartType, string strMeaPointName, string strDimensionName)
        {
            DataTable dataTable = new DataTable();


            string strSQL = "select TolLower,TolUpper from   TTolerance where CarType = @CarType"
                + " and MeasurePointName =  @MeasurePointName"
                + " and DimensionName = @DimensionName";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarType", (object)strCartType ?? DBNull.Value),
                            new SqlParameter("@MeasurePointName", (object)strMeaPointName ?? DBNull.Value),
                            new SqlParameter("@DimensionName", (object)strDimensionName ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }

        /// <summary>
        /// Returns all TRangeData rows for one exact CarID. DeleteRangeData uses the same filter,
        /// so after it runs for a CarID this method returns an empty table for that car.
        /// </summary>
        public DataTable SelectRangeDatabyCarID(string strCarID)
        {
            DataTable dataTable = new DataTable();


            string strSQL = "select * from TRangeData where CarID = @CarID";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strCarID ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }

        /// <summary>
        /// Returns the range definitions for one exact CarType. It omits the Id, CreateTime and
        /// Remark columns that SelectAllRangeByCondition includes.
        /// </summary>
        public DataTable SelectRangeByCarType(string strCarType)
        {
            DataTable dataTable = new DataTable();


            string strSQL = "select RangeName,RangePoint,RangeLower,RangeUpper from TRange where CarType = @CarType";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarType", (object)strCarType ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            return dataTable;
        }

        /// <summary>
        /// Reports whether a tolerance already exists for this exact car type, measure point and
        /// dimension: true when at least one row matches. The WHERE clause is the same as
        /// UpsertTolerance's lookup, so both agree on what counts as an existing entry.
        /// </summary>
        public bool CheckMeaPointNameExit(string strCartType, string strMeaPointName, string strDimensionName)
        {
            DataTable dataTable = new DataTable();


            string strSQL = "select  Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,  Remark from   TTolerance where CarType = @CarType"
                + " and MeasurePointName =  @MeasurePointName"
                + " and DimensionName = @DimensionName";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarType", (object)strCartType ?? DBNull.Value),
                            new SqlParameter("@MeasurePointName", (object)strMeaPointName ?? DBNull.Value),
                            new SqlParameter("@DimensionName", (object)strDimensionName ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            if (dataTable.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reports whether TRange already has a row with this exact CarType and RangeName; one or
        /// more matches give true.
        /// </summary>
        public bool CheckRangeNameExit(string strCartType, string strRangeName)
        {
            DataTable dataTable = new DataTable();


            string strSQL = "select  Id,CarType from   TRange where CarType = @CarType"
                + " and RangeName =  @RangeName";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarType", (object)strCartType ?? DBNull.Value),
                            new SqlParameter("@RangeName", (object)strRangeName ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            if (dataTable.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region 单车测量界面
        public string SelectVINByCSVVIN(string strCSVVIN)
        {
            DataTable dataTable = new DataTable();
            string strSQL = "select   CarVIN  from   TTempSaveVIN where CarVIN like '%' + @CarVIN";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarVIN", (object)strCSVVIN ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            // The first match is returned, or "NoFind" when none exists. With several matches
            // there is no ORDER BY, so the server decides which one comes first.
            if (dataTable.Rows.Count >= 1)
                return dataTable.Rows[0][0].ToString();
            else
            {
                return "NoFind";
            }
        }


        /// <summary>
        /// 按照单个VIN查找MeasureResult表的某样
        /// </summary>
        /// <param name="strVIN">单个VIN</param>
        /// <returns></returns>
        public int CheckMRVINExistOrNotByVIN(string strVIN)
        {
            DataTable dataTable = new DataTable();


            // Returns 1 when at least one TMeasureResult row has exactly this CarID and 0
            // otherwise. Only the count is used, so duplicate rows still give 1.
            string strSQL = "select   CarID  from   TMeasureResult where CarID = @CarID";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strVIN ?? DBNull.Value)
            };
            dataTable = SQLHelper.ExecuteQuery(strSQL, paramss, CommandType.Text);
            if (dataTable.Rows.Count >= 1)
                return 1;
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds one row to TTempSaveVIN holding this VIN. Nothing here looks for an existing row,
        /// so calling it twice stores the VIN twice; DeleteOneTTempVIN later removes every copy
        /// because it deletes by CarVIN.
        /// </summary>
        public int InsertVIN(string strVIN)
        {

            string strSQL = "insert into TTempSaveVIN (CarVIN) values (@CarVIN)";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarVIN", (object)strVIN ?? DBNull.Value)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);

        }

        /// <summary>
        /// 按车型+点位+维度 UPSERT：存在则更新公差值，不存在则插入
        /// </summary>
        public int UpsertTolerance(string carType, string measPointName, string dimensionName,
            double tolLower, double tolUpper, string remark)
        {
            DataTable dt = new DataTable();
            // Looks for an existing row with exactly this CarType, MeasurePointName and
            // DimensionName. These parameters take the raw strings without DBNull mapping, so all
            // three must be non-null for the lookup to run.
            string strCheck = "select Id from TTolerance where CarType=@CarType and MeasurePointName=@MeasurePointName and DimensionName=@DimensionName";
            SqlParameter[] chkParams = {
                new SqlParameter("@CarType", carType),
                new SqlParameter("@MeasurePointName", measPointName),
                new SqlParameter("@DimensionName", dimensionName)
            };
            dt = SQLHelper.ExecuteQuery(strCheck, chkParams, CommandType.Text);
            // When a match exists, only the first row's Id is used, and only TolLower, TolUpper
            // and Remark change; CarType, point, dimension and CreateTime stay as they were. For
            // example, an existing row with -0.5 and 0.5, called with -1.0 and 1.0, is updated in
            // place and no new row appears.
            if (dt.Rows.Count > 0)
            {
                // 已存在 → 只更新 Tol 值，不插入新行
                string id = dt.Rows[0]["Id"].ToString();
                // The Id read back from the lookup is appended to the statement text, so the
                // update targets that one row even if other rows share the same key. The tolerance
                // values and the remark stay as parameters.
                string strUpdate = "update TTolerance set TolLower=@TolLower,TolUpper=@TolUpper,Remark=@Remark where Id=" + id;
                SqlParameter[] updParams = {
                    new SqlParameter("@TolLower", tolLower),
                    new SqlParameter("@TolUpper", tolUpper),
                    new SqlParameter("@Remark", remark ?? "")
                };
                // Returns whatever SQLHelper.ExecuteNonQuery reports for the update; the insert
                // branch instead returns InsertTTolerance's result.
                return SQLHelper.ExecuteNonQuery(strUpdate, updParams, CommandType.Text);
            }
            else
            {
                // No match: builds a model and delegates to InsertTTolerance, so the insert uses
                // the same column list as direct inserts. A null remark is stored as an empty
                // string.
                TToleranceModel ttm = new TToleranceModel();
                ttm.CarType = carType;
                ttm.MeasurePointName = measPointName;
                ttm.DimensionName = dimensionName;
                ttm.TolLower = tolLower;
                ttm.TolUpper = tolUpper;
                ttm.Remark = remark ?? "";
                // CreateTime is the local time of the machine running this code, as text with a
                // four-digit year, month, day and a 24-hour clock down to seconds.
                ttm.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                return InsertTTolerance(ttm);
            }
        }
        /// <summary>
        /// 插入一行tolerance值
        /// </summary>
        /// <param name="ttm"></param>
        /// <returns></returns>
        public int InsertTTolerance(TToleranceModel ttm)
        {

            // Inserts one tolerance row from the model's fields exactly as given, including
            // CreateTime, which the caller supplies; UpsertTolerance fills it with the current
            // local time. Every field is passed without DBNull mapping, so string fields must be
            // non-null.
            string strSQL = "insert into  TTolerance (CarType,MeasurePointName,DimensionName,TolLower,TolUpper,CreateTime,Remark) " +
                  "values (@CarType,@MeasurePointName,@DimensionName,@TolLower,@TolUpper,@CreateTime,@Remark)";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarType",ttm.CarType),
                            new SqlParameter("@MeasurePointName",ttm.MeasurePointName),
                            new SqlParameter("@DimensionName",ttm.DimensionName),
                            new SqlParameter("@TolLower",ttm.TolLower),
                            new SqlParameter("@TolUpper",ttm.TolUpper),
                            new SqlParameter("@CreateTime",ttm.CreateTime),
                            new SqlParameter("@Remark", ttm.Remark)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }
        /// <summary>
        /// Inserts one TRange row from the model. As with InsertTTolerance, CreateTime and Remark
        /// come from the caller and no duplicate check is made here; CheckRangeNameExit can answer
        /// that question first.
        /// </summary>
        public int InsertNewRange(TRangeModel ttm)
        {

            string strSQL = "insert into  TRange (CarType,RangeName,RangePoint,RangeLower,RangeUpper,CreateTime,Remark) " +
                  "values (@CarType,@RangeName,@RangePoint,@RangeLower,@RangeUpper,@CreateTime,@Remark)";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarType",ttm.CarType),
                            new SqlParameter("@RangeName",ttm.RangeName),
                            new SqlParameter("@RangePoint",ttm.RangePoint),
                            new SqlParameter("@RangeLower",ttm.RangeLower),
                            new SqlParameter("@RangeUpper",ttm.RangeUpper),
                            new SqlParameter("@CreateTime",ttm.CreateTime),
                            new SqlParameter("@Remark", ttm.Remark)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }

        /// <summary>
        /// 插入一行测量值到表TMeasureResult
        /// </summary>
        /// <param name="tmrm"></param>
        /// <returns></returns>
        public int InsertTMeasureResult(TMeasureResultModel tmrm)
        {

            // Writes one summary row per call. The four count fields and Result are wrapped with
            // ?? DBNull.Value, so a null property there is stored as SQL NULL; CarID, CarType,
            // FPY, MeasureDate and Remark are passed directly. A Result stored as 1 is later shown
            // as '合格' by SelectTMeasureResultByTime, and any other value as '不合格'.
            string strSQL = "insert into  TMeasureResult (CarID,CarType,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,Result,Remark) " +
                  "values (@CarID,@CarType,@SumMeasureItems,@GoodMeasureItems,@NoGoodMeasureItems,@RejectMeasureItems,@FPY,@MeasureDate,@Result,@Remark)";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID",tmrm.CarID),
                            new SqlParameter("@CarType",tmrm.CarType),
                            new SqlParameter("@SumMeasureItems",(object)tmrm.SumMeasureItems ?? DBNull.Value),
                            new SqlParameter("@GoodMeasureItems",(object)tmrm.GoodMeasureItems ?? DBNull.Value),
                            new SqlParameter("@NoGoodMeasureItems",(object)tmrm.NoGoodMeasureItems ?? DBNull.Value),
                            new SqlParameter("@RejectMeasureItems",(object)tmrm.RejectMeasureItems ?? DBNull.Value),
                            new SqlParameter("@FPY",tmrm.FPY),
                            new SqlParameter("@MeasureDate",tmrm.MeasureDate),
                            new SqlParameter("@Result",(object)tmrm.Result ?? DBNull.Value),
                            new SqlParameter("@Remark", tmrm.Remark)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }

        /// <summary>
        /// 将测量项目加入数据库
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int InsertTMeasureDatabyDataTable(DataTable dt)
        {
            // Passes the whole DataTable to SQLHelper.InsertMeasureDataToDB and returns its result
            // unchanged. This class adds no validation or column mapping, so the table must
            // already have the shape that helper works with.
            return SQLHelper.InsertMeasureDataToDB(dt);
        }

        public int InsertTRangeDatabyDataTable(DataTable dt)
        {
            // The same pass-through as InsertTMeasureDatabyDataTable, for range data, via
            // SQLHelper.InsertRangeDataToDB.
            return SQLHelper.InsertRangeDataToDB(dt);
        }

        /// <summary>
        /// Records one IoT upload entry with isUploaded stored as 1 or 0. Rows written with false
        /// are the ones SelectUnuploadedIOTLogs returns, and UpdateIOTUploadStatus changes the flag
        /// by Id. CreateTime is DateTime.Now, taken from the clock of the machine running this code
        /// rather than the database server's.
        /// </summary>
        public int InsertIOTUploadLog(string carId, string content, bool isUploaded, string fpy)
        {
            string strSQL = "INSERT INTO IOTUploadLog (CarID, Content, CreateTime, IsUploaded, FPY) " +
                            "VALUES (@CarID, @Content, @CreateTime, @IsUploaded, @FPY)";
            SqlParameter[] parameters = {
                new SqlParameter("@CarID", carId),
                new SqlParameter("@Content", content),
                new SqlParameter("@CreateTime", DateTime.Now),
                new SqlParameter("@IsUploaded", isUploaded ? 1 : 0),
                new SqlParameter("@FPY", fpy)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, parameters, CommandType.Text);
        }

        /// <summary>
        /// Logs one CSV report entry with its target and backup paths. As in the IoT log,
        /// IsUploaded is stored as 1 or 0, and CreateTime comes from the local clock.
        /// </summary>
        public int InsertCsvReportUploadLog(string carId, string targetPath, string backupPath, bool isUploaded)
        {
            string strSQL = "INSERT INTO CsvReportUploadLog (CarID, TargetPath, BackupPath, CreateTime, IsUploaded) " +
                            "VALUES (@CarID, @TargetPath, @BackupPath, @CreateTime, @IsUploaded)";
            SqlParameter[] parameters = {
                new SqlParameter("@CarID", carId),
                new SqlParameter("@TargetPath", targetPath),
                new SqlParameter("@BackupPath", backupPath),
                new SqlParameter("@CreateTime", DateTime.Now),
                new SqlParameter("@IsUploaded", isUploaded ? 1 : 0)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, parameters, CommandType.Text);
        }

        /// <summary>
        /// Returns how many PlcCarStationLog rows carry this CarID, so 0 means no arrival has been
        /// logged yet.
        /// </summary>
        public int ExistsArriveLog(string carId)
        {
            string strSQL = "SELECT COUNT(1) FROM PlcCarStationLog WHERE CarID = @CarID";
            SqlParameter[] parameters = {
                new SqlParameter("@CarID", carId)
            };
            DataTable dt = SQLHelper.ExecuteQuery(strSQL, parameters, CommandType.Text);
            // COUNT(1) always yields exactly one row, so Rows[0][0] exists even when nothing
            // matches, and Convert.ToInt32 turns the boxed count into an int.
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>
        /// Starts a station log entry for a car with MeasureStatus '未测量' (not yet measured);
        /// StartMeasureTime and LeaveTime are filled later by the update methods below. Nothing
        /// here prevents a second row for the same CarID; ExistsArriveLog tells whether one is
        /// already there.
        /// </summary>
        public int InsertArriveLog(string carId, DateTime arriveTime)
        {
            string strSQL = "INSERT INTO PlcCarStationLog (CarID, ArriveTime, MeasureStatus) VALUES (@CarID, @ArriveTime, @MeasureStatus)";
            SqlParameter[] parameters = {
                new SqlParameter("@CarID", carId),
                new SqlParameter("@ArriveTime", arriveTime),
                new SqlParameter("@MeasureStatus", "未测量")
            };
            return SQLHelper.ExecuteNonQuery(strSQL, parameters, CommandType.Text);
        }

        /// <summary>
        /// Moves the car's log to '已启动' (started) and records the start time. The WHERE clause is
        /// CarID alone, so if several arrival rows share a CarID, all of them get the same
        /// StartMeasureTime and status. With no arrival row, nothing is updated.
        /// </summary>
        public int UpdateStartMeasureTime(string carId, DateTime startTime)
        {
            string strSQL = "UPDATE PlcCarStationLog SET StartMeasureTime = @StartMeasureTime, MeasureStatus = @MeasureStatus WHERE CarID = @CarID ";
            SqlParameter[] parameters = {
                new SqlParameter("@StartMeasureTime", startTime),
                new SqlParameter("@MeasureStatus", "已启动"),
                new SqlParameter("@CarID", carId)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, parameters, CommandType.Text);
        }

        /// <summary>
        /// Final step of the station log: records the leave time and sets MeasureStatus to '测量完成'
        /// (measurement complete), again on every row with this CarID.
        /// </summary>
        public int UpdateLeaveTime(string carId, DateTime leaveTime)
        {
            string strSQL = "UPDATE PlcCarStationLog SET LeaveTime = @LeaveTime, MeasureStatus = @MeasureStatus WHERE CarID = @CarID";
            SqlParameter[] parameters = {
                new SqlParameter("@LeaveTime", leaveTime),
                new SqlParameter("@MeasureStatus", "测量完成"),
                new SqlParameter("@CarID", carId)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, parameters, CommandType.Text);
        }

        /// <summary>
        /// Overwrites MeasureStatus with any caller-supplied text, not only the three fixed values
        /// written by InsertArriveLog, UpdateStartMeasureTime and UpdateLeaveTime. The time columns
        /// are left alone.
        /// </summary>
        public int UpdateMeasureStatus(string carId, string measureStatus)
        {
            string strSQL = "UPDATE PlcCarStationLog SET MeasureStatus = @MeasureStatus WHERE CarID = @CarID";
            SqlParameter[] parameters = {
                new SqlParameter("@MeasureStatus", measureStatus),
                new SqlParameter("@CarID", carId)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, parameters, CommandType.Text);
        }

        /// <summary>
        /// Returns every column of each IOTUploadLog row still flagged 0. Each row's Id can then be
        /// passed to UpdateIOTUploadStatus.
        /// </summary>
        public DataTable SelectUnuploadedIOTLogs()
        {
            string strSQL = "SELECT * FROM IOTUploadLog WHERE IsUploaded = 0";
            return SQLHelper.ExecuteQuery(strSQL, CommandType.Text);
        }

        /// <summary>
        /// Sets the upload flag of one log row by its Id. Passing true drops that row from the next
        /// SelectUnuploadedIOTLogs result, and passing false brings it back.
        /// </summary>
        public int UpdateIOTUploadStatus(int id, bool isUploaded)
        {
            string strSQL = "UPDATE IOTUploadLog SET IsUploaded = @IsUploaded WHERE Id = @Id";
            SqlParameter[] parameters = {
                new SqlParameter("@IsUploaded", isUploaded ? 1 : 0),
                new SqlParameter("@Id", id)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, parameters, CommandType.Text);
        }
        #endregion

        #region 公差管理界面
        /// <summary>
        /// Rewrites every editable column of one tolerance row, CreateTime included, so the model
        /// must carry the original CreateTime to keep it. The row is chosen by ttm.Id, which is
        /// written into the WHERE text; an Id with no row updates nothing.
        /// </summary>
        public int UpdateTTolerance(TToleranceModel ttm)
        {

            string strSQL = "update TTolerance set CarType=@CarType,MeasurePointName=@MeasurePointName,DimensionName=@DimensionName,TolLower=@TolLower,TolUpper=@TolUpper,CreateTime=@CreateTime,Remark=@Remark " +
                " where Id=" + ttm.Id.ToString();
            SqlParameter[] paramss = {
                new SqlParameter("@Id",ttm.Id),
                            new SqlParameter("@CarType",ttm.CarType),
                            new SqlParameter("@MeasurePointName",ttm.MeasurePointName),
                            new SqlParameter("@DimensionName",ttm.DimensionName),
                            new SqlParameter("@TolLower",ttm.TolLower),
                            new SqlParameter("@TolUpper",ttm.TolUpper),
                            new SqlParameter("@CreateTime",ttm.CreateTime),
                            new SqlParameter("@Remark", ttm.Remark)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }

        /// <summary>
        /// The same full-row rewrite for a TRange row chosen by ttm.Id. CarType and RangeName are
        /// overwritten too, so an edit can rename a range or move it to another car type.
        /// </summary>
        public int UpdateTRange(TRangeModel ttm)
        {

            string strSQL = "update TRange set CarType=@CarType,RangeName=@RangeName,RangePoint=@RangePoint,RangeLower=@RangeLower,RangeUpper=@RangeUpper,CreateTime=@CreateTime,Remark=@Remark " +
                " where Id=" + ttm.Id.ToString();
            SqlParameter[] paramss = {
                new SqlParameter("@Id",ttm.Id),
                            new SqlParameter("@CarType",ttm.CarType),
                            new SqlParameter("@RangeName",ttm.RangeName),
                            new SqlParameter("@RangePoint",ttm.RangePoint),
                            new SqlParameter("@RangeLower",ttm.RangeLower),
                            new SqlParameter("@RangeUpper",ttm.RangeUpper),
                            new SqlParameter("@CreateTime",ttm.CreateTime),
                            new SqlParameter("@Remark", ttm.Remark)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }

        /// <summary>
        /// Resets all seven station columns of MaintenanceInfo row Id 1 to the literal text
        /// 'empty'. That is the same value SelectMaintenanceStationVINbyStationNo returns for a
        /// NULL or out-of-range station, so readers cannot tell a cleared station from an unset
        /// one.
        /// </summary>
        public int updateMaintenceInfoEmpty()
        {

            string strSQL = "";

            string strEmpty = "empty";
            strSQL = "update MaintenanceInfo set Station1PartID = '" + strEmpty +
                "', Station2PartID = '" + strEmpty + "', Station3PartID = '" + strEmpty + "', Station4PartID = '" + strEmpty + "', Station5PartID = '" + strEmpty + "', Station6PartID = '" + strEmpty + "', Station7PartID = '" + strEmpty +
                "'  where Id=1";
            return SQLHelper.ExecuteNonQuery(strSQL, CommandType.Text);
        }

        /// <summary>
        /// Writes strPartID into the station column chosen by iStationNo, always on row Id 1.
        /// Numbers 1 to 7 select their own column; any other number falls to the default case and
        /// writes Station1PartID, so iStationNo 0 or 9 overwrites station 1.
        /// </summary>
        public int updateMaintenceInfo(string strPartID, int iStationNo)
        {

            string strSQL = "";
            switch (iStationNo)
            {
                case 1:
                    {
                        strSQL = "update MaintenanceInfo set Station1PartID = @PartID where Id=1";
                        break;
                    }
                case 2:
                    {
                        strSQL = "update MaintenanceInfo set Station2PartID = @PartID where Id=1";
                        break;
                    }
                case 3:
                    {
                        strSQL = "update MaintenanceInfo set Station3PartID = @PartID where Id=1";
                        break;
                    }
                case 4:
                    {
                        strSQL = "update MaintenanceInfo set Station4PartID = @PartID where Id=1";
                        break;
                    }
                case 5:
                    {
                        strSQL = "update MaintenanceInfo set Station5PartID = @PartID where Id=1";
                        break;
                    }
                case 6:
                    {
                        strSQL = "update MaintenanceInfo set Station6PartID = @PartID where Id=1";
                        break;
                    }
                case 7:
                    {
                        strSQL = "update MaintenanceInfo set Station7PartID = @PartID where Id=1";
                        break;
                    }
                default:
                    {
                        strSQL = "update MaintenanceInfo set Station1PartID = @PartID where Id=1";
                        break;
                    }
            }

            // A null strPartID is sent as DBNull, which SelectMaintenanceStationVINbyStationNo
            // later reads back as "empty".
            SqlParameter[] paramss = {
                            new SqlParameter("@PartID", (object)strPartID ?? DBNull.Value)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }

        /// <summary>
        /// 按照字符串objIDPk删除公差表里的一个公差数据
        /// </summary>
        /// <param name="strObjIDPk"></param>
        /// <returns></returns>
        public int DeleteOneTolerance(string strObjIDPk)
        {
            // Deletes the tolerance row whose Id matches the given text, sent as a string
            // parameter for SQL Server to compare with Id. A null argument becomes DBNull, which
            // matches no row.
            string strSQL = "delete from TTolerance where Id = @Id";
            SqlParameter[] paramss = {
                            new SqlParameter("@Id", (object)strObjIDPk ?? DBNull.Value)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }

        public int DeleteOneRange(string strObjIDPk)
        {
            // The same delete by Id for TRange. Removing a range definition leaves TRangeData rows
            // as they are.
            string strSQL = "delete from TRange where Id = @Id";
            SqlParameter[] paramss = {
                            new SqlParameter("@Id", (object)strObjIDPk ?? DBNull.Value)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }


        public int DeleteRangeData(string strCarID)
        {
            // Removes every TRangeData row for this exact CarID, matching the set that
            // SelectRangeDatabyCarID returns. A null CarID becomes DBNull and deletes nothing.
            string strSQL = "delete from TRangeData where CarID = @CarID";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarID", (object)strCarID ?? DBNull.Value)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }

        /// <summary>
        /// 按照VIN删除TTempSaveVIN表里的VIN数据
        /// </summary>
        /// <param name="strVIN"></param>
        /// <returns></returns>
        public int DeleteOneTTempVIN( string strVIN)
        {
            // Deletes by exact CarVIN, so every duplicate stored by repeated InsertVIN calls goes
            // at once. By contrast, SelectVINByCSVVIN matches only on the ending of the value.
            string strSQL = "delete from TTempSaveVIN where CarVIN = @CarVIN";
            SqlParameter[] paramss = {
                            new SqlParameter("@CarVIN", (object)strVIN ?? DBNull.Value)
            };
            return SQLHelper.ExecuteNonQuery(strSQL, paramss, CommandType.Text);
        }

        #endregion
    }
}
