/*
 * Signals that no license was found, with a fixed message.
 */
using System;

namespace Brisania.Licensing.Common.Utils.Exceptions
{
    public class MissingLicenseException : Exception
    {
        public MissingLicenseException() : base("No license found.")
        {
        }
    }
}
