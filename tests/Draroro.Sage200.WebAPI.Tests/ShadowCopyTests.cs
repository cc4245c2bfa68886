using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Draroro.Sage200.WebAPI.Tests
{
    /// <summary>The plugins come from a folder of their own: they are copied into a generation folder and loaded from there.</summary>
    public class FolderSiteFixture : SiteFixture
    {
        /// <summary>
        /// Plugins:Source is the site's own bin/Plugins; generations are copied under
        /// {site}/shadow.
        /// </summary>
        public FolderSiteFixture() : base("Plugins:Source", "{site}/bin/Plugins", "Plugins:ShadowRoot", "{site}/shadow") { }
    }

    public class ShadowCopyTests : IClassFixture<FolderSiteFixture>
    {
        private readonly FolderSiteFixture _site;

        public ShadowCopyTests(FolderSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void FolderSourceLoadsThePluginsFromACopiedGeneration()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "v1/host/plugins");
            request.Headers.Add("X-Plugins-Key", SiteFixture.Key);
            var response = _site.Http.SendAsync(request).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var status = JObject.Parse(response.Content.ReadAsStringAsync().Result);

            Assert.Equal("Folder", (string)status["Source"]);
            string generation = (string)status["Generation"];
            // The generation folder lies under the shadow root.
            Assert.StartsWith(Path.Combine(_site.Site, "shadow"), generation);
            Assert.Contains(Path.Combine(generation, "Draroro.Sage200.WebAPI.Tests.dll"), status["Loaded"].Select(p => (string)p["Path"]));
            // The first line of the generation's plugins.fingerprint holds the fingerprint that
            // was loaded.
            Assert.Equal((string)status["LoadedFingerprint"], File.ReadLines(Path.Combine(generation, "plugins.fingerprint")).First());
        }
    }
}
