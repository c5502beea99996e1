using System;
using System.Net;

namespace SolraBex.Startup
{
    /// <summary>
    /// This class is used to persist LOCAL web proxy settings.
    /// </summary>
    public class DEProxy
    {
        private string uri;
        private string port;
        private string user;
        private string password;

        public string Uri
        {
            get
            {
                return uri;
            }
            set
            {
                uri = value;
            }
        }
        public string Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }
        public string User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
            }
        }
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        #region Initialization
        /// <summary>
        /// Prevents a default instance of the DEProxy class from being created.
        /// </summary>
        private DEProxy() : this(null, null, null, null) { }
        /// <summary>
        /// Creates the proxy settings from the given values.
        /// </summary>
        public DEProxy(string uri, string port, string user, string password)
        {
            this.Uri = uri;
            this.Port = port;
            this.User = user;
            this.Password = password;
        }
        #endregion


        /// <summary>
        /// Takes the information in this class and sets the proxy for
        /// the web queries that will occur later.
        /// </summary>
        public void SetGlobalProxy()
        {
            // Stays null when Uri is empty, so the existing default proxy is left unchanged in
            // that case.
            WebProxy proxy = null;
            try
            {
                if (this.Uri != null && this.Uri.Length > 0)
                {
                    try
                    {
                        // A null or non-numeric Port throws and falls back to the constructor
                        // without a port; a number outside the valid port range is not caught here
                        // and goes to the outer handler.
                        int newPort = int.Parse(this.Port);
                        proxy = new WebProxy(this.Uri, newPort);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is ArgumentNullException)
                    {
                        proxy = new WebProxy(this.Uri);
                    }
                    // Credentials are attached only when both user and password are non-empty;
                    // otherwise the proxy is used without credentials.
                    if (this.User != null && this.User.Length > 0 && this.Password != null && this.Password.Length > 0)
                        proxy.Credentials = new NetworkCredential(this.User, this.Password);

                    // This sets the process-wide default, so every WebRequest and WebClient
                    // created afterwards goes through this proxy.
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and shown to the user but not rethrown, so startup continues
                // without a proxy.
                new ErrorHandler().LogException("Error creating the web proxy class.", e);
            }
        }

    }
}
