// Swashbuckle's package registers SwaggerConfig before the application starts.
[assembly: System.Web.PreApplicationStartMethod(typeof(Draroro.Sage200.WebAPI.SwaggerConfig), "Register")]
