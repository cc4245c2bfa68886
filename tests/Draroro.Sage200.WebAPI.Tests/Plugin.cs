using System;
using System.Linq;
using System.Web.Http;
using NLog;
using Draroro.Sage200.Models;
using Draroro.Sage200.WebAPI.Models;

// The test plugin: the site loads this assembly from bin/Plugins.
namespace Draroro.Sage200.WebAPI.Tests
{
    /// <summary>
    /// Needs a signed-in user, unlike openController, which carries the same attribute.
    /// </summary>
    [Authorize]
    public class pingController : ApiController
    {
        public string Get(string company) => company;
    }

    // Auth:DisableFor names it.
    [Authorize]
    public class openController : ApiController
    {
        /// <summary>
        /// SiteFixture writes this class's full name into Auth:DisableFor.
        /// </summary>
        public string Get(string company) => company;
    }

    // Plugins:DisableControllers names it.
    public class hiddenController : ApiController
    {
        /// <summary>
        /// SiteFixture sets Plugins:DisableControllers to "*.hiddenController", which matches this
        /// name in any namespace.
        /// </summary>
        public string Get(string company) => company;
    }

    public class echoController : ApiController
    {
        /// <summary>
        /// Answers the body unchanged, so a test can compare it with what it sent.
        /// </summary>
        public string Post(string company, [NakedBody] string body) => body;
    }

    // Its action cannot be described: the parameter's attribute throws.
    public class brokenController : ApiController
    {
        /// <summary>
        /// Any reflection over this parameter's attributes fails, because the attribute's
        /// constructor throws.
        /// </summary>
        public string Get(string company, [Throwing] string id) => company;
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ThrowingAttribute : Attribute
    {
        /// <summary>
        /// Throws every time the attribute is built.
        /// </summary>
        public ThrowingAttribute() => throw new InvalidOperationException("broken on purpose");
    }

    // Logs an entity event in the company, as the plug-in's coordinators do once connected.
    public class entitylogController : ApiController
    {
        public void Post(string company, string id)
        {
            var application = new Sage.Accounting.Application();
            // Connect comes first; the company list is read from the connected application.
            application.Connect();
            // Single throws unless exactly one company has this name.
            application.ActiveCompany = application.Companies.Single(c => c.Name == company);

            var entry = new LogEventInfo(LogLevel.Info, "Plugin", "order " + id + " created");
            // Module, Entity and Key travel with the event as its properties.
            entry.Properties["Module"] = "SOP";
            entry.Properties["Entity"] = "SOPOrder";
            entry.Properties["Key"] = id;
            LogManager.GetLogger("Plugin").Log(entry);
        }
    }

    public class Subscriber : IMessageRegistration
    {
        /// <summary>
        /// Subscribes to nothing.
        /// </summary>
        public void SubscribeToMessages() { }
    }
}
