namespace SolraBex.Startup
{
    /// <summary>
    /// How an update file reached the target version folder.
    /// </summary>
    public enum UpdateType
    {
        CopyExistingFile,
        DownloadNewFile
    }
}
