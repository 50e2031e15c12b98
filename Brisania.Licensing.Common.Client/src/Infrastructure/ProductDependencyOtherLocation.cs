/*
 * Records, for a site name and product code, the name of the other site where that product is
 * installed; LicenseSetting keeps these in a list.
 */
using System.Runtime.Serialization;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
	[DataContract(Namespace="http://schemas.datacontract.org/2004/07/BrisaNia_License.Infrastructure")]
	public class ProductDependencyOtherLocation
	{
		[DataMember]
		public string SiteName { get; set; }

		[DataMember]
		public string ProductCode { get; set; }

		[DataMember]
		public string InstalledAtSiteName { get; set; }
	}
}
