/*
 * Fetches the Sage 200 license for an account number with a GET to api/sage200license under a 5000
 * ms timeout. It copies the status, body and error into a LicenseApiResponse.
 */
using System.Net;
using System.Net.Http;
using Draroro.Models;

namespace Draroro.Sage200.Licensing
{
  public class LicenseApiResponse
  {
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// Whether the request was successful
    /// </summary>
    public bool IsSuccessful { get; set; }

    public string Content { get; set; }

    public string ErrorMessage { get; set; }

    public Sage200License License { get; set; }

  }

  public static class LicenseApi
  {
    public const string DefaultBaseUrl = "https://api.vendor.example";

    public const int TimeoutMs = 5000;

    public static LicenseApiResponse Get(string accountNumber, string baseUrl = DefaultBaseUrl)
    {
      var request = new SimpleApiClient(HttpMethod.Get, baseUrl, $"api/sage200license")
        .WithQueryParam("accountNumber", accountNumber)
        .WithTimeout(TimeoutMs);

      var response = request.Go();

      var tRes = new LicenseApiResponse
      {
        StatusCode = response.StatusCode,
        IsSuccessful = response.IsSuccessful,
        Content = response.Content,
        ErrorMessage = response.ErrorMessage
      };

      // License is deserialized only on success. On failure it stays null, and callers have to
      // read ErrorMessage or StatusCode instead.
      if (response.IsSuccessful)
      {
        tRes.License = JsonWrapper.Deserialize<Sage200License>(response.Content);
      }

      return tRes;
    }
  }
}
