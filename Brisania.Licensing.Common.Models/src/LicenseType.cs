/*
 * Kinds of licensed host, numbered from 1, so zero names no member.
 */
using System.ComponentModel;

namespace Brisania.Licensing.Common.Models
{
    public enum LicenseType
    {
        [Description("Machine")]
        Machine = 1,
        [Description("Virtual Machine")]
        VirtualMachine = 2
    }
}
