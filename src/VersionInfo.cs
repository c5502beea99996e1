namespace SolraBex.Startup
{
    using System;
    using System.IO;

    /// <summary>
    /// Contains logic for determining if there are updates by comparing verions
    /// </summary>
    public class VersionInfo
    {
        private Version targetVersionNumber;
        private string workingFolder;
        private string targetVersionFolder;
        private string previousVersionFolder;

        public Version TargetVersionNumber
        {
            get
            {
                return targetVersionNumber;
            }

            set
            {
                this.targetVersionNumber = value;
                // Changing the target version clears the cached target and previous folders so
                // that they are recomputed for the new target.
                this.targetVersionFolder = null;
                this.previousVersionFolder = null;
            }
        }

        public string WorkingFolder
        {
            get
            {
                return workingFolder;
            }

            set
            {
                this.workingFolder = value;
            }
        }

        public string TargetVersionFolder
        {
            get
            {
                // If targetVersionFolder does not exist, attempt to build it
                if (targetVersionFolder == null)
                {
                    // The folder name needs both the version and the working folder; the path is
                    // cached until the target version changes.
                    if (this.TargetVersionNumber == null || this.WorkingFolder == null)
                    {
                        throw new Exception("Error, unable to resolve the target version folder because either the target version number or the working folder is not initialized");
                    }

                    this.targetVersionFolder = Path.Combine(this.WorkingFolder, "Version_" + this.TargetVersionNumber.ToString());
                }

                return this.targetVersionFolder;
            }
        }

        public string PreviousVersionFolder
        {
            // Returns previous version folder stored here
            get
            {
                // Computed lazily and cached until the target version changes.
                if (this.previousVersionFolder == null) 
                {
                    this.previousVersionFolder = this.getPrevFolderName();
                }
                
                return this.previousVersionFolder;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        private VersionInfo()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workingFolder">The root working folder of where SolraBex is installed</param>
        public VersionInfo(string workingFolder)
        {
            WorkingFolder = workingFolder;
        }

        /// <summary>
        /// Determines the "previous" version folder, which can then be used for "moving" down-level files into.
        /// </summary>
        /// <remarks>
        /// consider the case with the following version folders in the folders working directory
        /// Version_1.0.0.0
        /// Version_1.0.0.1
        /// Version_1.0.0.4
        /// Version_1.0.1.0
        /// Version_1.0.1.2
        ///    and the target version folder is:
        /// Version_1.0.1.0
        ///   For this, the previous version would be 1.0.0.4
        ///          
        /// assume there are possibly other folders in here named similar but that don't match the above format, other folders peripheral to SolraBex
        /// </remarks>
        /// <returns>the previous version folder, if there isn't one, returns an empty string</returns>
        private string getPrevFolderName()
        {
            // Stays empty when no folder is below the target, so callers get an empty string, not
            // null.
            var sPrevVersion = "";

            // define an upper limit
            var upperBoundVersion = targetVersionNumber;
            
            var prevVersion = new Version(0, 0, 0, 0);
            var currVersion = new Version(0, 0, 0, 0);
            
            // go through each folder, extract version number from folder name and compare it to upper limit and lower limit
            // when lower limit is discovered, store that folder name as being the previous folder
            foreach (string dir in Directory.GetDirectories(this.workingFolder, "Version_*"))
            {

                // Each matched folder name is turned into a version so that it can be compared
                // numerically, not as text.
                currVersion = VersionUtility.getVersionFromFolderName(dir); // just a current version holder

                // Only folders strictly below the target count; the target folder itself and newer
                // ones are skipped.
                if (currVersion.CompareTo(upperBoundVersion) < 0)
                {
                    if (currVersion.CompareTo(prevVersion) >= 0)
                    {
                        prevVersion = currVersion;
                        sPrevVersion = dir;
                    }
                }
            }

            return sPrevVersion;
        }

        /// <summary>
        /// Goes through the list of version folders in the working directory, retrieves and compares versions
        /// over all version folders and sets the TargetVersionNumber to the highest value found
        /// </summary>
        public void setNewestVersionAsTargetVerson()
        {
            var currVersion = new Version(0, 0, 0, 0);
            var maxVersion = new Version(0, 0, 0, 0);

            foreach (string dir in Directory.GetDirectories(this.workingFolder, "Version_*"))
            {
                currVersion = VersionUtility.getVersionFromFolderName(dir);
                if (currVersion.CompareTo(maxVersion) >= 0)
                {
                    maxVersion = currVersion;
                }
            }

            // Setting the version also clears the cached target and previous folders.
            this.TargetVersionNumber = maxVersion;
        }
    }
}
