/*
 * Reads and writes a SQLite database through SQLiteHelper. It covers per-point readings in
 * TMeasureData, per-car summaries in TMeasureResult, tolerance limits in TTolerance, and one
 * MaintenanceInfo row (Id=1) holding the part ID at each of three stations. Queries return
 * DataTables, and writes return the helper's integer result. Text filters are spliced into SQL
 * after EscapeSql, while model-based inserts and updates bind SQLiteParameters. Vacant station
 * slots hold the literal "empty", and neither move method checks its target slot, so running
 * updateMaintence1To2 while station 2 is occupied overwrites that ID unless updateMaintence2To3
 * ran first.
 */
using System;
using System.Data;
using System.Data.SQLite;


namespace DAL
{

    /// <summary>
    /// SQLite数据库操作类
    /// 
    /// </summary>
    public class TMeasureSQLiteDAL
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. ab'c
        /// becomes ab''c. Null stays null, and concatenating null yields the empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns every column and row of TMeasureData with no filter; the DataTable created first
        /// is replaced by the helper's result.
        /// </summary>
        public DataTable SelectAllTMeasureData()
        {
            DataTable dt = new DataTable();
            string sql = "select * from   TMeasureData";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            return dt;
        }

        
        /// <summary>
        /// Looks for TMeasureResult rows whose CarID equals the VIN exactly and returns true only
        /// for two or more rows; zero or one match gives false.
        /// </summary>
        public bool CheckVINExistInDB(string strVIN)
        {
            bool bVinInDB = false;
            string sql = "select Id from   TMeasureResult  where CarID = '"+EscapeSql(strVIN)+"'";
            DataTable dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            if (dt.Rows.Count >=2)
            {
                bVinInDB = true ;
            }
            return bVinInDB;
        }

        /// <summary>
        /// Fetches the latest topCount readings for one point and dimension, both matched exactly,
        /// newest MeasureDate first, with the nominal and tolerance columns needed to judge them.
        /// topCount is appended as a number, so 5 yields Limit 5.
        /// </summary>
        public DataTable SelectMeasureValuebyMeasureNameAndSize(string strMeasureName,string strSizeName, int topCount)
        {
            string sql = "select MeasureValue,NormalValue ,LowerTolVal,UpperTolVal  from TMeasureData where MeasPointName='"+EscapeSql(strMeasureName)+"' and DimensionName='"+EscapeSql(strSizeName)+"' order by MeasureDate DESC Limit "+topCount.ToString(); //desc后头要有空格
            return SQLiteHelper.ExecuteDataTable(sql);
        }



