/*
 * Data-contract record for one licensed product: name, code and expiry date.
 */
using System;
using System.Runtime.Serialization;

namespace Brisania.Licensing.Common.Models
{
    [DataContract(Namespace = LicenseSettingConstants.Namespace)]
    public class LicenseProduct
    {
        /// <summary>
        /// Not serialized, so after deserialization ProductId keeps its default of zero.
        /// </summary>
        [IgnoreDataMember]
        public int ProductId { get; set; }

        [DataMember]
        public DateTime ValidUntil { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string ProductCode { get; set; }
    }
}
