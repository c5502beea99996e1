/*
 * Collects identifying details about the running machine and user. Populate copies the agency name
 * from DEConfig, the DNS domain and host name from IPGlobalProperties, and the machine name, user
 * domain and user name from System.Environment into public fields.
 * Connection.SubmitVersionDownloadMetrics later reads these fields and forwards them to the web
 * service.
 */
using System.Net.NetworkInformation;
using System.Management;

namespace SolraBex.Startup {
    /// <summary>
    /// Gathers information about the computer that the process is running on. 
    /// </summary>
    public class ClientIdentification {
        public string DomainName;
        public string HostName;
        public string MachineName;
        public string UserName;
        public string UserDomain;
        public string AgencyName;

        /// <summary>
        /// Populate all fields of a ClientIdentification object.
        /// </summary>
        public void Populate() {
            AgencyName = DEConfig.AgencyName;

            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            DomainName = properties.DomainName;
            HostName = properties.HostName;

            MachineName = System.Environment.MachineName;
            UserDomain = System.Environment.UserDomainName;
            UserName = System.Environment.UserName;
        }
    }
}
