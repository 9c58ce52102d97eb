/*
 * Polls the email_record table for rows with issent 0 and mails each row's recipients with the PDF
 * at its url attached. load starts a timer whose interval comes from the SyncInterval setting and
 * also runs one pass immediately. Each tick starts the background worker only when it is idle, so
 * a tick is skipped while a pass is still running. After each send attempt, the row is marked
 * isSent=1 or isSent=-1 with ErrorCount incremented, which keeps it out of later passes. Outcomes
 * are logged through DataLog under the Success and Error prefixes.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Timers;
using System.Text.RegularExpressions;
using System.Net;

using System.ComponentModel;

public class EmailSender
{
    /// <summary>
    /// One DBmanager instance serves every query; each call still opens its own connection.
    /// </summary>
    DBmanager db = new DBmanager();
    public void load()
    {
        // Timer.Interval is in milliseconds, and setting it to zero or less throws, so
        // SyncInterval must hold a positive number.
        timer1.Interval = Util.GetInt(DBmanager.getApp("SyncInterval"));
        timer1.Elapsed += new ElapsedEventHandler(time_Elapsed);
        timer1.Enabled = true; timer1.Start();
          // The handler is attached before the first RunWorkerAsync, so the immediate pass runs
          // sendmailnow as well.
          bwWork.DoWork += new DoWorkEventHandler(bwWork_DoWork);
          bwWork.RunWorkerAsync();
    }
   
    private bool IsValidEmail(string strIn)
    {
        return Regex.IsMatch(strIn, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
    }
    BackgroundWorker bwWork = new BackgroundWorker();  
    private void bwWork_DoWork(object sender, DoWorkEventArgs e)
    {
        sendmailnow();

    }
    private void time_Elapsed(object sender, ElapsedEventArgs e)
    {
        if (bwWork.IsBusy == false)
        {
            bwWork.RunWorkerAsync();
        }
    }
    System.Timers.Timer timer1 = new System.Timers.Timer();
    public void stop_App()
    {
        timer1.Stop();
    }
    /// <summary>
    /// A failure in the query ends the whole pass and is logged; failures for individual records
    /// are handled inside sendmailAuto.
    /// </summary>
    public void sendmailnow()
    {
        DataLog objDateLog = new DataLog();
        try
        {
            DataTable dt = new DataTable();
            string strQuery = "SELECT id,toemailaddress,ccemailaddress,bccemailaddress,url,TYPE  FROM `bugtracker_support`.email_record WHERE issent= 0  ;";
            dt = db.GetDataTable(strQuery);
            foreach (DataRow dr in dt.Rows)
            {
                sendmailAuto(Util.GetString(dr["id"]),Util.GetString(dr["toemailaddress"]),Util.GetString(dr["ccemailaddress"]), Util.GetString(dr["bccemailaddress"]), Util.GetString(dr["url"]));
            }
        }
        catch (Exception exp)
        {
            objDateLog.strPrefix = "Error";
            objDateLog.GeneralLog(exp.GetBaseException().ToString());
        }
    }
    /// <summary>
    /// The body comes from the file whose path is in EmailBody and the sender address from strFrom,
    /// while from_Username and from_Password are used only as SMTP login details.
    /// </summary>
    public void sendmailAuto(string ID,string toemailaddress, string ccemailaddress, string bccemailaddress, string url)
    {
        DataLog objDateLog = new DataLog();
        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        MailMessage vMessage = new MailMessage();
        
        try
        {
            string emailbody = System.IO.File.ReadAllText(DBmanager.getApp("EmailBody"));
            string subject = DBmanager.getApp("EmailSubject");
            string fromAddress = DBmanager.getApp("from_Username");
            string strFrom = DBmanager.getApp("strFrom");
            
            vMessage.From = new MailAddress(strFrom);
            vMessage.To.Add(toemailaddress);
            // Blank CC and BCC values are skipped, because MailAddressCollection.Add rejects an
            // empty string.
            if (ccemailaddress != "")
            {
                vMessage.CC.Add(ccemailaddress);
            }
            if (bccemailaddress != "")
            {
                vMessage.Bcc.Add(bccemailaddress);
            }
            vMessage.Body = emailbody;
            WebClient wc = new WebClient();
            // The whole PDF is downloaded into memory before sending; a failed download jumps to
            // the catch block and the record is marked as failed.
            Byte[] pdfContent = wc.DownloadData(url);
            MemoryStream ms = new MemoryStream(pdfContent);
            System.Net.Mime.ContentType ct = new System.Net.Mime.ContentType(System.Net.Mime.MediaTypeNames.Application.Pdf);
            Attachment att = new Attachment(ms, ct);
            att.ContentDisposition.FileName = "Qutation.pdf";
            vMessage.Attachments.Add(att);
            vMessage.IsBodyHtml = true;
            vMessage.Subject = subject;
            SmtpClient vSmtp = new SmtpClient();
            vSmtp.Host = DBmanager.getApp("smtp_Host");
            // Only the value "1" enables SSL; any other value, including a missing setting,
            // disables it.
            if (DBmanager.getApp("sslEnable") == "1")
            {
                vSmtp.EnableSsl = true;
            }
            else
            {
                vSmtp.EnableSsl = false;
            }
            NetworkCredential vAuthen = new NetworkCredential(fromAddress, DBmanager.getApp("from_Password"));
            vSmtp.UseDefaultCredentials = false;
            vSmtp.Credentials = vAuthen;
            vSmtp.Port = Util.GetInt(DBmanager.getApp("smtpPort"));
            vSmtp.Send(vMessage);
            // The record is marked sent only after Send returns, and ID goes through Util.GetInt
            // before it is placed in the SQL text.
            db.ExecuteDML("update bugtracker_support.email_record set isSent=1,dtSent=now() where ID IN (" + Util.GetInt(ID) + ") ");
            objDateLog.strPrefix = "Success";
            objDateLog.GeneralLog(DateTime.Now + " Email Sent for " + Util.GetString(toemailaddress) + "," + Util.GetString(url));
        }
        catch(Exception exp)
        {
            objDateLog.strPrefix = "Error";
            objDateLog.GeneralLog(DateTime.Now+"  " + exp.GetBaseException().ToString());
            // If this update itself throws, the exception leaves sendmailAuto and stops the loop
            // in sendmailnow, where it is logged.
            db.ExecuteDML("update bugtracker_support.email_record set isSent=-1,dtSent=now(),ErrorCount=ErrorCount+1 where ID IN (" + Util.GetInt(ID) + "); ");
        }
    }
}
