namespace SolraBex.Startup
{
    /// <summary>
    /// Raised by UpdateForm when it closes.
    /// </summary>
    public delegate void UpdateFormClosed();
}
