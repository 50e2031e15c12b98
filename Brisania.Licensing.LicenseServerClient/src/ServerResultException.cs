/*
 * Carries a server's error message as an exception.
 */
using System;

namespace Brisania.Licensing.LicenseServerClient
{
    public class ServerResultException : Exception
    {
        public ServerResultException(string message) : base(message)
        {
        }
    }
}
