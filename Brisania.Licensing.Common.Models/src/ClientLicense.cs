/*
 * Data-contract model of a client's license: its serial plus the lists of licensed modules and
 * products, serialized under the shared license namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brisania.Licensing.Common.Models
{
    [DataContract(Namespace = LicenseSettingConstants.Namespace)]
    public class ClientLicense
    {
        [DataMember]
        public string Serial { get; set; }

        [DataMember]
        public List<LicenseModule> Modules { get; set; }

        [DataMember]
        public List<LicenseProduct> Products { get; set; }
    }
}
