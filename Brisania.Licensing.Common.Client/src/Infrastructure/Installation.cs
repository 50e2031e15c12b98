/*
 * Describes one installed product as kept in the settings file: identity, product codes, version,
 * install time, patch files and folder. DirectoryFullPath resolves a relative Directory against
 * DefaultDirectories.GetRoot(). Master and BuildId carry no DataMember attribute, so the data
 * contract leaves them out.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
	[DataContract(Namespace="http://schemas.datacontract.org/2004/07/BrisaNia_License.Infrastructure")]
	public class Installation
	{
		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string ParentProductCode { get; set; }

		[DataMember]
		public string ProductCode { get; set; }

		[DataMember]
		public string ProductDescription { get; set; }

		[DataMember]
		public string Version { get; set; }

		[DataMember]
		public bool Beta { get; set; }

		[DataMember]
		public DateTime UpdatedAt { get; set; }

		[DataMember]
		public string Directory { get; set; }

		[IgnoreDataMember]
		public string DirectoryFullPath
		{
			get
			{
				string dir = Directory;
				// A value containing ":\" is treated as drive-rooted and returned unchanged. For
				// example, "Apps\X" becomes root\Apps\X, and null stays null.
				if (dir != null && !dir.Contains(":\\"))
				{
					dir = Path.Combine(DefaultDirectories.GetRoot(), dir);
				}
				return dir;
			}
		}

		[DataMember]
		public string[] PatchFiles { get; set; }

		public bool Master { get; set; }

		public int BuildId { get; set; }

		public Installation()
		{
			this.Id = Guid.NewGuid().ToString();
		}
	}
}
