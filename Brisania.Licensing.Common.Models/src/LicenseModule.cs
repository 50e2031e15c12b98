/*
 * Data-contract record for one licensed module within a product, with names, codes and an expiry
 * date; ClientLicense holds a list of these.
 */
using System;
using System.Runtime.Serialization;

namespace Brisania.Licensing.Common.Models
{
    [DataContract(Namespace = LicenseSettingConstants.Namespace)]
    public class LicenseModule
    {
        [DataMember]
        public DateTime ValidUntil { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public string Module { get; set; }

        [DataMember]
        public string ModuleCode { get; set; }
    }
}
