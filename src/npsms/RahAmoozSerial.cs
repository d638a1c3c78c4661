/*
 * SOAP client for the single File_LastVersions call. The source enum goes out in a wrapped,
 * literal document request, and the response's first result is read back as a FileManagment
 * holding the file name, the version and the download URL.
 */
namespace Internet_Update.npsms.RahAmoozserial
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of the vendor's RahAmoozSerial web service (the web reference npsms.RahAmoozserial).
    /// </summary>
    [WebServiceBinding(Name = "RahAmoozSerialSoap", Namespace = "http://tempuri.org/")]
    public class RahAmoozSerial : SoapHttpClientProtocol
    {
        public RahAmoozSerial()
        {
            this.Url = "http://www.vendor.example/Services/RahAmoozSerial.asmx";
        }

        [SoapDocumentMethod("http://tempuri.org/File_LastVersions", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public FileManagment File_LastVersions(ENSource source)
        {
            object[] results = this.Invoke("File_LastVersions", new object[] { source });
            // Invoke returns the response's out values, and index 0 holds the method's return
            // value.
            return (FileManagment)results[0];
        }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class FileManagment
    {
        public string FileName { get; set; }

        public int Version { get; set; }

        public string FullURL { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public enum ENSource
    {
        /// <summary>
        /// XmlSerializer writes enum values by name, so renaming a member changes what is sent to
        /// the service.
        /// </summary>
        InternetUpdater,
        Accounting,
        ScaleDal,
        WebNP,
        TimeAttendance,
        Baje,
    }
}
