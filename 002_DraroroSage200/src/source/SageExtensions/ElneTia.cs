using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Sage.Accounting;
using Sage.Common.Logging;

namespace Draroro.Sage200.Assistant
{
    /// <summary>Launcher and configuration for the ElneTia that sits in the Sage application window</summary>
    public static class ElneTia
    {
        static readonly ILogger Logger = LoggingManager.GetLoggerForCurrentType();
        /// <summary>
        /// At least two segments, each a lower case ASCII letter followed by letters or digits,
        /// e.g. "sales.enquiry"; "sales", "Sales.x" and "2x.y" fail.
        /// </summary>
        static readonly Regex PermissionGroupKeyPattern = new Regex(@"^[a-z][a-z0-9]*(\.[a-z][a-z0-9]*)+$", RegexOptions.CultureInvariant);
        static readonly object PermissionGroupLock = new object();
        /// <summary>
        /// Copy-on-write: the list is never changed once published; registration builds a new list
        /// under the lock and swaps the reference, so readers need no lock.
        /// </summary>
        static volatile List<PermissionGroup> permissionGroups = new List<PermissionGroup>();
        static volatile IAssistantSite site;

        /// <summary>Special string that can be returned by <see cref="IAssistantSite"/>
        /// to indicate that the assistant has not been set up</summary>
        public const string NotSetUp = "setup";

        /// <summary>Special string that can be returned by <see cref="IAssistantSite"/>
        /// to indicate that the assistant has been switched off</summary>
        public const string SwitchedOff = "off";

        /// <summary>Special string that can be returned by <see cref="IAssistantSite"/>
        /// to indicate that the assistant has been lent to another app at an unregistered site</summary>
        public const string Copy = "copy";

        /// <summary>Longest permission group key that can be registered</summary>
        public const int MaxPermissionGroupKeyLength = 64;

        /// <summary>The site registered via <see cref="Register"/>, or null if none has been registered</summary>
        internal static IAssistantSite RegisteredSite => site;

        /// <summary>Register the site that will provide 'glue' between Sage and the assistant cloud app</summary>
        /// <param name="Site">Glue</param>
        public static void Register(IAssistantSite Site)
        {
            // The last call wins; passing null leaves RegisteredSite null.
            site = Site;
        }

        /// <summary>Register a permission group so the people who are using Sage can be given individual
        /// capabilities e.g. to enable enquiry messages to be sent from Sage</summary>
        /// <param name="Key">Lower case dot-separated text that uniquely identifies the group and never changes once
        /// you're happy users can make choices against it; can be up to <see cref="MaxPermissionGroupKeyLength"/> characters</param>
        /// <param name="Heading">Optional short text presented in Sage to remind users of the purpose of the group;
        /// derives from <paramref name="Key"/> if omitted</param>
        /// <param name="Description">Optional longer text to remind users of the purpose of the group e.g. naming
        /// the capabilities associated with the group</param>
        /// <returns>True if the group (re)registered cleanly; false if <paramref name="Key"/> is invalid</returns>
        public static bool RegisterPermissionGroup(string Key, string Heading, string Description)
        {
            // Rejects null, empty, longer than 64 characters, or not matching the dotted pattern;
            // nothing is registered in that case.
            if (!IsValidPermissionGroupKey(Key)) 
            {
                Logger.Warn("Ignored permission group '" + (Key ?? "(null)") + "'): key must be lower case dot-separated text up to " + MaxPermissionGroupKeyLength + " characters");
                return false;
            }

            // Built outside the lock to keep the lock short. Heading falls back to the key with
            // dots as spaces, e.g. "sales.enquiry" gives "sales enquiry"; a null Description
            // becomes empty.
            var Group = new PermissionGroup(Key, string.IsNullOrWhiteSpace(Heading) ? Key.Replace('.', ' ') : Heading.Trim(), (Description ?? string.Empty).Trim());
            lock (PermissionGroupLock) 
            {
                // Copy rather than edit in place, because readers may be enumerating the current
                // list without the lock.
                var NewList = new List<PermissionGroup>(permissionGroups);
                // Keys compare ordinally, so re-registering the same key replaces the group at its
                // original position instead of adding a duplicate.
                var Index = NewList.FindIndex(g => string.Equals(g.Key, Key, StringComparison.Ordinal));
                if (Index >= 0) 
                {
                    NewList[Index] = Group;
                } 
                else 
                {
                    NewList.Add(Group);
                }
                // Publishing the reference last means a reader sees either the old list or the
                // complete new one, never a half-built one.
                permissionGroups = NewList;
            }
            return true;
        }

