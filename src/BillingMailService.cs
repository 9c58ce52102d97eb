/*
 * Runs as a Windows service that owns one EmailSender and one InvoiceCreation, calling load on
 * each at start and stop_App on each at stop, in that order.
 */
using System.ServiceProcess;

public class BillingMailService : ServiceBase
{
    EmailSender objEmailSender = new EmailSender();
    InvoiceCreation objInvoiceCreation = new InvoiceCreation();

    protected override void OnStart(string[] args)
    {
        objEmailSender.load();
        objInvoiceCreation.load();
    }
    protected override void OnStop()
    {
        objEmailSender.stop_App();
        objInvoiceCreation.stop_App();
    }
    static void Main()
    {
        ServiceBase.Run(new BillingMailService());
    }
}
