/*
 * Seeds invoicemaster and email_record_invoice from empty tables and runs one loadData pass. It
 * checks that each deliverable invoice is mailed once with its PDF and detail sheet. Failed,
 * unknown and address-less rows must produce no mail and must end with the expected status
 * columns.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using ClosedXML.Excel;
using Xunit;

public class InvoiceCreationTest
{
    DBmanager db = new DBmanager();

    [Fact]
    public void PendingInvoicesAreMailedOnceWithPdfAndSheetAndMarked()
    {
        string acme = Mail.NewAddress("acme"), boss = Mail.NewAddress("boss"), globex = Mail.NewAddress("globex"), initech = Mail.NewAddress("initech");
        // Emptying both tables first makes the row IDs, and so the status string from Rows,
        // independent of earlier runs.
        db.ExecuteDML("DELETE FROM email_record_invoice");
        db.ExecuteDML("DELETE FROM invoicemaster");
        db.ExecuteDML("INSERT INTO invoicemaster (InvoiceNo, ClientName, fromdate, todate, Amount) VALUES ('INV-1001', 'Acme Ltd', '2026-11-01', '2026-11-30', 1250),"
            + " ('INV-1002', 'Globex', '2026-10-01', '2026-10-31', 980.50), ('INV-404', 'Initech', '2026-11-01', '2026-11-30', 10)");
        // a failed send and an invoice that invoicemaster doesn't hold come first: neither stops the rest
        db.ExecuteDML("INSERT INTO email_record_invoice (InvoiceNo, EmailAddress, EmailAddress_CC) VALUES ('INV-404', '" + initech + "', ''),"
            + " ('INV-0999', '" + initech + "', ''), ('INV-1001', '" + acme + "', '" + boss + "'), ('INV-1002', '" + globex + "', ''), ('INV-1002', '', '')");
        string invalidLog = AppDomain.CurrentDomain.BaseDirectory + "/DataLog/" + DateTime.Now.ToString("yyyyMMdd") + "_Invalid Email ID.txt";
        File.Delete(invalidLog);

        new InvoiceCreation().loadData();

        string mail = Assert.Single(Mail.To(acme));
        Assert.Contains("Cc: " + boss, mail);
        Assert.Contains("Subject: Invoice INV-1001 for Acme Ltd", mail);
        // The period line shows fromdate and todate as a two-digit day, an abbreviated month and a
        // four-digit year.
        Assert.Contains("for the period 01-Nov-2026 to 30-Nov-2026.", mail);
        Assert.Equal(new WebClient().DownloadData(DBmanager.getApp("InvoiceURL") + "INV-1001"), Mail.Attachment(mail, "Invoice.pdf"));
        // Only the prefix is matched because the sheet's file name continues past the invoice
        // number; cell B2 must hold the client name.
        using (XLWorkbook sheet = new XLWorkbook(new MemoryStream(Mail.Attachment(mail, "Invoice_Detail_INV-1001_"))))
            Assert.Equal("Acme Ltd", sheet.Worksheet(1).Cell(2, 2).GetString());

        mail = Assert.Single(Mail.To(globex));
        Assert.Contains("Subject: Invoice INV-1002 for Globex", mail);
        Assert.Contains("for the period 01-Oct-2026 to 31-Oct-2026.", mail);
        Assert.Equal(new WebClient().DownloadData(DBmanager.getApp("InvoiceURL") + "INV-1002"), Mail.Attachment(mail, "Invoice.pdf"));

        // By ID: INV-404 failed (-1, one error, IsDispatch -1). INV-0999 has no master row, so the
        // LEFT JOIN leaves IsDispatch empty. INV-1001 and INV-1002 were sent (1, 0, 1). The extra
        // INV-1002 row with no address stays 0 with no error, yet shows 1 because it joins the
        // same dispatched master row.
        Assert.Equal("-1,1,-1|-1,1,|1,0,1|1,0,1|0,0,1", Rows());
        Assert.Contains("Invoice No : INV-1002 Not Sent", File.ReadAllText(invalidLog));
        Assert.Empty(Mail.To(initech));
    }

    // IsSent,ErrorCount,IsDispatch of each email_record_invoice row, by ID
    string Rows()
    {
        DataTable dt = db.GetDataTable("SELECT e.IsSent, e.ErrorCount, m.IsDispatch FROM email_record_invoice e LEFT JOIN invoicemaster m ON m.InvoiceNo = e.InvoiceNo ORDER BY e.ID");
        return string.Join("|", dt.Select().Select(r => string.Join(",", r.ItemArray)));
    }
}