        /// <summary>All permission groups registered so far; the list is read-only but updated each time
        /// a new group is registered (or re-registered)</summary>
        public static IReadOnlyList<PermissionGroup> PermissionGroups => permissionGroups.AsReadOnly();

        /// <summary>First group with the specified key, if registered</summary>
        /// <param name="Key">Key to search for</param>
        /// <returns>Group or null if no group with this key exists</returns>
        public static PermissionGroup FindPermissionGroup(string Key)
        {
            // Reads whichever list is current without locking; a null or unknown key gives null.
            return permissionGroups.Find(g => string.Equals(g.Key, Key, StringComparison.Ordinal));
        }

        /// <summary>Validate the form of a permission group key</summary>
        /// <param name="Key">Key to test</param>
        /// <returns>True if the key can be used to register/find a permission group</returns>
        public static bool IsValidPermissionGroupKey(string Key)
        {
            // The length limit is checked before the regex, so overlong keys never reach it.
            return Key != null && Key.Length > 0 && Key.Length <= MaxPermissionGroupKeyLength && PermissionGroupKeyPattern.IsMatch(Key);
        }

        /// <summary>The user is ready to open the assistant - show it</summary>
        /// <param name="Owner">Sage window</param>
        public static void Open(IWin32Window Owner) => Open(Owner, null, null);

        /// <summary>The user is ready to open the assistant - show it with a record context</summary>
        /// <param name="Owner">Sage</param>
        /// <param name="RecordJson">Optional JSON object describing the record in view e.g. {"type":"custcheck.cashSale","ref":"S01234","value":99.98}; blank or null to open the neutral shell</param>
        /// <param name="RecordQuery">Optional text appended to the site URL when the assistant opens in a standalone browser</param>
        public static void Open(IWin32Window Owner, string RecordJson, string RecordQuery)
        {
            Launcher.Open(Owner, RecordJson, RecordQuery);
        }

        /// <summary>A reference to the native Sage desktop window, or null if it can't be found</summary>
        /// <returns>The Sage Desktop form</returns>
        public static Form DesktopForm() => DesktopButtonInjection.FindDesktop();

        /// <summary>Shrink the supplied form so the native Sage desktop window is no longer completely
        /// hidden behind it</summary>
        /// <param name="SageForm">Sage Form/desktop window</param>
        public static void MakeRoom(Form SageForm) => Launcher.MakeRoom(SageForm);

        /// <summary>Database name for the business site Sage is currently signed into, null if not signed in yet</summary>
        /// <returns>Database name</returns>
        public static string ActiveDatabase()
        {
            return Launcher.ActiveDatabase();
        }

