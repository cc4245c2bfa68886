/*
 * Adds an assistant icon to a Windows Forms form the first time it appears and, when the icon is
 * clicked, opens the assistant with a JSON snapshot of that form's settings. Attach hooks the
 * form's Shown event. The handler asks DisarmReason whether the icon belongs on this form and, if
 * it does, adds it through BannerIcon.Add with a click handler bound to the same form. OnClick
 * builds the JSON through SettingsJson and opens the assistant with it. Failures on both paths are
 * logged and not rethrown.
 */
using System;
using System.Windows.Forms;
using Sage.Common.Logging;
using Draroro.Sage200;
using Draroro.Sage200.Assistant;
using Draroro.Sage200.Licensing;

/// <summary>
/// Puts the ElneTia status icon on a form once it is shown, and opens
/// the settings assistant for that form when the icon is clicked.
/// </summary>
internal static class BannerHost
{
    internal const string IconName = "elneTiaSettingsIcon";
    internal const string SettingsTooltip = "Ask ElneTia about these settings";
    internal const string ScreenTooltip = "Ask ElneTia about this screen";

    private static readonly ILogger Log = LoggingManager.GetLoggerForCurrentType();

    public static void Attach(Form form)
    {
        // A null form is ignored and nothing is subscribed.
        if (form == null) return;

        // Form.Shown is raised only the first time a form is displayed, so the icon is added at
        // most once per form instance, even if the form is hidden and shown again.
        form.Shown += delegate(object sender, EventArgs e)
        {
            // Exceptions are caught and logged so that a failure to add the icon does not
            // propagate out of the Shown handler.
            try { AddDraroroStatus(form); }
            catch (Exception ex) { Log.Error("ElneTia could not draw its logo for " + form.GetType().Name, ex); }
        };
    }

    internal static ButtonBase AddDraroroStatus(Form form)
    {
        // A non-null reason means the icon is skipped: the reason is logged at debug level and
        // null is returned instead of a button.
        string reason = DisarmReason(form);
        if (reason != null) { Log.Debug("ElneTia button for " + form.GetType().FullName + " - " + reason); return null; }

        // The second text depends on whether this is a settings form. The click delegate captures
        // this form, so OnClick opens the assistant for it.
        return Draroro.Sage200.Assistant.BannerIcon.Add(form, ma.egt(24003),
            SettingsSnapshot.IsSettings(form) ? ma.egt(23617) : ma.egt(23713),
            new EventHandler(delegate(object sender, EventArgs e) { OnClick(form); }));
    }

    // Why the button is not shown on this form; null means it may be shown.
    internal static string DisarmReason(Form form)
    {
        // Checks run in a fixed order and the first one that fails supplies the reason. A licensed
        // form whose licence check has not finished is refused before any other state is
        // inspected.
        BaseLicensedForm licensed = form as BaseLicensedForm;
        if (licensed != null && !licensed.LicenseCheckComplete) return ma.egt(23654);

        // Settings forms skip the next two form-type requirements. Any other form must derive from
        // BaseLicensedForm and must also pass SettingsSnapshot's own-form check.
        bool isSettings = SettingsSnapshot.IsSettings(form);
        if (!isSettings && licensed == null) return ma.egt(23562);
        if (SettingsSnapshot.AddOnFor(form) == null) return ma.egt(23601);
        if (!isSettings && !SettingsSnapshot.IsDraroroForm(form)) return ma.egt(24452);

        // The active company is needed for the licence type lookup, so with no active company the
        // icon is refused.
        Sage.Accounting.Company company = Sage.Accounting.Application.StaticActiveCompany;
        if (company == null) return ma.egt(24498);

        string licenseType = Settings.For(company).LicenseTypeFlag;
        // Either of two licence type flag values blocks the icon for the whole company.
        if (licenseType == ma.egt(24386) || licenseType == ma.egt(24403)) return ma.egt(11548);

        // The snapshot is taken only for settings forms, and only after every other check has
        // passed. An empty snapshot gives nothing to ask about, so the icon is refused.
        if (isSettings && SettingsSnapshot.Take(form).ItemCount == 0) return ma.egt(11492);
        return null;
    }

    internal static string SettingsJson(Form form)
    {
        Sage.Accounting.Company company = Sage.Accounting.Application.StaticActiveCompany;
        // configured is false when there is no active company or when its settings hold no licence
        // key. The negated value is what ToJson receives.
        bool configured = company != null && Settings.For(company).LicenseKey != null;

        return SettingsSnapshot.Take(form).ToJson(!configured);
    }

    private static void OnClick(Form form)
    {
        try
        {
            ElneTia.Open(form, SettingsJson(form), null);
        }
        catch (Exception ex)
        {
            // The error is logged and also shown to the user, because this runs inside a click
            // handler where an escaping exception would reach the Windows Forms event loop.
            Log.Error("ElneTia settings assistant could not be opened", ex);
            Draroro.Sage200.Utils.Alert(ex);
        }
    }
}
