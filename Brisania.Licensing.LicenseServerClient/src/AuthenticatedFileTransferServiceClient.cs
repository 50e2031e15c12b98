/*
 * Calls the server's file transfer service over WCF. DownloadProductVersion sends the version
 * request and returns a message whose body is a stream of the file's bytes.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer;

namespace Brisania.Licensing.LicenseServerClient
{
    /// <summary>
    /// Client of the licence server's file transfer service; Default creates it from the endpoint configuration
    /// </summary>
    public class AuthenticatedFileTransferServiceClient : ClientBase<IFileTransferService>
    {
        public static Func<AuthenticatedFileTransferServiceClient> Default = () => new AuthenticatedFileTransferServiceClient();

        public AuthenticatedFileTransferServiceClient()
        {
        }

        public AuthenticatedFileTransferServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public ProductVersionContent DownloadProductVersion(DownloadProductVersionRequest request)
        {
            // The reply's length is in a message header, and the content is read from
            // FileByteStream.
            return this.Channel.DownloadProductVersion(request);
        }
    }
}
