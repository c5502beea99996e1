namespace SolraBex.Startup
{
    using Microsoft.Win32;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Web;
    using System.Web.Services.Protocols;
    using System.Windows.Forms;

    /// <summary>
    /// Startup portion of SolraBex application
    /// </summary>
    public class Startup
    {
        public static Connection connection;
        static DECommandLineArgs cmdArguments;
        static LockManager lockManager;
        static VersionInfo targetVersionInfo;

        /// <summary>
        /// Looks for the 32-bit runtime marker under the native registry view and then under the
        /// Wow6432Node view, so either a 32-bit or a 64-bit view of the key counts as installed.
        /// </summary>
        private static bool is32bitCrystalInstalled()
        {
            // Check if 32-bit version exists
            var path32 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports", "CRRuntime32Version", null);
            // Only the presence of the value matters; its content is never read.
            if (path32 != null) return true;
            
            // Same key under the 32-bit redirection node, where a 32-bit installer writes its keys
            // on a 64-bit machine.
            path32 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SAP BusinessObjects\Crystal Reports for .NET Framework 4.0\Crystal Reports", "CRRuntime32Version", null);
            if (path32 != null) return true;

            return false;
        }

        /// <summary>
        /// The settings file always sits beside the launcher executable, not in the current
        /// directory.
        /// </summary>
        private static string findIniFile()
        {
            return Path.Combine(Application.StartupPath, Connection.STARTUP_INI_NAME);
        }

        /// <summary>
        /// Starts the program executable from the given version folder, passing the arguments built
        /// from the command line and the live connection. Every failure, including a missing folder
        /// or executable, is logged here and never reaches the caller.
        /// </summary>
        private static void launchVersion(string versionDirectory)
        {
            try
            {
                string sError = "";

                // A null folder is reported the same way as a folder that does not exist.
                if (versionDirectory == null || !Directory.Exists(versionDirectory))
                {
                    sError = "unable to find directory " + versionDirectory;
                }
                else
                {
                      if (!File.Exists(Path.Combine(versionDirectory, Connection.CPMAIN_EXE_NAME)))
                        sError = "unable to find the file \"" + Path.Combine(versionDirectory, Connection.CPMAIN_EXE_NAME);
                }

                // Any collected message turns into an exception so that it is logged by the shared
                // catch below.
                if (!String.IsNullOrEmpty(sError))
                {
                    sError = "Problem starting SolraBex: " + sError;
                    throw new Exception(sError);
                }

                // Needs both the command line arguments and the connection to be set, so this only
                // runs after Main has parsed the arguments and connected.
                string strCpMainArgs = cmdArguments.getCPMainArgs(connection);
                ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(versionDirectory, Connection.CPMAIN_EXE_NAME), strCpMainArgs);
                Process.Start(psi);
            }
            catch (Exception err)
            {
                new ErrorHandler().LogException("Error starting CPMain4.exe", err);
            }
        }

        private Startup()
        {
        }

        /// <summary>
        /// Entry point for the RenmeDor.exe application
        /// </summary>
        /// <param name="args">Arguments passed into the application.</param>
        [STAThread]
        static void Main(string[] args)
        {
            // Runs before any web request so that every later call to the service can use the
            // newer TLS versions.
            configureTlsVersion();

            try
            {
                // The lock file lives in the install folder, so every user running from the same
                // folder sees the same update lock.
                lockManager = new LockManager(Application.StartupPath, "CPUpdate.lck");
                targetVersionInfo = new VersionInfo(Application.StartupPath);

                //ini access class
                string parameterFile = findIniFile();

                // A broken settings file is logged but does not stop startup; the connection step
                // can still prompt for settings.
                try
                {

                    DEConfig.Init(parameterFile);
                }
                catch (Exception exIni)
                {
                    new ErrorHandler().LogException("There was an error reading the ini file.", exIni, true);
                }

                // Arguments are parsed after the settings file is loaded because
                // establishConnection lets command line values override the loaded settings.
                cmdArguments = new DECommandLineArgs(args);

                // While another user holds the update lock, nothing else runs: no connection, no
                // download and no launch.
                if (!isUpdating())
                {
                    //Form to connect to database
                    if (establishConnection()) //This is where we first attempt DB connection
                    {
                        // Init runs only after a confirmed connection because the version number
                        // read next comes from it.
                        connection.Init(); //If we get this far, we need to make sure we at least have agencyarchive and get versioninfo

                        // get target version number from connection class
                        targetVersionInfo.TargetVersionNumber = new Version(connection.VersionNumber);

                        // With SkipLaunch set, the launcher stops after connecting and neither
                        // installs, downloads nor starts anything.
                        if (!cmdArguments.SkipLaunch)
                        {
                            //If we're on a version before 6.5 make sure they have crystal reports installed
                            if (targetVersionInfo.TargetVersionNumber.CompareTo(new Version(6, 5)) < 0
                                && !is32bitCrystalInstalled())
                            {
                                // Versions below 6.5 need the 32-bit reporting runtime, so the
                                // user is offered the download first. The dialog is modal and its
                                // outcome does not stop the rest of startup.
                                CrystalReportsDownloadForm crystalDownloadForm = new CrystalReportsDownloadForm(connection.CrystalReportsUrl);
                                crystalDownloadForm.ShowDialog();
                            }

            
                            // The program is started only when the download finished, or when no
                            // update was needed.
                            if (downloadUpdates())
                            {
                                launchCurrentCPMain();
                            }
                        } //End skip lauch
                    } //End if connection established
                } //End updating check
            } //End try
            catch (Exception err)
            {                
                // Any unexpected startup error is logged and the application is asked to exit.
                new ErrorHandler().LogException("Error starting SolraBex", err);
                Application.Exit();
            }
        }

       
        /// <summary>
        /// Checks if a 'lock' file exists in the SolraBex working folder and also reports who is doing the updating
        /// </summary>
        /// <returns>true - an update is in progress, false - no update in progress</returns>
        private static bool isUpdating()
        {
            // Returns true whenever the lock file exists, whatever the lock contents hold; the
            // message only tells the user who took the lock and when.
            bool bIsUpdating = false;

            if (lockManager.lockExists())
            {
                bIsUpdating = true;
                LockDetails ld = lockManager.getLockInformation();

                if (ld != null && ld.lockVersion != null && ld.lockVersion.Trim().Length > 0)
                {
                    MessageBox.Show(
                        string.Format("{0} began updating this copy of SolraBex at {1}.  Please wait a few minutes and try running SolraBex again.",
                         ld.lockUser, ld.lockDate.ToLongTimeString()),
                         "SolraBex", MessageBoxButtons.OK
                         );
                }
                else
                {
                    MessageBox.Show(
                        string.Format("{0} began updating this copy of SolraBex at {1}.  Please wait a few minutes and try running SolraBex again.",
                         ld?.lockUser, ld?.lockDate.ToLongTimeString()),
                        "SolraBex"
                        );
                }
            }

            return bIsUpdating;
        }

        /// <summary>
        /// Validates the credentials for SolraBexWeb.  Displays a dialog prompting for the database the user wants to connect to
        /// </summary>
        /// <returns>true - connection established, false - connection not established</returns>
        private static bool establishConnection()
        {

            // Returns false both when the connection test fails and when the user closes the
            // connection dialog without a valid connection.
            bool bConnected = false;

            try
            {
                
                //check for command line arguments
                bool bPromptIfNotConnected = true;

                //some command line values were sent in start SolraBex
                //not so much now that uri and port are optional
                if (cmdArguments.ArgsPassedIn)
                {
                    // When arguments are passed in, the user is never prompted, so a failed
                    // connection simply ends startup.
                    bPromptIfNotConnected = false;
                    // Values from the command line override the settings for this run only and
                    // must not be written back to the settings file.
                    DEConfig.CanSaveSettings = false; //any data from cmd line is temporary and not saved

                    if (cmdArguments.AgencyName != null && cmdArguments.AgencyName.Trim().Length > 0)
                        DEConfig.AgencyName = cmdArguments.AgencyName.Trim();

                    // Unlike the agency name, the service location is stored without trimming.
                    if(cmdArguments.WebServiceLocation != null && cmdArguments.WebServiceLocation.Trim().Length > 0)
                        DEConfig.WebServiceLocation = cmdArguments.WebServiceLocation;
                }

                // With no agency name, no connection object is made and the code goes straight to
                // the prompt, if prompting is allowed.
                if (!String.IsNullOrEmpty(DEConfig.AgencyName))
                {
                    //reloaded after cmd line processed
                    connection = new Connection(
                                     DEConfig.WebServiceLocation, 
                                     DEConfig.AgencyName, 
                                     cmdArguments.ArchiveName, 
                                     bPromptIfNotConnected, 
                                     DEConfig.ProxyUri,
                                     DEConfig.ProxyPort,
                                     DEConfig.ProxyUserName,
                                     DEConfig.ProxyPassword);
                }

                // Set when a connection object existed but its test threw, so the dialog can tell
                // that the server was reached in some form.
                bool bConnectionPossibleButProbNoPermission = false;

                if (connection != null)
                {
                    try
                    {
                        // A test that throws is reported and treated as not connected instead of
                        // ending startup.
                        bConnected = connection.TestConnection();
                    }
                    catch (Exception errTestConn)
                    {
                        bConnected = false;
                        String strErr = "Problem connecting to web server:\r\n\r\n" + errTestConn.Message;
                        new ErrorHandler().LogException(strErr, errTestConn, false);
                        MessageBox.Show(strErr, "Problem", MessageBoxButtons.OK);
                        bConnectionPossibleButProbNoPermission = true;
                    }
                }

                // if not connected and we're allowed to prompt
                if (!bConnected && bPromptIfNotConnected)
                {
                    DatabaseForm databaseForm = new DatabaseForm(bConnectionPossibleButProbNoPermission);

                    databaseForm.ShowDialog();

                    bConnected = databaseForm.ConnectionValid;

                    // Settings are written back only after the dialog confirms a valid connection.
                    if (bConnected)
                        connection.saveToIni();
                }
            }
            catch(Exception err)
            {
                new ErrorHandler().LogException("error connecting to server", err, false);
                MessageBox.Show(string.Format("Error connecting to the database. {0} SolraBex will close.", err.Message), "SolraBex Error");
            }

            return bConnected;
        }

        /// <summary>
        /// Downloads updated files from the cpweb server and stores them in the local machine's SolraBex working folder directory
        /// </summary>
        /// <returns>true - updates completed - all files downloaded, false - no updates needed, updates failed, or user cancelled</returns>
        private static bool downloadUpdates()
        {

            // Checked before the startup check so the update question goes to the service even
            // when a newer launcher takes over below.
            bool bUpdateAvailable = connection.isUpdateAvailable(targetVersionInfo);

            // When a newer launcher is available and a program version is already on disk, that
            // version is started and this run does no download and no second launch.
            if (CheckForUpdatedStartup())
                return false;

            bool bDownloadCompleted = false;

            if (bUpdateAvailable)
            {
                try
                {
                    // Taking the lock first keeps a second user from updating the same install at
                    // once. If the lock cannot be taken, the result stays false and nothing is
                    // launched.
                    if (lockManager.obtainLock(SystemInformation.UserName, DateTime.Now, targetVersionInfo.PreviousVersionFolder))
                    {
                        UpdateForm frm = new UpdateForm(connection, targetVersionInfo);
                        // The lock is released when the form closes, on success, cancel or failure
                        // alike.
                        frm.updateFormClosed += new UpdateFormClosed(Startup.updateCompleted);
                        // Runs a message loop for the form and blocks until it closes.
                        Application.Run(frm);
                        bDownloadCompleted = frm.UpdateCompleted;
                    }
                }
                catch (Exception err)
                {
                    new ErrorHandler().LogException("error downloading updates", err, false);
                    // The lock is released here as well, because a failure before the form closed
                    // would never raise the close event.
                    Startup.updateCompleted();
                    MessageBox.Show("Error Updating SolraBex.  SolraBex will close.", "SolraBex Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // With nothing to download, the current target version is launched as is.
                bDownloadCompleted = true; //if not update available then act as if update completed
            }

            return bDownloadCompleted;
        }

        private static bool CheckForUpdatedStartup()
        {
            // The launcher compares its own file version against the one the service offers.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
            if (!cmdArguments.SkipStartupUpdate && connection.IsNewStartupExeAvailable(new Version(versionInfo.FileVersion)))
            {
                //get the latest version folder
                VersionInfo vInfo = new VersionInfo(Application.StartupPath);
                // Uses the highest version folder on disk, not the target version from the
                // service.
                vInfo.setNewestVersionAsTargetVerson();

                if (File.Exists(Path.Combine(vInfo.TargetVersionFolder, Connection.CPMAIN_EXE_NAME)))
                {
                    Startup.launchVersion(vInfo.TargetVersionFolder);
                    return true;
                }
            }
            
            return false;
        } 

        static void updateCompleted()
        {
            // Called from the close event and from the download error path; both must free the
            // lock so later runs are not blocked.
            lockManager.releaseLock();
        }

        static void launchCurrentCPMain()
        {
            launchVersion(targetVersionInfo.TargetVersionFolder);
        }

        /// <summary>
        /// On .NET Framework 4.8 the names are part of the enum, so both parses succeed. The OR
        /// keeps whatever protocols were already enabled.
        /// </summary>
        static void configureTlsVersion()
        {
            // Only Tls version 1.0 is used by default, so force others (if available)
            var protocols = SecurityProtocolType.Tls;

            if (Enum.TryParse("Tls11", out protocols))
                ServicePointManager.SecurityProtocol |= protocols;

            if (Enum.TryParse("Tls12", out protocols))
                ServicePointManager.SecurityProtocol |= protocols;
        }
    }
}
