/*
 * Holds the shared fonts, status glyphs and colours that the setup screens draw with. Every member
 * is a constant or a static readonly value, so each Font is created once and reused by every
 * control that takes it for the life of the process.
 */
using System.Drawing;

namespace Draroro.Sage200.WebAPI.Setup.Ui;

/// <summary>Where the look comes from: the fonts, the glyphs, and the pass/warn/fail colours.</summary>
internal static class Theme
{
    /// <summary>
    /// Glyphs go straight into label text; SetupForm prefixes finished rail steps with Tick and two
    /// spaces.
    /// </summary>
    public const string Tick = "✔";
    public const string Cross = "✖";
    public const string Bang = "!";
    public const string Dot = "●";

    public static readonly Font Body = new("Segoe UI", 9.75f);
    public static readonly Font BodyBold = new("Segoe UI", 9.75f, FontStyle.Bold);
    public static readonly Font Small = new("Segoe UI", 8.75f);
    public static readonly Font Heading = new("Segoe UI Semibold", 15f);
    public static readonly Font SubHeading = new("Segoe UI", 10f);
    public static readonly Font Rail = new("Segoe UI", 9.75f);
    public static readonly Font RailCurrent = new("Segoe UI Semibold", 9.75f);
    public static readonly Font RailTitle = new("Segoe UI Semibold", 11.5f);
    /// <summary>
    /// A fixed-width bold face, so every character shown in it takes the same width.
    /// </summary>
    public static readonly Font Secret = new("Consolas", 12f, FontStyle.Bold);
    public static readonly Font Glyph = new("Segoe UI Symbol", 11f, FontStyle.Bold);

    public static readonly Color RailBack = Color.FromArgb(31, 42, 48);
    public static readonly Color RailText = Color.FromArgb(160, 174, 182);
    public static readonly Color RailCurrentText = Color.White;
    public static readonly Color Accent = Color.FromArgb(46, 125, 91);
    public static readonly Color AccentLight = Color.FromArgb(232, 244, 238);
    public static readonly Color Text = Color.FromArgb(33, 37, 41);
    public static readonly Color Quiet = Color.FromArgb(96, 104, 112);
    /// <summary>
    /// Pass, Warn and Fail are the status colours; RailBack, RailText and RailCurrentText style the
    /// step rail in SetupForm.
    /// </summary>
    public static readonly Color Pass = Color.FromArgb(31, 133, 74);
    public static readonly Color Warn = Color.FromArgb(176, 112, 0);
    public static readonly Color Fail = Color.FromArgb(192, 41, 41);
    public static readonly Color Border = Color.FromArgb(214, 219, 223);
    public static readonly Color Footer = Color.FromArgb(244, 246, 247);
}
