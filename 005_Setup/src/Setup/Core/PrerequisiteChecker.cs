/*
 * Builds the server checks shown before an install as exactly three rows: Sage 200 itself, its
 * common settings file, and the IIS web sites. Each row is Pass, Warning or Fail, with a detail
 * saying what was found or what to do next.
 */
namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>One line of the server checks.</summary>
public sealed record CheckResult(string Name, CheckOutcome Outcome, string Detail);

/// <summary>The server checks before an install: Sage 200, its common settings, and IIS.</summary>
public static class PrerequisiteChecker
{
    /// <summary>
    /// A null sageRoot or settings counts as missing, and an empty sites list is read as IIS having
    /// no site or not being installed.
    /// </summary>
    public static IReadOnlyList<CheckResult> Run(string? sageRoot, SageCommonSettings? settings, IReadOnlyList<string> sites)
    {
        var results = new List<CheckResult>
        {
            sageRoot is null
                ? new("Sage 200", CheckOutcome.Fail, "Sage 200 App Services is not installed on this server: run Setup on the Sage 200 server.")
                : new("Sage 200", CheckOutcome.Pass, "App Services at " + sageRoot),
        };

        // The detail names the root when there is one: with root C:\Sage it ends "was not found
        // under C:\Sage.", otherwise just "was not found."
        if (settings is null)
            results.Add(new("Sage 200 settings", CheckOutcome.Fail, "Sage200CommonAppSettings.config was not found" + (sageRoot is null ? "." : " under " + sageRoot + ".")));
        else if (string.IsNullOrEmpty(settings["ServiceBaseAddress"]))
            results.Add(new("Sage 200 settings", CheckOutcome.Warning, settings.Path + " has no ServiceBaseAddress: the Web API will not find Sage's services."));
        else
            results.Add(new("Sage 200 settings", CheckOutcome.Pass, "Sage services at " + settings["ServiceBaseAddress"]));

        results.Add(sites.Count == 0
            ? new("IIS", CheckOutcome.Fail, "IIS has no web site (or is not installed): add the Web Server (IIS) role with ASP.NET 4.8, then Check again.")
            : new("IIS", CheckOutcome.Pass, "Web sites: " + string.Join(", ", sites)));

        return results;
    }
}
