using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>What a check of a Windows account found: the verdict, the account as DOMAIN\name, and why.</summary>
public sealed record AccountCheck(AccountVerdict Verdict, string Qualified, string Detail);

/// <summary>The Windows account an application pool runs as.</summary>
public static class PoolAccount
{
    private const int LogonNetwork = 3;
    private const int LogonProviderDefault = 0;
    private const int ErrorLogonFailure = 1326;

    /// <summary>Signs in as the account once, so a wrong name or password is found before the pool is set to it.</summary>
    public static AccountCheck Check(string userName, string password)
    {
        string qualified = Qualify(userName);
        int slash = qualified.IndexOf('\\');
        string domain = qualified[..slash], name = qualified[(slash + 1)..];
        try
        {
            if (LogonUser(name, domain, password, LogonNetwork, LogonProviderDefault, out IntPtr token))
            {
                CloseHandle(token);
                return new AccountCheck(AccountVerdict.Valid, qualified, "Windows accepted the password of " + qualified + ".");
            }

            int error = Marshal.GetLastWin32Error();
            return error == ErrorLogonFailure
                ? new AccountCheck(AccountVerdict.Rejected, qualified, "Windows refused " + qualified + ": the name or the password is wrong.")
                : new AccountCheck(AccountVerdict.Unverified, qualified, $"Windows could not check {qualified}: {new Win32Exception(error).Message}");
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            return new AccountCheck(AccountVerdict.Unverified, qualified, $"This machine has no Windows sign-in to check {qualified} with.");
        }
    }

    /// <summary>Whether the account is one of this computer's own.</summary>
    public static bool IsLocal(string qualified) =>
        qualified.StartsWith(Environment.MachineName + "\\", StringComparison.OrdinalIgnoreCase);

    /// <summary>DOMAIN\name: a name without a domain, or with ".", is this computer's own account.</summary>
    private static string Qualify(string userName)
    {
        string name = userName.Trim();
        if (name.StartsWith(@".\", StringComparison.Ordinal))
            name = name[2..];
        return name.Contains('\\') ? name : Environment.MachineName + "\\" + name;
    }

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);
}
