/*
 * Keeps a client installation in step with the version that an update web service names. The
 * constructor stores the service URI, agency, archive and proxy. The WebService getter rebuilds
 * the BaseWebService proxy whenever the URI or proxy setter has flagged a change. Init must run
 * before anything that needs VersionInfo: it fetches the key/value settings and fills VersionInfo,
 * which VersionNumber, HostingBaseURL, UpdateFileURL and the lazily created WebClient are all
 * derived from. getUpdateFiles and isUpdateAvailable compare the server's config list with the
 * local version folder, and RetrieveFile downloads each zipped file and extracts it there, while
 * IsNewStartupExeAvailable compares the startup executable's version separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.IO.Compression;
using SolraBex.Startup.WebService;

namespace SolraBex.Startup {
    public class Connection {
        public const string STARTUP_EXE_NAME = "RenmeDor.exe";
        public const string STARTUP_INI_NAME = "SolraBex.ini";
        public const string CPMAIN_EXE_NAME = "CPMain4.exe";
        /// <summary>
        /// The config is fetched from the server under this name with .txt appended and is read
        /// locally to list the update files. Its presence in the version folder is how
        /// buildUpdateFileList decides whether to fetch it again.
        /// </summary>
        public const string CONFIG_FILE = "CPMain4.exe.config";
        /// <summary>
        /// When this marker file exists in the target version folder, getUpdateFiles returns an
        /// empty list without contacting the server.
        /// </summary>
        public const string UPDATE_COMPLETED_FILE = "update.completed";

        /// <summary>
        /// Only IsNewStartupExeAvailable writes this flag, and only when both versions are known;
        /// nothing resets it, so once it is true it stays true.
        /// </summary>
        protected bool isStartupUpdateable = false; //flag to let us know if we should update startup so that we dont have to download more than once.

        private string agencyName;
        private string archiveName;
        private string baseWebServiceURI;        //the url for the base(primary) webservice used to check version number, hosting base url, and authenticate users.

        private DEProxy webProxy;
        private SolraBex.Startup.WebService.BaseWebService webService;
        private DEWebClient webClient;
        /// <summary>
        /// Starts true so that the first read of WebService builds the proxy. The BaseWebServiceURI
        /// and WebProxy setters set it again, including the calls made from the constructor.
        /// </summary>
        private bool baseWebServiceSettingsChanged = true; //ensure that we re-instantiate web services when necessary

        /// <summary>
        /// Version Information object holds the information needed by the sysstem to determine what version of the app
        /// to update to and what url to get the update from.
        /// </summary>
        private VersionInformation2 VersionInfo {
            // Null until Init assigns it. Each derived property below checks for null and returns
            // null or an empty string instead of throwing.
            get;
            set;
        }

        /// <summary>
        /// Don't allow saving changes in this instance of SolraBex if the database is not on remote sync. 
        /// </summary>
        public bool CanSaveChanges {
            get {
                return canSaveChanges;
            }
            set {
                canSaveChanges = value;
            }
        }
        /// <summary>
        /// The default is overwritten by the constructor; within this class the value is only
        /// stored and returned.
        /// </summary>
        private bool canSaveChanges = true;

        /// <summary>
        /// Let us know if there is a more up to date Startup.exe available 
        /// </summary>
        public bool IsStartupUpdateable {
            get {
                return isStartupUpdateable;
            }
        }
        public string AgencyName {
            get {
                return agencyName;
            }
            set {
                agencyName = value;
            }
        }
        public string ArchiveName {
            get {
                return archiveName;
            }
            set {
                archiveName = value;
            }
        }
        public string BaseWebServiceURI {
            get {
                return baseWebServiceURI;
            }
            set {
                baseWebServiceURI = value;
                // The next read of WebService creates a new BaseWebService that uses this URL.
                baseWebServiceSettingsChanged = true;
            }
        }

        /// <summary>
        /// Construct the web service URL that should be used to get information about the latest version.
        /// </summary>
        public string VersionWebServiceURI {
            get {
                if (VersionInfo == null) {
                    return null;
                } else {
                    // With hostingBaseURL H and versionNumber 5.2, the result is
                    // H/Services/VersionService_5.2/Service.asmx.
                    return String.Format("{0}/Services/VersionService_{1}/Service.asmx", VersionInfo.hostingBaseURL, VersionInfo.versionNumber);
                }
            }
        }
        /// <summary>
        /// The url from where the updates will be downloaded.
        /// </summary>
        public string HostingBaseURL {
            get {
                return VersionInfo == null ? null : VersionInfo.hostingBaseURL;
            }
        }
        /// <summary>
        /// Used for webdav authentication, if the update files need a password to be accessed.
        /// </summary>
        public string UpdateFileLogin {
            get {
                // Before Init, the login and the password are empty strings rather than null.
                return VersionInfo == null ? String.Empty : VersionInfo.updateFileLogin;
            }
        }
        /// <summary>
        /// Password for webdav authentication, if the update files are stored in a password protected folder
        /// </summary>
        public string UpdateFilePassword {
            get {
                return VersionInfo == null ? string.Empty : VersionInfo.updateFilePassword;
            }
        }
        /// <summary>
        /// The url from which to download updates.
        /// </summary>
        public string UpdateFileURL {
            get {
                // With hostingBaseURL H and versionNumber 5.2, the result is
                // H/Updates/Version_5.2; the WebClient getter needs this value to be non-blank.
                return VersionInfo == null ? null : String.Format("{0}/Updates/Version_{1}", VersionInfo.hostingBaseURL, VersionInfo.versionNumber);
            }
        }
        /// <summary>
        /// The number of the version to update to.
        /// </summary>
        public string VersionNumber {
            get {
                return VersionInfo == null ? null : VersionInfo.versionNumber;
            }
        }
        /// <summary>
        /// Where to download the CrystalReports prerequisite if it cannot be installed
        /// </summary>
        public string CrystalReportsUrl {
            get;
            set;
        }

        /// <summary>
        /// Web Proxy to use on our web service connection
        /// </summary>
        public DEProxy WebProxy {
            get {
                return webProxy;
            }
            set {
                webProxy = value;
                baseWebServiceSettingsChanged = true;
            }
        }


        /// <summary>
        /// Gets The web service object used to search for updates. If the setting that control this
        /// webservice object have changed since last created, a new object will be created
        /// </summary>
        public BaseWebService WebService {
            get {
                if (baseWebServiceSettingsChanged) {
                    try {
                        // The service object is created, its Url is set and the proxy is applied
                        // globally. The flag is cleared only if all of this succeeds, so a failed
                        // attempt is repeated on the next read.
                        webService = new BaseWebService();
                        webService.Url = BaseWebServiceURI;

                        // NOTE: If you haven't set the proxy info in the INI file, then it will grab
                        // the proxy info from IE settings automatically
                        WebProxy.SetGlobalProxy();

                        //Updated proxy settings.
                        baseWebServiceSettingsChanged = false;
                    } catch (System.Net.WebException) {
                        // Connection and URI-format failures are rethrown with user-readable text;
                        // exceptions of any other type pass through unchanged.
                        throw new Exception("There was an error attempting to connect to the web service.\nPlease check your settings and try again");
                    } catch (UriFormatException) {
                        throw new Exception("The location of the web service is not formated correctly.\nPlease check your settings and try again");
                    }

                }
                return webService;
            }
        }
        /// <summary>
        /// The web client used to download update files.
        /// </summary>
        public DEWebClient WebClient {
            get {
                // The client is created once, on first use, from UpdateFileURL, which stays null
                // until Init has filled VersionInfo. A client that already exists is not rebuilt
                // if VersionInfo changes later.
                if (webClient == null && String.IsNullOrWhiteSpace(UpdateFileURL)) {
                    throw new Exception("Error: The web client needed to download updates from the web service does not exist. ");
                }
                if (webClient == null) {
                    webClient = new DEWebClient(UpdateFileURL, UpdateFileLogin, UpdateFilePassword);
                }
                return webClient;
            }
        }

        /// <summary>
        /// Initiate a connection to a web service for syncing client installations with the 
        /// most up to date version.
        /// </summary>
        /// <param name="baseWebServiceUri">The url of the web service to connect to in order to determine which version should be used</param>
        /// <param name="agencyName">Name of the agency who's database instance the user is trying to access</param>
        /// <param name="archiveName">Name of the archive that the user is trying to access</param>
        /// <param name="proxyUri">Optional web proxy URI</param>
        /// <param name="proxyPort">Optional web proxy port</param>
        /// <param name="proxyUser">Optional user to log into web proxy with</param>
        /// <param name="proxyPassword">Optional proxy login password</param>
        public Connection(string baseWebServiceUri, string agencyName, string archiveName, bool canSaveChanges, string proxyUri, string proxyPort, string proxyUser, string proxyPassword) {
            // Assigning through the setters marks the web service settings as changed, so the
            // first read of WebService builds a fresh proxy.
            BaseWebServiceURI = baseWebServiceUri;
            AgencyName = agencyName;
            ArchiveName = archiveName;
            CanSaveChanges = canSaveChanges;
            WebProxy = new DEProxy(proxyUri, proxyPort, proxyUser, proxyPassword);
        }

        /// <summary>
        /// Determines if the current version is already updated
        /// </summary>
        /// <param name="targetVersion">The data needed to determine if the update is complete</param>
        /// <returns>True if the version is already updated, false otherwise</returns>
        private bool wasUpdateCompleted(VersionInfo targetVersion) {
            List<UpdateFile> files = getUpdateFiles(targetVersion);
            // A null or empty list of outstanding files means the target version is complete.
            return files == null || files.Count == 0;
        }

        /// <summary>
        /// Downloads the given file from webdav, unzips the contents, and saves the contents to
        /// the version folder on the user's machine
        /// </summary>
        /// <param name="file">The file to download</param>
        /// <param name="targetVersion">The version to save to</param>
        private void downloadFile(UpdateFile file, VersionInfo targetVersion) {
            // The zip goes into a temporary file, and the finally block deletes that file whether
            // the download or the extraction fails.
            string tempFile = Path.GetTempFileName();
            try {
                // The server copy of each file is requested as its name with .zip appended.
                WebClient.DownloadFile(String.Format("{0}.zip", file.Filename), tempFile);

                // A file with a Culture such as de is extracted into the de subfolder of the
                // version folder; a file with a blank Culture is extracted into the version folder
                // itself.
                string extractionFolder = String.IsNullOrWhiteSpace(file.Culture) ? targetVersion.TargetVersionFolder
                                                                                  : Path.Combine(targetVersion.TargetVersionFolder, file.Culture);

                //ExtractToDirectory does not overwrite, so the outdated copy (made writable by RetrieveFile) goes first.
                string existingFile = Path.Combine(targetVersion.TargetVersionFolder, file.Filename);
                if (File.Exists(existingFile)) {
                    File.Delete(existingFile);
                }
                // ExtractToDirectory throws an IOException if an entry already exists at its
                // destination, which is why the existing copy is removed first.
                ZipFile.ExtractToDirectory(tempFile, extractionFolder);
            } finally {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Attempts to download and build an UpdateFile range from a config file on the server.
        /// </summary>
        /// <param name="targetVersion">Build the files list for this target version</param>
        /// <returns>A list of UpdateFiles</returns>
        private List<UpdateFile> buildUpdateFileList(VersionInfo targetVersion) {
            // The local config file in the version folder is the source of the file list.
            string localConfigFile = Path.Combine(targetVersion.TargetVersionFolder, CONFIG_FILE);

            //When updating clients, keep existence of config file as the last thing to be checked.
            //This is how we know whether or not the files actually downloaded correctly.
            if (!File.Exists(localConfigFile)) {
                // The server copy carries a .txt suffix. The file is read from localConfigFile
                // right after this call, so the download has to leave it there.
                this.WebClient.DownloadFile(targetVersion, String.Format("{0}.txt", CONFIG_FILE), CONFIG_FILE);
            }

            // Entries flagged IsStartupFile are dropped here; IsNewStartupExeAvailable checks the
            // startup executable's version on its own.
            return UpdateFile.CreateFromConfig(localConfigFile).Where(x => !x.IsStartupFile).ToList();
        }

        /// <summary>
        /// Tests the connection to the internet and that the URL followed by ?wsdl yelds a valid web service connection
        /// </summary>
        /// <returns>true if the connection is valid</returns>
        public bool TestConnection() {
            // Reading WebService may first rebuild the proxy, and any error it throws propagates
            // from here.
            return WebService.TestConnection(AgencyName, ArchiveName);
        }

        /// <summary>
        /// Initializes this connection's settings
        /// </summary>
        public void Init() {
            // The key/value list returned here drives both the VersionInfo fields and
            // CrystalReportsUrl.
            List<VersionSettings> versionSettings = WebService.GetDatabaseVersionSettings(AgencyName, ArchiveName);

            //setup the version information object by reading each property of the object and fetching the 
            //matching setting.
            VersionInformation2 vinfo = new VersionInformation2();
            try {
                // Each public field of VersionInformation2 is filled from the setting whose Key
                // equals the field's name, converted from its string by the field type's
                // TypeConverter; for example, the field versionNumber takes the Value keyed
                // versionNumber. A missing key or a value that cannot be converted ends in the
                // catch below, which replaces the error with one generic message.
                FieldInfo[] fields = typeof(VersionInformation2).GetFields();
                foreach (FieldInfo finfo in fields) {
                    string value = versionSettings.FirstOrDefault(val => val.Key == finfo.Name).Value; //this line will throw a null exception if items are missing in the list. Handle this outside of the initialization.

                    TypeConverter converter = TypeDescriptor.GetConverter(finfo.FieldType); //gets the appropriate converter class for translating based on type
                    finfo.SetValue(vinfo, converter.ConvertFrom(value)); //converts the string value into the parameter's type an sets it on the new object.
                }
            } catch (Exception) {
                throw new Exception("Error: Unable to retrieve version information from the web service.  SolraBex will close."); //wrap exception with something useful, since we dont really care what happened in the deeper calling stack.
            }

            //setup crystal reports url
            this.CrystalReportsUrl = versionSettings.FirstOrDefault(val => val.Key == "crystalReportsUrl").Value;

            //set the vesion information object for use in subsequent webservice calls
            VersionInfo = vinfo;

            //check to make sure that the version information was retrieved correctly.
            if (VersionInfo == null ||              //check if the version information is null or empty
                String.IsNullOrWhiteSpace(VersionInfo.versionNumber) ||
                String.IsNullOrWhiteSpace(VersionInfo.hostingBaseURL)) {

                // versionNumber and hostingBaseURL must both be non-blank because every derived
                // URL is built from them. VersionInfo has already been replaced when this throws.
                throw new Exception("Error: Unable to retrieve version information from the web service.  SolraBex will close."); //return a user readable message in place of whatever other cryptic error may have actually happened
            }
        }
        /// <summary>
        /// Does the app need to update to a new version
        /// </summary>
        /// <param name="targetVersion">The version to update to</param>
        /// <returns>True if an update is needed, false otherwise</returns>
        public bool isUpdateAvailable(VersionInfo targetVersion) {
            // Returns true while getUpdateFiles still finds at least one missing file. That call
            // may download the config file first, so this method can reach the network.
            return !wasUpdateCompleted(targetVersion);
        }

        /// <summary>
        /// Gets a list of Updates files that currently on the web service that should replace current version
        /// </summary>
        /// <param name="targetVersion">The version to replace</param>
        public List<UpdateFile> getUpdateFiles(VersionInfo targetVersion) {
            // Fails fast when the target version number is unknown, before any file or network
            // access.
            if (targetVersion.TargetVersionNumber == null) {
                throw new Exception("Error getting the update file list.  The target version number is unknown. ");
            }

            // The completion marker takes precedence over any file check.
            if (System.IO.File.Exists(System.IO.Path.Combine(targetVersion.TargetVersionFolder, UPDATE_COMPLETED_FILE))) {
                return new List<UpdateFile>(); // no files need updating.
            }

            List<UpdateFile> updatefiles = buildUpdateFileList(targetVersion);

            //check for existence, and remove the ones that already exist.
            for (int i = updatefiles.Count - 1; i >= 0; i--) {
                UpdateFile uf = updatefiles[i];
                if (uf.ExistsInFolder(targetVersion.TargetVersionFolder)) {
                    updatefiles.Remove(uf);
                }
            }

            return updatefiles;
        }

        /// <summary>
        /// Submit update stats to the web service in order to track metrics on SolraBex Updating.
        /// </summary>
        /// <param name="clientIdentification">Client personalization object that has all client info</param>
        /// <param name="versionPreloaded">Version that was pre-downloaded, if any</param>
        /// <param name="numberFilesPreloaded">The number of files that were pre-downloaded</param>
        /// <param name="totalSizePreloaded">Total size of the files that were pre-downloaded</param>
        /// <param name="totalTimePreloading">Aggregate time that it took to download and extract all files across all threads</param>
        /// <param name="errorCount">The number of errors that were encountered during pre-download</param>
        /// <param name="errorDescription">Aggregate description of what errors occurred</param>
        /// <returns></returns>
        public bool SubmitVersionDownloadMetrics(ClientIdentification clientIdentification,
            string versionPreloaded, int numberFilesPreloaded, long totalSizePreloaded, long totalTimePreloading, int errorCount, string errorDescription) {

            // Only the fields of clientIdentification are passed on, so it should be filled by
            // Populate beforehand; any field left unset is sent as null.
            return WebService.SubmitVersionPreloadMetrics(clientIdentification.AgencyName, clientIdentification.DomainName, clientIdentification.HostName, clientIdentification.MachineName,
                clientIdentification.UserName, clientIdentification.UserDomain, versionPreloaded, numberFilesPreloaded, totalSizePreloaded, totalTimePreloading, errorCount, errorDescription);

        }

        /// <summary>
        /// Checks if we have an updated version of the startup process that we should run instead of our current one
        /// </summary>
        /// <returns>whether or not another version is available.</returns>
        public bool IsNewStartupExeAvailable(Version currentVersion) {
            try {

                // Any failure here, including the WebClient getter throwing before Init, falls to
                // the catch, is logged, and the method then returns the flag's previous value.
                string tempFile = Path.GetTempFileName();

                //Download the config settings for the update files 
                this.WebClient.DownloadFile(String.Format("{0}.txt", CONFIG_FILE), tempFile);
                // The startup executable is matched by an exact, case-sensitive comparison of file
                // names.
                UpdateFile startupExe = UpdateFile.CreateFromConfig(tempFile).FirstOrDefault(x => x.Filename.Equals(STARTUP_EXE_NAME));

                //Try to Delete the temporary File, if we can't we'll try again in a little while.
                try {
                    File.Delete(tempFile);
                } catch (Exception) {
                }

                //Check if Assemblies are up to date.
                if (startupExe != null && startupExe.Version != null && currentVersion != null) {
                    isStartupUpdateable = startupExe.Version.CompareTo(currentVersion) > 0;
                }
            } catch (Exception ex) {
                //if there's a failure in any part of this process, it normally means that we couldnt download the files for any reason, so
                //we will just return that this version is not a later version.  This can happen if a user is up to date.
                new ErrorHandler().LogException("SolraBex was unable to check for updates.  Please contact SolraBex techinical support.", ex);

            }
            return isStartupUpdateable;
        }


        /// <summary>
        /// To download Files.
        /// </summary>
        /// <param name="file">The update file record to download </param>
        /// <param name="targetVersion">The Version of solraBex the user is to get the file for.</param>
        public void RetrieveFile(UpdateFile file, VersionInfo targetVersion) {
            if (WebClient == null) {
                throw new Exception("Error: could not download files from the web service because the web client is null.");
            }

            //attempt to make the existing file writable so we can overwrite it.
            bool wasWritable = file.makeWriteable(targetVersion.TargetVersionFolder);

            //actually download and save the file.
            downloadFile(file, targetVersion);

            //attempt to restore it to its previously writable/read only status.
            if (wasWritable) {
                // Protection is restored only when makeWriteable returned true. If downloadFile
                // throws, this step never runs.
                file.restoreWriteProtection(targetVersion.TargetVersionFolder);
            }
        }




        /// <summary>
        /// Saves the current agency, url, and proxy settings too the ini file for future use.
        /// </summary>
        public void saveToIni() {
            try {

                //Updates the DEConfig settings with this connection's values.
                DEConfig.WebServiceLocation = this.BaseWebServiceURI;
                // Only the service location, the agency and the four proxy values are copied;
                // ArchiveName and CanSaveChanges are not saved. A failure is logged through
                // ErrorHandler instead of being rethrown.
                DEConfig.AgencyName = this.AgencyName;

                DEConfig.ProxyPassword = this.WebProxy.Password;
                DEConfig.ProxyPort = this.WebProxy.Port;
                DEConfig.ProxyUri = this.WebProxy.Uri;
                DEConfig.ProxyUserName = this.WebProxy.User;

            } catch (Exception ex) {
                new ErrorHandler().LogException("There was an error writing the ini file.", ex, true);
            }
        }


        /// <summary>
        /// Retrieve the currently downloaded preload version, if any.
        /// </summary>
        /// <returns>the current preload version, if any</returns>
        public string GetPreDownloadVersion() {
            // The preload version is looked up for this connection's agency only.
            return this.WebService.GetPreDownloadVersion(this.AgencyName);
        }
    }


}
