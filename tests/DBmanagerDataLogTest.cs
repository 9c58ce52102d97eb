/*
 * Checks that an update matching no row makes ExecuteDML return false and changes nothing. It also
 * checks that a table written to DataLog's result log reads back row for row.
 */
using System.Data;
using Xunit;

public class DBmanagerDataLogTest
{
    [Fact]
    public void ExecuteDMLWithNoMatchingRowAndResultLogRoundTrip()
    {
        DBmanager db = new DBmanager();
        string count = "SELECT COUNT(*) FROM bugtracker_support.email_record WHERE isSent = -1";
        // Counting before and after shows the update changed nothing, even if other rows already
        // hold isSent = -1.
        string before = db.ExecuteScalar(count);
        Assert.False(db.ExecuteDML("UPDATE bugtracker_support.email_record SET isSent = -1 WHERE id = -1"));
        Assert.Equal(before, db.ExecuteScalar(count));

        DataTable dt = new DataTable();
        dt.Columns.Add("InvoiceNo");
        dt.Columns.Add("EmailAddress");
        dt.Columns.Add("url");
        dt.Rows.Add("INV-1001", "acme@example.com", "http://127.0.0.1:8088/INV-1001");
        dt.Rows.Add("INV-1002", "globex@example.com", "");
        DataLog log = new DataLog { strPrefix = "Test" };
        log.Write_ResultLog(dt);

        // Clone gives the same columns with no rows, so Read_ResultLog fills a fresh table; the
        // second row checks that an empty url comes back as an empty string.
        DataTable read = log.Read_ResultLog(dt.Clone());
        Assert.Equal(2, read.Rows.Count);
        Assert.Equal(new object[] { "INV-1001", "acme@example.com", "http://127.0.0.1:8088/INV-1001" }, read.Rows[0].ItemArray);
        Assert.Equal(new object[] { "INV-1002", "globex@example.com", "" }, read.Rows[1].ItemArray);
    }
}
