/*
 * Exception for denied registry access. The flag selects a read or write message, and the cause is
 * kept as the inner exception.
 */
using System;

namespace Brisania.Licensing.Common.Client
{
    public class RegistryException : Exception
    {
        public RegistryException(bool isReading, Exception exception) : base(
            isReading ? "Current user has no rights to read the registry." : "Current user has no rights to write to the registry.",
            exception)
        {
        }
    }
}
