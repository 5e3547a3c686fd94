/*
 * Tests Util against a new SqlServerStandIn per test, whose in-memory SQLite database starts
 * empty, so each test builds table t itself. They check RunSQL's affected-row counts, rows read
 * back through RunSQLResturnDS, reuse of one open connection, and reopening after
 * CloseSQLConnection.
 */
using System.Data;
using Gov.VA.RAMS.RAMSUtil;
using Stubs;
using Xunit;

public class UtilTests
{
    /* A Util on a new stand-in; t holds (1, 'a'), (2, NULL). */
    private static Util Connect()
    {
        var util = new Util { SQLConnectionString = new SqlServerStandIn().ConnectionString };
        util.RunSQL("CREATE TABLE t (id INT, name TEXT); INSERT INTO t VALUES (1, 'a'), (2, NULL)");
        return util;
    }

    [Fact]
    public void RunSQLCountsRows()
    {
        var util = Connect();
        var connection = util.SQLConnection;
        Assert.Equal(1, util.RunSQL("INSERT INTO t VALUES (3, 'c')"));
        // Three rows exist after the insert above, so an UPDATE without WHERE reports 3.
        Assert.Equal(3, util.RunSQL("UPDATE t SET id = 0"));
        Assert.True(connection == util.SQLConnection && connection.State == ConnectionState.Open);
    }

    [Fact]
    public void RunSQLResturnDSReadsRowsInOrder()
    {
        var reader = Connect().RunSQLResturnDS("SELECT name FROM t ORDER BY id");
        Assert.True(reader.Read() && reader.GetString(0) == "a");
        Assert.True(reader.Read() && reader.IsDBNull(0) && !reader.Read());
    }

    [Fact]
    public void CloseSQLConnectionCloses()
    {
        // Closing a Util that never connected must not throw.
        new Util().CloseSQLConnection();
        var util = Connect();
        util.CloseSQLConnection();
        Assert.Equal(ConnectionState.Closed, util.SQLConnection.State);
        // RunSQL must reopen the closed connection.
        util.RunSQL("DELETE FROM t");
        Assert.Equal(ConnectionState.Open, util.SQLConnection.State);
    }

    [Fact]
    public void RunSQLWhileReaderIsOpen()
    {
        var util = Connect();
        var reader = util.RunSQLResturnDS("SELECT id FROM t");
        Assert.True(reader.Read());
        Assert.Equal(2, util.RunSQL("UPDATE t SET id = 0"));
        util.CloseSQLConnection();
        // The reader still returns its second row after the update and the close.
        Assert.True(reader.Read());
    }
}
