using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace SolraBex.Startup
{
    /// <summary>
    /// Manages the ini files for various different systems.  References to
    /// the correct XML Script must be set.
    /// Data are stored in XML format, using CData Nodes to allow any type of data.
    /// </summary>
    public class IniFileMgr
    {
        /// <summary>
        /// Empty until OpenIniFile succeeds; SaveIniFile writes to this path.
        /// </summary>
        private string m_IniFileName = "";
        private bool m_bFileLoaded = false;
        public XmlDocument m_XmlIniFile;
        private bool persistIniSettings = true;

        #region Properties

        /// <summary>
        /// Ini file name including path
        /// </summary>
        public string IniFileName
        {
            get { return this.m_IniFileName; }
        }

        /// <summary>
        /// True indicates the XML ini file has been loaded correctly.
        /// </summary>
        public bool FileLoaded
        {
            get { return this.m_bFileLoaded; }
        }

        /// <summary>
        /// If false, then those file names will not be manipulated / stored within this class
        /// (and hence normal preference save / restore will be disabled).
        /// </summary>
        public bool PersistIniSettings
        {
            get { return persistIniSettings; }
            set { persistIniSettings = value; }
        }
        #endregion


        public IniFileMgr()
        {
            this.m_XmlIniFile = new XmlDocument();
        }
        /// <summary>
        /// Save the Ini file.
        /// </summary>
        /// <returns>True if successful, false if not.</returns>
        public bool SaveIniFile()
        {
            // When persistence is off, nothing is written and the method still reports success.
            if (persistIniSettings)
            {
                // This stops an empty document from overwriting a file that was never loaded.
                if (!this.m_bFileLoaded)
                    return false;
                try
                {
                    m_XmlIniFile.Save(this.m_IniFileName);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Open the Ini File.
        /// </summary>
        /// <param name="FileName">Name of the Ini File.</param>
        /// <param name="XmlScriptName">
        /// Name of the root element.  Previously this was used to verify that the file contained the
        /// correct settings.  Root tag name for the XML file.
        /// </param>
        /// <returns>True if file opened correctly, false if not.</returns>
        public bool OpenIniFile(string FileName, string XmlScriptName)
        {
            // Reset first, so a failed open leaves the manager unable to save.
            m_bFileLoaded = false;
            if (FileName == null || FileName == "")
                return false;
            // A missing file is created with only the root element before it is loaded.
            if (!File.Exists(FileName))
                if (!CreateIniFile(FileName, XmlScriptName))
                    return false;
            try
            {
                this.m_IniFileName = FileName;
                m_XmlIniFile.Load(FileName);
            }
            catch (Exception)
            {
                // A file that cannot be parsed is replaced by an empty one, so all of its settings
                // are lost; the user is told this will happen.
                MessageBox.Show("Had problem loading INI file:" + FileName + ".\nCreating a new one.", "Ini FileMgr", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // The recursive call loads the newly written file; if that load fails too, the
                // recursion repeats for as long as creating the file keeps succeeding.
                if (CreateIniFile(FileName, XmlScriptName))
                    return OpenIniFile(FileName, XmlScriptName);
                return false;
            }
            this.m_bFileLoaded = true;
            return true;
        }
        /// <summary>
        /// Create an Ini File with default settings.
        /// </summary>
        /// <param name="FileName">File name with path.</param>
        /// <param name="XmlScriptName">
        /// The root tag name for the XML file.  
        /// Was previously used to verify the script.
        /// </param>
        /// <returns>True if successful, false if not.</returns>
        public bool CreateIniFile(string FileName, string XmlScriptName)
        {
            try
            {
                // Clears the whole in-memory document, including any earlier settings.
                m_XmlIniFile.RemoveAll();
                // An invalid element name throws and is reported in the catch below.
                XmlNode RootNode = m_XmlIniFile.CreateElement(XmlScriptName);
                m_XmlIniFile.AppendChild(RootNode);
                m_XmlIniFile.Save(FileName);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Had problem creating INI file:" + FileName + ".\nYour setting will not be saved until the is fixed.\n" +
                    "Exception:" + exc.Message, "Ini FileMgr", MessageBoxButtons.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set the value of a specific ini file setting.
        /// </summary>
        /// <param name="XPath">
        /// Search path to setting.  Uses the .Net XPath implementation.  Creates
        /// the element if it doesn't exist.  
        /// </param>
        /// <param name="Value">Value to store.</param>
        /// <returns>True if successful, false if not.</returns>
        public bool SetIniValue(string XPath, string Value)
        {
            // Passing true builds any missing path elements, so this fails only when the XPath is
            // empty, no file is loaded, or the final node has no CDATA first child.
            XmlNode ParentNode = ExtractXmlNode(XPath, true);
            if (ParentNode == null)
                return false;
            return SetValue(ParentNode, Value);
        }

        /// <summary>
        /// Retrieve a specific ini file setting.
        /// </summary>
        /// <param name="XPath">Search path to setting.</param>
        /// <param name="DefaultValue">Value to return if setting doesn't exist.</param>
        /// <returns>Value of setting as a string.</returns>
        public string GetIniValue(string XPath, string DefaultValue)
        {
            XmlNode ParentNode = ExtractXmlNode(XPath, false);
            if (ParentNode == null)
                return DefaultValue;
            // A null value means the node exists but does not wrap CDATA; the default is returned
            // in that case too.
            string S = GetValue(ParentNode);
            if (S == null)
                return DefaultValue;
            return S;
        }

        /// <summary>
        /// Delete a specific ini file setting.
        /// </summary>
        /// <param name="XPath">Search path to setting.</param>
        /// <returns>True if successful, false if not.</returns>
        public bool DeleteIniValue(string XPath)
        {
            XmlNode ParentNode = ExtractXmlNode(XPath, false);
            // A missing setting counts as deleted, so this reports success.
            if (ParentNode == null)
                return true;
            ParentNode.ParentNode.RemoveChild(ParentNode);
            return true;
        }

        /// <summary>
        /// This method is used by all of the GetIniFile functions.  Given a search path, it
        /// gets a copy of the node from the XML structure.  This may also create nodes if the
        /// search path asks for them.  Unless you NEED of a node container, use the
        /// GetIni / SetIni functions instead of this one.
        /// </summary>
        /// <param name="XPath">Search path passed from calling functions.</param>
        /// <param name="bAutoCreate">True--create a path if it doesn't exist.  Note will not create a value.</param>
        /// <returns>The node found or created, or null.</returns>
        private XmlNode ExtractXmlNode(string XPath, bool bAutoCreate)
        {
            if (XPath == null || XPath == "")
                return null;
            XmlNode ParentNode = null;
            // A full XPath match is tried first; manual creation only happens when it fails.
            ParentNode = m_XmlIniFile.SelectSingleNode(XPath);
            if (ParentNode != null)
                return ParentNode;
            // Creation starts from the root element, so an XML declaration before it is passed
            // over. For example, "Root/A/B" would make Root itself a child of the root, so
            // paths should be given relative to the root element. With no file loaded there is
            // no root and nothing is found.
            ParentNode = m_XmlIniFile.DocumentElement;
            if (ParentNode == null)
                return null;
            string[] Elements = XPath.Split('/');
            for (int i = 0; i < Elements.Length; i++)
            {
                XmlNode TestNode = ParentNode.SelectSingleNode(Elements[i]);
                if (TestNode == null)
                {
                    if (!bAutoCreate)
                        return null;
                    // Only the last path segment gets a CDATA child; intermediate segments become
                    // plain elements.
                    if (i == Elements.Length - 1)
                        ParentNode = ParentNode.AppendChild(CreateCDataNode(Elements[i]));
                    else
                        ParentNode = ParentNode.AppendChild(m_XmlIniFile.CreateElement(Elements[i]));
                }
                else
                    ParentNode = TestNode;
            }
            return ParentNode;
        }
        /// <summary>
        /// Create a CData Node.  CData nodes allow arbitrary data to be substituted
        /// into XML without misinterpretation.
        /// </summary>
        /// <param name="NodeName">Name of the Node.</param>
        /// <returns>XML CData Node.</returns>
        private XmlNode CreateCDataNode(string NodeName)
        {
            XmlElement Node = m_XmlIniFile.CreateElement(NodeName);
            // The empty CDATA section must be present, because GetValue and SetValue accept only a
            // node whose first child is CDATA.
            Node.AppendChild(m_XmlIniFile.CreateCDataSection(""));
            return Node;
        }

        /// <summary>
        /// Given a node, return the value enclosed in that node.
        /// </summary>
        /// <param name="myXmlNode">Node to read the value from.</param>
        /// <returns>The CData value, or null.</returns>
        public string GetValue(XmlNode myXmlNode)
        {
            if (myXmlNode == null)
                return null;
            // A node with no children, for example a plain intermediate element, has no value.
            if (myXmlNode.FirstChild?.GetType().ToString() != "System.Xml.XmlCDataSection")
                return null;
            myXmlNode = myXmlNode.FirstChild;
            return myXmlNode.Value;
        }
        /// <summary>
        /// Given a node.  Sets the CData value that the node encloses.
        /// </summary>
        /// <param name="myXmlNode">Node to set value for.</param>
        /// <param name="Value">Value to use.</param>
        /// <returns>True if successful, false if not.</returns>
        public bool SetValue(XmlNode myXmlNode, string Value)
        {
            if (myXmlNode == null)
                return false;
            // Fails when the first child is not CDATA, or when the node has no children.
            if (myXmlNode.FirstChild?.GetType().ToString() != "System.Xml.XmlCDataSection")
                return false;
            myXmlNode = myXmlNode.FirstChild;
            myXmlNode.Value = Value;
            return true;
        }
    }
}
