namespace SolraBex.Startup
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// Describes individual update files to be downloaded to the local machine
    /// </summary>
    public class UpdateFile
    {
        /// <summary>
        /// legacy name of the file - don't use, use the Filename property and appropriately modify the Name container
        /// </summary>
        private string filename;
        
        /// <summary>
        /// Name of the update file
        /// </summary>
        public string Filename
        {
            set
            {
                this.filename = value;
            }

            get
            {
                // With a culture set, the file lives in a subfolder named for that culture, for
                // example the culture "de" and file "a.dll" give "de\a.dll".
                if (!string.IsNullOrWhiteSpace(this.Culture))
                {
                    return Path.Combine(this.Culture, this.filename);
                }

                return this.filename;
            }
        }

        /// <summary>
        /// Version of the file
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Size of the file
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// MD5 of the file
        /// </summary>
        public string MD5SUM { get; set; }

        /// <summary>
        /// Culture?
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Used to determine logic in the client upgrader
        /// </summary>
        public UpdateType? UpdateType { get; set; }

        /// <summary>
        /// Used to determine logic in the client upgrader
        /// </summary>
        public DateTime? UpdateTimeBegin { get; set; }

        /// <summary>
        /// Used to determine logic in the client upgrader
        /// </summary>
        public DateTime? UpdateTimeEnd { get; set; }

        /// <summary>
        /// Indicates whether this is the startup (RenmeDor.exe) file
        /// </summary>
        public bool IsStartupFile { get; set; }

        /// <summary>
        /// Retrieves a list of update files described in the application's configuration file
        /// </summary>
        /// <param name="configFileName">Configuration file to read</param>
        /// <returns>a list of all files in the configuration file</returns>
        public static List<UpdateFile> CreateFromConfig(string configFileName)
        {
            // A missing or empty path returns null rather than an empty list, so callers must
            // check for null.
            if (string.IsNullOrEmpty(configFileName) || !File.Exists(configFileName))
            {
                return null;
            }
            
            var fileList = new List<UpdateFile>();
            
            using var xmlReader = new XmlTextReader(configFileName);
            // Turns off resolution of external entities while reading the manifest.
            xmlReader.XmlResolver = null;
            // Each file entry is built from a dependentAssembly element and its child elements; a
            // new object is created at every such start tag.
            UpdateFile updateFile = new UpdateFile();

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == "dependentAssembly")
                        {
                            // Name, extension, size and checksum are required attributes; a
                            // missing size makes long.Parse throw.
                            updateFile = new UpdateFile();
                        }
                        else if (xmlReader.Name == "assemblyIdentity")
                        {
                            xmlReader.MoveToAttribute("name");
                            updateFile.Filename = xmlReader.Value;

                            xmlReader.MoveToAttribute("extension");
                            // The file name is assembled from the name and extension attributes,
                            // for example "Core" and "dll" give "Core.dll".
                            updateFile.Filename = updateFile.Filename + "." + xmlReader.Value;

                            xmlReader.MoveToAttribute("size");
                            updateFile.FileSize = long.Parse(xmlReader.Value);

                            xmlReader.MoveToAttribute("md5sum");
                            updateFile.MD5SUM = xmlReader.Value;

                            // Culture is optional, and it only changes the path returned by
                            // Filename.
                            if (xmlReader.MoveToAttribute("culture"))
                            {
                                updateFile.Culture = xmlReader.Value;
                            }
                        }
                        else if (xmlReader.Name == "bindingRedirect")
                        {
                            xmlReader.MoveToAttribute("newVersion");
                            if (xmlReader.Value != null && xmlReader.Value.Trim().Length > 0)
                            {
                                string[] parts = xmlReader.Value.Split(new char[] { '.' }, 4);
                                if (parts.Length == 4)
                                    updateFile.Version = new Version(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
                            }
                        }
                        break;

                    case XmlNodeType.EndElement:
                        //Check to see if you're at the end of the dependentAssembly element (file item)
                        if (xmlReader.Name == "dependentAssembly")
                        {
                            // Compares the bare file name, so the startup file is recognised only
                            // when it has no culture subfolder.
                            if (string.Equals(updateFile.filename, Connection.STARTUP_EXE_NAME))
                            {
                                updateFile.IsStartupFile = true;
                            }

                            // An entry is added only when its closing dependentAssembly tag is
                            // reached.
                            fileList.Add(updateFile);
                        }
                        break;
                }
            }
            
            return fileList;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateFile()
        {
            // Starts with empty strings, not null, so the checksum comparison and the culture
            // check work for entries with missing attributes.
            Filename = string.Empty;
            Version = null;
            FileSize = 0;
            MD5SUM = string.Empty;
            Culture = string.Empty;
        }

        /// <summary>
        /// Does the file described by this object exist in the target folder with the same MD5SUM as described?
        /// </summary>
        /// <param name="targetFolder">Folder to read</param>
        /// <returns>true - exists with correct md5sum, false - file doesn't exist or has different md5sum</returns>
        public bool ExistsInFolder(string targetFolder)
        {
            var rc = false;
            var targetFile = this.resolveInFolder(targetFolder);
            if (File.Exists(targetFile))
            {
                // The expected checksum must be lowercase hex with no separators to match the
                // computed value.
                if (MD5SUM.Equals(this.calculateMD5(targetFile)))
                {
                    rc = true;
                }
            }

            return rc;
        }

        /// <summary>
        /// Copy the file described by the update file into the target folder
        /// </summary>
        /// <param name="sourceFolder">source folder</param>
        /// <param name="targetFolder">target folder</param>
        /// <returns>true - copied, false - an error occurred</returns>
        public bool CopyToFolder(string sourceFolder, string targetFolder)
        {
            var rc = false;
            try
            {
                // Both paths are resolved and checked first, so a name that points outside either
                // folder throws and is logged instead of being copied.
                var targetFile = this.resolveInFolder(targetFolder);
                var sourceFile = this.resolveInFolder(sourceFolder);

                // Ensure target folder exists first (avoids DirectoryNotFound exception)
                var targetFolderName = Path.GetDirectoryName(targetFile);
                // Creates the target folder, including any culture subfolder, before copying.
                if (!Directory.Exists(targetFolderName))
                {
                    Directory.CreateDirectory(targetFolderName);
                }

                // Copy the file
                File.Copy(sourceFile, targetFile);
                // File.Copy does not overwrite, so an existing target file makes the copy fail and
                // return false.
                rc = true;
            }
            catch (Exception err)
            {
                new ErrorHandler().LogException("Error copying file: " + this.Filename, err);
            }

            return rc;
        }

        /// <summary>
        /// Move the file from the source folder to the target folder
        /// </summary>
        /// <param name="sourceFolder">source folder</param>
        /// <param name="targetFolder">target folder</param>
        /// <returns>true - moved file, false - error occurred</returns>
        public bool MoveToFolder(string sourceFolder, string targetFolder)
        {
            var rc = false;
            try
            {
                var targetFile = this.resolveInFolder(targetFolder);
                var sourceFile = this.resolveInFolder(sourceFolder);

                // Ensure target folder exists first (avoids DirectoryNotFound exception)
                var targetFolderName = Path.GetDirectoryName(targetFile);
                if (!Directory.Exists(targetFolderName))
                {
                    Directory.CreateDirectory(targetFolderName);
                }

                // File.Move also fails when the target already exists; that failure is logged and
                // returns false.
                File.Move(sourceFile, targetFile);
                rc = true;
            }
            catch (Exception err)
            {
                new ErrorHandler().LogException("Error moving file: " + this.Filename, err);
            }

            return rc;
        }
                
        /// <summary>
        /// Makes the file in the specified folder writeable (if it exists and is write protected).
        /// </summary>
        /// <param name="targetFolderName">Folder containing the file to make writeable</param>
        /// <returns>true - file was locked and successfully made writable, false - otherwise</returns>
        public bool makeWriteable(string targetFolderName)
        {


            string filePath = this.resolveInFolder(targetFolderName);

            bool madeWriteable = false;
            if (File.Exists(filePath))
            {
                FileAttributes attributes = File.GetAttributes(filePath);

                // Returns true only when a read-only flag was actually cleared, so the caller
                // knows whether to call restoreWriteProtection afterwards.
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    madeWriteable = true;
                    // Setting Normal clears every other attribute as well, not just read-only.
                    File.SetAttributes(filePath, FileAttributes.Normal); //make sure it's not locked from being over-written
                }
            }

            return madeWriteable;
        }

        /// <summary>
        /// Locks the file in the specified folder, if it exists
        /// </summary>
        /// <param name="targetFolderName">Folder containing the file to write protect</param>
        public void restoreWriteProtection(string targetFolderName)
        {
            string targetFile = this.resolveInFolder(targetFolderName);

            if (File.Exists(targetFile))
            {
                // Replaces all attributes with ReadOnly alone.
                File.SetAttributes(targetFile, FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// Returns the full path of this file inside the given folder, rejecting names that lead outside of it
        /// </summary>
        /// <param name="folder">Folder that must contain the file</param>
        /// <returns>full path of the file within the folder</returns>
        private string resolveInFolder(string folder)
        {
            // An empty or null folder resolves against the current directory.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops a sibling folder with the same prefix from passing, for
            // example "C:\App2\x" against the base "C:\App".
            var prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            // GetFullPath removes ".." segments, so a name like "..\x.dll" is caught by the prefix
            // check below.
            var fullPath = Path.GetFullPath(Path.Combine(baseFull, this.Filename));
            // The comparison ignores case because Windows paths are not case sensitive.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("File name '" + this.Filename + "' does not lie within folder " + baseFull);
            }

            return fullPath;
        }
        
        /// <summary>
        /// Returns an md5 hash string of the file indicated in the filePath argument
        /// </summary>
        /// <param name="filePath">File to calc md5 for.</param>
        /// <returns>md5 hash of the file in filePath</returns>
        private string calculateMD5(string filePath)
        {
            string sRetMD5 = null;
            if (File.Exists(filePath))
            {
                using (var fileStream = File.OpenRead(filePath))
                {
                    var md5 = MD5.Create();
                    var hash = md5.ComputeHash(fileStream);
                    // Produces lowercase hex with no dashes, 32 characters for an MD5 hash, to
                    // match the manifest format.
                    sRetMD5 = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
                }
            }

            return sRetMD5;
        }
    }
}
