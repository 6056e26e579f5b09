using System.IO;
using FirebirdSql.Data.FirebirdClient;
using FireB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class iU1_TableTests
{
    public iU1_TableTests()
    {
        FbConnection.ClearAllPools();
        iU1_Table.CreateData();
    }

    static object Scalar(string sql)
    {
        iU1_Table table = new iU1_Table();
        table.OpenCon();
        object value = new FbCommand(sql, table.cnn).ExecuteScalar();
        table.CloseCon();
        return value;
    }

    [Fact]
    public void CreateDataMakesANewEmptyDatabase()
    {
        Assert.True(File.Exists("CRM.fdb"));
        Scalar("CREATE TABLE OLD (X INTEGER)");
        string count = "SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = 'OLD'";
        Assert.Equal(1L, Scalar(count));
        FbConnection.ClearAllPools();
        iU1_Table.CreateData();
        Assert.Equal(0L, Scalar(count));
    }

    [Fact]
    public void ConnectionCountsThePool()
    {
        Assert.Equal("0", iU1_Table.Connection());
        iU1_Table first = new iU1_Table(), second = new iU1_Table();
        first.OpenCon();
        second.OpenCon();
        Assert.Equal("2", iU1_Table.Connection());
        first.CloseCon();
        second.CloseCon();
        Assert.Equal("2", iU1_Table.Connection());
        FbConnection.ClearAllPools();
        Assert.Equal("0", iU1_Table.Connection());
    }
}