        /// <summary>
        /// Lists each measurement point name once; with no ORDER BY, the row order is not fixed.
        /// </summary>
        public DataTable SelectAllMeasPointName()
        {
            string sql = "select distinct MeasPointName from TMeasureData";
            return SQLiteHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// CarID is a substring match, so an empty strCarID matches every car, and % or _ in it act
        /// as LIKE wildcards. Both date bounds are inclusive.
        /// </summary>
        public DataTable SelectTMeasureDataByCarIDAndTime(string strCarID, string strStartTime,string strEndTime)
        {
            DataTable dt = new DataTable();
            string sql = "select CarID, MeasPointName,DimensionName,NormalValue ,LowerTolVal,UpperTolVal,MeasureValue, MeasureDate, MeasureItemResult from   TMeasureData where CarID like '%" + EscapeSql(strCarID) + "%' and MeasureDate >= '"+ EscapeSql(strStartTime) + "' and MeasureDate <= '" + EscapeSql(strEndTime) + "'";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            return dt;
        }

        /// <summary>
        /// Both filters are substring matches, so empty strings return every row. Unlike the time
        /// query, this one omits CarID, NormalValue and MeasureDate from the result.
        /// </summary>
        public DataTable SelectTMeasureDataByCarIDAndMPN(string strCarID, string strMeaPointName)
        {
            DataTable dt = new DataTable();
            string sql = "select  MeasPointName,DimensionName,LowerTolVal,UpperTolVal,MeasureValue,  MeasureItemResult from   TMeasureData where CarID like '%" + EscapeSql(strCarID) + "%' and MeasPointName like  '%" + EscapeSql(strMeaPointName) + "%'";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            return dt;
        }

        /// <summary>
        /// Returns the whole TMeasureResult table, with Result as the stored value rather than a
        /// label.
        /// </summary>
        public DataTable SelectAllTMeasureResult()
        {
            DataTable dt = new DataTable();
            string sql = "select * from   TMeasureResult";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            return dt;
        }

        /// <summary>
        /// Uses the same substring and inclusive date filter as SelectTMeasureDataByCarIDAndTime,
        /// applied to summaries. The CASE turns Result 1 into the first label and any other value,
        /// NULL included, into the second, so the returned Result column is text.
        /// </summary>
        public DataTable SelectTMeasureResultByTime(string strCarID, string strStartTime, string strEndTime)
        {
            DataTable dt = new DataTable();
            string sql = "select CarID,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,case Result when 1 then '合格' else '不合格' end as Result from   TMeasureResult  where CarID like '%" + EscapeSql(strCarID) + "%' and MeasureDate >= '" + EscapeSql(strStartTime) + "' and MeasureDate <= '" + EscapeSql(strEndTime) + "'";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            return dt;
        }

        /// <summary>
        /// Reads station 3's part ID from row Id=1. If that row is missing, Rows[0] throws, and a
        /// NULL cell comes back as an empty string through ToString.
        /// </summary>
        public string SelectMaintenanceStation3VIN()
        {
            DataTable dt = new DataTable();
            string sql = "select  Station3PartID from   MaintenanceInfo where Id=1";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            return dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// All three filters are substring matches, so an empty argument leaves that column
        /// unfiltered; passing three empty strings returns the whole TTolerance table.
        /// </summary>
        public DataTable SelectAllToleranceByCondition(string strCartType, string strMeaPointName, string strDimensionName)
        {
            DataTable dt = new DataTable();
            string sql = "select  Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,  Remark from   TTolerance where CarType like '%" + EscapeSql(strCartType) + "%' and MeasurePointName like  '%" + EscapeSql(strMeaPointName) + "%' and DimensionName like '%" + EscapeSql(strDimensionName) + "%'";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            return dt;
        }

        /// <summary>
        /// Exact-match counterpart of SelectAllToleranceByCondition that returns only the limits.
        /// The table has zero rows when no tolerance is defined for the key, so callers must check
        /// Rows.Count.
        /// </summary>
        public DataTable SelectOneToleranceByCondition(string strCartType, string strMeaPointName, string strDimensionName)
        {
            DataTable dt = new DataTable();
            string sql = "select TolLower,TolUpper from   TTolerance where CarType = '" + EscapeSql(strCartType) + "' and MeasurePointName =  '" + EscapeSql(strMeaPointName) + "' and DimensionName = '" + EscapeSql(strDimensionName) + "'";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            return dt;
        }

        /// <summary>
        /// Matches exactly on the same three columns that InsertTTolerance writes. It returns true
        /// for one or more rows, so duplicate keys also give true.
        /// </summary>
        public bool CheckMeaPointNameExit(string strCartType, string strMeaPointName, string strDimensionName)
        {
            DataTable dt = new DataTable();
            string sql = "select  Id,CarType,MeasurePointName,DimensionName,TolLower,TolUpper,  Remark from   TTolerance where CarType = '" + EscapeSql(strCartType) + "' and MeasurePointName =  '" + EscapeSql(strMeaPointName) + "' and DimensionName = '" + EscapeSql(strDimensionName) + "'";
            dt = SQLiteHelper.ExecuteDataTable(sql);//注意：使用System.Data;
            if (dt.Rows.Count > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Binds every field as a parameter, so quotes in the model's text need no escaping. Id is
        /// not in the column list.
        /// </summary>
        public int InsertTTolerance(TToleranceModel ttm)
        {
            string sql = "insert into  TTolerance (CarType,MeasurePointName,DimensionName,TolLower,TolUpper,CreateTime,Remark) values (@CarType,@MeasurePointName,@DimensionName,@TolLower,@TolUpper,@CreateTime,@Remark)";
            SQLiteParameter[] parameters =
                      {
                        new SQLiteParameter("@CarType",ttm.CarType),
                        new SQLiteParameter("@MeasurePointName",ttm.MeasurePointName),
                        new SQLiteParameter("@DimensionName",ttm.DimensionName),
                        new SQLiteParameter("@TolLower",ttm.TolLower),
                        new SQLiteParameter("@TolUpper",ttm.TolUpper),
                        new SQLiteParameter("@CreateTime",ttm.CreateTime),
                        new SQLiteParameter("@Remark",ttm.Remark),
            };
            return SQLiteHelper.ExecuteNonQuery(sql, parameters, System.Data.CommandType.Text);
        }

        /// <summary>
        /// Inserts one summary row with a fixed literal CarID, leaving every other field at the
        /// model's unset default (null), through the same statement as InsertTMeasureResult.
        /// </summary>
        public int InsertTMeasureResultTest()
        {
            TMeasureResultModel tmrm = new TMeasureResultModel();
            tmrm.CarID = "tEST123";
            string sql = "insert into  TMeasureResult (CarID,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,Result,Remark) values (@CarID,@SumMeasureItems,@GoodMeasureItems,@NoGoodMeasureItems,@RejectMeasureItems,@FPY,@MeasureDate,@Result,@Remark)";
            SQLiteParameter[] parameters =
                      {
                        new SQLiteParameter("@CarID",tmrm.CarID),
                        new SQLiteParameter("@SumMeasureItems",tmrm.SumMeasureItems),
                        new SQLiteParameter("@GoodMeasureItems",tmrm.GoodMeasureItems),
                        new SQLiteParameter("@NoGoodMeasureItems",tmrm.NoGoodMeasureItems),
                        new SQLiteParameter("@RejectMeasureItems",tmrm.RejectMeasureItems),
                        new SQLiteParameter("@FPY",tmrm.FPY),
                        new SQLiteParameter("@MeasureDate",tmrm.MeasureDate),
                        new SQLiteParameter("@Result",tmrm.Result),
                        new SQLiteParameter("@Remark",tmrm.Remark),
            };
            return SQLiteHelper.ExecuteNonQuery(sql, parameters, System.Data.CommandType.Text);
        }

        /// <summary>
        /// Writes one per-car summary, leaving Id out of the column list. Nullable counts or a
        /// Result left null are bound as null parameters.
        /// </summary>
        public int InsertTMeasureResult(TMeasureResultModel tmrm)
        {
            string sql = "insert into  TMeasureResult (CarID,SumMeasureItems,GoodMeasureItems,NoGoodMeasureItems,RejectMeasureItems,FPY,MeasureDate,Result,Remark) values (@CarID,@SumMeasureItems,@GoodMeasureItems,@NoGoodMeasureItems,@RejectMeasureItems,@FPY,@MeasureDate,@Result,@Remark)";
            SQLiteParameter[] parameters =
                      {
                        new SQLiteParameter("@CarID",tmrm.CarID),
                        new SQLiteParameter("@SumMeasureItems",tmrm.SumMeasureItems),
                        new SQLiteParameter("@GoodMeasureItems",tmrm.GoodMeasureItems),
                        new SQLiteParameter("@NoGoodMeasureItems",tmrm.NoGoodMeasureItems),
                        new SQLiteParameter("@RejectMeasureItems",tmrm.RejectMeasureItems),
                        new SQLiteParameter("@FPY",tmrm.FPY),
                        new SQLiteParameter("@MeasureDate",tmrm.MeasureDate),
                        new SQLiteParameter("@Result",tmrm.Result),
                        new SQLiteParameter("@Remark",tmrm.Remark),
            };
            return SQLiteHelper.ExecuteNonQuery(sql, parameters, System.Data.CommandType.Text);
        }

        /// <summary>
        /// Hands this named-parameter INSERT and the whole DataTable to
        /// SQLiteHelper.ExecuteMutliQuery. The parameter names mirror TMeasureDataModel's
        /// properties except Id and CarType, which are not written.
        /// </summary>
        public int InsertTMeasureDatabyDataTable(DataTable dt)
        {
            string sql = "INSERT INTO TMeasureData (CarID,MeasPointName,DimensionName,NormalValue,LowerTolVal,UpperTolVal,MeasureValue,MeasureDate,MeasureItemResult,Remark) VALUES (@CarID,@MeasPointName,@DimensionName,@NormalValue,@LowerTolVal,@UpperTolVal,@MeasureValue,@MeasureDate,@MeasureItemResult,@Remark)";
            return SQLiteHelper.ExecuteMutliQuery(sql, dt);
        }

        /// <summary>
        /// Rewrites every listed column of the row whose Id is appended to the WHERE clause; the
        /// new values are bound as parameters.
        /// </summary>
        public int UpdateTTolerance(TToleranceModel ttm)
        {
            string sql = "update TTolerance set CarType=@CarType,MeasurePointName=@MeasurePointName,DimensionName=@DimensionName,TolLower=@TolLower,TolUpper=@TolUpper,CreateTime=@CreateTime,Remark=@Remark  where Id=" + ttm.Id.ToString();
            SQLiteParameter[] parameters =
                      {
                        new SQLiteParameter("@Id",ttm.Id),
                        new SQLiteParameter("@CarType",ttm.CarType),
                        new SQLiteParameter("@MeasurePointName",ttm.MeasurePointName),
                        new SQLiteParameter("@DimensionName",ttm.DimensionName),
                        new SQLiteParameter("@TolLower",ttm.TolLower),
                        new SQLiteParameter("@TolUpper",ttm.TolUpper),
                        new SQLiteParameter("@CreateTime",ttm.CreateTime),
                        new SQLiteParameter("@Remark",ttm.Remark),
            };
            return SQLiteHelper.ExecuteNonQuery(sql, parameters, System.Data.CommandType.Text);
        }

        /// <summary>
        /// 把三个工位的维修PartID都置为empty
        /// </summary>
        /// <returns></returns>
        public int updateMaintenceInfoEmpty()
        {
            string sql = "";
            // "empty" is the vacant marker that updateMaintence1To2 and updateMaintence2To3 test
            // for before moving a part; it has no quote, so it needs no escaping.
            string strEmpty = "empty";
            sql = "update MaintenanceInfo set Station1PartID = '" + strEmpty  + "', Station2PartID = '" + strEmpty  + "', Station3PartID = '" + strEmpty + "'  where Id=1";
            return SQLiteHelper.ExecuteNonQuery(sql);
        }

        public int updateMaintenceInfo(string strPartID, int iStationNo)
        {
            string sql = "";
            // Picks the station column by iStationNo; only row Id=1 is touched.
            switch (iStationNo)
            {
                case 1:
                    sql = "update MaintenanceInfo set Station1PartID = '" + EscapeSql(strPartID) + "' where Id=1";
                    break;
                case 2:
                    sql = "update MaintenanceInfo set Station2PartID = '" + EscapeSql(strPartID) + "' where Id=1";
                    break;
                case 3:
                    sql = "update MaintenanceInfo set Station3PartID = '" + EscapeSql(strPartID) + "' where Id=1";
                    break;
                // Any other station number, e.g. 0 or 4, falls back to the Station1PartID column.
                default:
                    sql = "update MaintenanceInfo set Station1PartID = '" + EscapeSql(strPartID) + "' where Id=1";
                    break;
            }
            
            return SQLiteHelper.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Moves the part at station 1 to station 2, then marks station 1 vacant. strCarID always
        /// gets the station-1 value read, even when nothing moves. Example: Station1PartID 'VIN9'
        /// becomes Station2PartID 'VIN9' with Station1PartID 'empty', returning the sum of the two
        /// helper results, e.g. 1 + 1 = 2.
        /// </summary>
        public int updateMaintence1To2(out string strCarID)
        {
            DataTable dt = new DataTable();
            string strPartID = "";
            string sql = "";
            // With no WHERE clause, the first returned row is used, which is row Id=1 only while
            // it is the sole row; an empty table makes Rows[0] throw.
            sql = "Select Station1PartID from MaintenanceInfo";
            dt = SQLiteHelper.ExecuteDataTable(sql);
            strPartID = dt.Rows[0][0].ToString();
            strCarID = strPartID;


            // A value containing "empty" in any letter case counts as vacant, including an ID that
            // merely contains that word. It returns -1 and makes no update.
            if (strPartID.ToLower().Contains("empty"))
            {
                return -1;
            }

            // Copying before clearing means a failure between the two updates leaves the ID in
            // both slots rather than in neither.
            sql = "update MaintenanceInfo set Station2PartID = '" + EscapeSql(strPartID) + "' where Id=1";
            int i = SQLiteHelper.ExecuteNonQuery(sql);
            // Blocks the calling thread for 100 ms between the copy and the clear.
            System.Threading.Thread.Sleep(100);
            strPartID = "empty";
            sql = "update MaintenanceInfo set Station1PartID = '" + strPartID + "' where Id=1";
            int j = SQLiteHelper.ExecuteNonQuery(sql);
            return i + j;
        }

        /// <summary>
        /// Repeats the copy-then-clear sequence one station further: station 2's ID goes to station
        /// 3, and station 2 becomes "empty". It returns -1 when station 2 is vacant, and station 3
        /// is overwritten without checking its current value.
        /// </summary>
        public int updateMaintence2To3(out string strCarID)
        {
            DataTable dt = new DataTable();
            string strPartID = "";
            string sql = "";
            sql = "Select Station2PartID from MaintenanceInfo";
            dt = SQLiteHelper.ExecuteDataTable(sql);
            strPartID = dt.Rows[0][0].ToString();
            strCarID = strPartID;

            if (strPartID.ToLower().Contains("empty"))
            {
                return -1;
            }

            sql = "update MaintenanceInfo set Station3PartID = '" + EscapeSql(strPartID) + "' where Id=1";
            int i = SQLiteHelper.ExecuteNonQuery(sql);
            System.Threading.Thread.Sleep(100);
            strPartID = "empty";
            sql = "update MaintenanceInfo set Station2PartID = '" + strPartID + "' where Id=1";
            int j = SQLiteHelper.ExecuteNonQuery(sql);
            return i + j;
        }
        /// <summary>
        /// Deletes by Id, bound as a string parameter; an Id with no matching row deletes nothing.
        /// </summary>
        public int DeleteOneTolerance(string strObjIDPk)
        {
            string sql = "delete from TTolerance where Id = @Id";
            SQLiteParameter[] parameters =
                      {
                        new SQLiteParameter("@Id",strObjIDPk),
            };
            return SQLiteHelper.ExecuteNonQuery(sql, parameters, System.Data.CommandType.Text);
        }
    }
}