        /// <summary>Quote text for safe inclusion as a JSON string value within a hand off context</summary>
        /// <param name="Text">Potentially multi-line text, or null</param>
        /// <returns>Double quoted text safe for JSON e.g. can span multiple lines</returns>
        /// <remarks>Handles backslash and quote characters, and the control, line and paragraph separators</remarks>
        public static string Quote(string Text)
        {
            var b = new System.Text.StringBuilder("\"");
            foreach (var c in Text ?? string.Empty)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case var u when (u < ' ' || u == '\u2028' || u == '\u2029'): 
                        b.AppendFormat("\\u{0:X4}", (int) u); break;
                    default: b.Append(c); break;
                }
            }
            return b.Append('"').ToString();
        }
    }

    /// <summary>A labelled group of capabilities registered by an add-in so the people who use Sage can be
    /// given individual capabilities e.g. to enable enquiry messages to be sent from Sage</summary>
    public sealed class PermissionGroup
    {
        /// <param name="Key">Lower case dot-separated unique identifier that never changes once defined</param>
        /// <param name="Heading">Short label to remind people of the purpose of the group</param>
        /// <param name="Description">Longer text e.g. naming the capabilities associated with the group</param>
        public PermissionGroup(string Key, string Heading, string Description)
        {
            this.Key = Key;
            this.Heading = Heading;
            this.Description = Description;
        }

        /// <summary>Lower case dot-separated unique identifier that never changes once defined</summary>
        public string Key { get; }

        /// <summary>Short label to remind people of the purpose of the group</summary>
        public string Heading { get; }

        /// <summary>Longer text e.g. naming the capabilities associated with the group</summary>
        public string Description { get; }
    }

    /// <summary>Creates the ElneTia launcher glyph in a single colour on a transparent background, with
    /// frames that breathe so the idle glyph can pulse</summary>
    public static class AssistantIcon
    {
        /// <summary>Size in device pixels for the generated glyph</summary>
        const int IconSize = 16;

        /// <summary>Fraction of the ring extent used to inset the Bezier corner of each rounded side</summary>
        const float CornerFilletFraction = 0.16f;

        /// <summary>Smallest size the edge rings shrink to at the trough of the breath, as a fraction of the rest size</summary>
        const double EdgeBreathMinimum = 0.8;

        /// <summary>Smallest size the faster node ring shrinks to at the trough of its pulse, as a fraction of the rest size</summary>
        const double NodePulseMinimum = 0.3;

        /// <summary>Half-width of a node crest as a fraction of a cycle</summary>
        const double NodePulseWidth = 0.15;

        /// <summary>Glyph colour for a dark theme</summary>
        public static readonly Color DarkThemeGlyph = Color.FromArgb(253, 253, 253);

        /// <summary>Glyph colour for a light theme</summary>
        public static readonly Color LightThemeGlyph = Color.FromArgb(77, 79, 83);

        /// <summary>Generate the graph glyph in a highlight for the toolstrip in its default state</summary>
        /// <param name="Glyph">Colour to draw the graph glyph in</param>
        /// <returns>A 16x16 32bpp image with a transparent background</returns>
        public static Bitmap Create(Color Glyph) => Create(Glyph, 0d);

        /// <summary>Generate one frame of the breathing glyph at the given fraction of a cycle (0-1); a small run
        /// of frames cycled forever gives the idle glyph a living pulse</summary>
        /// <param name="Glyph">Colour to draw the graph glyph in</param>
        /// <param name="Phase">Position within the breath, 0-1 (one full breath per unit)</param>
        /// <returns>A 16x16 32bpp image with a transparent background</returns>
        public static Bitmap Create(Color Glyph, double Phase)
        {
            // Edge eases from 1 at phase 0 to 0.8 at phase 0.5. Node uses twice the angle, so it
            // bottoms out at 0.3 at phases 0.25 and 0.75 and is back to 1 at 0.5. Phase 0 gives
            // both at rest size 1.
            var p = 2 * Math.PI * Phase;
            var Edge = (float) (1 - (1 - EdgeBreathMinimum) * (1 - Math.Cos(p)) / 2);
            var Node = (float) (1 - (1 - NodePulseMinimum) * (1 - Math.Cos(2 * p)) / 2);
            // The caller owns the returned bitmap and must dispose it.
            var Image = new Bitmap(IconSize, IconSize, PixelFormat.Format32bppArgb);
            using (var Graphics = global::System.Drawing.Graphics.FromImage(Image))
            using (var Brush = new SolidBrush(Glyph))
            {
                Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                Graphics.Clear(Color.Transparent);

                // Large ring breathes with the edge cycle, the small ring with the faster node cycle
                using (var Path = NodeRing(6.5f, 9.5f, 6.4f * Edge))
                    Graphics.FillPath(Brush, Path);
                // At rest the large ring spans 0.1 to 12.9 across and 3.1 to 15.9 down, and the
                // small ring reaches 15.9 across, so both fit the 16 pixel icon.
                using (var Path = NodeRing(12.6f, 3.4f, 3.3f * Node))
                    Graphics.FillPath(Brush, Path);

                // Corner nodes peak on their own, a quarter and three quarters of the way through the cycle
                NodeDot(Graphics, Brush, 2.6f, 2.6f, NodePhase(Phase, 0.25));
                // Crests at 0.25 and 0.75 with a half-width of 0.15 cover 0.1 to 0.4 and 0.6 to
                // 0.9. Neither crosses 0 or 1, so no wrap-around is needed for phases in 0-1.
                // Phases outside 0-1 draw no corner dots, because NodePhase does not wrap.
                NodeDot(Graphics, Brush, 13.2f, 13.2f, NodePhase(Phase, 0.75));
            }
            return Image;
        }

        /// <summary>How far a node is pulled out of rest, 0 (resting) to 1 (full crest), so
        /// each node peaks on its own</summary>
        /// <param name="Phase">Current position within the breath, 0-1</param>
        /// <param name="Offset">Where this node's crest lands within the breath, 0-1</param>
        /// <returns>Node phase bump, 0-1</returns>
        static float NodePhase(double Phase, double Offset)
        {
            // Raised cosine over distance from the crest. Example: phase 0.3 with offset 0.25
            // gives d 0.333 and a bump of (1 + cos 60°) / 2 = 0.75; a distance of 0.15 or more
            // gives 0.
            var d = Math.Abs(Phase - Offset) / NodePulseWidth;
            if (d >= 1) return 0;
            return (float) ((1 + Math.Cos(Math.PI * d)) / 2);
        }

        /// <summary>Fill a node of breathing size, or nothing if the node is at rest</summary>
        /// <param name="Graphics">Target surface</param>
        /// <param name="Brush">Fill brush</param>
        /// <param name="X">Node centre on the icon x axis</param>
        /// <param name="Y">Node centre on the icon y axis</param>
        /// <param name="Bump">Node phase 0-1 from the pulse; scales the full node size</param>
        static void NodeDot(Graphics Graphics, Brush Brush, float X, float Y, float Bump)
        {
            // A zero bump would give a degenerate zero-size path, so nothing is drawn.
            if (Bump <= 0) return;
            // Full size 2.4 keeps the dots inside the icon: 2.6 ± 2.4 spans 0.2 to 5.0, and 13.2 ±
            // 2.4 spans 10.8 to 15.6.
            using (var Path = NodeRing(X, Y, 2.4f * Bump))
                Graphics.FillPath(Brush, Path);
        }

        /// <summary>Create a node ring path: four poles at the given extent from a node centre form a diamond,
        /// with each side bowed in by a Bezier curve</summary>
        /// <param name="X">Node centre on the icon x axis</param>
        /// <param name="Y">Node centre on the icon y axis</param>
        /// <param name="Extent">Half extent of the node ring</param>
        /// <returns>A new closed path; the caller owns disposing it</returns>
        static GraphicsPath NodeRing(float X, float Y, float Extent)
        {
            var Half = Extent;
            // The control point sits 16% of the extent from the centre on each diagonal, so every
            // side bows inwards towards the centre. Example: extent 6.4 gives 1.024.
            var In = Extent * CornerFilletFraction;
            var Left = new PointF(X - Half, Y);
            var Right = new PointF(X + Half, Y);
            var Above = new PointF(X, Y - Half);
            var Below = new PointF(X, Y + Half);

            var Path = new GraphicsPath();
            // Clockwise on screen (y grows downwards): each curve starts at the pole where the
            // previous one ended, so the figure stays one continuous outline before CloseFigure.
            AddFillet(Path, Above, Right, new PointF(X + In, Y - In));
            AddFillet(Path, Right, Below, new PointF(X + In, Y + In));
            AddFillet(Path, Below, Left, new PointF(X - In, Y + In));
            AddFillet(Path, Left, Above, new PointF(X - In, Y - In));
            Path.CloseFigure();
            return Path;
        }

        /// <summary>Add a curved side between two node poles, using the corner as both Bezier control points</summary>
        /// <param name="Path">Path being built</param>
        /// <param name="From">One node pole</param>
        /// <param name="To">The adjacent node pole around the ring (clockwise)</param>
        /// <param name="Corner">Control point the side curves towards</param>
        static void AddFillet(GraphicsPath Path, PointF From, PointF To, PointF Corner)
        {
            Path.AddBezier(From, Corner, Corner, To);
        }
    }
}
