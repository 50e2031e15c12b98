/*
 * Serializable result of an updater run. It records whether the updater replaced itself, an
 * optional process id, and one ProductUpdateResult per product with its version, beta flag,
 * download status and error text.
 */
using System;
using System.Collections.Generic;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
    [Serializable]
    public class ClientUpdaterOutput
    {
        public bool UpdatedSelf { get; set; }
        public int? UpdatedProcessId { get; set; }
        public List<ProductUpdateResult> Products { get; set; }

        public ClientUpdaterOutput()
        {
            // Initialized here so callers can add results without a null check.
            Products = new List<ProductUpdateResult>();
        }

        [Serializable]
        public class ProductUpdateResult
        {
            public string ProductCode { get; set; }
            public string Version { get; set; }
            public bool? Beta { get; set; }
            public DownloadStatus DownloadStatus { get; set; }
            public string ErrorMessage { get; set; }
        }
    }
}
