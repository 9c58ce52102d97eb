/*
 * Queues two quotation rows, one whose PDF URL exists and one that returns 404, and runs a single
 * sendmailnow pass. It then checks the delivered mail and the status of each row.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using Xunit;

public class EmailSenderTest
{
    [Fact]
    public void QueuedQuotationsAreMailedWithTheirPdfOrMarkedFailed()
    {
        DBmanager db = new DBmanager();
        string to = Mail.NewAddress("client"), cc = Mail.NewAddress("cc"), bcc = Mail.NewAddress("bcc"), lost = Mail.NewAddress("lost");
        string url = DBmanager.getApp("InvoiceURL") + "Q-1001", missing = DBmanager.getApp("InvoiceURL") + "Q-missing";
        db.ExecuteDML("INSERT INTO bugtracker_support.email_record (toemailaddress, ccemailaddress, bccemailaddress, url) VALUES ('"
            + to + "', '" + cc + "', '" + bcc + "', '" + url + "'), ('" + lost + "', '', '', '" + missing + "')");
        string errorLog = AppDomain.CurrentDomain.BaseDirectory + "/DataLog/" + DateTime.Now.ToString("yyyyMMdd") + "_Error.txt";
        // Deleting today's error log first means the 404 found later was written by this run.
        File.Delete(errorLog);

        new EmailSender().sendmailnow();

        string mail = Assert.Single(Mail.To(to));
        Assert.Contains("Cc: " + cc, mail);
        // Bcc does not appear in the headers, so all three addresses must show up in the envelope
        // recipient list that the SMTP server records.
        Assert.Contains("X-RcptTo: " + to + ", " + cc + ", " + bcc, mail);
        Assert.Contains("filename=Qutation.pdf", mail);
        Assert.Equal(new WebClient().DownloadData(url), Mail.Attachment(mail, "Qutation.pdf"));
        DataRow sent = db.GetDataTable("SELECT isSent, dtSent FROM bugtracker_support.email_record WHERE toemailaddress = '" + to + "'").Rows[0];
        Assert.Equal(1, Util.GetInt(sent["isSent"]));
        Assert.NotEqual(DBNull.Value, sent["dtSent"]);

        Assert.Empty(Mail.To(lost));
        DataRow failed = db.GetDataTable("SELECT isSent, ErrorCount FROM bugtracker_support.email_record WHERE toemailaddress = '" + lost + "'").Rows[0];
        // A failed download leaves the row at isSent -1 with ErrorCount 1 and sends nothing, while
        // the first row is still mailed.
        Assert.Equal(-1, Util.GetInt(failed["isSent"]));
        Assert.Equal(1, Util.GetInt(failed["ErrorCount"]));
        Assert.Contains("(404)", File.ReadAllText(errorLog));
    }
}
