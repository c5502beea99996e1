/*
 * Downloads update files over HTTP from one base URL. The constructor makes the URL end in a slash
 * and checks that it can be reached by requesting the configuration text file with the given
 * credentials. It throws if that check fails, and only after the check passes does it create the
 * WebClient. Every DownloadFile overload resolves its source name against that base address. On
 * failure each one logs through ErrorHandler and then throws a generic exception that names the
 * target file.
 */
using System;
using System.IO;
using System.Net;

namespace SolraBex.Startup
{
    /// <summary>
    /// This class wraps a System.Net.WebClient to download the program update files.
    /// </summary>
    public class DEWebClient
    {
        WebClient webClient;

        private DEWebClient() { }
        public DEWebClient(string url, string login, string password)
        {
            if (url.Trim().LastIndexOf("/") != url.Trim().Length - 1)
            {
                url = url + "/";    // paths should always end with a forward slash.  .Net doesn't format paths correctly if the slash isn't there.
            }
            if (!ValidateHTTPAddress(url, login, password))
            {
                throw new Exception(String.Format("{0} is unable to retrieve \"{1}.txt\" from \"" + url + "\" to download the latest update.\n", Connection.STARTUP_EXE_NAME, Connection.CONFIG_FILE));
            }

            if (webClient == null)
            {
                webClient = new WebClient();
                webClient.BaseAddress = url;
                webClient.Credentials = new NetworkCredential(login, password);
            }
        }
        /// <summary>
        /// Returns true only on a 200 OK response. GetResponse raises WebException for error
        /// statuses and unreachable hosts, and that becomes false. The response is closed in
        /// finally so the connection is released either way.
        /// </summary>
        private bool ValidateHTTPAddress(string url, string login, string password)
        {
            bool retVal = false;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(System.IO.Path.Combine(url, Connection.CONFIG_FILE + ".txt"));
            request.Credentials = new NetworkCredential(login, password);
            HttpWebResponse resp = null;
            try
            {
                resp = (HttpWebResponse)request.GetResponse();
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    retVal = true;
                }
            }
            catch (WebException)
            {
                retVal = false;
            }
            finally
            {
                if (resp != null)
                    resp.Close();
            }
            return retVal;
        }

        public void DownloadFile(VersionInfo targetVersion, string targetFileName)
        {
            this.DownloadFile(targetVersion, targetFileName, targetFileName);
        }

        /// <summary>
        /// Saves into the version's target folder, creating the folder first. The caller sees only
        /// "Error Downloading" plus the file name, while the full source and destination paths and
        /// the original exception go to the error log, with a dialog.
        /// </summary>
        public void DownloadFile(VersionInfo targetVersion, string sourceFileName, string targetFileName)
        {
            try
            {
                if (webClient != null)
                {
                    if (!Directory.Exists(targetVersion.TargetVersionFolder))
                        Directory.CreateDirectory(targetVersion.TargetVersionFolder);
                    webClient.DownloadFile(sourceFileName, Path.Combine(targetVersion.TargetVersionFolder, targetFileName));
                }
            }
            catch (Exception ex)
            {
                new ErrorHandler().LogException("Error downloading " + Path.Combine(webClient.BaseAddress, sourceFileName) + " into " + Path.Combine(targetVersion.TargetVersionFolder, targetFileName), ex);
                throw new Exception("Error Downloading " + targetFileName);
            }
        }

        /// <summary>
        /// Unlike the overload above, this one uses the target path exactly as given and does not
        /// create any folder.
        /// </summary>
        public void DownloadFile(string sourceFileName, string targetFileName)
        {
            try
            {
                webClient.DownloadFile(sourceFileName, targetFileName);
            }
            catch (Exception ex)
            {
                new ErrorHandler().LogException("Error downloading " + Path.Combine(webClient.BaseAddress, sourceFileName) + " into " + targetFileName, ex);
                throw new Exception("Error Downloading " + targetFileName);
            }
        }
    }
}
