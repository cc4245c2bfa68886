using System.Collections.Generic;

namespace Draroro.Sage200.WebAPI.Models
{
    /// <summary>What the host resolves Sage against: SageAssemblyResolver.GetStatus().</summary>
    public sealed class SageStatus
    {
        public string Root { get; set; }
        public string RootSource { get; set; }
        public string Folder { get; set; }
        public string Consistency { get; set; }
        public string ExecutablePaths { get; set; }
        public List<SageCandidate> DiscoveredCandidates { get; set; }
        public List<SageLoadedAssembly> Loaded { get; set; }
        public List<string> StaleInBin { get; set; }
    }

    /// <summary>One discovered Sage bin folder.</summary>
    public sealed class SageCandidate
    {
        public string Path { get; set; }
        public string FileVersion { get; set; }
        public string Sha1 { get; set; }
    }

    /// <summary>One Sage.* assembly live in the AppDomain.</summary>
    public sealed class SageLoadedAssembly
    {
        public string Name { get; set; }
        public string FileVersion { get; set; }

        /// <summary>Where it came from, classified: bin | folder | generation | addons cache | compiled model | other.</summary>
        public string Origin { get; set; }
        public string Path { get; set; }
    }
}
