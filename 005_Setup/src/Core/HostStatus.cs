/*
 * Immutable record holding one reported snapshot of the web host's state, with its stale files and
 * warnings.
 */
namespace Draroro.Sage200.WebAPI.Setup.Core;

public sealed record HostStatus(
    string Source,
    string? Generation,
    int Loaded,
    string? LastSyncError,
    string SageFolder,
    string Consistency,
    IReadOnlyList<string> StaleInBin,
    IReadOnlyList<string> Warnings);
