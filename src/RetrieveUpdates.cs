/*
 * Fills a target version folder with the files of an update, running as a background operation.
 * DoWork goes through the file list, and GetUpdate copies each file from the previous version
 * folder when it is there and downloads it through the connection otherwise. Each file is logged
 * to update.log and reported through Progress events. A run with no cancel writes a marker file
 * into the target folder, and a run that does not throw appends one metrics line to a summary log
 * when the list is not empty. Any file failure is rethrown, which ends DoWork before the marker or
 * the summary is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace SolraBex.Startup
{
    /// <summary>
    /// This class is responsible for determining which files need to be downloaded from the server,
    /// for downloading those files and for putting them in the correct local directroy.
    /// </summary>
    public sealed class RetrieveUpdates : AsyncUtils.AsyncOperation
    {
        /// <summary>
        /// Subscribers receive a status text such as "Copying name" or "Downloading name", together
        /// with the file being handled.
        /// </summary>
        public delegate void UpdateEvent(string name, UpdateFile file);
        public event UpdateEvent Progress;

        private readonly List<UpdateFile> updateFiles;
        private readonly Connection dbConnection;
        private readonly VersionInfo targetVersion;

        /// <summary>
        /// Set at the start and end of DoWork; their difference is the total time in the summary
        /// line.
        /// </summary>
        private DateTime updateStarted;
        private DateTime updateEnded;


        public RetrieveUpdates(ISynchronizeInvoke isi, Connection conn, List<UpdateFile> fileList, VersionInfo targetVersion) : base(isi)
        {
            this.updateFiles = fileList;
            this.targetVersion = targetVersion;
            this.dbConnection = conn;
        }

        protected override void DoWork()
        {
            bool updateCancelled = false;

            this.updateStarted = DateTime.Now;

            // The loop keeps going after a cancel request, but GetUpdate returns at once for the
            // remaining files. Those files therefore get no timestamps and drop out of the summary
            // counts.
            foreach (UpdateFile curFile in this.updateFiles)
            {
                this.GetUpdate(curFile);
                if (base.CancelRequested)
                {
                    base.AcknowledgeCancel();
                    // A cancel stops the marker file below from being written.
                    updateCancelled = true;
                }
            }

            if (!updateCancelled)
            {    // if the update wasn't successful, don't move the directories
                // Reached only when no file threw and no cancel was seen. File.Create returns an
                // open stream, which is closed at once so the empty marker file is not left open.
                File.Create(Path.Combine(targetVersion.TargetVersionFolder, Connection.UPDATE_COMPLETED_FILE)).Close();
            }

            this.updateEnded = System.DateTime.Now;
            this.CreateUpdateSummaryFile();
        }
        private void GetUpdate(UpdateFile file)
        {
            if (!base.CancelRequested)
            {
                StreamWriter sw = null;
                try
                {
                    // The log is reopened in append mode for each file and closed in finally, so
                    // entries from earlier files survive a later failure.
                    sw = new StreamWriter(String.Format("{0}{1}update.log", targetVersion.TargetVersionFolder, Path.DirectorySeparatorChar), true);
                    bool updatedSuccessfullyFromFileCopy = false;
                    if (file.ExistsInFolder(targetVersion.PreviousVersionFolder))
                    {
                        sw.WriteLine(String.Format("Copying {0}", file.Filename));
                        this.OnProgress(String.Format("Copying {0}", file.Filename), file);
                        file.UpdateTimeBegin = DateTime.Now;
                        // If CopyToFolder returns false, the file falls through to the download
                        // below. The download overwrites the timestamps and UpdateType, so the
                        // summary counts that file as downloaded, timed by the download alone.
                        updatedSuccessfullyFromFileCopy = file.CopyToFolder(targetVersion.PreviousVersionFolder, targetVersion.TargetVersionFolder);
                        file.UpdateTimeEnd = DateTime.Now;
                        file.UpdateType = UpdateType.CopyExistingFile;
                    }
                    if (updatedSuccessfullyFromFileCopy == false)
                    {
                        sw.WriteLine(String.Format("Downloading {0}", file.Filename));
                        this.OnProgress(String.Format("Downloading {0}", file.Filename), file);
                        file.UpdateTimeBegin = DateTime.Now;
                        dbConnection.RetrieveFile(file, targetVersion);
                        file.UpdateTimeEnd = DateTime.Now;
                        file.UpdateType = UpdateType.DownloadNewFile;

                        // After the download, the file must pass ExistsInFolder in the target
                        // folder. Otherwise it is treated as corrupt and thrown like any other
                        // failure.
                        if (!file.ExistsInFolder(targetVersion.TargetVersionFolder))
                            throw new Exception("The file downloaded was corrupt; invalid checksum.");
                    }
                }
                catch (Exception ex)
                {
                    // Logged without a dialog, then rethrown so the whole update stops at this
                    // file.
                    new ErrorHandler().LogException(String.Format("Error Updating file {0}.", file.Filename), ex, false);
                    throw;
                }
                finally
                {
                    if (sw != null)
                        sw.Close();
                }
            }
        }

        /// <summary>
        /// Called any time something in the update process occurs that we would like to 
        /// notify the subscribers to the "Progress" event.
        /// </summary>
        /// <param name="name">The name of the progress event</param>
        /// <param name="file">The file being updated</param>
        private void OnProgress(String name, UpdateFile file)
        {
            // Progress notifications are serialized on this instance's monitor.
            lock (this)
            {
                FireAsync(Progress, name, file);
            }
        }

        /// <summary>
        /// This method calculates the total size of the updates that will be applied.
        /// </summary>
        public long getTotalUpdateSize()
        {
            // Sums FileSize over the whole list, whether each file will be copied or downloaded;
            // an empty list gives 0.
            long retVal = 0;
            foreach (UpdateFile file in updateFiles)
            {
                retVal = retVal + file.FileSize;
            }
            return retVal;
        }

        private void CreateUpdateSummaryFile()
        {
            if (this.updateFiles.Count == 0) return;    // no point in creating a summary file if there's no files
            
            String updateSummaryPath = Path.Combine(targetVersion.WorkingFolder, "ClientMetrics_UpdateSummary.log");

            long copiedBytes = 0;
            long downloadedBytes = 0;
            Int32 numCopiedFiles = 0;
            Int32 numDownloadedFiles = 0;
            TimeSpan copiedTime = new TimeSpan(0);
            TimeSpan downloadedTime = new TimeSpan(0);

            foreach (UpdateFile file in this.updateFiles)
            {
                // Files that were skipped after a cancel, or never reached, have no timestamps and
                // are left out of every count.
                if (!file.UpdateTimeBegin.HasValue) continue;
                if (!file.UpdateTimeEnd.HasValue) continue;
                TimeSpan aTimeSpan = file.UpdateTimeEnd.Value - file.UpdateTimeBegin.Value;
                if (file.UpdateType.HasValue)
                {
                    switch (file.UpdateType.Value)
                    {
                        case UpdateType.CopyExistingFile:
                            copiedBytes = copiedBytes + file.FileSize;
                            copiedTime = copiedTime + aTimeSpan;
                            numCopiedFiles++;
                            break;
                        case UpdateType.DownloadNewFile:
                            downloadedBytes = downloadedBytes + file.FileSize;
                            downloadedTime = downloadedTime + aTimeSpan;
                            numDownloadedFiles++;
                            break;
                        default:
                            break;
                    }
                }
            }
            // Example: copies of 100 and 300 bytes taking 20 ms and 30 ms give "2|400|50" in
            // fields 1 to 3. A single download of 500 bytes taking 70 ms gives "1|500|70" in
            // fields 4 to 6.
            TimeSpan totalTime = this.updateEnded - this.updateStarted;

            // Writes one pipe-separated line with these fields in order: the target version
            // number; the copy count, bytes and milliseconds; the download count, bytes and
            // milliseconds; the start and end times as yyyyMMddHHmmss; the total milliseconds; and
            // 1 if a cancel was requested, otherwise 0.
            String updateLogEntry = String.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7:yyyyMMddHHmmss}|{8:yyyyMMddHHmmss}|{9}|{10}",
                                                    targetVersion.TargetVersionNumber,
                                                    numCopiedFiles, // 1
                                                    copiedBytes,    // 2
                                                    Convert.ToInt64(copiedTime.TotalMilliseconds), //3
                                                    numDownloadedFiles, //4
                                                    downloadedBytes,    //5
                                                    Convert.ToInt64(downloadedTime.TotalMilliseconds),  //6
                                                    this.updateStarted, //7
                                                    this.updateEnded,   //8
                                                    Convert.ToInt64(totalTime.TotalMilliseconds),   //9
                                                    this.CancelRequested ? "1" : "0");   //10

            // AppendText creates the summary file if it is missing, so each run that reaches here
            // adds one line to the same log.
            using (StreamWriter outFile = File.AppendText(updateSummaryPath))
            {
                outFile.WriteLine(updateLogEntry);
                outFile.Flush();
                outFile.Close();
            }
        }
    }
}
