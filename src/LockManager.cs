/*
 * Coordinates updates through a lock file that holds three lines: the user, the date and the
 * previous version folder. The holder keeps the file open for writing and allows others only to
 * read it. Others detect the lock because they cannot open the file for writing, and they can
 * still read its details through a compatible shared open. releaseLock closes the handles that
 * obtainLock opened on the same instance and then deletes the file.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SolraBex.Startup
{
    /// <summary>
    /// Holds the three lines of the lock file. The fields are public, and the empty constructor
    /// leaves them at their defaults.
    /// </summary>
    public class LockDetails
    {
        public string lockUser;
        public DateTime lockDate;
        public string lockVersion;

        public LockDetails() { }
        public LockDetails(string userName, DateTime date, string oldVersion)
        {
            lockUser = userName;
            lockDate = date;
            lockVersion = oldVersion;
        }
    }

    public class LockManager
    {
        private string filepath;
        private StreamWriter sw;
        private FileStream filestream;

        private LockManager() { }
        public LockManager(string location, string name)
        {
            this.filepath = Path.Combine(location, name);
        }

        /// <summary>
        /// A leftover file that nobody holds open opens successfully and counts as no lock. Only a
        /// failed open, typically because another holder allows only reading, reports a lock. A
        /// missing file returns false without any open.
        /// </summary>
        public bool lockExists()
        {
            bool foundLock = false;
            FileStream fs = null;

            if (File.Exists(this.filepath))
            {
                try
                {
                    fs = File.Open(this.filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                }
                catch (Exception)
                {
                    foundLock = true;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs = null;
                    }
                }
            }
            return foundLock;
        }

        public LockDetails getLockInformation()
        {
            LockDetails lockInfo = null;
            FileStream fs = null;

            try
            {
                // Read access with ReadWrite sharing is compatible with the holder's open handle,
                // so the details can be read while the lock is held.
                fs = File.Open(this.filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                StreamReader sr = new StreamReader(fs);
                lockInfo = new LockDetails();
                lockInfo.lockUser = sr.ReadLine();
                try
                {
                    lockInfo.lockDate = DateTime.Parse(sr.ReadLine());
                }
                catch (FormatException)
                {
                    // A date that cannot be parsed becomes DateTime.MinValue, so the user and
                    // version lines are still returned.
                    lockInfo.lockDate = DateTime.MinValue;
                }
                lockInfo.lockVersion = sr.ReadLine();
                sr.Close();
            }
            catch (Exception ex)
            {
                new ErrorHandler().LogException("Unable to update SolraBex. Unable to read the SolraBex update lock file.", ex);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
                fs = null;
            }
            // Returns null if the file cannot be opened or read, after logging the error with a
            // dialog.
            return lockInfo;
        }

        public bool obtainLock(string user, DateTime date, string previousVersionFolder)
        {
            bool lockAcquired = false;

            try
            {
                // The stream and writer stay open on the instance. Keeping them open is what makes
                // the lock visible to lockExists in other processes.
                this.filestream = File.Open(this.filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                this.sw = new StreamWriter(this.filestream);
                this.sw.WriteLine(user);
                this.sw.WriteLine(date.ToString());
                this.sw.WriteLine(previousVersionFolder);
                this.sw.Flush();
                lockAcquired = true;
            }
            catch (Exception)
            {
                MessageBox.Show(String.Format("SolraBex requires Full Control of the installation directory for automatic updates.{0}Please have your system administrator grant Full Control to the directory \"{1}\".", Environment.NewLine, this.filepath.Substring(0, this.filepath.LastIndexOf(Path.DirectorySeparatorChar))), "SolraBex Update Cannot Continue", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return lockAcquired;
        }

        public void releaseLock()
        {
            try
            {
                // The writer is closed before its stream, and both are closed before the delete,
                // because the open handle does not share delete access. Failures are logged
                // without a dialog.
                if (this.sw != null)
                {
                    this.sw.Close();
                    this.sw = null;
                }
                if (this.filestream != null)
                {
                    this.filestream.Close();
                    this.filestream = null;
                }
                if (File.Exists(this.filepath))
                {
                    File.Delete(this.filepath);
                }
            }
            catch (Exception ex)
            {
                new ErrorHandler().LogException("Error removing the update lock file", ex, false);
            }
        }
    }
}
