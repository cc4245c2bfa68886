using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Draroro.Sage200.WebAPI.Tests
{
    /// <summary>The test plugin is also a bin file the refresh keeps in step with bin/Plugins.</summary>
    public class RefreshSiteFixture : SiteFixture
    {
        /// <summary>
        /// Base appSettings: key, value.
        /// </summary>
        public RefreshSiteFixture() : base("Plugins:HostBinSync", "Draroro.Sage200.WebAPI.Tests.dll") { }
    }

    /// <summary>Plugins:Watch on, checking every minute once the folder has been quiet for a second.</summary>
    public class WatchSiteFixture : SiteFixture
    {
        /// <summary>
        /// Check every 1 minute; the folder must be quiet for 1 second first.
        /// </summary>
        public WatchSiteFixture() : base("Plugins:Watch", "true", "Plugins:CheckIntervalMinutes", "1", "Plugins:QuietSeconds", "1", "Plugins:ShadowRoot", "{site}/shadow") { }
    }

    public class RefreshTests : IClassFixture<RefreshSiteFixture>
    {
        private readonly RefreshSiteFixture _site;

        public RefreshTests(RefreshSiteFixture site)
        {
            _site = site;
        }

        private HttpResponseMessage Refresh(string query, string key)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "v1/host/plugins/refresh" + query);
            // A null key sends no header, to see the refresh refused.
            if (key != null) request.Headers.Add("X-Plugins-Key", key);
            return _site.Http.SendAsync(request).Result;
        }

        /// <summary>GET v1/host/plugins from a domain started after <paramref name="startedUtc"/>'s, waiting out a recycle.</summary>
        internal static JObject Status(SiteFixture site, DateTime? startedUtc = null)
        {
            // Polls once a second for up to three minutes; failed connections and non-OK answers
            // are retried.
            for (var waited = DateTime.UtcNow; DateTime.UtcNow - waited < TimeSpan.FromMinutes(3); Thread.Sleep(1000))
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, "v1/host/plugins");
                    request.Headers.Add("X-Plugins-Key", SiteFixture.Key);
                    var response = site.Http.SendAsync(request).Result;
                    var body = response.StatusCode == HttpStatusCode.OK ? response.Content.ReadAsStringAsync().Result : "";
                    // Empty body: the old domain is ending.
                    var status = body.Length > 0 ? JObject.Parse(body) : null;      // empty: the old domain ending
                    // A null startedUtc never equals a start time, so the first status read is
                    // returned.
                    if (status != null && (DateTime)status["AppDomainStartedUtc"] != startedUtc) return status;
                }
                catch (AggregateException)
                {
                    // the site between two domains
                }
            }
            // Nothing new within three minutes.
            throw new TimeoutException("the site did not start again");
        }

        [Fact]
        public void RefreshCopiesTheChangedPluginToBinAndRecyclesOncePerGuard()
        {
            // Taken before the change, so Status below waits for a domain started later.
            var started = (DateTime)Status(_site)["AppDomainStartedUtc"];
            // Appending one byte changes the file, and with it the fingerprint.
            File.AppendAllText(Path.Combine(_site.Site, "bin", "Plugins", "Draroro.Sage200.WebAPI.Tests.dll"), " ");
            Assert.Equal(HttpStatusCode.Unauthorized, Refresh("", null).StatusCode);

            var result = JObject.Parse(Refresh("", SiteFixture.Key).Content.ReadAsStringAsync().Result);
            Assert.Equal("recycle", (string)result["Action"]);
            // Only this plugin changed, so it is the only file listed.
            Assert.Equal(new[] { "~Draroro.Sage200.WebAPI.Tests.dll" }, result["ChangedFiles"].Values<string>());

            // Waits out the recycle the refresh caused.
            var status = Status(_site, started);
            Assert.Equal((string)result["FingerprintAfter"], (string)status["LoadedFingerprint"]);
            Assert.False((bool)status["Changed"]);
            Assert.True((bool)status["HostBin"].Single()["InSync"]);
            // The copy in bin matches bin/Plugins byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_site.Site, "bin", "Plugins", "Draroro.Sage200.WebAPI.Tests.dll")),
                File.ReadAllBytes(Path.Combine(_site.Site, "bin", "Draroro.Sage200.WebAPI.Tests.dll")));

            // Asked again at once, even with force=true, nothing is done, and the reason names
            // MinRecycleIntervalSeconds.
            var again = JObject.Parse(Refresh("?force=true", SiteFixture.Key).Content.ReadAsStringAsync().Result);
            Assert.Equal("none", (string)again["Action"]);
            Assert.Contains("MinRecycleIntervalSeconds", (string)again["Reason"]);
        }
    }

    public class WatchTests : IClassFixture<WatchSiteFixture>
    {
        private readonly WatchSiteFixture _site;

        public WatchTests(WatchSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void WatchLoadsTheChangedPluginWithoutACall()
        {
            var before = RefreshTests.Status(_site);
            File.AppendAllText(Path.Combine(_site.Site, "bin", "Plugins", "Draroro.Sage200.WebAPI.Tests.dll"), " ");

            // No refresh call is made; the watch alone must bring a new domain.
            var status = RefreshTests.Status(_site, (DateTime)before["AppDomainStartedUtc"]);
            Assert.NotEqual((string)before["LoadedFingerprint"], (string)status["LoadedFingerprint"]);
            Assert.False((bool)status["Changed"]);
            // A new domain loads from a different generation.
            Assert.NotEqual((string)before["Generation"], (string)status["Generation"]);
        }
    }
}
