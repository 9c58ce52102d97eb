/*
 * Runs the same timer-and-worker polling as EmailSender, but for invoices. Each pass calls
 * sp_InvoiceEmail_Record for pending invoice mails, then for each one fetches detail rows through
 * sp_InvoiceEmail_Excel. sendnow mails the PDF fetched from the InvoiceURL setting plus the
 * invoice number, together with the detail rows as an Excel workbook. On success,
 * email_record_invoice.IsSent and invoicemaster.IsDispatch are set to 1; on failure both are set
 * to -1 and ErrorCount is incremented.
 */
using System;
using System.Data;
using System.Net.Mail;
using System.Timers;
using System.Net;

using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Net.Mime;
using System.Text;
using ClosedXML.Excel;
using MySql.Data.MySqlClient;


public class InvoiceCreation
{
    public void load()
    {
        timer1.Interval = Util.GetInt(DBmanager.getApp("SyncInterval"));
        timer1.Elapsed += new ElapsedEventHandler(time_Elapsed);
        timer1.Enabled = true; timer1.Start();
        bwWork.DoWork += new DoWorkEventHandler(bwWork_DoWork);
        bwWork.RunWorkerAsync();
    }
    private void time_Elapsed(object sender, ElapsedEventArgs e)
    {
        if (bwWork.IsBusy == false)
        {
            bwWork.RunWorkerAsync();
        }
    }
    private void bwWork_DoWork(object sender, DoWorkEventArgs e)
    {
        loadData();
    }
    /// <summary>
    /// objDL keeps the empty default prefix, so errors caught in loadData go to the yyyyMMdd_.txt
    /// log.
    /// </summary>
    public DataLog objDL = new DataLog();
    DBmanager db = new DBmanager();
    public void loadData()
    {


        try
        {
            sendmailnow();
        }
        catch (Exception exp)
        {
            objDL.GeneralLog(exp.ToString());
        }
    }
    
