// Stands in for Sage 200's web-services host pieces that the Web API site (001) calls:
// the IIS auto-start provider's preload and Sage.Common's ConfigurationHelper.ExecutablePaths.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Sage.Common.Utilities
{
	public static class ConfigurationHelper
	{
		/// <summary>The folders Sage loads its executables and assemblies from: the folder this assembly came from.</summary>
		public static string[] ExecutablePaths { get; private set; } = new[] { Path.GetDirectoryName(typeof(ConfigurationHelper).Assembly.Location) };
	}
}

namespace Sage.Web.Services.AutoStartProvider
{
	public class ServiceAutoStart
	{
		/// <summary>Warms the host up: loads every Sage assembly found in the executable paths into the AppDomain.</summary>
		public void Preload(string[] parameters)
		{
			foreach (var folder in Sage.Common.Utilities.ConfigurationHelper.ExecutablePaths.Where(Directory.Exists))
			{
				foreach (var file in Directory.GetFiles(folder, "Sage*.dll"))
				{
					try { Assembly.LoadFrom(file); }
					catch (BadImageFormatException) { }
				}
			}
		}
	}
}
