/*
 * Decides per controller type whether [Authorize] filters apply. AuthorizationFilterProvider asks
 * IsEnforced about each action's controller and strips AuthorizeAttribute filters when it answers
 * false. IsEnforced matches the controller's assembly file name and full type name against the
 * lazily loaded EnableFor and DisableFor lists, and caches one AuthDecision per type under _lock.
 * GetStatus reads that cache to report on plugin controllers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Draroro.Sage200.WebAPI.Models
{
	/// <summary>
	/// Decides whether [Authorize] is enforced on controllers from other assemblies, driven by the
	/// Auth:Enabled / Auth:EnableFor / Auth:DisableFor settings. Controllers in this assembly always
	/// keep [Authorize].
	/// </summary>
	public static class AuthPolicy
	{
		private static readonly object _lock = new object();
		private static readonly Dictionary<Type, AuthDecision> _decisions = new Dictionary<Type, AuthDecision>();

		private static AuthSettings _settings;

		public static AuthSettings Settings
		{
			get
			{
				if (_settings == null)
				{
					lock (_lock)
					{
						// Checked again inside the lock so that two threads which both saw null
						// load the settings only once.
						if (_settings == null)
							_settings = AuthSettings.Load();
					}
				}
				return _settings;
			}
		}

		/// <summary>True if [Authorize] should be enforced on controllers of this type (cached).</summary>
		public static bool IsEnforced(Type controllerType)
		{
			if (controllerType == null) return true;

			// Our own controllers always keep [Authorize].
			if (controllerType.Assembly == typeof(AuthPolicy).Assembly) return true;

			lock (_lock)
			{
				AuthDecision cached;
				if (_decisions.TryGetValue(controllerType, out cached)) return cached.Enforced;
			}

			// The decision is built outside the lock, so simultaneous first calls for one type may
			// each build and log it; the last write stays cached.
			var settings = Settings;
			string assembly = System.IO.Path.GetFileName(PluginHost.OriginPath(controllerType.Assembly) ?? string.Empty);
			string type = controllerType.FullName ?? string.Empty;

			// Each list is tested against both the assembly file name and the full type name, so
			// either one can put a controller on a list.
			bool forced = PluginHost.MatchesAny(assembly, settings.EnableFor) || PluginHost.MatchesAny(type, settings.EnableFor);
			bool switchedOff = PluginHost.MatchesAny(assembly, settings.DisableFor) || PluginHost.MatchesAny(type, settings.DisableFor);

			var decision = new AuthDecision { Type = type, Assembly = assembly };
			// Example: EnableFor matches the assembly and DisableFor matches the type, so both
			// flags are true and the decision is enforced with reason conflict.
			if (forced && switchedOff)
			{
				decision.Enforced = true;       // enforcement wins
				decision.Reason = "conflict";
			}
			else if (forced)
			{
				decision.Enforced = true;
				decision.Reason = "EnableFor";
			}
			else if (switchedOff)
			{
				decision.Enforced = false;
				decision.Reason = "DisableFor";
			}
			else
			{
				// With no list match, the global Auth:Enabled setting decides.
				decision.Enforced = settings.Enabled;
				decision.Reason = "system";
			}

			lock (_lock) { _decisions[controllerType] = decision; }

			// Logging runs only when a decision is computed, not on cached hits.
			if (decision.Reason == "conflict")
				PluginHost.Log("WARN", $"Auth: {type} matches both Auth:EnableFor and Auth:DisableFor - [Authorize] stays enforced");
			else if (!decision.Enforced)
				PluginHost.Log("INFO", $"Auth: [Authorize] switched off for {type} ({assembly}) by {(decision.Reason == "system" ? "Auth:Enabled=false" : "Auth:DisableFor")}");

			return decision.Enforced;
		}

		/// <summary>True if this action or its controller declares [Authorize] and neither declares [AllowAnonymous].</summary>
		public static bool RequiresAuthorization(HttpActionDescriptor action)
		{
			if (action == null) return false;
			// [AllowAnonymous] on either the action or its controller overrides [Authorize] on
			// either.
			if (action.GetCustomAttributes<AllowAnonymousAttribute>().Any()) return false;
			if (action.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any()) return false;

			return action.GetCustomAttributes<AuthorizeAttribute>().Any()
				|| action.ControllerDescriptor.GetCustomAttributes<AuthorizeAttribute>().Any();
		}

		/// <summary>Snapshot of the effective settings plus the decision for every controller that carries [Authorize].</summary>
		public static AuthStatus GetStatus(IEnumerable<Assembly> pluginAssemblies)
		{
			var settings = Settings;
			var status = new AuthStatus
			{
				Enabled = settings.Enabled,
				EnableFor = settings.EnableFor,
				DisableFor = settings.DisableFor,
				Controllers = new List<AuthDecision>()
			};

			foreach (var assembly in pluginAssemblies ?? Enumerable.Empty<Assembly>())
			{
				Type[] types;
				// On a partial load failure the types that did load are kept; any other failure
				// skips the whole assembly.
				try { types = assembly.GetTypes(); }
				catch (ReflectionTypeLoadException ex) { types = ex.Types == null ? new Type[0] : ex.Types.Where(t => t != null).ToArray(); }
				catch { continue; }

				foreach (var type in types)
				{
					try
					{
						if (!type.IsClass || type.IsAbstract) continue;
						if (!typeof(IHttpController).IsAssignableFrom(type)) continue;

						// Only public instance methods declared on the type itself are checked, so
						// [Authorize] on an inherited action alone does not list the controller.
						bool requiresAuth = type.GetCustomAttributes(typeof(AuthorizeAttribute), true).Any()
							|| type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
								   .Any(m => m.GetCustomAttributes(typeof(AuthorizeAttribute), true).Any());
						if (!requiresAuth) continue;

						// Called to fill the cache; the decision is then read back under the lock.
						IsEnforced(type);
						AuthDecision decision;
						lock (_lock) { _decisions.TryGetValue(type, out decision); }
						// IsEnforced never caches controllers from this assembly, so they are left
						// out of the list.
						if (decision != null) status.Controllers.Add(decision);
					}
					catch { }
				}
			}

			status.Controllers = status.Controllers.OrderBy(d => d.Type, StringComparer.OrdinalIgnoreCase).ToList();
			return status;
		}
	}

	/// <summary>
	/// Drops [Authorize] filters off controllers for which AuthPolicy says authorization is not enforced.
	/// </summary>
	public sealed class AuthorizationFilterProvider : IFilterProvider
	{
		private readonly IFilterProvider _inner;

		public AuthorizationFilterProvider(IFilterProvider inner)
		{
			_inner = inner;
		}

		public IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
		{
			var filters = _inner.GetFilters(configuration, actionDescriptor);

			if (actionDescriptor == null || actionDescriptor.ControllerDescriptor == null)
				return filters;
			if (AuthPolicy.IsEnforced(actionDescriptor.ControllerDescriptor.ControllerType))
				return filters;

			// Removes AuthorizeAttribute instances, subclasses included, and keeps every other
			// filter.
			return filters.Where(f => !(f.Instance is AuthorizeAttribute)).ToList();
		}
	}
}
