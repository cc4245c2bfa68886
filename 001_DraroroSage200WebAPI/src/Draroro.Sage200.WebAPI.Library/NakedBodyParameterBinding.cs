using System;
using System.Threading.Tasks;

namespace Draroro.Sage200.WebAPI.Models
{
	using System;
	using System.Net.Http;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Web.Http;
	using System.Web.Http.Controllers;
	using System.Web.Http.Metadata;

	/// <summary>
	///     Class to provide custom binding to bind the body of the request to a single value i.e.
	///     a string or a byte array.
	/// </summary>
	public class NakedBodyParameterBinding : HttpParameterBinding
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="NakedBodyParameterBinding"/> class.
		/// </summary>
		/// <param name="descriptor">The descriptor.</param>
		public NakedBodyParameterBinding(HttpParameterDescriptor descriptor)
			: base(descriptor)
		{
		}

		/// <summary>
		///     Gets a value indicating whether [will read body].
		/// </summary>
		/// <value>
		///     <c>true</c> if [will read body]; otherwise, <c>false</c>.
		/// </value>
		public override bool WillReadBody
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		///     Executes the binding.
		/// </summary>
		/// <param name="metadataProvider">The meta-data provider.</param>
		/// <param name="actionContext">The action context.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		///     Task that retrieves the value.
		/// </returns>
		public override Task ExecuteBindingAsync(
			ModelMetadataProvider metadataProvider,
			HttpActionContext actionContext,
			CancellationToken cancellationToken)
		{
			if (actionContext.Request.Method == HttpMethod.Get)
				return EmptyTask.Start();

			var descriptorType = Descriptor.ParameterType;
			if (descriptorType == typeof(string))
			{
				return actionContext.Request.Content.ReadAsStringAsync().ContinueWith(
					task => SetValue(actionContext, task.Result), cancellationToken);
			}

			if (descriptorType == typeof(byte[]))
			{
				return actionContext.Request.Content.ReadAsByteArrayAsync().ContinueWith(
					task => SetValue(actionContext, task.Result), cancellationToken);
			}

			throw new InvalidOperationException(
				"Only string and byte[] are supported for [NakedBody] parameters");
		}
	}

	/// <summary>
	///     Class that represents an attribute used for custom binding.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	public sealed class NakedBodyAttribute : ParameterBindingAttribute
	{
		/// <summary>
		///     Gets the parameter binding.
		/// </summary>
		/// <param name="parameter">The parameter descriptor.</param>
		/// <returns>
		///     An instance of <see cref="HttpParameterBinding"/> with the proper parameter binding.
		/// </returns>
		public override HttpParameterBinding GetBinding(HttpParameterDescriptor parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentException("Invalid parameter");
			}

			return new NakedBodyParameterBinding(parameter);
		}
	}
}
