/*
 * Logs exceptions to a text file next to the executing assembly and tells the user about them.
 * LogException builds two texts side by side: a short friendly message for the dialog and a
 * detailed record for the log, which includes SQL errors and the chain of inner exceptions.
 * WriteToBackingStore appends that record to the file. The fileAccessErrorDisplayed flag is shared
 * by both methods on one instance and limits log-failure dialogs to one per instance, though each
 * new ErrorHandler starts with the flag clear.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SolraBex.Startup
{
    /// <summary>
    /// Writes exceptions to the error log and shows them to the user.
    /// </summary>
    public class ErrorHandler
    {

        private bool fileAccessErrorDisplayed = false;

        /// <summary>
        /// The shorter overloads fill in defaults: they show the dialog and pass an empty class
        /// name.
        /// </summary>
        public void LogException(string msg, Exception e)
        {
            LogException(msg, e, true, "");
        }
        public void LogException(string msg, Exception e, string className)
        {
            LogException(msg, e, true, className);
        }
        public void LogException(string msg, Exception e, bool showDialog)
        {
            LogException(msg, e, showDialog, "");
        }
        public void LogException(string msg, Exception e, bool showDialog, string className)
        {
            bool deadLock = false;
            // Starts with the caller's message. The exception message, the referenced-elsewhere
            // note and the inner exception messages are appended after it, so the dialog reads
            // from general to specific.
            System.Text.StringBuilder friendlyInformation = new System.Text.StringBuilder(msg);
            try
            {
                DateTime d = System.DateTime.Now;
                friendlyInformation.AppendFormat(":  {0}", e.Message);

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                System.String NewLine = System.Environment.NewLine;
                sb.AppendFormat("---------------------------------------------------------------{0}", NewLine);
                sb.AppendFormat("Date: {0} at {1}{2}", d.ToShortDateString(), d.ToLongTimeString(), NewLine);
                sb.AppendFormat("{0}{1}", e.ToString(), NewLine);
                sb.AppendFormat("---------------------------------------------------------------{0}", NewLine);

                // This try is nested so that a failure while reading TargetSite or the stack trace
                // still leaves the dated header in the record.
                try
                {
                    sb.AppendFormat("{0} thrown by {1} in {2}{3}{4}:  {5}{3}",
                        e.GetType().ToString(),
                        e.TargetSite == null ? "" : e.TargetSite.ToString(),
                        e.Source,
                        NewLine,
                        msg,
                        e.Message);
                    // Blank or whitespace-only class names are left out of the record.
                    if (className.Trim().Length > 0)
                        sb.AppendFormat("Top Level Class: {0}{1}", className, NewLine);
                    sb.AppendFormat("Stack Trace: {0}{1}{0}", NewLine, e.StackTrace);
                }
                catch
                {
                    sb.AppendFormat("Error getting trace information.{0}", NewLine);
                }

                if (e is SqlException)
                {
                    try
                    {
                        // The flag makes the referenced-elsewhere note appear only once, even when
                        // several SqlErrors carry number 547. Every error message still goes into
                        // the record.
                        bool foundDateTimeMsg = false;
                        foreach (SqlError sqlErrorMessage in ((SqlException)e).Errors)
                        {
                            sb.Append(sqlErrorMessage.Message);
                            if (foundDateTimeMsg == false && sqlErrorMessage.Number == 547)
                            {
                                foundDateTimeMsg = true;
                                friendlyInformation.AppendFormat("{0}{0}Information that you attempted to delete is referenced elsewhere in the system.  See the error log for details", NewLine);
                            }
                            // Number 1205 on any SqlError, whether at the top level or in an inner
                            // exception, replaces the normal dialog with the retry warning.
                            if (!deadLock && sqlErrorMessage.Number == 1205)
                            {
                                deadLock = true;
                            }
                        }
                    }
                    catch
                    {
                        sb.AppendFormat("Error getting SqlError information.{0}", NewLine);
                    }
                }

                try
                {
                    Exception innerO;
                    innerO = e.InnerException;
                    // Each inner exception adds its message to the dialog text, and its message
                    // and stack trace to the record, however deep the chain goes.
                    while (innerO != null)
                    {
                        friendlyInformation.AppendFormat("{0}{1}", NewLine, innerO.Message);
                        sb.AppendFormat("{0} Inner Exception: {1}{0}StackTrace: {0}{2}{0}", NewLine, innerO.Message, innerO.StackTrace);

                        if (innerO is SqlException)
                        {
                            foreach (SqlError sqlErrorMessage in ((SqlException)innerO).Errors)
                            {
                                sb.Append(sqlErrorMessage.Message);
                                if (deadLock == false && sqlErrorMessage.Number == 1205)
                                {
                                    deadLock = true;
                                }
                            }
                        }
                        innerO = innerO.InnerException;
                    }
                }
                catch
                {
                    sb.Append("Error getting Inner Exception information.");
                }
                sb.Append(NewLine);
                // The record is written before any dialog appears, so it is already on disk while
                // the modal message box is open.
                WriteToBackingStore(sb.ToString());
                // The deadlock warning takes precedence and is shown even when showDialog is
                // false. Otherwise the friendly text appears only when showDialog is true.
                if (deadLock)
                {
                    MessageBox.Show("The system was not able to complete this action because it conflicted with another user.  Please wait a few seconds and try again.",
                        "SolraBex Database Deadlock", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                else if (showDialog)
                {
                    MessageBox.Show(friendlyInformation.ToString(), "SolraBex Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the nested catches ends up here. The flag keeps this
                // fallback box to one per instance.
                if (!fileAccessErrorDisplayed)
                {
                    fileAccessErrorDisplayed = true;
                    MessageBox.Show(ex.Message, "Error Writing to ErrorLog.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }


        /// <summary>
        /// Accepts any object but writes only strings; anything else returns false without touching
        /// the file. Returns true once the text has been appended and flushed.
        /// </summary>
        public bool WriteToBackingStore(object exceptionInfo)
        {
            if (exceptionInfo is string)
            {
                try
                {
                    // Assembly in which this code is executing (this may not be the same as the 
                    // assembly for the executable file itself).  CodeBase is a URI; its local path is
                    // "C:\dir\x.exe", "\\server\share\x.exe" for a UNC share, or "/dir/x.exe" under Mono.
                    String currAssemblyPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                    // AppendText creates ErrorLog.txt on first use and appends to it after that,
                    // so the log keeps growing across runs.
                    FileInfo fInfo = new FileInfo(Path.Combine(currAssemblyPath, "ErrorLog.txt"));
                    using StreamWriter sw = fInfo.AppendText();
                    sw.WriteLine((String)exceptionInfo);
                    sw.Flush();
                    sw.Close();
                }
                catch (UnauthorizedAccessException)
                {
                    // Only the first failure is shown; every failure returns false.
                    if (!fileAccessErrorDisplayed)
                    {
                        fileAccessErrorDisplayed = true;
                        MessageBox.Show("There was an error writing to the Error Log.  You do not have permission to write to the file.", "Error Writing to the Error Log", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
                catch (Exception e)
                {
                    if (!fileAccessErrorDisplayed)
                    {
                        fileAccessErrorDisplayed = true;
                        MessageBox.Show(e.Message, "Error Writing to ErrorLog.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                return true;
            }
            return false;
        }
    }
}
