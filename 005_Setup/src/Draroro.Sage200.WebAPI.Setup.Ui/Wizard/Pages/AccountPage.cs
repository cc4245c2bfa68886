/*
 * Collects the pool account's name and password and, on Next, has Session.Backend.CheckAccount
 * judge them off the UI thread. Rejected keeps the user on the page, Unverified needs a Yes in a
 * warning box, and any other verdict passes. On a first install, a name typed without a backslash
 * that came out as a local account on a domain member needs one more Yes. Only then is
 * Session.Account set, from the qualified name the check returned.
 */
using System.Windows.Forms;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>
/// Takes the account the site's pool runs as: the account that signs in to Sage 200 and reaches the
/// database. Checked before it is stored.
/// </summary>
internal sealed class AccountPage : WizardPage
{
    /// <summary>
    /// True when replacing the account: it changes the wording, prefills the name and skips the
    /// local-account question in OnNextAsync.
    /// </summary>
    private readonly bool changing;
    private readonly TextBox user;
    private readonly TextBox password;
    private readonly Label result;
    private AccountCheck? lastCheck;

    public AccountPage(SetupSession session, bool changing) : base(session)
    {
        this.changing = changing;

        AddText(changing
            ? "The account the web service runs as. Enter the same account with its new password after a password change, or another account. It must be a Sage 200 user with access to the companies the API serves."
            : "The web service runs as this Windows account. It signs in to Sage 200 as it, so it must be a Sage 200 user with access to the companies the API serves, and it reaches the Web API's database with Windows authentication.");

        // A bare account is taken as a local account: show the answer with the computer's own domain in it.
        string domain = Environment.UserDomainName;
        // On a workgroup machine, or when signed in locally, the user's domain equals the computer
        // name, so a placeholder is shown instead: domain SRV01 on machine srv01 matches
        // case-insensitively and gives YOURDOMAIN\sageapi.
        string copy = string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? "YOURDOMAIN" : domain;
        AddText($"Enter it with its domain: {copy}\\sageapi. Only for a local account on this server use {Environment.MachineName}\\user; a name without a domain is taken as a local account.", color: Theme.Quiet);

        var grid = FormGrid();
        // The password is never prefilled, and a missing stored name becomes an empty box.
        user = new TextBox { Width = 300, Text = changing ? session.Snapshot.PoolUser ?? "" : "" };
        password = new TextBox { Width = 300, UseSystemPasswordChar = true };
        // Any edit clears the old verdict and raises StateChanged so the form re-reads CanGoNext.
        user.TextChanged += (_, _) => Changed();
        password.TextChanged += (_, _) => Changed();
        AddRow(grid, "Account", user);
        AddRow(grid, "Password", password);
        Add(grid, 8);

        result = AddText("");

        AddText("Use a dedicated account whose password does not expire: when its password changes, run Setup again and choose Change the account or password.", color: Theme.Quiet);
    }

    public override string StepName => changing ? "Account" : "Web service account";
    public override string Heading => changing ? "Change the web service's account" : "The account the web service runs as";
    public override string SubHeading => "A Windows account that is a Sage 200 user.";

    /// <summary>
    /// The name is trimmed for this test but the password is not, so a password made only of spaces
    /// still enables Next.
    /// </summary>
    public override bool CanGoNext => user.Text.Trim().Length > 0 && password.Text.Length > 0;

    public override async Task<bool> OnNextAsync()
    {
        result.Text = "Checking the password with Windows…";
        result.ForeColor = Theme.Quiet;
        // Both values are read here on the UI thread. Only the check itself runs on the thread
        // pool, and the await resumes on the UI thread to update the label.
        string name = user.Text.Trim();
        string secret = password.Text;
        var check = await Task.Run(() => Session.Backend.CheckAccount(name, secret));
        lastCheck = check;

        switch (check.Verdict)
        {
            case AccountVerdict.Rejected:
                result.Text = "✖  " + check.Detail;
                result.ForeColor = Theme.Fail;
                return false;

            case AccountVerdict.Unverified:
                result.Text = "!  " + check.Detail;
                result.ForeColor = Theme.Warn;
                // Any answer but Yes keeps the user on the page with the warning shown.
                if (MessageBox.Show(FindForm(), $"{check.Detail}{Environment.NewLine}{Environment.NewLine}Use {check.Qualified} anyway? If the password is wrong the site will not start.", "Draroro Sage 200 Web API Setup", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    return false;
                break;

            default:
                result.Text = "✔  " + check.Detail;
                result.ForeColor = Theme.Pass;
                break;
        }

        // A name with no domain is taken as the computer's own account. On a domain member, ask whether
        // that was meant.
        if (!changing && PoolAccount.IsLocal(check.Qualified) && !name.Contains('\\') && IsDomainMember())
        {
            // Reached only on a first install, when the check qualified the name as local, the
            // typed name had no backslash, and the computer's domain differs from its name.
            var answer = MessageBox.Show(FindForm(),
                $"'{name}' has no domain, so it is taken as the LOCAL account {check.Qualified}.{Environment.NewLine}{Environment.NewLine}" +
                $"Is that right? For a domain account choose No and type DOMAIN\\{name}.",
                "Draroro Sage 200 Web API Setup", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (answer != DialogResult.Yes)
                return false;
        }

        // The stored name is the qualified one, so a bare sageapi is saved with the domain or
        // computer the check put in front of it.
        Session.Account = new PoolIdentity(check.Qualified, secret);
        // Show the name that will actually be used.
        user.Text = check.Qualified;
        return true;
    }

    private void Changed()
    {
        result.Text = "";
        NotifyChanged();
    }

    /// <summary>Whether this computer is a member of a domain; false on a workgroup machine.</summary>
    private static bool IsDomainMember() =>
        !string.Equals(Environment.UserDomainName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
}
