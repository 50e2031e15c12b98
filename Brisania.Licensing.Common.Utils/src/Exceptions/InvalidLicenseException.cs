/*
 * Signals a license whose signature check failed, with a fixed message.
 */
using System;

namespace Brisania.Licensing.Common.Utils.Exceptions
{
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException() : base("The license is not valid: its signature could not be verified.")
        {
        }
    }
}
