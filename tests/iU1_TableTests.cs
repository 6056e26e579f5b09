/*
 * Tests iU1_Table against a live Firebird database. The constructor clears the client's pools and
 * then rebuilds the database and its procedures, so each test starts with an empty IU1 table.
 * Parallel runs are switched off because every test shares that database and the CRM.FBK file.
 * Scalar, WaitFor and BackUp query the engine directly, so a test can check state that iU1_Table
 * itself does not report.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using FireB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class iU1_TableTests
{
    public iU1_TableTests()
    {
        // Clearing first means no pooled connection is still attached to the database that
        // CreateData replaces.
        FbConnection.ClearAllPools();
        iU1_Table.CreateData();
        iU1_Table.CreateUser();
    }

    /// <summary>
    /// Borrows an iU1_Table only for its connection, so OpenCon must fill cnn before the command
    /// runs. COUNT(*) results come back as long, which is why callers compare them with 0L or 1L.
    /// </summary>
    static object Scalar(string sql)
    {
        iU1_Table table = new iU1_Table();
        table.OpenCon();
        object value = new FbCommand(sql, table.cnn).ExecuteScalar();
        table.CloseCon();
        return value;
    }

    // BackUp and ReStore return before the engine's service ends; a query made before the service attaches races it
    static void WaitFor(Func<bool> done)
    {
        // Polls up to 100 times at 200 ms, so it gives up after about 20 seconds without failing.
        // The caller's own assertions then report the timeout.
        for (int i = 0; i < 100; i++)
        {
            Thread.Sleep(200);
            // Only FbException is swallowed; any other exception from the check escapes and fails
            // the test.
            try { if (done()) return; } catch (FbException) { }
        }
    }

    static void BackUp()
    {
        File.Delete("CRM.FBK");
        iU1_Table.BackUp("crm.fbk");
        // Passes only once the file has bytes and no user attachment other than this query's own
        // remains. No remaining attachment means the backup service has finished with the
        // database.
        WaitFor(() => File.Exists("CRM.FBK") && new FileInfo("CRM.FBK").Length > 0 && Scalar(
            "SELECT COUNT(*) FROM MON$ATTACHMENTS WHERE MON$ATTACHMENT_ID <> CURRENT_CONNECTION AND MON$SYSTEM_FLAG = 0").Equals(0L));
    }

    static void AssertAllConnectionsClosed()
    {
        // Idle pooled connections are closed first, so Connection() reports "0" only when no
        // connection is still open.
        FbConnection.ClearAllPools();
        Assert.Equal("0", iU1_Table.Connection());
    }

    static iU1_Table Save(string name, byte[] photo = null)
    {
        iU1_Table user = new iU1_Table { FName = name, FNAME = "F" + name, LNAME = "L" + name, SNAME = "S" + name,
            PHONE = "P" + name, MOB = "M" + name, EMAIL = name + "@crm", Image = photo == null ? null : new MemoryStream(photo) };
        user.Save();
        return user;
    }

    static string[] Names() => iU1_Table.iU1_TableD().Rows.Cast<DataRow>().Select(row => (string)row["USERNAME"]).ToArray();

    [Fact]
    public void CreateDataMakesANewEmptyDatabase()
    {
        string tables = "SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = 'IU1'";
        Assert.Equal(1L, Scalar(tables));
        FbConnection.ClearAllPools();
        iU1_Table.CreateData();
        Assert.Equal(0L, Scalar(tables));
    }

    [Fact]
    public void ConnectionCountsThePool()
    {
        AssertAllConnectionsClosed();
        iU1_Table first = new iU1_Table(), second = new iU1_Table();
        first.OpenCon();
        second.OpenCon();
        // Two connections are open at once, so the pool holds two.
        Assert.Equal("2", iU1_Table.Connection());
        first.CloseCon();
        second.CloseCon();
        // Still "2" after CloseCon, because closing returns each connection to the pool instead of
        // closing it.
        Assert.Equal("2", iU1_Table.Connection());
        AssertAllConnectionsClosed();
    }

    [Fact]
    public void CreateUserMakesTheProcedures()
    {
        Assert.Equal(new[] { "AUTONO", "USERNAME", "FNAME", "LNAME", "SNAME", "PHONE", "MOB", "EMAIL" },
            iU1_Table.iU1_TableD().Columns.Cast<DataColumn>().Select(column => column.ColumnName));
        // Deleting user 1 and calling CreateUser again on an existing database must not throw.
        iU1_Table.Delete("1");
        iU1_Table.CreateUser();
        AssertAllConnectionsClosed();
    }

    [Fact]
    public void SaveThenListShowsBothUsers()
    {
        Save("ann");
        // Bob is saved twice, which gives three rows. Only the first two rows are checked.
        Save("bob").Save();
        DataRowCollection rows = iU1_Table.iU1_TableD().Rows;
        Assert.Equal(3, rows.Count);
        Assert.Equal(new object[] { 1, "ann", "Fann", "Lann", "Sann", "Pann", "Mann", "ann@crm" }, rows[0].ItemArray);
        Assert.Equal(new object[] { 2, "bob", "Fbob", "Lbob", "Sbob", "Pbob", "Mbob", "bob@crm" }, rows[1].ItemArray);
    }

    [Fact]
    public void ConstructorLoadsAUserWithItsPhoto()
    {
        Save("ann", new byte[] { 1, 2, 3 });
        iU1_Table user = new iU1_Table("1");
        Assert.Equal(new object[] { 1, "ann", "Fann", "Lann", "Sann", "Pann", "Mann", "ann@crm" },
            new object[] { user.AutoNo, user.FName, user.FNAME, user.LNAME, user.SNAME, user.PHONE, user.MOB, user.EMAIL });
        Assert.Equal(new byte[] { 1, 2, 3 }, user.Image.ToArray());
    }

    [Fact]
    public void UpdateWritesTheChangedFields()
    {
        Save("ann");
        iU1_Table user = new iU1_Table("1");
        user.PHONE = "555";
        user.Update();
        // A second Update with nothing changed must leave the stored value intact.
        user.Update();
        Assert.Equal("555", new iU1_Table("1").PHONE);
    }

    [Fact]
    public void DeleteRemovesTheUser()
    {
        Save("ann");
        Save("bob");
        iU1_Table.Delete("1");
        Assert.Equal(new[] { "bob" }, Names());
        AssertAllConnectionsClosed();
    }

    [Fact]
    public void AddFieldAndDropFieldChangeTheColumns()
    {
        string columns = "SELECT COUNT(*) FROM RDB$RELATION_FIELDS WHERE RDB$RELATION_NAME = 'IU1' AND RDB$FIELD_NAME = 'NOTE'";
        iU1_Table.AddField("ALTER TABLE IU1 ADD NOTE VARCHAR(20)");
        Assert.Equal(1L, Scalar(columns));
        iU1_Table.DropField("ALTER TABLE IU1 DROP NOTE");
        Assert.Equal(0L, Scalar(columns));
        AssertAllConnectionsClosed();
    }

    [Fact]
    public void BackUpWritesTheFile()
    {
        BackUp();
        Assert.True(new FileInfo("CRM.FBK").Length > 0);
    }

    [Fact]
    public void ReStoreBringsBackTheBackedUpUsers()
    {
        Save("ann");
        Save("bob");
        BackUp();
        iU1_Table.Delete("1");
        iU1_Table.ReStore("crm.fbk");
        WaitFor(() => Names().Length == 2);
        Assert.Equal(new[] { "ann", "bob" }, Names());
    }

    [Fact]
    public void EmptyOrUnknownUsersLoadNothing()
    {
        // Only the user name is set, so every other column is stored empty and the photo is null.
        new iU1_Table { FName = "ann" }.Save();
        iU1_Table user = new iU1_Table("1");
        Assert.Equal("ann", user.FName);
        Assert.All(new object[] { user.FNAME, user.LNAME, user.SNAME, user.PHONE, user.MOB, user.EMAIL, user.Image }, Assert.Null);
        // Key 2 does not exist, so nothing loads and AutoNo keeps its default of 0.
        Assert.Equal(0, new iU1_Table("2").AutoNo);
    }

    [Fact]
    public void BadInputThrows()
    {
        // "one" is not a number, so the delete cannot match the integer key.
        Assert.ThrowsAny<Exception>(() => iU1_Table.Delete("one"));
        Assert.ThrowsAny<Exception>(() => iU1_Table.AddField("ALTER TABLE NOPE ADD X INTEGER"));
    }
}
