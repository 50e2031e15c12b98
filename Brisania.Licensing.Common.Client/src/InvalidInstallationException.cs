/*
 * Exception raised when the installation's root path is absent from the registry.
 */
using System;

namespace Brisania.Licensing.Common.Client
{
    public class InvalidInstallationException : Exception
    {
        public InvalidInstallationException() : base("BrisaNia Software is not correctly installed. Path in the registry is missing.")
        {
        }
    }
}
