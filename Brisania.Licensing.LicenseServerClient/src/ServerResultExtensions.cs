using Brisania.Licensing.LicenseServerClient.LicenseServer;

namespace Brisania.Licensing.LicenseServerClient
{
    public static class ServerResultExtensions
    {
        /// <summary>
        /// Throws a ServerResultException with the server's error message when the server reported one
        /// </summary>
        public static T ThrowPossibleException<T>(this T result) where T : ServerResult
        {
            // Null and "" both count as success; a null result throws NullReferenceException.
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                throw new ServerResultException(result.ErrorMessage);
            }
            // Returns the same object so calls can chain, e.g.
            // GetProductInfo(code).ThrowPossibleException().Result.
            return result;
        }
    }
}
