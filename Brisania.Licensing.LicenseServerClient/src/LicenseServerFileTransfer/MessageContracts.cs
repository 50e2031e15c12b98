/*
 * Message contracts for the streamed download: a wrapped request whose body members are written in
 * their Order, and a reply that carries the length as a header and the file as the only body
 * member.
 */
using System.IO;
using System.ServiceModel;

namespace Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer
{
    [MessageContract(WrapperName = "DownloadProductVersionRequest", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class DownloadProductVersionRequest
    {
        /// <summary>
        /// Order fixes the sequence of body elements, which must match the server's operation.
        /// </summary>
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public string Serial;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)]
        public string ProductCode;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 2)]
        public int Major;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 3)]
        public int Minor;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 4)]
        public int Build;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 5)]
        public int Revision;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 6)]
        public bool Beta;
    }

    /// <summary>
    /// WCF streaming allows the stream only as the single body member, which is why Length travels
    /// as a header.
    /// </summary>
    [MessageContract(WrapperName = "ProductVersionContent", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class ProductVersionContent
    {
        [MessageHeader(Namespace = "http://tempuri.org/")]
        public long Length;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public Stream FileByteStream;
    }
}
