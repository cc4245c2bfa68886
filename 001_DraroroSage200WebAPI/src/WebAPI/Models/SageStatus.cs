namespace Draroro.Sage200.WebAPI.Models
{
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
