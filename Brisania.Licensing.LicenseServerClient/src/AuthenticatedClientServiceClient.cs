/*
 * Calls the license server's client service over WCF. Each method forwards to the channel from
 * ClientBase and returns the server's result object, and ThrowPossibleException turns that
 * object's ErrorMessage into an exception. Instances come from the replaceable Default factory or
 * from a constructor.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Brisania.Licensing.LicenseServerClient.LicenseServer;

namespace Brisania.Licensing.LicenseServerClient
{
    /// <summary>
    /// Client of the licence server's client service; Default creates it from the endpoint configuration
    /// </summary>
    public class AuthenticatedClientServiceClient : ClientBase<IClientService>
    {
        /// <summary>
        /// Default is a public mutable field, so it can be reassigned to build clients with another
        /// binding or address through the second constructor.
        /// </summary>
        public static Func<AuthenticatedClientServiceClient> Default = () => new AuthenticatedClientServiceClient();

        /// <summary>
        /// Takes the binding and address from the application's endpoint configuration for
        /// IClientService.
        /// </summary>
        public AuthenticatedClientServiceClient()
        {
        }

        public AuthenticatedClientServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        // Task-returning operations are not read by every WCF client: the synchronous operation runs on a task
        public Task<License> GetLicenseByParametersAsync(GetLicenseParameters parameters)
        {
            // A fault from the call surfaces only when the returned task is awaited or its result
            // is read.
            return Task.Run(() => this.Channel.GetLicenseByParameters(parameters));
        }

        /// <summary>
        /// Like every method below, this passes the call straight to the channel and makes no error
        /// check here.
        /// </summary>
        public ServerResultOfProductInfoMBxYdpRc GetProductInfo(string productCode)
        {
            return this.Channel.GetProductInfo(productCode);
        }

        public ServerResultOfArrayOfmanager_productVpaD5_SVz GetNonLicensedProducts()
        {
            return this.Channel.GetNonLicensedProducts();
        }

        public ServerResultOfProductVersionVpaD5_SVz GetLatestProductVersionByParameters(GetLatestProductVersionParameters parameters)
        {
            return this.Channel.GetLatestProductVersionByParameters(parameters);
        }

        public ServerResultOfbase64Binary GetProductVersion(string productCode, int major, int minor, int build, int revision, bool beta)
        {
            return this.Channel.GetProductVersion(productCode, major, minor, build, revision, beta);
        }

        /// <summary>
        /// The serial and the installation travel as separate parameters, and the result carries
        /// only ErrorMessage.
        /// </summary>
        public ServerResult UpdateInstallation(string serial, AccountInstallation accountInstallation)
        {
            return this.Channel.UpdateInstallation(serial, accountInstallation);
        }

        public ServerResult SetInstallations(string serial, AccountInstallation[] accountInstallations)
        {
            return this.Channel.SetInstallations(serial, accountInstallations);
        }

        public ServerResult RemoveInstallation(string serial, string installationCode)
        {
            return this.Channel.RemoveInstallation(serial, installationCode);
        }
    }
}
