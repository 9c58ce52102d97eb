/*
 * Starts the built service under mono-service as a separate process and queues one quotation row.
 * It then waits for the running service to mark that row sent and deliver exactly one mail, and
 * finally stops the service with SIGTERM.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class BillingMailServiceTest
{
    [Fact]
    public void ServiceMailsAQueuedQuotationAndStopsWhenTold()
    {
        DBmanager db = new DBmanager();
        string to = Mail.NewAddress("client");
        db.ExecuteDML("INSERT INTO bugtracker_support.email_record (toemailaddress, url) VALUES ('" + to + "', '" + DBmanager.getApp("InvoiceURL") + "Q-1001')");

        string dir = AppDomain.CurrentDomain.BaseDirectory, lockFile = Path.Combine(dir, "service.lock");
        File.Delete(lockFile); // mono-service does not start while the lock file of a killed run is there
        Process service = Process.Start(new ProcessStartInfo("mono-service", "--debug -l:" + lockFile + " BillingMailService.exe")
        { WorkingDirectory = dir, UseShellExecute = false });
        try
        {
            string isSent = "SELECT isSent FROM bugtracker_support.email_record WHERE toemailaddress = '" + to + "'";
            // Polls the row once a second for at most 60 seconds; the assertion after the loop
            // turns a timeout into a test failure.
            for (int i = 0; i < 60 && db.ExecuteScalar(isSent) != "1"; i++)
                Thread.Sleep(1000);
            Assert.Equal("1", db.ExecuteScalar(isSent));
            Assert.Single(Mail.To(to));

            Process.Start("kill", "-TERM " + service.Id).WaitForExit();
            Assert.True(service.WaitForExit(20000), "the service did not stop");
        }
        finally
        {
            // Kills the process if an assertion failed before it stopped, so no service keeps
            // running into later tests.
            if (!service.HasExited) service.Kill();
        }
    }
}
