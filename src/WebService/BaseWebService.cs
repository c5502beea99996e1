/*
 * A SOAP client proxy for the base web service, built on SoapHttpClientProtocol. Callers set the
 * inherited Url before any call. Each method hands Invoke its operation name and its arguments,
 * which are serialized in the order of the method's parameters, and casts the first element of the
 * returned array, which holds the return value. A SOAP fault from the service surfaces as a
 * SoapException, as ConnectionTests expects for an unknown agency. VersionSettings is the element
 * type that GetDatabaseVersionSettings deserializes its list into.
 */
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SolraBex.Startup.WebService {
    /// <summary>
    /// Client of the base web service (SOAP 1.1, document/literal), in the form of a web-reference
    /// proxy. The service location is the inherited Url.
    /// </summary>
    [WebServiceBinding(Name = "BaseServiceSoap", Namespace = BaseWebService.ServiceNamespace)]
    public class BaseWebService : SoapHttpClientProtocol {
        /// <summary>
        /// The SOAPAction headers, the request and response wrapper elements and VersionSettings
        /// all use this one namespace, so changing it here changes all of them together.
        /// </summary>
        public const string ServiceNamespace = "http://tempuri.org/";

        [SoapDocumentMethod(ServiceNamespace + "TestConnection", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public bool TestConnection(string agencyName, string archiveName) {
            // Element 0 of the array Invoke returns is the method's return value; the cast has to
            // match the return type declared on the method.
            return (bool)Invoke("TestConnection", new object[] { agencyName, archiveName })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "GetDatabaseVersionSettings", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public List<VersionSettings> GetDatabaseVersionSettings(string agencyName, string archiveName) {
            // Each VersionSettings element inside the result element becomes one item of the list,
            // in the order the service writes them.
            return (List<VersionSettings>)Invoke("GetDatabaseVersionSettings", new object[] { agencyName, archiveName })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "SubmitVersionPreloadMetrics", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public bool SubmitVersionPreloadMetrics(string agencyName, string domainName, string hostName, string machineName,
            string userName, string userDomain, string versionPreloaded, int numberFilesPreloaded, long totalSizePreloaded,
            long totalTimePreloading, int errorCount, string errorDescription) {
            // Invoke matches these values to the method's parameters by position, so this array
            // must follow the parameter list exactly; swapping two entries would send values under
            // the wrong element names.
            return (bool)Invoke("SubmitVersionPreloadMetrics", new object[] { agencyName, domainName, hostName, machineName,
                userName, userDomain, versionPreloaded, numberFilesPreloaded, totalSizePreloaded, totalTimePreloading, errorCount, errorDescription })[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "GetPreDownloadVersion", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public string GetPreDownloadVersion(string agencyName) {
            // The tests expect an empty string from this call when the agency has no pre-download
            // version.
            return (string)Invoke("GetPreDownloadVersion", new object[] { agencyName })[0];
        }
    }

    /// <summary>
    /// One named version setting of an agency, as the base web service returns it.
    /// </summary>
    [XmlType(Namespace = BaseWebService.ServiceNamespace)]
    public class VersionSettings {
        /// <summary>
        /// Key and Value are read from child elements of the same names in the service namespace.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
