using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace SolraBex.Startup
{
    public class VersionUtility
    {
        public VersionUtility() { }

        public static Version getVersionFromFolderName(string folderName)
        {
            Version version = new Version(0, 0, 0, 0);
            try
            {
                string versionString = Path.GetFileName(folderName).ToUpper();
                string[] splitString = versionString.Substring("VERSION_".Length).Split(new char[] { '.' }, 4);
                //form of the folder name is Version_X.X.X.X 
                if (splitString.Length < 4)
                {
                    throw new Exception("Error getting version information.\nThe name of the folder \"" + folderName + "\" is incorrectly formed.  SolraBex expects the folder name to be of the form Version_X.X.X.X ");
                }
                int major = Int32.Parse(splitString[0]);
                int minor = Int32.Parse(splitString[1]);
                int buildNum = Int32.Parse(splitString[2]);
                int revision = Int32.Parse(splitString[3]);
                version = new Version(major, minor, buildNum, revision);
            }
            catch (Exception ex)
            {
                new ErrorHandler().LogException("Error getting the version number from folder: " + folderName, ex);
            }
            return version;
        }

        public static Version getVersionFromConfigFile(String path, String fileName)
        {
            int major = 0;
            int minor = 0;
            int build = 0;
            int priv = 0;
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(Path.Combine(path, fileName));
            // Matches add elements anywhere in the document, and each one is expected to carry
            // both key and value attributes; when a key repeats, the later value wins.
            XmlNodeList xNodeLst = xDoc.GetElementsByTagName("add");
            foreach (XmlNode xNode in xNodeLst)
            {
                String key = xNode.Attributes["key"].Value;
                String val = xNode.Attributes["value"].Value;
                if (key.Equals("VersionMajor"))
                {
                    major = Int32.Parse(val);
                }
                else if (key.Equals("VersionMinor"))
                {
                    minor = Int32.Parse(val);
                }
                else if (key.Equals("VersionBuild"))
                {
                    build = Int32.Parse(val);
                }
                else if (key.Equals("VersionPrivate"))
                {
                    priv = Int32.Parse(val);
                }
            }
            // Keys that never appeared keep their starting value of 0, so a file with only
            // VersionMajor 3 yields 3.0.0.0.
            return new Version(major, minor, build, priv);
        }

        public static Version getVersionFromFVI(String path, String filename)
        {

            Version version = null;
            System.Diagnostics.FileVersionInfo fvi = null;
            string fullFilePath = Path.Combine(path, filename);
            if (File.Exists(fullFilePath))
            {
                fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullFilePath);
                if (fvi != null)
                {
                    version = new Version(fvi.FileMajorPart, fvi.FileMinorPart,
                        fvi.FileBuildPart, fvi.FilePrivatePart);
                }
                else
                {
                    throw new Exception("Error retrieving the file version from: " + fullFilePath);
                }
            }
            else
            {
                // Only the bare file name goes into the exception, not the combined path.
                throw new FileNotFoundException("Unable to get version informaton, file not found", filename);
            }

            return version;
        }
    }
}
