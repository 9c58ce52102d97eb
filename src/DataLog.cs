/*
 * Writes day-stamped text files under the application base directory. GeneralLog appends lines to
 * DataLog/yyyyMMdd_<prefix>.txt only when the CreateLog setting is "1", and strPrefix selects the
 * file, so callers set it before writing. Write_ResultLog and Read_ResultLog form a pair: the
 * writer stores each row as comma-joined name:value pairs in Result/yyyyMMdd_<prefix>.txt, and the
 * reader parses that format back into a caller-supplied table. Sync_Log appends single rows to a
 * separate Synced file. Every method catches its own exceptions, so none of them throw to callers.
 */
using System;
using System.Data;
using System.IO;

public class DataLog
{
    #region Property..

    /// <summary>
    /// The prefix becomes part of every file name. With the empty default, GeneralLog writes to a
    /// file named yyyyMMdd_.txt.
    /// </summary>
    private string _strPrefix = "";

    public string strPrefix
    {
        get { return _strPrefix; }
        set { _strPrefix = value; }
    }
    #endregion

    /// <summary>
    /// Appends the invoice number as a plain text line to DataLog_Invoice/&lt;InvoiceNo&gt;.pdf,
    /// creating the folder and the file on first use.
    /// </summary>
    public void GeneralLog_Invoice(string InvoiceNo)
    {
        try
        {
            if (DBmanager.getApp("CreateLog") == "1")
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/DataLog_Invoice")) { Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/DataLog_Invoice"); };
                string strFilename = AppDomain.CurrentDomain.BaseDirectory + "/DataLog_Invoice/" + InvoiceNo + ".pdf";
                if (File.Exists(strFilename))
                {
                    StreamWriter vSW;
                    vSW = File.AppendText(strFilename);
                    vSW.WriteLine(InvoiceNo);
                    vSW.Close();
                    vSW.Dispose();
                }
                else
                {
                    FileStream vFS = File.Create(strFilename);
                    StreamWriter vSW = new StreamWriter(vFS);
                    vSW.WriteLine(InvoiceNo);
                    vSW.Close();
                    vSW.Dispose();
                    vFS.Close();
                }
            }
        }
        catch (Exception)
        {
        }
    }
    public void GeneralLog(String exp)
    {
        try
        {
            if (DBmanager.getApp("CreateLog") == "1")
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/DataLog")){Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/DataLog");};
                // A prefix of Error gives DataLog/yyyyMMdd_Error.txt, so each day and each prefix
                // gets its own file.
                string strFilename = AppDomain.CurrentDomain.BaseDirectory + "/DataLog/" + DateTime.Now.ToString("yyyyMMdd")+"_"+_strPrefix+ ".txt";
                if (File.Exists(strFilename))
                {
                    StreamWriter vSW;
                    vSW = File.AppendText(strFilename);
                    vSW.WriteLine(exp);
                    vSW.Close();
                    vSW.Dispose();
                }
                else
                {
                    FileStream vFS = File.Create(strFilename);
                    StreamWriter vSW = new StreamWriter(vFS);
                    vSW.WriteLine(exp);
                    vSW.Close();
                    vSW.Dispose();
                    vFS.Close();
                }
            }
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Unlike the logs, this method rewrites the day's result file from scratch: the old file is
    /// deleted first, and an empty table leaves no file at all.
    /// </summary>
    public void Write_ResultLog(DataTable dt)
    {
        string strFilename = "";
        try
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Result")) { Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/Result"); };
            strFilename = AppDomain.CurrentDomain.BaseDirectory + "/Result/" + DateTime.Now.ToString("yyyyMMdd") + "_" + _strPrefix + ".txt";
            if (File.Exists(strFilename))
                File.Delete(strFilename);
            if (dt.Rows.Count == 0) { return; }

            foreach (DataRow dr in dt.Rows)
            {
                string data = "";
                foreach (DataColumn dc in dt.Columns)
                {
                    // The first column gets no leading comma. Example: columns id and name with
                    // values 7 and x produce the line id:7,name:x.
                    if (data == "")
                        data = dc.ColumnName + ":" + dr[dc].ToString();
                    else
                        data = data + "," + dc.ColumnName + ":" + dr[dc].ToString();
                }
                if (File.Exists(strFilename))
                {
                    StreamWriter vSW;
                    vSW = File.AppendText(strFilename);
                    vSW.WriteLine(data);
                    vSW.Close();
                    vSW.Dispose();
                }
                else
                {
                    FileStream vFS = File.Create(strFilename);
                    StreamWriter vSW = new StreamWriter(vFS);
                    vSW.WriteLine(data);
                    vSW.Close();
                    vSW.Dispose();
                    vFS.Close();
                }
            }
        }
        catch (Exception exp)
        {
            // Write failures are recorded through a separate DataLog with the Exception prefix,
            // which still depends on the CreateLog setting.
            DataLog objDateLog = new DataLog();
            objDateLog.strPrefix = "Exception";
            objDateLog.GeneralLog(exp.Message);
        }
    }
    /// <summary>
    /// The caller must pass a table whose column names match those stored in the file. Rows are
    /// added to that table, and the same table is returned; if the file is missing, the table comes
    /// back unchanged.
    /// </summary>
    public DataTable Read_ResultLog(DataTable dt)
    {
        try
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Result")) { Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/Result"); };
            string strFilename = AppDomain.CurrentDomain.BaseDirectory + "/Result/" + DateTime.Now.ToString("yyyyMMdd") + "_" + _strPrefix + ".txt";

            if (File.Exists(strFilename))
            {
                string[] strLines = File.ReadAllLines(strFilename);
                for (int i = 0; i < strLines.Length; i++)
                {
                    // Blank lines are skipped so that trailing newlines do not create empty rows.
                    if (strLines[i].Trim() != "")
                    {
                        string[] strFields = strLines[i].Split(',');

                        DataRow dr = dt.NewRow();
                        for (int j = 0; j < strFields.Length; j++)
                        {
                            dr[strFields[j].Split(':')[0]] = strFields[j].Split(new char[] { ':' }, 2)[1];
                        }
                        dt.Rows.Add(dr);
                        // AcceptChanges after each row marks the rows as unchanged, so they do not
                        // show up as additions.
                        dt.AcceptChanges();
                    }
                }
            }
        }
        catch (Exception)
        { }
        return dt;
    }
    /// <summary>
    /// Appends one row to Result/yyyyMMdd_Synced&lt;prefix&gt;.txt, with no underscore between
    /// Synced and the prefix (prefix A gives _SyncedA.txt). Unlike Write_ResultLog, it never
    /// deletes earlier lines.
    /// </summary>
    public void Sync_Log(DataRow dr)
    {
        try
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Result")) { Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/Result"); };
            string strFilename = AppDomain.CurrentDomain.BaseDirectory + "/Result/" + DateTime.Now.ToString("yyyyMMdd") + "_Synced" + _strPrefix + ".txt";
           
            string data = "";
                foreach (DataColumn dc in dr.Table.Columns)
                {
                    if (data == "")
                        data = dc.ColumnName + ":" + dr[dc].ToString();
                    else
                        data = data + "," + dc.ColumnName + ":" + dr[dc].ToString();
                }
                if (File.Exists(strFilename))
                {
                    StreamWriter vSW;
                    vSW = File.AppendText(strFilename);
                    vSW.WriteLine(data);
                    vSW.Close();
                    vSW.Dispose();
                }
                else
                {
                    FileStream vFS = File.Create(strFilename);
                    StreamWriter vSW = new StreamWriter(vFS);
                    vSW.WriteLine(data);
                    vSW.Close();
                    vSW.Dispose();
                    vFS.Close();
                }
            
        }
        catch (Exception)
        {
        }

    }
}
