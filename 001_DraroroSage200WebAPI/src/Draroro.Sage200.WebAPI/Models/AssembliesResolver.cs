using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dispatcher;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.WebAPI.Models {
	public class AssembliesResolver : DefaultAssembliesResolver {
		private static readonly object _sweepLock = new object();
		private static readonly List<Assembly> _plugins = new List<Assembly>();
		private static bool _swept;

		/// <summary>
		/// Plugin assemblies discovered at start up.
		/// </summary>
		public static IList<Assembly> Plugins {
			get { lock (_sweepLock) { return _plugins.ToList(); } }
		}

		// The default assemblies plus every plugin assembly not already among them.
		public override ICollection<Assembly> GetAssemblies() {
			EnsureSwept();

			var results = new List<Assembly>(base.GetAssemblies());

			lock (_sweepLock) {
				foreach (var plugin in _plugins) {
					if (!results.Contains(plugin)) {
						results.Add(plugin);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Runs the plugin sweep at most once for this host's life: loads each plugin file
		/// (or reuses an assembly already loaded from it) and subscribes its message registrations.
		/// </summary>
		public static void EnsureSwept() {
			lock (_sweepLock) {
				if (_swept) {
					return;
				}

				_swept = true;

				// One existing DLL mapping per disk path, normalised case-insensitively.
				var existing = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

				foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies()) {
					var origin = PluginHost.OriginPath(loaded);

					if ((origin != null) && !existing.ContainsKey(origin)) {
						existing[origin] = loaded;
					}
				}

				var files = PluginHost.EnumeratePluginFiles().ToList();
				int reused = 0;
				int loadedNow = 0;

				foreach (var file in files) {
					if (existing.TryGetValue(file, out var mapping)) {
						// Already loaded from this file: reuse it instead of loading it a second time.
						reused++;
						PluginHost.RecordLoaded(mapping, file);
					}
					else {
						mapping = PluginHost.LoadPlugin(file);

						if (mapping == null) {
							continue;
						}

						loadedNow++;
						Log.Info($"Loaded plugin '{System.IO.Path.GetFileName(file)}'");
					}

					_plugins.Add(mapping);

					var typesToRegister = GetAssemblyTypes<IMessageRegistration>(mapping);

					foreach (var i in typesToRegister) {
						try {
							var messageRegistration = System.Activator.CreateInstance(i, null) as IMessageRegistration;
							messageRegistration.SubscribeToMessages();
							Log.Info($"Subscribed to '{i.FullName}'");
						}
						catch (Exception ex) {
							Log.Error($"Subscribing '{i.FullName}' : {ex.Message}");
						}
					}
				}

				PluginHost.Log("INFO", $"sweep: {files.Count} plugin files in {PluginHost.PluginDirectory}; {reused} already loaded, {loadedNow} loaded now");
			}
		}

		private static List<Type> GetAssemblyTypes<T>(params Assembly[] Assemblies) {
			var results = new List<Type>();

			foreach (var a in Assemblies) {
				Type[] types;

				// When some types fail to load, the ones that did load are still used.
				try {
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException ex) {
					Log.Error($"Fetching assembly types : {ex.Message}");

					if (ex.LoaderExceptions != null) {
						foreach (var le in ex.LoaderExceptions.Take(10)) {
							Log.Error(le.Message);
						}
					}

					types = ex.Types?.Where((Type t) => t != null).ToArray() ?? new Type[] { };
				}
				catch (Exception ex) {
					Log.Error($"Fetching assembly types : {ex.Message}");
					continue;
				}

				foreach (var at in types) {
					try {
						if (!at.IsAbstract && !at.IsInterface && typeof(T).IsAssignableFrom(at)) {
							results.Add(at);
						}
					}
					catch (Exception) {
					}
				}
			}

			return results;
		}
	}
}
