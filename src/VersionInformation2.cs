namespace SolraBex.Startup {
    /// <summary>
    /// The version to run and where its update files are hosted. Connection.Init fills each public
    /// field from the version setting whose Key is the field's name.
    /// </summary>
    public class VersionInformation2 {
        public string hostingBaseURL;
        public string versionNumber;
        public string updateFileLogin;
        public string updateFilePassword;
    }
}
