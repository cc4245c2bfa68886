// Stands in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization): the bundle table
// and the script/style bundles BundleConfig registers, keeping each bundle's virtual path and files.
using System.Collections.Generic;

namespace System.Web.Optimization
{
	public class Bundle
	{
		private readonly List<string> _includes = new List<string>();

		public Bundle(string virtualPath)
		{
			Path = virtualPath;
		}

		public string Path { get; private set; }

		/// <summary>The virtual paths (wildcards and {version} kept) this bundle takes in.</summary>
		public IList<string> Includes
		{
			get { return _includes; }
		}

		public virtual Bundle Include(params string[] virtualPaths)
		{
			_includes.AddRange(virtualPaths);
			return this;
		}
	}

	public class ScriptBundle : Bundle
	{
		public ScriptBundle(string virtualPath) : base(virtualPath) { }
	}

	public class StyleBundle : Bundle
	{
		public StyleBundle(string virtualPath) : base(virtualPath) { }
	}

	public class BundleCollection : List<Bundle>
	{
		public new void Add(Bundle bundle)
		{
			RemoveAll(b => string.Equals(b.Path, bundle.Path, StringComparison.OrdinalIgnoreCase));
			base.Add(bundle);
		}
	}

	public static class BundleTable
	{
		private static readonly BundleCollection _bundles = new BundleCollection();

		public static BundleCollection Bundles
		{
			get { return _bundles; }
		}
	}
}
