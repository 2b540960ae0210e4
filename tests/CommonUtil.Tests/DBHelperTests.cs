/*
 * Tests DBHelper against the database named "commonutil" in the configuration. The Db helper seeds
 * tables and reads results through plain ADO.NET, so each check does not rely on DBHelper itself.
 * Each test creates uniquely named tables and then calls one DBHelper operation. Fields and Cndt
 * build the argument shapes that the insert, update and query methods take.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace CommonUtil.Tests
{
    /// <summary>
    /// Test data goes in through a plain SqlConnection (DBHelper waits on every Open); DBHelper runs only the job under test.
    /// Each class is a collection of its own, so that the classes run side by side.
    /// </summary>
    static class Db
    {
        /// <summary>
        /// Read once when Db is first used. A missing "commonutil" entry makes that first use throw
        /// TypeInitializationException.
        /// </summary>
        public static readonly string Conn = ConfigurationManager.ConnectionStrings["commonutil"].ConnectionString;

        public static DataTable Sql(string sql)
        {
            using (var c = new SqlConnection(Conn))
            {
                var dt = new DataTable();
                // Fill opens and closes the connection itself and runs a whole batch, DDL
                // included. A batch with no result set leaves the table empty.
                new SqlDataAdapter(sql, c).Fill(dt);
                return dt;
            }
        }

        public static Dictionary<string, object> Fields(params string[] kv)
        {
            var d = new Dictionary<string, object>();
            // Takes alternating names and values, so ("id", "1", "memo", "x") gives id="1" and
            // memo="x". A repeated name keeps its last value, and an odd count throws on the last
            // name.
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        public static DB_SqlCondition Cndt(string field, string operate, string value)
        {
            // Logic stays unset here. The delete test sets it to "OR" directly when it needs that
            // join.
            return new DB_SqlCondition { Field = field, Operate = operate, Value = value };
        }
    }

    public class DbQueryTests
    {
        [Fact]
        public void EachConstructorRunsQueries()
        {
            Db.Sql("create table ctor_t(id int primary key, name nvarchar(20)); insert into ctor_t values(1, 'a'), (2, 'b');");

            var byString = new DBHelper(Db.Conn);
            // @id = 2 selects "b", and Value(0, 0) reads the first cell of the first row.
            Assert.Equal("b", byString.Execute2DataTable("select name from ctor_t where id = @id", new DbParameter[] { new SqlParameter("@id", 2) }).Value(0, 0));
            // One row is changed, renaming id 1 to "z", which the reader check below expects to
            // see.
            Assert.Equal(1, byString.ExecuteNonQuery("update ctor_t set name = @name where id = 1", new DbParameter[] { new SqlParameter("@name", "z") }));

            var csb = new SqlConnectionStringBuilder(Db.Conn);
            // The four-part constructor gets the server, database, user and password taken from
            // the same connection string.
            Assert.Equal(2, new DBHelper(csb.DataSource, csb.InitialCatalog, csb.UserID, csb.Password).ExecuteScalar_rtInt("select count(*) from ctor_t"));

            var byConfig = new DBHelper("commonutil", 0);
            using (var reader = byConfig.ExecuteReader("select name from ctor_t order by id"))
            {
                Assert.True(reader.Read());
                Assert.Equal("z", reader.GetString(0));
            }
            // The test expects disposing the reader to close the helper's connection.
            Assert.Equal(ConnectionState.Closed, byConfig.connection.State);
        }

        [Fact]
        public void StoredProcedureAndFailingStatement()
        {
            Db.Sql("create table sp_t(name nvarchar(20), age int); insert into sp_t values('ann', 30), ('bob', 20);"
                + "create function sp_older(min_age int) returns table(name varchar, age int) as $$ select name, age from sp_t where age > min_age $$ language sql;");
            var db = new DBHelper(Db.Conn);
            DataTable dt = db.ExecuteStoredProcedure("sp_older", new DbParameter[] { new SqlParameter("@min_age", 25) });
            Assert.Equal("ann", dt.Value(0, "name"));
            Assert.Equal(1, dt.Rows.Count);

            // The test expects the database error to reach the caller as SqlException rather than
            // being swallowed.
            Assert.Throws<SqlException>(() => db.ExecuteNonQuery("insert into no_such_table values(1)"));
        }
    }

    public class DbTransactionTests
    {
        [Fact]
        public void RawTransCommitsAllOrNothing()
        {
            Db.Sql("create table tran_t(id int primary key);");
            var db = new DBHelper(Db.Conn);
            // Each statement ends with "\r\n". The second batch inserts 3 and then repeats key 1,
            // so it fails, and the test expects none of it kept.
            Assert.True(db.ExecuteNonQuery_RawTrans(new StringBuilder("insert into tran_t values(1);\r\ninsert into tran_t values(2);\r\n"), "good"));
            Assert.False(db.ExecuteNonQuery_RawTrans(new StringBuilder("insert into tran_t values(3);\r\ninsert into tran_t values(1);\r\n"), "bad"));
            // Only 1 and 2 remain, so the 3 from the failed batch was rolled back with the rest of
            // its batch.
            Assert.Equal(new object[] { 1, 2 }, Db.Sql("select id from tran_t order by id").Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void IUDDataInCallersTransactionRollsBackOrCommits()
        {
            Db.Sql("create table ledger(id int primary key, memo nvarchar(20));");
            var db = new DBHelper(Db.Conn);
            // BeginTransaction needs an open connection, so the test opens the helper's connection
            // itself before passing the transaction in.
            db.connection.Open();
            var trans = (SqlTransaction)db.connection.BeginTransaction();
            db.IUDData("ledger", DBHelper_IUD.Insert, Db.Fields("id", "1", "memo", "dropped"), null, trans);
            // Rolling back drops id 1; the committed second transaction keeps id 2, which is the
            // only row read back.
            trans.Rollback();
            trans = (SqlTransaction)db.connection.BeginTransaction();
            db.IUDData("ledger", DBHelper_IUD.Insert, Db.Fields("id", "2", "memo", "kept"), null, trans);
            trans.Commit();
            db.Close();
            Assert.Equal(new object[] { 2 }, Db.Sql("select id from ledger").Rows.Cast<DataRow>().Select(r => r[0]));
        }
    }

    public class DbIUDataAutoTransactionTests
    {
        [Fact]
        public void IUDataAutoInCallersTransactionRollsBack()
        {
            Db.Sql("create table ledger_auto(id int primary key, amount int not null); insert into ledger_auto values(70, 1);");
            var db = new DBHelper(Db.Conn);
            db.connection.Open();
            var trans = (SqlTransaction)db.connection.BeginTransaction();
            // Row 70 exists, so the call updates amount to 2 inside the caller's transaction. An
            // empty operate means equality, as the tests use it.
            db.IUData_Auto("ledger_auto", Db.Fields("id", "70", "amount", "2"), "id", false, new[] { Db.Cndt("id", "", "70") }, trans);
            trans.Rollback();
            db.Close();
            // The rollback restores amount 1. ToInt is the string extension, which turns
            // unparsable text into 0.
            Assert.Equal(1, Db.Sql("select amount from ledger_auto where id = 70").Value(0, 0).ToInt());
        }
    }

    public class DbSchemaTests
    {
        [Fact]
        public void ListsTablesViewsAndProcedures()
        {
            // sch_b is created before sch_a so that the ordering check means something, and the
            // view is there to check it is kept out of the table list.
            Db.Sql("create table sch_b(id int); create table sch_a(id int); create view sch_v as select id from sch_a;"
                + "create function sch_p() returns int as 'select 1' language sql;");
            var db = new DBHelper(Db.Conn);
            string[] tables = db.GetTables();
            Assert.Contains("sch_a", tables);
            Assert.DoesNotContain("sch_v", tables);
            // The test expects table names sorted by name, not by creation order.
            Assert.True(System.Array.IndexOf(tables, "sch_a") < System.Array.IndexOf(tables, "sch_b"));
            Assert.Contains("sch_v", db.GetViews());
            Assert.Contains("sch_p", db.GetProcedures());
            Assert.Contains("sch_b", db.GetTableInfo().Rows.Cast<DataRow>().Select(r => r["name"].ToString()));
        }
    }

    public class DbColumnInfoTests
    {
        [Fact]
        public void ReadsColumnsAndTheirCommentTags()
        {
            // The status comment carries a bracketed tag prefix, a label and a parenthesised value
            // list. col_heap has an index but no primary key.
            Db.Sql("create table col_t(id bigint identity(1, 1) primary key, status nvarchar(10) not null default 'A', qty int default 0, created datetime default getdate(), memo nvarchar(max));"
                + "comment on column col_t.status is '[a=r;e=h;l=h]状态(A=甲,B=乙)'; comment on column col_t.qty is '数量';"
                + "create table col_heap(code int); create index col_heap_code on col_heap(code); cluster col_heap using col_heap_code;");
            // Passing true is what adds the standfor_value and op_* columns that the test reads.
            DataTable dt = new DBHelper(Db.Conn).GetColumnInfo("col_t", true);
            // A table with only an ordinary index is expected to report PK as False.
            Assert.Equal("False", new DBHelper(Db.Conn).GetColumnInfo("col_heap").Value(0, "PK"));
            Assert.Equal(new[] { "id", "status", "qty", "created", "memo" }, dt.Rows.Cast<DataRow>().Select(r => r["name"].ToString()));
            // The type is expected as the name plus the byte size, as in bigint(8). The identity
            // key shows an empty default.
            Assert.Equal(new[] { "bigint(8)", "True", "False", "" }, new[] { dt.Value(0, "typename"), dt.Value(0, "PK"), dt.Value(0, "isnullable"), dt.Value(0, "default") });
            // From "[a=r;e=h;l=h]状态(A=甲,B=乙)", the test expects op_add readonly, op_edit hide,
            // op_list hide, op_view readonly, the comment 状态 and the value list A=甲,B=乙.
            Assert.Equal(new[] { "False", "False", "A", "状态", "A=甲,B=乙", "readonly", "hide", "readonly", "hide" },
                new[] { "PK", "isnullable", "default", "comment", "standfor_value", "op_add", "op_edit", "op_view", "op_list" }.Select(c => dt.Value(1, c)));
            // A comment with no parenthesised list leaves standfor_value null. The default 0 comes
            // back as text.
            Assert.Equal(new[] { "int(4)", "True", "0", "数量", null }, new[] { "typename", "isnullable", "default", "comment", "standfor_value" }.Select(c => dt.Value(2, c)));
            // The getdate() default of created is expected to come back as an empty string.
            Assert.Equal("", dt.Value(3, "default"));
            // memo has no comment at all, so the cell is DBNull, which Value turns into null.
            Assert.Null(dt.Value(4, "comment"));
        }
    }

    public class DbIUDDataTests
    {
        [Fact]
        public void InsertUpdateDeleteWithConditions()
        {
            Db.Sql("create table iud_t(id int primary key, name nvarchar(20), age int, memo text);"
                + "insert into iud_t values(2, 'bob', 20, 'green apple'), (3, 'cat', 40, 'pear'), (4, 'dan', 50, 'apple pie');");
            var db = new DBHelper(Db.Conn);
            Assert.Equal(1, db.IUDData("iud_t", DBHelper_IUD.Insert, Db.Fields("id", "1", "name", "ann", "age", "30", "memo", "red apple")));

            // The conditions are joined with AND: age above 25, name containing n, and memo
            // containing apple. That matches ann (30, red apple) and dan (50, apple pie), so 2
            // rows.
            Assert.Equal(2, db.IUDData("iud_t", DBHelper_IUD.Update, Db.Fields("age", "99"),
                new[] { Db.Cndt("age", "gt", "25"), Db.Cndt("name", "like", "%n%"), Db.Cndt("memo", "like", "%apple%") }));

            // Ages are now ann 99, bob 20, cat 40, dan 99. id below 4, age 20 to 40 and name cat
            // leave only cat. The OR on id 9 matches nothing, so 1 row is deleted.
            Assert.Equal(1, db.IUDData("iud_t", DBHelper_IUD.Delete, null,
                new[] { Db.Cndt("id", "lt", "4"), Db.Cndt("age", "gte", "20"), Db.Cndt("age", "lte", "40"), Db.Cndt("name", "", "cat"),
                    new DB_SqlCondition { Logic = "OR", Field = "id", Value = "9" } }));

            Assert.Equal(new[] { "1 ann 99", "2 bob 20", "4 dan 99" },
                Db.Sql("select id, name, age from iud_t order by id").Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }
    }

    public class DbGetDataTests
    {
        [Fact]
        public void PagesByPrimaryKeyWithConditions()
        {
            Db.Sql("create table gd_t(name nvarchar(20), id int primary key, grp nvarchar(5));"
                + "insert into gd_t values('f', 6, 'a'), ('c', 2, 'a'), ('a', 3, 'b'), ('e', 1, 'a'), ('b', 5, 'a'), ('d', 4, 'a');");
            var db = new DBHelper(Db.Conn);
            // grp a and the two IN lists keep ids 1, 2, 5 and 6. Ordered by primary key, they
            // number 1 to 4, and page 2 of size 2 holds numbers 3 and 4. The name list mixes
            // quoted and unquoted values with spaces.
            DataTable page = db.GetData("gd_t", new[] { Db.Cndt("grp", "", "a"), Db.Cndt("id", "in", "1,2,5,6"), Db.Cndt("name", "in", "'b', c,e,f") }, 2, 2, withRowNum: true);
            Assert.Equal(new[] { "3 b 5", "4 f 6" }, page.Rows.Cast<DataRow>().Select(r => r["row_number"] + " " + r["name"] + " " + r["id"]));

            // With no conditions, the first 3 rows by id are 1, 2 and 3, so the names are e, c and
            // a. Only the requested columns come back, with no row_number.
            page = db.GetData("gd_t", null, 1, 3, "id, name");
            Assert.Equal(new[] { "id", "name" }, page.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "e", "c", "a" }, page.Rows.Cast<DataRow>().Select(r => r["name"]));
        }
    }

    public class DbIUDataAutoTests
    {
        [Fact]
        public void CreatesTableAndColumnsThenInsertsThenUpdates()
        {
            var db = new DBHelper(Db.Conn);
            var byName = new[] { Db.Cndt("name", "", "ann") };
            // auto_t does not exist beforehand. The test expects this call to create it with a
            // generated auto_t_id key and to insert ann, with memo passed as null.
            db.IUData_Auto("auto_t", Db.Fields("name", "ann", "city", "x", "memo", null), true, byName, null, true, true);
            // The same name condition now finds ann's row, so the test expects an update of city
            // to y, not a second row.
            db.IUData_Auto("auto_t", Db.Fields("name", "ann", "city", "y"), true, byName);
            Assert.Equal(new[] { "1 ann y" },
                Db.Sql("select auto_t_id, name, city from auto_t order by auto_t_id").Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }
    }

    public class DbInsertWithNewIdTests
    {
        [Fact]
        public void ReturnsTheNewIdentity()
        {
            Db.Sql("create table nid_t(id bigint identity(1, 1) primary key, name nvarchar(20)); insert into nid_t(name) values('a');");
            // One row already exists, so the new identity is "2". skipped and unset are not
            // columns, so the insert only succeeds if whitespace and null values are left out.
            Assert.Equal("2", new DBHelper(Db.Conn).InsertData_WithNewID("nid_t", Db.Fields("name", "b", "skipped", " ", "unset", null)));
        }
    }

    public class DbRebuildTableTests
    {
        [Fact]
        public void DetectsFieldTypesAndCopiesRows()
        {
            Db.Sql("create table rb_t(num nvarchar(max), flag nvarchar(max), amount nvarchar(max), day nvarchar(max), name nvarchar(max), empty nvarchar(max));"
                + "insert into rb_t values('1', '1', '1.5', '2026-01-02', 'alpha', null), ('20', '0', '2.25', '2026-02-03 10:00', 'beta', null);");
            string sql;
            // The test expects the result 1 and the generated SQL in the out parameter. The column
            // types are inferred from the text values: 1 and 20 as int, 1 and 0 as bit, the
            // decimals as float and the timestamps as datetime.
            Assert.Equal(1, new DBHelper(Db.Conn).RebuildTable_AutoDetectFieldType("rb_t", out sql, true, true));
            Assert.Contains("(num int,\nflag bit,\namount float,\nday datetime,\nname varchar(204),\nempty varchar(200),);", sql);
            // The new table's name is taken from the generated create statement, since the test
            // does not set it.
            string table = Regex.Match(sql, @"create table (\w+)\(").Groups[1].Value;
            Assert.Contains("insert into " + table + "(num,flag,amount,day,name,empty) select num,flag,amount,day,name,empty from rb_t;", sql);
            DataTable copy = Db.Sql("select * from " + table + " order by num");
            // Ordered by num, row 1 is the 20 row. Its values have become typed, and the all-null
            // empty column stays DBNull.
            Assert.Equal(new object[] { 20, false, 2.25, new System.DateTime(2026, 2, 3, 10, 0, 0), "beta", System.DBNull.Value }, copy.Rows[1].ItemArray);
        }
    }
}
