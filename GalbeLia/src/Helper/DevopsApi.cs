/*
 * Queries the Azure DevOps REST API for build definitions, builds and artifacts, and downloads a
 * build's app package. A caller passes a definition name or id and a branch. GetBuilds turns a
 * name into an id and lists that branch's builds sorted by id. GetLatestBuild then walks them
 * newest first until one has a "build" artifact. DownloadMasterBuild fetches that artifact's zip,
 * extracts it to a temp folder and copies the inner app.zip to the requested path. Each request
 * uses its own HttpClient, authenticated with the given pat or the stored one. Failures are logged
 * and returned as null, false or Error, except in GetDownloadUrl, which lets them throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using Newtonsoft.Json.Linq;

namespace GalbeLia.Helper
{
    public static class DevopsApi
    {
        /// <summary>
        /// Base of every request URL; endpoint paths and query strings are appended straight after
        /// it, so it has to keep its trailing slash.
        /// </summary>
        private static readonly string _devopsUrl = "https://dev.azure.com/brisania1/BrisaNia/_apis/";
        private static ILog Logger = LogManager.GetLogger("DevopsApi");
        private const string Organization = "brisania1";
        private const string Project = "BrisaNia";

        /// <summary>
        /// Sends JSON Accept and Basic auth with an empty user name, i.e. base64 of ":" followed by
        /// the pat; when pat is null the value from LicenseSetting.GetPat() is used. Each caller
        /// disposes the client after a single request.
        /// </summary>
        private static HttpClient NewHttpClient(string pat = null)
        {
            var client = new HttpClient
            {
                DefaultRequestHeaders =
                {
                    Accept = { new MediaTypeWithQualityHeaderValue("application/json") },
                    Authorization =
                        new AuthenticationHeaderValue("Basic",
                            Convert.ToBase64String(Encoding.ASCII.GetBytes(":" + (pat ?? LicenseSetting.GetPat()))))
                }
            };
            return client;
        }

        /// <summary>
        /// A non-success status makes EnsureSuccessStatusCode throw, which is logged and gives
        /// false; a success code other than 200 also gives false, so true means the pat could list
        /// build definitions.
        /// </summary>
        public static async Task<bool> CheckPat(string pat)
        {
            try
            {
                using (var client = NewHttpClient(pat))
                using (HttpResponseMessage response = await client.GetAsync(_devopsUrl + "build/definitions"))
                {
                    response.EnsureSuccessStatusCode();
                    return response.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Pat check failed");
                return false;
            }
        }

        /// <summary>
        /// GetBuilds returns builds in ascending BuildId order, so reversing the list in place
        /// makes the loop go newest first. The first build whose artifact URL can be fetched is
        /// returned; GetDownloadUrl throws when the artifact or its JSON field is missing, and that
        /// exception is swallowed so the next older build is tried. Null when no build qualifies or
        /// the list couldn't be loaded.
        /// </summary>
        public static async Task<Build> GetLatestBuild(string definitionName, string definitionId, string branchName)
        {
            if (string.IsNullOrEmpty(definitionId) && string.IsNullOrEmpty(definitionName)) return null;
            var builds = await GetBuilds(definitionName, definitionId, branchName);
            if (builds != null)
            {
                builds.Reverse();
                foreach (var build in builds)
                {
                    try
                    {
                        await GetDownloadUrl(build.BuildId);
                        return build;
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A given definitionId wins, and the name is only looked up when the id is empty. Returns
        /// null when neither is given or the name lookup fails.
        /// </summary>
        public static async Task<List<Build>> GetBuilds(string definitionName, string definitionId, string branchName)
        {
            if (string.IsNullOrEmpty(definitionName) && string.IsNullOrEmpty(definitionId)) return null;
            if (string.IsNullOrEmpty(definitionId))
                definitionId = await GetDefinitionId(definitionName);
            if (string.IsNullOrEmpty(definitionId))
                return null;
            var builds = await GetBuildsByDefinitionId(definitionId, branchName);
            return builds;
        }

        /// <summary>
        /// Takes the id of the first definition in the response's value array. When nothing
        /// matches, indexing [0] throws, and the method logs and returns null, as it does for HTTP
        /// or parse failures.
        /// </summary>
        private static async Task<string> GetDefinitionId(string definitionName)
        {
            try
            {
                using (var client = NewHttpClient())
                using (HttpResponseMessage response =
                    await client.GetAsync(_devopsUrl + "build/definitions?" + "api-version=5.1" + "&name=" + Uri.EscapeDataString(definitionName)))
                {
                    response.EnsureSuccessStatusCode();
                    string resultStr = await response.Content.ReadAsStringAsync();
                    var json = JObject.Parse(resultStr);
                    return json["value"][0]["id"].ToString();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed getting the DefinitionId for definition: {definitionName}");
                return null;
            }
        }

        /// <summary>
        /// An empty branch means master, and the branch is sent as refs/heads/&lt;branch&gt;. The
        /// result is sorted by BuildId ascending; any failure is logged and gives null.
        /// </summary>
        private static async Task<List<Build>> GetBuildsByDefinitionId(string definitionId, string branchName)
        {
            try
            {
                if (string.IsNullOrEmpty(branchName))
                    branchName = "master";
                using (var client = NewHttpClient())
                using (HttpResponseMessage response = await client
                    .GetAsync(_devopsUrl + "build/builds?" + "api-version=5.1" +
                              "&branchName=" + Uri.EscapeDataString("refs/heads/" + branchName) + "&definitions=" + definitionId))
                {
                    response.EnsureSuccessStatusCode();
                    string resultStr = await response.Content.ReadAsStringAsync();
                    JObject result = JObject.Parse(resultStr);
                    var builds = new List<Build>();
                    foreach (var value in result["value"])
                    {
                        // BuildNumber keeps only digits and dots, so "Release_1.2.3-beta" becomes
                        // "1.2.3".
                        var build = new Build
                        {
                            BuildId = value["id"].ToObject<int>(),
                            BuildNumber = Regex.Replace(value["buildNumber"].ToString(), "[^0-9.]", "")
                        };

                        builds.Add(build);
                    }

                    var buildsList = builds.OrderBy(x => x.BuildId).ToList();

                    return buildsList;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed getting the builds for DefinitionId: {definitionId}");
                return null;
            }
        }

        /// <summary>
        /// Returns resource.downloadUrl of the artifact named build. Unlike the other lookups it
        /// catches nothing: failed statuses and missing fields throw to the caller, and
        /// GetLatestBuild relies on that to skip builds.
        /// </summary>
        private static async Task<string> GetDownloadUrl(int buildId)
        {
            using (var client = NewHttpClient())
            using (HttpResponseMessage response = await client.GetAsync(
                $"{_devopsUrl}build/builds/{buildId}/artifacts?artifactName=build&api-version=5.1"))
            {
                response.EnsureSuccessStatusCode();
                string resultStr = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(resultStr);
                return json["resource"]["downloadUrl"].ToString();
            }
        }

        /// <summary>
        /// Writes the artifact zip to a temp file, extracts it into a folder named after that file
        /// with an _extract suffix, and copies build\app.zip from there over path. It then deletes
        /// the temp file and the folder. Any exception is logged and returned as
        /// DownloadStatus.Error, not rethrown.
        /// </summary>
        public static async Task<DownloadStatus> DownloadMasterBuild(int buildId, string path)
        {
            try
            {
                var downloadUrl = await GetDownloadUrl(buildId);
                using (var client = NewHttpClient())
                using (var response = await client.GetAsync(downloadUrl))
                {
                    response.EnsureSuccessStatusCode();
                    string tempPath = Path.GetTempFileName();
                    string extractTempPath = tempPath + "_extract";

                    byte[] zipFile = await response.Content.ReadAsByteArrayAsync();
                    File.WriteAllBytes(tempPath, zipFile);

                    string appZipPath = extractTempPath + "\\build\\app.zip";

                    System.IO.Compression.ZipFile.ExtractToDirectory(tempPath, extractTempPath);
                    File.Copy(appZipPath, path, true);
                    File.Delete(tempPath);
                    System.IO.Directory2.DeleteDirectory(extractTempPath);

                    return DownloadStatus.Completed;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed downloading the master build for BuildId: {buildId}");
                return DownloadStatus.Error;
            }
        }
    }

    /// <summary>
    /// Carries the build's numeric id, which is used for ordering and artifact lookup, and its
    /// build number reduced to digits and dots.
    /// </summary>
    public class Build
    {
        public string BuildNumber { get; set; }
        public int BuildId { get; set; }
    }
}
