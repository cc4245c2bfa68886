using System;
using System.Web.Http;
using Draroro.Sage200.Models;
using Draroro.Sage200.WebAPI.Models;

// The test plugin: the site loads this assembly from bin/Plugins.
namespace Draroro.Sage200.WebAPI.Tests
{
    [Authorize]
    public class pingController : ApiController
    {
        public string Get(string company) => company;
    }

    // Auth:DisableFor names it.
    [Authorize]
    public class openController : ApiController
    {
        public string Get(string company) => company;
    }

    // Plugins:DisableControllers names it.
    public class hiddenController : ApiController
    {
        public string Get(string company) => company;
    }

    public class echoController : ApiController
    {
        public string Post(string company, [NakedBody] string body) => body;
    }

    // Its action cannot be described: the parameter's attribute throws.
    public class brokenController : ApiController
    {
        public string Get(string company, [Throwing] string id) => company;
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ThrowingAttribute : Attribute
    {
        public ThrowingAttribute() => throw new InvalidOperationException("broken on purpose");
    }

    public class Subscriber : IMessageRegistration
    {
        public void SubscribeToMessages() { }
    }
}
