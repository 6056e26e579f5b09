// Uses FireB.iU1_Table as a front end would. Run from the repo root: dotnet run --project example
using System;
using System.Data;
using System.IO;
using System.Threading;
using FireB;

iU1_Table.CreateData();
iU1_Table.CreateUser();
new iU1_Table { FName = "ann", FNAME = "Ann", LNAME = "Lee", EMAIL = "ann@crm", Image = new MemoryStream(new byte[] { 1, 2, 3 }) }.Save();
new iU1_Table { FName = "bob", FNAME = "Bob", LNAME = "Ray", PHONE = "555" }.Save();
Print("Saved");

iU1_Table ann = new iU1_Table("1");
Console.WriteLine($"Loaded {ann.AutoNo}: {ann.FName} {ann.FNAME} {ann.LNAME} {ann.EMAIL}, photo of {ann.Image.Length} bytes");
ann.MOB = "0700";
ann.Update();
Console.WriteLine("Updated mobile: " + new iU1_Table("1").MOB);

iU1_Table.BackUp("crm.fbk");
// BackUp returns before the engine has written the file: wait until its size stops changing
long size = -1;
WaitFor(() => size == (size = File.Exists("CRM.FBK") ? new FileInfo("CRM.FBK").Length : 0) && size > 0);
Console.WriteLine($"Backed up to CRM.FBK: {size} bytes");

iU1_Table.Delete("2");
Print("Deleted 2");
iU1_Table.AddField("ALTER TABLE IU1 ADD NOTE VARCHAR(20)");
iU1_Table.DropField("ALTER TABLE IU1 DROP NOTE");
Console.WriteLine("Added and dropped the column NOTE");
Console.WriteLine("Pooled connections: " + iU1_Table.Connection());

iU1_Table.ReStore("crm.fbk");
// ReStore returns before the engine has restored: wait until a query answers with the restored rows
WaitFor(() => iU1_Table.iU1_TableD().Rows.Count == 2);
Print("Restored");

static void Print(string title)
{
    Console.WriteLine(title + ":");
    foreach (DataRow row in iU1_Table.iU1_TableD().Rows) Console.WriteLine("  " + string.Join(", ", row.ItemArray));
}

static void WaitFor(Func<bool> done)
{
    for (int i = 0; i < 60; i++)
    {
        Thread.Sleep(500);
        try { if (done()) return; } catch (Exception) { }
    }
}
