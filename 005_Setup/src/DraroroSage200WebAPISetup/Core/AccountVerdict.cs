namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>What a check of a Windows account found.</summary>
public enum AccountVerdict
{
    Valid = 0,
    Rejected = 1,
    Unverified = 2,
}
