using System;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;

namespace Draroro.Sage200.WebAPI.Models
{
	/// <summary>
	/// Resolves controller types from every loaded assembly, but leaves controllers whose actions
	/// cannot be described out of routing, so one failing controller cannot take the others down with it.
	/// </summary>
	public class ControllerTypeResolver : DefaultHttpControllerTypeResolver
	{
		public ControllerTypeResolver()
			: base(new Predicate<Type>(IsController))
		{
		}

		private static bool IsController(Type t)
		{
			if (t == null || !t.IsClass || !t.IsVisible || t.IsAbstract) return false;
			if (!typeof(IHttpController).IsAssignableFrom(t)) return false;
			if (!t.Name.EndsWith(DefaultHttpControllerSelector.ControllerSuffix, StringComparison.OrdinalIgnoreCase)) return false;

			return !PluginHost.IsControllerDisabled(t) && CanDescribe(t);
		}

		private static bool CanDescribe(Type t)
		{
			// Our own types are always accepted.
			if (t.Assembly == typeof(ControllerTypeResolver).Assembly) return true;

			try
			{
				string name = t.Name.Substring(0, t.Name.Length - DefaultHttpControllerSelector.ControllerSuffix.Length);
				using (var config = new HttpConfiguration())
				{
					var descriptor = new HttpControllerDescriptor(config, name, t);
					// Materialising the action mapping exercises the controller the same way Web API does during routing.
					foreach (var group in descriptor.Configuration.Services.GetActionSelector().GetActionMapping(descriptor))
					{
						foreach (var action in group)
						{
							foreach (var param in action.GetParameters())
								param.GetCustomAttributes<object>(); // resolve parameter attributes too
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				PluginHost.ControllerLeftOut(t, ex);
				return false;
			}
		}
	}
}
