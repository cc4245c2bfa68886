namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>How one environment check came out.</summary>
public enum CheckOutcome
{
    Pass = 0,
    Warning = 1,
    Fail = 2,
}
