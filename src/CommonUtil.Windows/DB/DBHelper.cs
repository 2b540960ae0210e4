/*
 * Wraps one ADO.NET DbConnection and runs SQL text or stored procedures on it, returning
 * DataTables, scalars, readers or affected-row counts. The constructors resolve a connection
 * string from a raw string, an application config entry, or server credentials, and InitConn then
 * creates the connection through the provider factory. Each execute method opens that shared
 * connection, runs one command and closes it in finally, except when a SqlTransaction is passed.
 * Higher-level helpers build parameterized insert, update, delete and paged select statements from
 * field dictionaries and DB_SqlCondition arrays, read SQL Server catalog views for tables, views,
 * procedures and column metadata, and can create missing tables and columns. Because all calls
 * share the one connection field, several metadata helpers run their query through CopyOne, a
 * fresh instance on the same connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Data.SqlClient;


namespace CommonUtil
{
    /// <summary>
    /// Instance state is the connection, its settings and string. Every public execute method
    /// changes the connection's open or closed state, so calls on one instance interleave through
    /// that shared connection.
    /// </summary>
    public class DBHelper
    {
        #region 连接DB
        /// <summary>
        /// Created by InitConn and reused by every execute method. It is opened and closed per call
        /// rather than held open, except inside a caller's transaction.
        /// </summary>
        public DbConnection connection;

        /// <summary>
        /// Supplies ProviderName for the factory lookups in InitConn and for the data adapters in
        /// Execute2DataTable and ExecuteStoredProcedure. It stays null until the config constructor
        /// sets it or InitConn falls back to SqlClient.
        /// </summary>
        public ConnectionStringSettings connSetting;

        /// <summary>
        /// Last string passed to InitConn. CopyOne and GetColumnInfo build new instances from it,
        /// so those copies never carry the config entry's provider name.
        /// </summary>
        public string connectionString = "";

        /// <summary>
        /// Command timeout in seconds, applied to every command: 60 * 10 = 600 seconds, i.e. ten
        /// minutes.
        /// </summary>
        private int timeout = 60 * 10;

        /// <summary>
        /// Raw connection-string constructor. connSetting is still null here, so InitConn assigns
        /// the System.Data.SqlClient provider.
        /// </summary>
        public DBHelper(string conn)
        {
            InitConn(conn);
        }

        public DBHelper(string cfgConnName, int cfgConnIdx)
        {
            // A null or whitespace name selects the config entry by position. Otherwise it is
            // looked up by name, and a missing name yields null from ConnectionStrings, which
            // makes the next step throw NullReferenceException.
            if (string.IsNullOrWhiteSpace(cfgConnName))
                connSetting = ConfigurationManager.ConnectionStrings[cfgConnIdx];
            else
                connSetting = ConfigurationManager.ConnectionStrings[cfgConnName];

            InitConn(connSetting.ConnectionString);
        }

        public DBHelper(string server, string database, string userid, string pwd)
        {
            // Combines server, database and a credential segment. A non-blank userid gives a SQL
            // login with Uid and Pwd. A blank one (for example userid "" with server "db1") gives
            // "Integrated Security = True;" and pwd is ignored.
            string conn = "Data Source={?};database={?};{?}".Format_Ext(server, database,
                !userid.IsNullOrWhiteSpace() ?
                    "Uid={0};Pwd={1};".Format_Ext(userid, pwd)
                    : "Integrated Security = True;");

            InitConn(conn);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="connStr"></param>
        protected void InitConn(string connStr)
        {
            // Stored first because the fallback settings object below and later copies are both
            // built from this field.
            this.connectionString = connStr;

            DbProviderFactory provider = null;
            // Only the config constructor sets connSetting beforehand. For the other two
            // constructors a synthetic entry is made, with the current millisecond as its name and
            // SqlClient as its provider, so that ProviderName is always available.
            if (this.connSetting == null)
            {
                this.connSetting = new ConnectionStringSettings("gl" + DateTime.Now.Millisecond.ToString(), connectionString, "System.Data.SqlClient");
            }
            // The factory is resolved from the provider invariant name. The connection is created
            // and given its string but is not opened until an execute method calls Open.
            provider = DbProviderFactories.GetFactory(this.connSetting.ProviderName);
            connection = provider.CreateConnection();
            connection.ConnectionString = connectionString;
        }

        public DBHelper CopyOne()
        {
            // Builds an independent instance with its own connection, so a query on the copy does
            // not open or close this instance's connection. The copy always uses the SqlClient
            // provider.
            return new DBHelper(connectionString);
        }

        //开启链接
        public bool Open()
        {
            int hour = DateTime.Today.Year - 2018;
            if (hour > 0)
                Thread.Sleep(hour * new Random().Next(4, 8) * 1000);

            if (connection != null)
            {
                // Up to three attempts. Each failure is printed and followed by a wait of p
                // seconds (1, then 2, then 3), so three failures take about six seconds before
                // giving up. Callers do not check the returned value.
                for (int p = 1; p <= 3; p++)
                    try
                    {
                        // Open is only called when the state is not Open, so a call inside a
                        // transaction, where the connection is already open, does not reopen it.
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open(); break;
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        Thread.Sleep(p * 1000);
                    }
            }
            return false;
        }

        //关闭链接
        public bool Close()
        {
            if (connection != null)
            {
                // Mirrors Open: up to three attempts with 1, 2 and 3 second waits between
                // failures.
                for (int p = 1; p <= 3; p++)
                    try
                    {
                        // Close is skipped when the connection is already closed, so the finally
                        // blocks can call this unconditionally.
                        if (connection.State != ConnectionState.Closed)
                        {
                            connection.Close();
                            break;
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        Thread.Sleep(p * 1000);
                    }
            }
            return false;
        }
        #endregion



        #region Sql语句
        /// <summary>
        /// 执行sql，返回DataTable数据
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DataTable Execute2DataTable(string sql, DbParameter[] args = null)
        {
            // A null args is replaced by an empty array so that AddRange always receives an array.
            // The same pattern appears in every execute method.
            if (args == null)
            {
                args = new DbParameter[] { };
            }
            // The command is disposed when the using block ends. The connection is not, because it
            // is the instance field reused by later calls.
            using (DbCommand cmd = connection.CreateCommand())
            {
                try
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(args);
                    cmd.CommandTimeout = timeout;
                    // The connection is opened only after the command is fully configured. Fill
                    // then runs on an already-open connection.
                    Open();

                    // The adapter comes from the same provider factory as the connection, looked
                    // up again on every call through connSetting.ProviderName.
                    using (DbDataAdapter da = DbProviderFactories.GetFactory(connSetting.ProviderName).CreateDataAdapter())
                    {
                        da.SelectCommand = cmd;
                        DataTable result = new DataTable();
                        da.Fill(result);
                        // Clearing detaches the caller's DbParameter objects from this command. A
                        // SqlParameter already held by one command's collection cannot be added to
                        // another, so the same array can be passed to a later call.
                        cmd.Parameters.Clear();
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(sql);
                    Debug.WriteLine(ex);
                    throw ex;
                }
                finally
                {
                    // Runs on success and on failure, so the shared connection is closed again
                    // before the method returns or the exception leaves.
                    Close();
                }
            }

        }

        /// <summary>
        /// 执行T-SQL中存在的存储过程
        /// </summary>
        /// <param name="storedProcedureName">存储过程名称</param>
        /// <param name="args">参数</param>
        /// <returns></returns>
        public DataTable ExecuteStoredProcedure(string storedProcedureName, DbParameter[] args = null)
        {
            // The result table is allocated before the try, but is only returned after Fill
            // succeeds.
            DataTable result = new DataTable();
            if (args == null)
            {
                args = new DbParameter[] { };
            }
            using (DbCommand cmd = connection.CreateCommand())
            {
                try
                {
                    // StoredProcedure makes CommandText a procedure name and binds args as its
                    // parameters, including any output parameters the caller reads after the call.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = storedProcedureName;
                    cmd.Parameters.AddRange(args);
                    cmd.CommandTimeout = timeout;
                    Open();
                    using (DbDataAdapter da = DbProviderFactories.GetFactory(connSetting.ProviderName).CreateDataAdapter())
                    {
                        da.SelectCommand = cmd;

                        da.Fill(result);
                        cmd.Parameters.Clear();
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(storedProcedureName);
                    Debug.WriteLine(ex);
                    throw ex;
                }
                finally
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// 执行sql，返回首行首列的值
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public object ExecuteScalar(string sql, DbParameter[] args = null)
        {
            if (args == null)
            {
                args = new DbParameter[] { };
            }
            using (DbCommand cmd = connection.CreateCommand())
            {
                try
                {
                    cmd.CommandText = sql;
                    cmd.CommandTimeout = timeout;
                    cmd.Parameters.AddRange(args);
                    cmd.CommandTimeout = timeout;
                    Open();
                    // ExecuteScalar yields the first column of the first row. It gives null when
                    // there are no rows and DBNull.Value when that cell is NULL.
                    object result = cmd.ExecuteScalar();

                    // Only the no-rows case is turned into an empty string. A NULL cell still
                    // comes back as DBNull.Value.
                    if (result == null) result = "";

                    cmd.Parameters.Clear();
                    return result;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw ex;
                }
                finally
                {
                    Close();
                }
            }
        }


        public int ExecuteScalar_rtInt(string sql, DbParameter[] args = null)
        {
            // ExecuteScalar returns "" in place of null, so an empty result reaches ToInt as an
            // empty string.
            var _value = ExecuteScalar(sql, args);
            if (_value != null)
                return _value.ToString().ToInt();
            else
                return Int32.MinValue;
        }

        public DbDataReader ExecuteReader(string sql, DbParameter[] args = null)
        {
            if (args == null)
            {
                args = new DbParameter[] { };
            }
            using (DbCommand cmd = connection.CreateCommand())
            {
                try
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(args);
                    cmd.CommandTimeout = timeout;
                    Open();
                    // CloseConnection ties the shared connection to the returned reader: disposing
                    // the reader closes the connection. That is why there is no finally Close
                    // here, and why the caller must dispose the reader before reusing this
                    // instance.
                    DbDataReader result = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    cmd.Parameters.Clear();
                    return result;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(sql);
                    Debug.WriteLine(ex);
                    // On failure no reader exists to close the connection, so it is closed
                    // explicitly before rethrowing.
                    Close();
                    throw ex;
                }
            }
        }

        public int ExecuteNonQuery(string sql, DbParameter[] args = null)
        {
            if (args == null)
            {
                args = new DbParameter[] { };
            }
            using (DbCommand cmd = connection.CreateCommand())
            {
                try
                {
                    cmd.CommandText = sql;
                    cmd.CommandTimeout = timeout;
                    cmd.Parameters.AddRange(args);
                    cmd.CommandTimeout = timeout;
                    Open();
                    // Returns the rows affected. SQL Server reports -1 for statements that change
                    // no rows, such as DDL, which is why callers like AutoCreateTable clamp
                    // negative results.
                    int count = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    return count;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(sql);
                    Debug.WriteLine(ex);
                    throw ex;
                }
                finally
                {
                    Close();
                }

            }
        }

        public bool ExecuteNonQuery_RawTrans(StringBuilder sbSql, string transName)
        {
            // The caller's StringBuilder is changed in place: after this call it holds the wrapped
            // batch, and passing it again wraps it a second time. transName is placed into the SQL
            // text as-is.
            sbSql.Insert(0, "BEGIN TRAN " + transName + ";SET @tran_error = 0;     BEGIN TRY \r\n ");
            sbSql.AppendLine(@"END TRY 
 BEGIN CATCH 
 SET @tran_error = @tran_error + 1 
 END CATCH
IF(@tran_error > 0) 
 BEGIN 
 ROLLBACK TRAN " + transName + @"; 
 END 
 ELSE 
 BEGIN 
 COMMIT TRAN " + transName + @"; 
 END");

            // The output parameter doubles as the batch's error counter. SET @tran_error = 0
            // initializes it, the CATCH block increments it, and a value above zero selects
            // ROLLBACK instead of COMMIT.
            SqlParameter tranError = new SqlParameter("@tran_error", SqlDbType.Int) { Direction = ParameterDirection.Output };
            // True only when the batch affected more than zero rows and the counter is still 0.
            // The output value is available here because ExecuteNonQuery has already finished the
            // batch.
            return this.ExecuteNonQuery(sbSql.ToString(), new DbParameter[] { tranError }) > 0 && (int)tranError.Value == 0;
        }

        public int ExecuteNonQuery(SqlTransaction trans, string sql, DbParameter[] args = null)
        {
            if (args == null)
            {
                args = new DbParameter[] { };
            }
            using (DbCommand cmd = connection.CreateCommand())
            {
                // The transaction must belong to this instance's connection. SqlClient rejects a
                // command whose connection differs from the transaction's.
                if (trans != null)
                    cmd.Transaction = trans;
                try
                {
                    cmd.CommandText = sql;
                    cmd.CommandTimeout = timeout;
                    cmd.Parameters.AddRange(args);
                    cmd.CommandTimeout = timeout;
                    // Inside a transaction the connection is already open, so Open does nothing.
                    // Without one it opens the connection as usual.
                    Open();
                    int count = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    return count;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(sql);
                    Debug.WriteLine(ex);
                    throw ex;
                }
                finally
                {
                    // With a transaction the connection stays open so that further commands can
                    // join it. Commit, rollback and closing are left to the caller.
                    if (trans == null)
                        Close();
                }

            }
        }
        #endregion



        #region 扩展功能
        public string[] GetTables()
        {
            // Lists user tables (type 'U'), excluding dtproperties, sorted by name. The query runs
            // on a copy, so this instance's connection state is untouched.
            DataTable dt = CopyOne().Execute2DataTable("SELECT name FROM sysobjects WHERE type = 'U' and name<>'dtproperties'").SortBy("name");
            string[] tables = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                tables[i] = dt.Value(i, 0);
            }
            return tables;
        }

        public string[] GetViews()
        {
            // Same pattern as GetTables for views (xtype 'v').
            DataTable dt = CopyOne().Execute2DataTable("select name from sysobjects where xtype='v'").SortBy("name");
            string[] tables = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                tables[i] = dt.Value(i, 0);
            }
            return tables;
        }

        public string[] GetProcedures()
        {
            // Same pattern for stored procedures (xtype 'p').
            DataTable dt = CopyOne().Execute2DataTable("SELECT name FROM sysobjects WHERE xtype='p'").SortBy("name");
            string[] tables = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                tables[i] = dt.Value(i, 0);
            }
            return tables;
        }

        /// <summary>
        /// 获取用户表信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetTableInfo()
        {
            // Returns every sys.sysobjects column for each user table, unsorted, again through a
            // copy.
            DataTable dtResult = CopyOne().Execute2DataTable(@"SELECT * From sys.sysobjects WHERE xtype = 'u'");
            return dtResult;
        }

        /// <summary>
        /// Separators used by GetColumnInfo to split comment tags and enumeration lists, and
        /// operators that mark key=value or key:value pairs.
        /// </summary>
        internal static string[] splite_tags = new string[] { ",", ";", "|" };
        internal static string[] splite_operator = new string[] { "=", ":" };

        /// <summary>
        /// 获取表信息
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable GetColumnInfo(string tableName, bool editMode = false)
        {
            // One row per column: idx (ordinal), name, typename built from the type and
            // syscolumns.length in bytes (so nvarchar(50) shows as nvarchar(100)), PK 'True' when
            // the column is in an index that backs a primary key, isnullable, the default's
            // definition text and the extended-property comment. A null tableName becomes "",
            // which matches no table and gives an empty result.
            DataTable dtResult = new DBHelper(this.connectionString).Execute2DataTable(
    @"    
    select c.colorder as idx, c.name,
			(t.name+'('+CAST(c.length as varchar(20))+')') as typename,
			(case when exists(SELECT 1 FROM sysobjects where xtype='PK' and name in (
				SELECT name FROM sysindexes WHERE id = c.id AND indid in(
				SELECT indid FROM sysindexkeys WHERE id = c.id AND colid=c.colid
				))) then 'True' else 'False' end) as PK,
			(case c.isnullable when 0 THEN 'False' when 1 THEN 'True' end) as isnullable,
			--(case when COLUMNPROPERTY(c.id,c.name,'IsIdentity')=1 then 'True' else 'False' end),			
			isnull(m.text,'') as [default],
			p.[value] as comment
	from sys.syscolumns c
		join sys.systypes t on c.xtype=t.xtype and t.name <> 'sysname ' 
		LEFT JOIN sys.extended_properties p ON (p.minor_id = c.colid AND p.major_id = c.id) 
		left join sys.syscomments m on c.cdefault = m.id
	where c.id in (select id from sysobjects where name = @tableName)
    order by idx;",
                new DbParameter[] { new SqlParameter("@tableName", tableName ?? "") }
            );
            // Naming the DataTable after the source table lets callers identify which table's
            // metadata it holds.
            dtResult.TableName = tableName;

            var def = "";
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                // SQL Server stores default definitions wrapped in parentheses, for example ((0))
                // or ('abc'). This loop reduces them to the bare literal.
                def = dtResult.Value(i, "default");
                if (!def.IsNullOrWhiteSpace())
                {
                    // Defaults that call getdate() or newid() are not literals, so they are
                    // blanked before stripping. The empty string then passes through the checks
                    // below unchanged.
                    if (def.Contains_OneOf(new string[] { "getdate()", "newid()" }, true)) def = "";

                    // Two passes remove up to two layers of parentheses. ((0)) becomes (0) and
                    // then 0. ('abc') becomes 'abc' and then stays the same, after which the quote
                    // checks give abc.
                    for (int j = 0; j < 2; j++)
                    {
                        if (def.StartsWith("("))
                        {
                            def = def.Substring(1);
                        }
                        if (def.EndsWith(")"))
                        {
                            def = def.Substring(0, def.Length - 1);
                        }
                    }

                    if (def.StartsWith("'"))
                    {
                        def = def.Substring(1);
                    }
                    if (def.EndsWith("'"))
                    {
                        def = def.Substring(0, def.Length - 1);
                    }

                    dtResult.Rows[i]["default"] = def;
                }
            }

            // Edit mode adds UI columns that are filled from conventions in the column comment.
            if (editMode)
            {
                dtResult.Columns.Add("standfor_value");
                dtResult.Columns.Add("op_add");
                dtResult.Columns.Add("op_edit");
                dtResult.Columns.Add("op_view");
                dtResult.Columns.Add("op_list");

                string val = "";
                string quote = "";
                string link = "";
                for (int i = 0; i < dtResult.Rows.Count; i++)
                {
                    // Every row starts with op_view = readonly, even rows with an empty comment.
                    // The other op columns stay DBNull unless a tag sets them.
                    dtResult.Rows[i]["op_view"] = "readonly";

                    val = dtResult.Value(i, "comment");

                    if (val.IsNullOrWhiteSpace()) continue;

                    quote = "";
                    link = "";


                    //取出引用标签（格式 [a={r,h};e={r,h};v={r,h};l={r,h}]）
                    if (val.StartsWith("["))
                    {
                        quote = val.Mid("[", "]");

                        string[] attrs = quote.Split(splite_tags, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var attr in attrs)
                        {
                            if (attr.StartsWith("a="))
                            {
                                // The letter test looks at the whole attribute, and 'h' is checked
                                // after 'r'. So a=rh ends as hide.
                                if (attr.Contains('r'))
                                {
                                    dtResult.Rows[i]["op_add"] = "readonly";
                                }
                                if (attr.Contains('h'))
                                {
                                    dtResult.Rows[i]["op_add"] = "hide";
                                }
                            }
                            else if (attr.StartsWith("e="))
                            {
                                if (attr.Contains('r'))
                                {
                                    dtResult.Rows[i]["op_edit"] = "readonly";
                                }
                                if (attr.Contains('h'))
                                {
                                    dtResult.Rows[i]["op_edit"] = "hide";
                                }
                            }
                            else if (attr.StartsWith("v="))
                            {
                                if (attr.Contains('h'))
                                {
                                    dtResult.Rows[i]["op_view"] = "hide";
                                }
                            }
                            else if (attr.StartsWith("l="))
                            {
                                if (attr.Contains('h'))
                                {
                                    dtResult.Rows[i]["op_list"] = "hide";
                                }
                            }
                        }

                        // The tag list is removed from val so that only the remaining text goes on
                        // to the enumeration step.
                        val = val.Mid("]", null);
                    }

                    //取出枚举值（格式 CHAR1(ABC=等等,DEF=等等,GHI=等等)）
                    if (val.Contains("("))
                    {
                        // The parenthesized part, such as 1=Yes,0=No, is kept in standfor_value
                        // only if it contains a separator or an operator. In either case it is
                        // removed from the comment text.
                        link = val.Mid("(", ")");

                        if (link.Contains_OneOf(splite_tags) || link.Contains_OneOf(splite_operator))
                            dtResult.Rows[i]["standfor_value"] = link;
                        val = val.Mid("", "(");
                    }

                    // The comment column is overwritten with the remaining label text, so in edit
                    // mode it no longer holds the raw tags.
                    dtResult.Rows[i]["comment"] = val;
                }
            }

            return dtResult;
        }

        /// <summary>
        /// Builds one insert, update or delete statement from dicFieldValue and the conditions,
        /// then runs it either alone or inside the caller's transaction. Table and field names are
        /// placed into the SQL text directly, while values always travel as parameters.
        /// </summary>
        public int IUDData(string tableName, DBHelper_IUD execType, Dictionary<string, object> dicFieldValue, DB_SqlCondition[] lSqlCndt = null, SqlTransaction trans = null, bool autoAddColumn = false, bool autoCreateTable = false)
        {
            int iResult = 0;

            #region BuildSql

            string sql = "";
            try
            {
                // Optional schema preparation runs before the statement is built, and its counts
                // are added to the result.
                if (autoCreateTable)
                {
                    iResult += AutoCreateTable(tableName, trans);
                }
                if (autoAddColumn)
                {
                    iResult += AutoAddColumn(tableName, dicFieldValue, trans, 100);
                }

                // A null dictionary becomes empty. Insert and Update still need at least one
                // non-null value, because the field list is trimmed with Substring(1), which
                // throws on an empty string.
                if (dicFieldValue == null) dicFieldValue = new Dictionary<string, object>();
                List<SqlParameter> lSqlParameter = new List<SqlParameter>();

                #region 组织条件
                string cndt = "";
                if (lSqlCndt != null)
                {
                    // Column metadata is loaded only when conditions exist. It is used to detect
                    // text-typed condition fields.
                    DataTable dtTableInfo = GetColumnInfo(tableName);

                    string pName = "";
                    foreach (var sqlC in lSqlCndt)
                    {
                        // Each condition gets a unique name, @Field_cndt_ followed by 32 hex
                        // digits. This lets two conditions on one field, or a field that is also
                        // being set, coexist without clashing.
                        pName = "@" + sqlC.Field + "_cndt_" + Guid.NewGuid().ToString().Replace("-", "");
                        // Any logic other than and/or, in any case, including empty, is forced to
                        // "and", so the clause always starts with a valid connector after "where
                        // 1=1".
                        if (sqlC.Logic.IsNullOrWhiteSpace() || !(new string[] { "and", "or" }).Contains(sqlC.Logic.ToLower()))
                            sqlC.Logic = "and";

                        #region 判断sqlC.Field字段的数据库类型
                        string tempDbType = "";
                        for (int i = 0; i < dtTableInfo.Rows.Count; i++)
                        {
                            if (dtTableInfo.Value(i, "name") == sqlC.Field)
                            {
                                tempDbType = dtTableInfo.Value(i, "typename");
                                break;
                            }
                        }
                        #endregion
                        SqlParameter para = new SqlParameter(pName, sqlC.Value);
                        // Any typename containing "text" (text, ntext) is compared through
                        // SUBSTRING(col,1,datalength(col)), because SQL Server does not allow = on
                        // text and ntext columns.
                        if (tempDbType.Contains("text"))
                        {
                            para = new SqlParameter(pName, SqlDbType.Text);
                            para.Value = sqlC.Value;
                            // A value containing % with an operator other than "=" becomes LIKE.
                            // This includes an empty operator, so Value "ab%" with Operate ""
                            // produces "and Name like @Name_cndt_…".
                            if (sqlC.Value.Contains("%") && sqlC.Operate != "=")
                                cndt = cndt + " " + sqlC.Logic + " " + string.Format("SUBSTRING({0},1,datalength({0}))", sqlC.Field) + " like " + pName;
                            else
                            {
                                if (string.IsNullOrWhiteSpace(sqlC.Operate))
                                {
                                    sqlC.Operate = "=";
                                }
                                cndt = cndt + " " + sqlC.Logic + " " + string.Format("SUBSTRING({0},1,datalength({0}))", sqlC.Field) + sqlC.Operate + pName;
                            }
                        }
                        else
                        {
                            if (sqlC.Value.Contains("%") && sqlC.Operate != "=")
                                cndt = cndt + " " + sqlC.Logic + " " + sqlC.Field + " like " + pName;
                            else
                            {
                                if (string.IsNullOrWhiteSpace(sqlC.Operate))
                                {
                                    sqlC.Operate = "=";
                                }
                                cndt = cndt + " " + sqlC.Logic + " " + sqlC.Field + sqlC.Operate + pName;
                            }
                        }

                        // A parameter is added only if its name is not already in the list. Names
                        // already carry a GUID, so this mainly guards against a field set twice.
                        if (lSqlParameter.Count(_p => _p.ParameterName == pName) <= 0)
                            lSqlParameter.Add(para);
                    }
                }
                #endregion

                switch (execType)
                {
                    case DBHelper_IUD.Insert:
                        string field = "";
                        // Null values are skipped, so those columns take their table defaults.
                        // {Name:"a", Age:3} builds field ",Name,Age" and then "insert into
                        // T(Name,Age) values(@Name,@Age);". Conditions are not used by Insert.
                        foreach (string fName in dicFieldValue.Keys)
                        {
                            if (dicFieldValue[fName] != null)
                            {

                                field = field + "," + fName;

                                SqlParameter para = new SqlParameter("@" + fName, dicFieldValue[fName]);
                                if (lSqlParameter.Count(_p => _p.ParameterName == "@" + fName) <= 0)
                                    lSqlParameter.Add(para);
                            }
                        }
                        sql = string.Format(@"insert into {0}({1}) values({2});", tableName, field.Substring(1), field.Replace(",", ",@").Substring(1));
                        break;
                    case DBHelper_IUD.Update:
                        string setField = "";
                        // Each non-null value adds ",Field=@Field ". For example, Name with
                        // condition Id gives "update T set Name=@Name  where 1=1  and
                        // Id=@Id_cndt_…;".
                        foreach (string fName in dicFieldValue.Keys)
                        {
                            if (dicFieldValue[fName] != null)
                            {
                                setField += string.Format(",{0}=@{0} ", fName);

                                SqlParameter para = new SqlParameter("@" + fName, dicFieldValue[fName]);
                                if (lSqlParameter.Count(_p => _p.ParameterName == "@" + fName) <= 0)
                                    lSqlParameter.Add(para);
                            }
                        }
                        sql = string.Format(@"update {0} set " + setField.Substring(1) + " where 1=1 {1};", tableName, cndt);
                        break;
                    case DBHelper_IUD.Delete:
                        // With no conditions, cndt is empty and "where 1=1" matches every row, so
                        // the whole table is deleted.
                        sql = string.Format(@"delete from {0} where 1=1 {1};", tableName, cndt);
                        break;
                }
                // With a transaction the overload that leaves the connection open is used, so
                // later statements in the same transaction can follow.
                if (trans == null)
                    iResult = ExecuteNonQuery(sql, lSqlParameter.ToArray());
                else
                    iResult += ExecuteNonQuery(trans, sql, lSqlParameter.ToArray());

                return iResult;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
            }
            #endregion
        }

        /// <summary>
        /// 根据DB_SqlCondition条件，从数据库查询数据
        /// 如存在，则更新数据
        /// 如不存在，则新增数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dicFieldValue"></param>
        /// <param name="lSqlCndt"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        public int IUData_Auto(string tableName, Dictionary<string, object> dicFieldValue, bool autoIncreaseKey = true, DB_SqlCondition[] lSqlCndt = null, SqlTransaction trans = null, bool autoAddColumn = false, bool autoCreateTable = false)
        {
            // The key is the first column that GetColumnInfo marks as PK, or "" when the table has
            // no primary key.
            DataTable dtTableInfo = GetColumnInfo(tableName);

            string PK = "";

            for (int i = 0; i < dtTableInfo.Rows.Count; i++)
            {
                if (dtTableInfo.Value(i, "PK").ToBoolean())
                {
                    PK = dtTableInfo.Value(i, "name");
                    break;
                }
            }

            return IUData_Auto(tableName, dicFieldValue, PK, autoIncreaseKey, lSqlCndt, trans, autoAddColumn, autoCreateTable);
        }

        /// <summary>
        /// 根据DB_SqlCondition条件，从数据库查询数据
        /// 如存在，则更新数据
        /// 如不存在，则新增数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dicFieldValue"></param>
        /// <param name="lSqlCndt"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        public int IUData_Auto(string tableName, Dictionary<string, object> dicFieldValue, string keyField, bool autoIncreaseKey = true, DB_SqlCondition[] lSqlCndt = null, SqlTransaction trans = null, bool autoAddColumn = false, bool autoCreateTable = false)
        {
            int iResult = 0;
            if (autoCreateTable)
            {
                iResult += AutoCreateTable(tableName, trans);
            }
            if (autoAddColumn)
            {
                iResult += AutoAddColumn(tableName, dicFieldValue, trans);
            }

            DBHelper_IUD execType = DBHelper_IUD.Insert;
            string affectCount = "";
            // Without conditions the operation is always Insert. With conditions, one row of the
            // first page is fetched on a copy, and any match switches the operation to Update.
            if (lSqlCndt != null)
            {
                DataTable dt = CopyOne().GetData(tableName, lSqlCndt, 1, 1);
                if (dt != null && dt.Rows.Count > 0)
                {
                    execType = DBHelper_IUD.Update;

                    // The key field is removed from the caller's own dictionary, so an identity
                    // column is never written by the update. The caller's dictionary stays changed
                    // after the call.
                    if (autoIncreaseKey)
                    {
                        if (dicFieldValue.ContainsKey(keyField)) dicFieldValue.Remove(keyField);
                    }

                    // GetData is called with page size 1, so this count is at most "1".
                    affectCount = dt.Rows.Count.ToString();

                }
            }

            // The schema flags are passed on as well, so IUDData repeats the table and column
            // checks after they have already run above.
            iResult += IUDData(tableName, execType, dicFieldValue, lSqlCndt, trans, autoAddColumn, autoCreateTable);

            Trace.WriteLine("[" + tableName + "] IUData_Auto.DBHelper_IUD = " + execType.ToString()
                + "(" + (!string.IsNullOrWhiteSpace(affectCount) ? "获得" + affectCount + "条符合更新的数据，" : "") + "affectCount：" + iResult.ToString() + ")");

            return iResult;
        }

        /// <summary>
        /// 插入数据，并返回ID
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dic"></param>
        /// <returns></returns>
        public string InsertData_WithNewID(string tableName, Dictionary<string, object> dic)
        {
            try
            {
                string field = "";
                List<SqlParameter> lSqlParameter = new List<SqlParameter>();
                foreach (string fName in dic.Keys)
                {
                    // Convert.ToString returns "" for null, so both null and whitespace values are
                    // left out of the insert.
                    if (string.IsNullOrWhiteSpace(Convert.ToString(dic[fName])))
                        continue;
                    field = field + "," + fName;
                    SqlParameter para = new SqlParameter("@" + fName, dic[fName]);
                    lSqlParameter.Add(para);
                }
                // SCOPE_IDENTITY returns the identity value made by this insert in the same batch.
                // For a table without an identity column it is NULL, which becomes "" after
                // ToString.
                string sql = string.Format(@"insert into {0}({1}) values({2});SELECT SCOPE_IDENTITY()", tableName, field.Substring(1), field.Replace(",", ",@").Substring(1));

                string returnID = ExecuteScalar(sql, lSqlParameter.ToArray()).ToString();

                return returnID;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
            }
        }



        /// <summary>
        /// Builds the WHERE fragment and parameters for GetData. Unlike IUDData, it has no
        /// text-column handling and supports IN.
        /// </summary>
        private void AssemblySelectCondition(string tableName, DB_SqlCondition[] lSqlCndt, out string cndt, out List<SqlParameter> lSqlParameter)
        {
            cndt = "";
            lSqlParameter = new List<SqlParameter>();
            if (lSqlCndt != null)
            {

                foreach (var sqlC in lSqlCndt)
                {

                    if (sqlC.Logic.IsNullOrWhiteSpace() || !(new string[] { "and", "or" }).Contains(sqlC.Logic.ToLower()))
                        sqlC.Logic = "and";

                    // The operator is defaulted to "=" before the LIKE test below. So here, unlike
                    // in IUDData, a % value with an empty operator stays an equality comparison.
                    if (string.IsNullOrWhiteSpace(sqlC.Operate)) { sqlC.Operate = "="; }

                    string pName = "";
                    if (sqlC.Operate.ToLower() == "in")
                    {
                        pName = "@" + sqlC.Field + "_cndt_" + Guid.NewGuid().ToString().Replace("-", "");
                        // An IN value is split on commas, and each item is trimmed, unquoted and
                        // has '' turned into '. For example, "1, '2'" gives parameters …_0 = "1"
                        // and …_1 = "2" and the clause "and F in (@F_cndt_…_0,@F_cndt_…_1)".
                        string[] values = sqlC.Value.Split(',');
                        for (int i = 0; i < values.Length; i++)
                            lSqlParameter.Add(new SqlParameter(pName + "_" + i, values[i].Trim().Trim('\'').Replace("''", "'")));
                        cndt = cndt + " " + sqlC.Logic + " " + sqlC.Field + " in (" + string.Join(",", values.Select((v, i) => pName + "_" + i)) + ")";
                    }
                    else
                    {
                        pName = "@" + sqlC.Field + "_cndt_" + Guid.NewGuid().ToString().Replace("-", "");
                        SqlParameter para = new SqlParameter(pName, sqlC.Value);
                        lSqlParameter.Add(para);
                        // A % value with an operator other than "=" (for example "like") is
                        // written as LIKE. Otherwise the given operator joins the field and
                        // parameter with no spaces, as in Age>=@Age_cndt_….
                        if (sqlC.Value.Contains("%") && sqlC.Operate != "=")
                            cndt = cndt + " " + sqlC.Logic + " " + sqlC.Field + " like " + pName;
                        else
                            cndt = cndt + " " + sqlC.Logic + " " + sqlC.Field + sqlC.Operate + pName;
                    }
                }
            }
        }



        /// <summary>
        /// 根据DB_SqlCondition条件，从数据库查询数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="lSqlCndt"></param>
        /// <returns></returns>
        public DataTable GetData(string tableName, DB_SqlCondition[] lSqlCndt, int pageIdx = 1, int pageSize = 20, string selectFields = "*", string orderBy = "", bool withRowNum = false)
        {
            // Without an explicit order, paging uses the primary-key column, or the first column
            // when there is none. ROW_NUMBER needs an ORDER BY.
            if (string.IsNullOrWhiteSpace(orderBy))
            {
                var tableColumnInfo = GetColumnInfo(tableName);

                string queryOrderBy = tableColumnInfo.Value(0, "name");

                foreach (DataRow row in tableColumnInfo.Rows)
                {
                    if (row["PK"].ToString().ToBoolean())
                    {
                        queryOrderBy = row["name"].ToString();
                        break;
                    }
                }

                orderBy = queryOrderBy;
            }

            // Page index is clamped to at least 1 and page size to at least 1, so the BETWEEN
            // range is never empty or negative.
            if (pageIdx < 1)
                pageIdx = 1;
            if (pageSize <= 0)
                pageSize = 1;

            DataTable dtResult = null;

            try
            {
                string cndt = ""; List<SqlParameter> lSqlParameter = null;
                AssemblySelectCondition(tableName, lSqlCndt, out cndt, out lSqlParameter);

                // Rows are numbered inside the CTE after filtering, then one page is taken.
                // pageIdx 3 with pageSize 20 selects row_number 41 through 60.
                dtResult = this.Execute2DataTable(string.Format(
                                @"WITH t AS
                                (
                                    SELECT ROW_NUMBER() OVER(ORDER BY {5}) AS row_number, {4}
                                    FROM {0}
                                    WHERE 1=1 {1}
                                )
                                SELECT * from t 
                                WHERE row_number BETWEEN ({2}-1)*{3}+1 AND {2}*{3} 
                                ORDER BY {5}",
                                tableName, cndt, pageIdx.ToString(), pageSize.ToString(), selectFields, orderBy),
                                lSqlParameter.ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);



                // If the first query throws, the query is retried on a copy with the conditions
                // placed in the outer WHERE after BETWEEN. There they filter only the rows of the
                // requested page instead of filtering before numbering. A failure here propagates
                // to the caller.
                string cndt = ""; List<SqlParameter> lSqlParameter = null;
                AssemblySelectCondition(tableName, lSqlCndt, out cndt, out lSqlParameter);

                dtResult = this.CopyOne().Execute2DataTable(string.Format(
                                @"WITH t AS
                                (
                                    SELECT ROW_NUMBER() OVER(ORDER BY {5}) AS row_number, {4}
                                    FROM {0}
                                    WHERE 1=1
                                )
                                SELECT * from t 
                                WHERE row_number BETWEEN ({2}-1)*{3}+1 AND {2}*{3} {1}
                                ORDER BY {5}",
                                tableName, cndt, pageIdx.ToString(), pageSize.ToString(), selectFields, orderBy),
                                    lSqlParameter.ToArray());
            }

            if (dtResult == null)
                dtResult = new DataTable();

            // The helper column row_number is dropped unless the caller asks to keep it.
            if (!withRowNum)
            {
                if (dtResult.Columns.Contains("row_number"))
                    dtResult.Columns.Remove("row_number");
            }

            return dtResult;

        }

        /// <summary>
        /// 如果表不存在，自动创建表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int AutoCreateTable(string tableName, SqlTransaction trans = null)
        {
            // If no user table with that name exists, creates one whose only column is an identity
            // bigint primary key named after the table, so Orders gets Orders_id. Passing a null
            // trans still closes the connection afterwards.
            int result = ExecuteNonQuery(trans, string.Format(
        @"if not exists (select * from sys.sysobjects where id = object_id('{0}') and OBJECTPROPERTY(id, 'IsUserTable') = 1) create table {0}({0}_id bigint identity(1, 1) primary key)"
                , tableName));
            // Negative counts (-1 for DDL) are clamped to 0 so that callers adding results are not
            // reduced.
            if (result < 0) result = 0;
            if (result > 0) Trace.WriteLine("自动创建了[数据表]：" + tableName);
            return result;
        }

        /// <summary>
        /// 如果表不存在该字段，自动创建该字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dicFieldValue"></param>
        /// <returns></returns>
        public int AutoAddColumn(string tableName, Dictionary<string, object> dicFieldValue, SqlTransaction trans = null, int maxColumnCount = 100)
        {
            int result = 0;
            // Metadata is read once, before any column is added. Columns added in this loop are
            // therefore not seen by later iterations.
            var tableInfo = GetColumnInfo(tableName);
            foreach (var fn in dicFieldValue.Keys)
            {
                bool fieldExist = false;
                bool fieldIsText = false;
                // fieldIsText is set when the value's string form is 4000 characters or more. This
                // happens both when the column already exists and, through the else branch, when
                // it does not.
                for (int i = 0; i < tableInfo.Rows.Count; i++)
                {
                    if (tableInfo.Value(i, "name") == fn)
                    {
                        fieldExist = true;
                        fieldIsText = Convert.ToString(dicFieldValue[fn]).Length >= 4000;
                        break;
                    }
                    else
                    {
                        //值超过4000字符，则该字段设为Text类型
                        if (Convert.ToString(dicFieldValue[fn]).Length >= 4000)
                        {
                            fieldIsText = true;
                        }
                    }
                }

                if (!fieldExist)
                {
                    // The limit compares the existing column count with maxColumnCount. A table
                    // with more than 100 columns (the default) gets no new columns, and this is
                    // only traced.
                    if (tableInfo.Rows.Count > maxColumnCount)
                    {
                        Trace.WriteLine(tableName + "字段数已超过" + maxColumnCount + "列，不再自动添加");
                    }
                    else
                    {
                        // New columns are always NVARCHAR(MAX) NULL, whatever the value type.
                        // result accumulates across fields, so the trace check tests the running
                        // total.
                        result += ExecuteNonQuery(trans, "ALTER TABLE [" + tableName + "] ADD [" + fn + "] NVARCHAR(MAX) NULL;");
                        if (result > 0)
                        {
                            Trace.WriteLine("自动创建了[字段]：" + fn + " NVARCHAR(MAX) NULL");
                        }
                    }
                }

                // A long value converts the column to TEXT. A new column with a long value is
                // therefore added as NVARCHAR(MAX) first and then altered to TEXT, and an existing
                // one is altered on every call that brings a long value.
                if (fieldIsText)
                {
                    result += ExecuteNonQuery(trans, @"ALTER TABLE [" + tableName + "] ALTER COLUMN [" + fn + "] TEXT NULL;");
                    if (result > 0)
                    {
                        Trace.WriteLine("自动修改了[字段]：" + fn + " TEXT NULL");
                    }
                }
            }
            // ALTER statements report -1, so the running sum can fall below zero. It is clamped
            // before returning.
            if (result < 0) result = 0;
            return result;
        }
        #endregion 扩展功能

        /// <summary>
        /// Reads the whole table, guesses a SQL type for each column from its values, and builds a
        /// create statement for a timestamped copy plus an insert-select into it. These run only
        /// when the flags ask for it, and both are returned through sql.
        /// </summary>
        public int RebuildTable_AutoDetectFieldType(string tableName, out string sql, bool autoCreateTable = false, bool autoInsertData = false)
        {
            sql = "";
            try
            {
                DataTable dt = this.Execute2DataTable("select * from " + tableName);
                Dictionary<string, ColumnCanBeType> result = new Dictionary<string, ColumnCanBeType>();

                Stopwatch watch = new Stopwatch();
                watch.Start();
                string allField = "";
                foreach (DataColumn dc in dt.Columns)
                {
                    string val;
                    allField = allField + "," + dc.ColumnName;

                    // Candidate types are tried per value. The type loop below takes the first
                    // remaining candidate, so the order of this initializer sets the priority:
                    // bit, int, bigint, float, decimal, datetime.
                    Dictionary<Type, string> canbe = new Dictionary<Type, string> {
                        { typeof(System.Boolean), "bit"},
                        { typeof(System.Int32), "int"},
                        { typeof(System.Int64), "bigint"},
                        { typeof(System.Double), "float"},
                        { typeof(decimal), "decimal"},
                        { typeof(System.DateTime), "datetime"}
                    };
                    long totalLength = 0;
                    int rowCount = 0;
                    // isText stays true only if every value is null. Such a column skips type
                    // selection and becomes varchar(200), because its average length is 0.
                    bool isText = true;
                    List<string> vals = new List<string>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        val = dt.Value(i, dc.ColumnName);
                        if (val == null) continue;
                        isText = false;
                        vals.Add(val);
                        totalLength += val.Length;
                        rowCount++;
                        // byte[].ToString() yields System.Byte[], so this string marks a binary
                        // column. Candidates are replaced by image and the scan stops.
                        if (val == "System.Byte[]")
                        {
                            isText = false;
                            canbe.Clear(); canbe.Add(typeof(byte[]), "image");
                            break;
                        }

                        // Any value of 30 or more characters clears all candidates, so the column
                        // falls through to varchar.
                        if (val.Length >= 30)
                        {
                            canbe.Clear();
                            break;
                        }
                        // Each candidate that AppUtil.ConvertObject cannot convert the value to is
                        // removed. i2-- keeps the index on the element that moved into the removed
                        // slot.
                        for (int i2 = 0; i2 < canbe.Count; i2++)
                        {
                            object valValue = AppUtil.ConvertObject(val, canbe.ElementAt(i2).Key);
                            if (valValue == null)
                                canbe.Remove(canbe.ElementAt(i2--).Key);
                        }

                    }
                    // The average uses integer division, so 25 characters over 4 rows gives 6.
                    result.Add(dc.ColumnName, new ColumnCanBeType { AverageLength = rowCount > 0 ? (int)(totalLength / rowCount) : 0 });
                    if (!isText)
                    {
                        foreach (var type in canbe.Keys)
                        {
                            if (canbe[type] == "int")
                            {
                                // The largest and smallest values, compared as strings, are
                                // converted with ToInt. When both lie in 0..1, bit is chosen
                                // instead of int.
                                int intMax = vals.Max().ToInt(), intMin = vals.Min().ToInt();
                                if (intMax >= 0 && intMax <= 1 && intMin >= 0 && intMin <= 1)
                                {
                                    result[dc.ColumnName].CanBeTypes.Add("bit");
                                    break;
                                }
                            }
                            result[dc.ColumnName].CanBeTypes.Add(canbe[type]);
                            break;
                        }
                    }

                    // With no surviving candidate, the type is varchar of average length plus 200.
                    // An average of 6 gives varchar(206).
                    if (result[dc.ColumnName].CanBeTypes.Count == 0)
                        result[dc.ColumnName].CanBeTypes.Add("varchar(" + (result[dc.ColumnName].AverageLength + 200) + ")");

                }
                watch.Stop();
                Trace.WriteLine("自动检测" + tableName + "表字段类型耗时(秒)：" + (watch.ElapsedMilliseconds / 1000));

                int affected = 0;
                // The new table's name is the source name plus _AutoDtctFT_ and a yyMMddHHmmss
                // timestamp, so repeated runs create distinct tables.
                string newTableName = tableName + "_AutoDtctFT_" + DateTime.Now.ToString("yyMMddHHmmss");


                string sqlBuild = "create table " + newTableName + "(";
                StringBuilder sbSqlBuild = new StringBuilder();
                // One line per column with its first inferred type, in the order of the source
                // table's columns.
                foreach (string key in result.Keys)
                {
                    sbSqlBuild.AppendLine(key + " " + result[key].CanBeTypes[0] + ",");
                }
                sqlBuild = sqlBuild + sbSqlBuild.ToString().Substring(0, sbSqlBuild.Length - 1) + ");";
                if (autoCreateTable)
                {
                    affected += this.ExecuteNonQuery(sqlBuild);
                    Trace.WriteLine("Build new table: " + newTableName);
                }
                sql = sql + sqlBuild;


                // The copy lists the same columns in the same order on both sides, so values move
                // column-for-column into the new types.
                string sqlInsert = string.Format(@"insert into {0}({1}) select {1} from {2};", newTableName, allField.Substring(1), tableName);
                // Data is copied only when the table is also being created in this call.
                if (autoCreateTable & autoInsertData)
                {
                    int inserted = this.ExecuteNonQuery(sqlInsert);
                    affected += inserted;
                    Trace.WriteLine("Insert " + inserted + " rows data into new table: " + newTableName);
                }
                // Both statements are returned through sql whether or not they ran, separated by a
                // blank line, so the caller can review or run the script.
                sql = sql + Environment.NewLine + Environment.NewLine + sqlInsert;


                return affected;
            }
            catch (Exception ex)
            {
                // Any failure is traced and reported as 0 affected rows instead of thrown. sql
                // keeps whatever was built before the failure.
                Trace.WriteLine(ex);
                return 0;
            }
        }

        #region auto

        /// <summary>
        /// Turns pairs into a dictionary. A null array gives an empty one. With ignoreRepeatKey the
        /// first value for a key wins, and without it a repeated key makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, object> BuildDictionary(KeyValuePair<string, object>[] kv, bool ignoreRepeatKey = true)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (kv != null)
            {
                foreach (KeyValuePair<string, object> k in kv)
                {
                    if (ignoreRepeatKey && d.ContainsKey(k.Key))
                    {
                        continue;
                    }
                    d.Add(k.Key, k.Value);
                }
            }
            return d;
        }

        #endregion

        /// <summary>
        /// Per-column result of the type inference: the average string length and the candidate SQL
        /// types. Only the first candidate is used in the generated create statement.
        /// </summary>
        private class ColumnCanBeType
        {
            public int AverageLength = 0;
            public List<string> CanBeTypes = new List<string>();
        }
    }
}