    BackgroundWorker bwWork = new BackgroundWorker();
    System.Timers.Timer timer1 = new System.Timers.Timer();
    public void sendmailnow()
    {
        DataTable dt = new DataTable();
        DataLog objDateLog = new DataLog();
        try
        {
            // Each returned row must provide the InvoiceNo, EmailAddress, EmailAddress_CC and ID
            // columns read below.
            DataTable dtMain = db.GetDataTable(" CALL sp_InvoiceEmail_Record(); ");
            foreach (DataRow dr in dtMain.Rows)
            {
                // The invoice number is escaped with MySqlHelper.EscapeString and then quoted
                // inside the CALL text.
                dt = db.GetDataTable("CALL sp_InvoiceEmail_Excel('"+MySql.Data.MySqlClient.MySqlHelper.EscapeString(Util.GetString(dr["InvoiceNo"]))+"');");
                sendnow(Util.GetString(dr["EmailAddress"]), Util.GetString(dr["EmailAddress_CC"]), Util.GetString(dr["InvoiceNo"]), dt,dr);
            }
        }
        catch (Exception exp)
        {
            objDateLog.strPrefix = "Error";
            objDateLog.GeneralLog(exp.ToString());
        }
    }
    private void sendnow(string EmailAddress,string EmailAddress_CC,string InvoiceNo,DataTable dtExcel,DataRow drEmail)
    {
        DataLog objDateLog = new DataLog();
        string InvoiceURL = DBmanager.getApp("InvoiceURL") + InvoiceNo;
        // A blank address skips sending and any database update, and is only logged under the
        // Invalid Email ID prefix.
        if (EmailAddress.Trim() != "")
        {
            #region email
            try
            {
                string Subject = Util.GetString(DBmanager.getApp("EmailSubject"));
                // Example: the subject Invoice {InvoiceNo} for invoice 123 becomes Invoice 123.
                // ClientName is read from the first detail row, so an empty detail table throws
                // here and the record is marked as failed.
                Subject = Subject.Replace("{InvoiceNo}", InvoiceNo).Replace("{ClientName}", Util.GetString(dtExcel.Rows[0]["ClientName"]));
                string FromEmailId = "", EmailDisplayName = "", Password = "", Smtp_Host = "";

                string strBody = "";
                string strFilePath = DBmanager.getApp("EmailBody");
                // If the body template file is missing, the body stays empty; otherwise {FromDate}
                // and {ToDate} are filled with invoiceMaster dates formatted as day, abbreviated
                // month and four-digit year.
                if (File.Exists(strFilePath))
                {
                    DataTable dt = db.GetDataTable("SELECT  DATE_FORMAT(fromdate,'%d-%b-%Y')fromdate,DATE_FORMAT(todate,'%d-%b-%Y')todate FROM invoiceMaster where invoiceno='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(Util.GetString(InvoiceNo)) + "' ");
                    strBody = File.ReadAllText(strFilePath);
                    strBody = strBody.Replace("{FromDate}", dt.Rows[0]["fromdate"].ToString());
                    strBody = strBody.Replace("{ToDate}", dt.Rows[0]["todate"].ToString());
                }
                // ServicePointManager.SecurityProtocol is process-wide, so this setting and the
                // Tls12-only one in EmailSender overwrite each other.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                FromEmailId = Util.GetString(DBmanager.getApp("FromEmailID"));
                EmailDisplayName = Util.GetString(DBmanager.getApp("EmailDisplayName"));
                Password = Util.GetString(DBmanager.getApp("Password"));
                Smtp_Host = Util.GetString(DBmanager.getApp("Smtp_Host"));
                // The EmailDisplayName setting is passed as the from argument, so it must parse as
                // a mail address; FromEmailId is used only for the SMTP login.
                MailMessage mMailMessage = new MailMessage(EmailDisplayName, EmailAddress, Subject, strBody);
                if (EmailAddress_CC.Trim() != "")
                {
                    mMailMessage.CC.Add(EmailAddress_CC);
                }
                mMailMessage.IsBodyHtml = true;
                #region Attachment PDF

                MemoryStream ms = ConvertToStream(InvoiceURL);
                // CopyStream leaves the stream positioned at its end, so it must be rewound or the
                // attachment would be read as empty.
                ms.Seek(0, SeekOrigin.Begin);
                System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(ms, "Invoice.pdf");

                ContentDisposition disposition = attachment.ContentDisposition;
                disposition.CreationDate = System.DateTime.Now;
                disposition.ModificationDate = System.DateTime.Now;
                disposition.DispositionType = DispositionTypeNames.Attachment;

                mMailMessage.Attachments.Add(attachment);

                #endregion

                #region Attachment Excel

                XLWorkbook wb = new XLWorkbook();
                wb.Worksheets.Add(dtExcel);
                // ToArray copies the whole buffer regardless of the stream position, giving the
                // attachment its own independent stream.
                Byte[] emailAttachment = GetStream(wb).ToArray();
                MemoryStream ms1 = new MemoryStream(emailAttachment);
                ms1.Seek(0, SeekOrigin.Begin);
                System.Net.Mail.Attachment attachment1=new System.Net.Mail.Attachment
                    (ms1, "Invoice_Detail_" + InvoiceNo + "_" + System.DateTime.Now + ".xlsx", "application/ms-excel");
                mMailMessage.Attachments.Add(attachment1);

                #endregion

                System.Net.Mail.SmtpClient mSmtpClient = new System.Net.Mail.SmtpClient();
                mSmtpClient.Host = Smtp_Host;
                if (Util.GetString(DBmanager.getApp("sslEnable")) == "1")
                {
                    mSmtpClient.EnableSsl = true;
                }
                else
                {
                    mSmtpClient.EnableSsl = false;
                }
                NetworkCredential loginCredentials = new NetworkCredential(FromEmailId, Password);
                mSmtpClient.UseDefaultCredentials = false;
                mSmtpClient.Credentials = loginCredentials;
                mSmtpClient.Port = Util.GetInt(DBmanager.getApp("Smtp_Port"));
                mSmtpClient.Send(mMailMessage);
                // The two updates run as separate transactions, and only after Send has succeeded.
                db.ExecuteDML("update email_record_invoice set IsSent=1,dtSent=NOW() where ID=" + Util.GetInt(drEmail["ID"]));
                db.ExecuteDML("update invoicemaster set IsDispatch=1 where InvoiceNo='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(Util.GetString(InvoiceNo)) + "'  ");
                objDateLog.strPrefix = "Success Send Invoice";
                objDateLog.GeneralLog(DateTime.Now + " Invoice Sent for " + Util.GetString(EmailAddress) + "," + Util.GetString(InvoiceNo));

            }
            catch (Exception exp)
            {
                // These failure updates run even when the send failed partway, for example during
                // the PDF download or while building the attachments.
                db.ExecuteDML(" update email_record_invoice set issent=-1,dtsent=NOW(),ErrorCount=ErrorCount+1 where ID=" + Util.GetInt(drEmail["ID"]) + "; ");
                db.ExecuteDML(" UPDATE invoiceMaster SET IsDispatch=-1  WHERE InvoiceNo='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(Util.GetString(InvoiceNo)) + "';  ");
                DataLog objDateLog1 = new DataLog();
                objDateLog1.strPrefix = "Error";
                objDateLog1.GeneralLog(DateTime.Now + " InvoiceNo : " + InvoiceNo + ",Email ID :" + EmailAddress + ", Error : " + exp.GetBaseException());
            }
            #endregion
        }
        else
        {
            objDateLog.strPrefix = "Invalid Email ID";
            objDateLog.GeneralLog(DateTime.Now + " Invoice No : " + InvoiceNo + " Not Sent for: " + Util.GetString(EmailAddress));

        }
    }

    /// <summary>
    /// An HTTP error status makes GetResponse throw a WebException, which the caller's catch
    /// handles; the response is closed only after its body has been copied.
    /// </summary>
    public MemoryStream ConvertToStream(String fileUrl)
    {
        var myRequest = (HttpWebRequest)WebRequest.Create(fileUrl);
        var myResponse = (HttpWebResponse)myRequest.GetResponse();
        MemoryStream fileStream = null;
        try
        {
            fileStream = CopyStream(myResponse.GetResponseStream());
        }
        finally
        {
            myResponse.Close();
        }
        return fileStream;
    }

    /// <summary>
    /// The input is read in chunks until Read returns 0, and the returned stream is left positioned
    /// at its end.
    /// </summary>
    public MemoryStream CopyStream(Stream input)
    {
        MemoryStream ms = new MemoryStream();
        byte[] buffer = new byte[16 * 1024]; // Fairly arbitrary size
        int bytesRead;

        while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
        {
            ms.Write(buffer, 0, bytesRead);
        }
        return ms;
    }
    public MemoryStream GetStream(XLWorkbook excelWorkbook)
    {
        MemoryStream fs = new MemoryStream();
        // The workbook is saved into memory and then rewound to position 0 so readers start at the
        // first byte.
        excelWorkbook.SaveAs(fs);
        fs.Position = 0;
        return fs;
    }

    /// <summary>
    /// Stopping the timer prevents new passes, but a pass already running in the worker continues
    /// to completion.
    /// </summary>
    public void stop_App()
    {
        timer1.Stop();
    }
}
