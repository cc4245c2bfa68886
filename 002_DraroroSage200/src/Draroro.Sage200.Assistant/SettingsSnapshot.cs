using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Draroro.Sage200.Licensing;

namespace Draroro.Sage200.Assistant
{
    // Folds a settings screen into one value the chat bar can carry: its sections, the
    // settings in them as they stand on screen, and which of them are disabled.
    // Secrets are never read into it; only how many were left out is counted.
    public sealed class SettingsSnapshot
    {
        public const int MaxSections = 40;
        public const int MaxItems = 300;
        public const int MaxTitleLength = 120;
        public const int MaxLabelLength = 120;
        public const int MaxValueLength = 200;
        public const int MaxScreenLength = 80;
        public const int MaxTabLength = 80;
        public const int MaxJsonBytes = 16 * 1024;

        public const string DraroroSage200 = "Draroro Sage 200";
        public const string Retail = "Retail";
        public const string Channels = "Channels";
        public const string PackBench = "Pack Bench";
        public const string Carriers = "Carriers";
        public const string Archiving = "Archiving";

        public const string Ticked = "ticked";
        public const string NotTicked = "not ticked";
        public const string Blank = "(blank)";
        public const string Entered = "(set)";
        public const string ButtonValue = "button";
        public const string Disabled = "disabled";

        public const string MoreLabel = "More settings";

        public const string SecretPattern =
            @"password|passwd|pass ?(code|phrase)|secret|token|api ?key|client ?id|licen[cs]e key|credential|private key|access ?key|bearer|key$";

        public const string SecretValuePattern = @"(password|pwd)\s*=";

        private const string Crumb = " › ";

        // the control state flag that says a control would show if its parents did
        private const int StateVisible = 2;

        private static readonly Regex ValueIsSecret = new Regex(SecretPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex ValueHolds = new Regex(SecretValuePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly Regex EndsInDraroroPanel = new Regex(@"(panel|tabpage|control)\d*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        // forms whose names look like a settings screen but are not one
        private static readonly HashSet<string> ExcludedForms = new HashSet<string>(StringComparer.Ordinal)
        {
            "HistoryList"
        };

        // captions that say nothing about the screen they head
        private static readonly HashSet<string> UninformativeCaptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "", "Panel", "UserControl", "TabPage", "GroupBox", "CheckedListBox", "ListBox"
        };

        // kept out, with anything they hold
        private static readonly HashSet<string> Nested = new HashSet<string>(StringComparer.Ordinal)
        {
            "BackordersRemainingSchedules",
            "HistoryList"
        };

        private static readonly Dictionary<string, string> AddOnForAssembly = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Draroro.Sage200.Eventing", Carriers },
            { "Draroro.Sage200.Secure", Archiving },
            { "EGS.SecureBenchCategory", DraroroSage200 },
            { "ERS.MobileVision.Certona", Channels },
            { "EGS.MobileVision.PackBenchCategory", PackBench },
            { "ERS.MobileVision.PackBench", PackBench }
        };

        // how a namespace or assembly segment is shown when it is not just split into words
        private static readonly Dictionary<string, string> DisplayNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static readonly string[] MintedNamespaces = new[] { "bqsMobile", "EGS_Orders", "EGS_Core", "EGS_Pick", "EGS_Pack", "ERS", "EHS", "ELS", "EWS", "EGS", "Bench" };

        private static MethodInfo getState;
        private static bool getStateLooked;

        private readonly List<SettingsSection> sections = new List<SettingsSection>();

        private SettingsSnapshot()
        {
        }

        public string AddOn { get; private set; }

        public string Screen { get; private set; }

        public string Tab { get; private set; }

        public IList<SettingsSection> Sections
        {
            get { return sections.AsReadOnly(); }
        }

        public string FormClass { get; private set; }

        public int ItemCount { get; private set; }

        public int NotShown { get; private set; }

        public int SecretsLeftOut { get; private set; }

        private sealed class SectionPath
        {
            private readonly string trail;
            private readonly bool selected;
            private readonly SectionPath parent;
            private readonly bool hidden;
            private SettingsSection section;

            public SectionPath(string Path, bool SelectedTab, SectionPath Parent)
            {
                trail = Path;
                selected = SelectedTab;
                parent = Parent;
                // a path is hidden when its own segment looks secret or any parent segment does,
                // so everything beneath a secret group or tab is left out
                hidden = IsSecret(Path) || (Parent != null && Parent.Hidden);
            }

            public string Trail
            {
                get { return trail; }
            }

            public bool Selected
            {
                get { return selected; }
            }

            public SectionPath Parent
            {
                get { return parent; }
            }

            public bool Hidden
            {
                get { return hidden; }
            }

            public SettingsSection Section
            {
                get { return section; }
                set { section = value; }
            }

            public string Last
            {
                get
                {
                    if (string.IsNullOrEmpty(Trail))
                    {
                        return null;
                    }
                    // the last segment after the final crumb; "General › Email" gives "Email", and
                    // a trail without a crumb is returned whole
                    int i = Trail.LastIndexOf(SettingsSnapshot.Crumb, StringComparison.Ordinal);
                    if (i < 0)
                    {
                        return Trail;
                    }
                    return Trail.Substring(i + SettingsSnapshot.Crumb.Length);
                }
            }

            public SectionPath Child(string Name, bool SelectedTab)
            {
                // the root path has no trail, so its children start a trail without a leading
                // crumb
                return new SectionPath(string.IsNullOrEmpty(Trail) ? Name : Trail + SettingsSnapshot.Crumb + Name, SelectedTab, this);
            }
        }

        private sealed class Walker
        {
            private readonly SettingsSnapshot owner;
            private readonly HashSet<Control> groupsSeen = new HashSet<Control>();
            private readonly bool plainForm;
            private string firstTab;
            private Control firstPanel;
            private string panelTitle;
            private int secretsLeftOut;

            public Walker(SettingsSnapshot Owner, bool PlainForm)
            {
                owner = Owner;
                plainForm = PlainForm;
            }

            public string FirstTab
            {
                get { return firstTab; }
                private set { firstTab = value; }
            }

            public Control FirstPanel
            {
                get { return firstPanel; }
                private set { firstPanel = value; }
            }

            public string PanelTitle
            {
                get { return panelTitle; }
                private set { panelTitle = value; }
            }

            public int SecretsLeftOut
            {
                get { return secretsLeftOut; }
                private set { secretsLeftOut = value; }
            }

            public void WalkChildren(Control Panel, SectionPath Path)
            {
                // one control that throws while being read is skipped, not the rest of its
                // siblings
                foreach (Control child in SettingsSnapshot.ReadingOrder(Panel.Controls.Cast<Control>().Where((Control c) => !SkipChildren(c) && SettingsSnapshot.Shows(c))))
                {
                    try
                    {
                        Walk(child, Path);
                    }
                    catch
                    {
                    }
                }
            }

            private bool SkipChildren(Control Control)
            {
                string name = Control.Name ?? string.Empty;
                if (!SettingsSnapshot.Nested.Contains(name))
                {
                    return false;
                }
                // every Nested name is skipped with its children, except
                // BackordersRemainingSchedules on a plain form
                return !plainForm || name != "BackordersRemainingSchedules";
            }

            private void Walk(Control Control, SectionPath Path)
            {
                TabControl tabs = Control as TabControl;
                if (tabs != null)
                {
                    // Tab is taken from the first TabControl met in reading order, even when it
                    // lies inside a panel
                    if (FirstTab == null)
                    {
                        FirstTab = tabs.SelectedTab == null ? string.Empty : SettingsSnapshot.Clean(tabs.SelectedTab.Text);
                    }
                    foreach (TabPage page in tabs.TabPages)
                    {
                        // a page counts as selected only if its whole path is, so a selected tab
                        // inside an unselected tab is not
                        WalkChildren(page, Path.Child(SettingsSnapshot.Clean(page.Text), Path.Selected && tabs.SelectedTab == page));
                    }
                    return;
                }

                if (Control is GroupBox)
                {
                    // on a plain form group boxes add no segment, so all their settings stay in
                    // the enclosing section
                    if (plainForm)
                    {
                        WalkChildren(Control, Path);
                        return;
                    }
                    string head = SettingsSnapshot.Clean(Control.Text);
                    // on a settings screen a captioned group box opens its own section, unless the
                    // caption is blank or repeats the last segment, which would give "Email ›
                    // Email"
                    WalkChildren(Control, head.Length == 0 || string.Equals(head, Path.Last, StringComparison.OrdinalIgnoreCase) ? Path : Path.Child(head, Path.Selected));
                    return;
                }

                // such a panel is titled by SectionTitle; the first one met also gives the
                // snapshot its Tab and screen area
                if (Control is UserControl && Control.GetType().Name.EndsWith("Panel", StringComparison.Ordinal))
                {
                    string title = SettingsSnapshot.SectionTitle(Control);
                    if (FirstPanel == null)
                    {
                        FirstPanel = Control;
                        PanelTitle = title;
                    }
                    WalkChildren(Control, Path.Child(title, Path.Selected));
                    return;
                }

                // RadioButton and CheckBox both derive from ButtonBase, so radios must be caught
                // here before the ButtonBase branch below, and check boxes are split out inside it
                if (Control is RadioButton)
                {
                    AddRadioGroup((RadioButton)Control, Path);
                    return;
                }

                // display-only kinds record nothing, except check boxes always and buttons on a
                // plain form
                if (Control is Label || Control is ButtonBase || Control is PictureBox || Control is ScrollBar || Control is ProgressBar || Control is Splitter || Control is ToolStrip || Control is WebBrowser)
                {
                    if (Control is CheckBox)
                    {
                        AddCheckBox((CheckBox)Control, Path);
                        return;
                    }
                    if (plainForm && Control is ButtonBase)
                    {
                        AddButton(Control, Path);
                    }
                    return;
                }

                // text boxes are only read on a settings screen; on a plain form their contents
                // are left out altogether
                if (Control is TextBoxBase)
                {
                    if (!plainForm)
                    {
                        AddTextBox((TextBoxBase)Control, Path);
                    }
                    return;
                }

                if (Control is ComboBox)
                {
                    // a combo whose type name starts "InmWc" counts as a picked value and is kept
                    // even on a plain form
                    bool complete = Control.GetType().Name.StartsWith("InmWc", StringComparison.Ordinal);
                    // free-typed combo text is marked Typed, so ToJson(true) shows it as "(set)";
                    // a DropDownList value is not
                    bool chosen = ((ComboBox)Control).DropDownStyle == ComboBoxStyle.DropDownList || complete;
                    if (!plainForm || complete)
                    {
                        Add(Path, Control, TitleFor(Control, Path, false), SettingsSnapshot.SettingValue(Control.Text), !chosen);
                    }
                    return;
                }

                // CheckedListBox derives from ListBox, so this test must come before the ListBox
                // one
                if (Control is CheckedListBox)
                {
                    CheckedListBox list = (CheckedListBox)Control;
                    Add(Path, Control, TitleFor(Control, Path, true), list.CheckedItems.Count.ToString() + " of " + list.Items.Count.ToString() + " ticked");
                    return;
                }

                if (Control is ListBox)
                {
                    Add(Path, Control, TitleFor(Control, Path, true), SettingsSnapshot.Counted(((ListBox)Control).Items.Count));
                    return;
                }

                // on a plain form these kinds are skipped; this has to come before the branches
                // below that would otherwise record them
                if (plainForm && (Control is NumericUpDown || Control is DateTimePicker || Control is Sage.Common.Controls.PopupTextBox || Control.GetType().Name.EndsWith("Editor", StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }

                // on a plain form a control whose type name ends in "Button" counts as a button
                // even when it is not a ButtonBase
                if (plainForm && Control.GetType().Name.EndsWith("Button", StringComparison.Ordinal))
                {
                    AddButton(Control, Path);
                    return;
                }

                if (Control is NumericUpDown)
                {
                    Add(Path, Control, TitleFor(Control, Path, false), ((NumericUpDown)Control).Value.ToString(CultureInfo.InvariantCulture));
                    return;
                }

                if (Control is DateTimePicker)
                {
                    DateTimePicker picker = (DateTimePicker)Control;
                    Add(Path, Control, TitleFor(Control, Path, false), picker.ShowCheckBox && !picker.Checked ? "Not set" : SettingsSnapshot.SettingValue(picker.Text));
                    return;
                }

                if (Control is Sage.Common.Controls.PopupTextBox)
                {
                    Add(Path, Control, TitleFor(Control, Path, false), SettingsSnapshot.SettingValue(Control.Text), !IsMasked(Control));
                    return;
                }

                if (Control is Sage.Common.Controls.List)
                {
                    string title = TitleFor(Control, Path, true);
                    Add(Path, Control, plainForm && title == "Rates" ? "Carrier rates" : title, SettingsSnapshot.Counted(SettingsSnapshot.RowCount(Control)));
                    return;
                }

                if (Control is DataGridView)
                {
                    DataGridView grid = (DataGridView)Control;
                    // with AllowUserToAddRows the grid holds an empty new-row line that is not a
                    // setting, so it is not counted
                    Add(Path, Control, TitleFor(Control, Path, true), SettingsSnapshot.Counted(grid.Rows.Count - (grid.AllowUserToAddRows ? 1 : 0)));
                    return;
                }

                if (Control is ListView)
                {
                    Add(Path, Control, TitleFor(Control, Path, true), SettingsSnapshot.Counted(((ListView)Control).Items.Count));
                    return;
                }

                if (Control is TreeView)
                {
                    Add(Path, Control, TitleFor(Control, Path, true), SettingsSnapshot.Counted(((TreeView)Control).Nodes.Count));
                    return;
                }

                if (Control.GetType().Name.EndsWith("Editor", StringComparison.OrdinalIgnoreCase))
                {
                    string tracks = Control.Text;
                    // text shaped like "3 / 10 lines" is a counter, not content, so the visible
                    // inner text boxes are joined with "; " instead
                    if (string.IsNullOrWhiteSpace(tracks) || Regex.IsMatch(tracks, @"^\d+\s/\s\d+\slines?$"))
                    {
                        tracks = string.Join("; ", SettingsSnapshot.Descendants(Control).OfType<TextBoxBase>().Where(SettingsSnapshot.Shows).Select((TextBoxBase t) => t.Text).Where((string t) => !string.IsNullOrWhiteSpace(t)));
                    }
                    Add(Path, Control, TitleFor(Control, Path, false), SettingsSnapshot.SettingValue(tracks), true);
                    return;
                }

                // a container of any other kind adds no path segment; its children land in the
                // current section
                if (Control.HasChildren)
                {
                    WalkChildren(Control, Path);
                    return;
                }

                // only a control that has a caption label and a readable value gets recorded here
                if (!plainForm)
                {
                    AddOther(Control, Path);
                }
            }

            private void AddButton(Control Control, SectionPath Path)
            {
                string text = SettingsSnapshot.Clean(Control.Text);
                // a button whose caption has no letter, such as "..." or "+", says nothing and is
                // not recorded
                if (!text.Any(char.IsLetter))
                {
                    return;
                }
                Record(Path, text, Control.Name, "button", Control.Enabled);
            }

            private void AddCheckBox(CheckBox Box, SectionPath Path)
            {
                string title = SettingsSnapshot.Clean(Box.Text);
                if (title.Length == 0)
                {
                    // a check box with no caption is recorded on a settings screen under a nearby
                    // label or name, and skipped on a plain form
                    if (plainForm)
                    {
                        return;
                    }
                    title = TitleFor(Box, Path, false);
                }
                string value = Box.Checked ? SettingsSnapshot.Ticked : SettingsSnapshot.NotTicked;
                // an indeterminate check box is recorded with the value "button", not as ticked or
                // not ticked
                if (Box.CheckState == CheckState.Indeterminate)
                {
                    value = SettingsSnapshot.ButtonValue;
                }
                Add(Path, Box, title, value);
            }

            private void AddTextBox(TextBoxBase Box, SectionPath Path)
            {
                // text boxes that mask their input with a password char are counted as secrets and
                // never read
                if (Box is System.Windows.Forms.TextBox && (((System.Windows.Forms.TextBox)Box).UseSystemPasswordChar || ((System.Windows.Forms.TextBox)Box).PasswordChar != 0) || Box is System.Windows.Forms.MaskedTextBox && (((System.Windows.Forms.MaskedTextBox)Box).UseSystemPasswordChar || ((System.Windows.Forms.MaskedTextBox)Box).PasswordChar != 0))
                {
                    SecretsLeftOut++;
                    return;
                }
                string text = Box.Text ?? string.Empty;
                // a multiline text longer than MaxValueLength is left out altogether; it is not
                // counted among the secrets or the not shown
                if (Box.Multiline && text.Length > SettingsSnapshot.MaxValueLength)
                {
                    return;
                }
                Add(Path, Box, TitleFor(Box, Path, false), SettingsSnapshot.SettingValue(text), !IsMasked(Box));
            }

            private static bool IsMasked(Control Control)
            {
                string name = Control.GetType().Name;
                return name.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Masked", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("UserID", StringComparison.OrdinalIgnoreCase) >= 0;
            }

            private void AddRadioGroup(RadioButton First, SectionPath Path)
            {
                Control panel = First.Parent;
                // a group is recorded once per parent, from whichever of its radios is walked
                // first
                if (panel == null || !groupsSeen.Add(panel))
                {
                    return;
                }
                // the radio passed in already passed Shows, so group holds at least that one and
                // group[0] exists
                List<RadioButton> group = SettingsSnapshot.ReadingOrder(panel.Controls.OfType<RadioButton>().Where(SettingsSnapshot.Shows)).ToList();
                RadioButton chosen = group.FirstOrDefault((RadioButton r) => r.Checked);

                string name = null;
                if (panel is System.Windows.Forms.Panel && !(panel is TabPage))
                {
                    // a panel holding nothing but the radios says nothing, but its title is beside it
                    name = SettingsSnapshot.LabelFor(panel) ?? SettingsSnapshot.LabelFor(group[0]) ?? Path.Last;
                }
                else if (panel is GroupBox)
                {
                    name = SettingsSnapshot.LabelFor(group[0]) ?? Path.Last;
                }
                else
                {
                    name = SettingsSnapshot.LabelFor(group[0]) ?? Path.Last;
                }
                if (string.IsNullOrEmpty(name))
                {
                    name = "Choice";
                }

                // one radio, or the panel, with a secret-looking name hides the whole group,
                // counted once
                if (SettingsSnapshot.IsSecret(panel.Name) || group.Any((RadioButton r) => SettingsSnapshot.IsSecret(r.Name)))
                {
                    SecretsLeftOut++;
                    return;
                }

                string value = chosen == null ? "Not chosen" : SettingsSnapshot.Clean(chosen.Text);
                // with nothing chosen, the group counts as enabled if any of its radios is
                bool enabled = chosen != null ? chosen.Enabled : group.Any((RadioButton r) => r.Enabled);
                Record(Path, name, panel.Name, value, enabled);
            }

            private void AddOther(Control Control, SectionPath Path)
            {
                string title = SettingsSnapshot.LabelFor(Control);
                if (title == null)
                {
                    return;
                }
                string value = null;
                bool typed = !IsMasked(Control);
                // the first of these that exists and holds a non-blank value is taken; a bool is
                // shown as ticked or not ticked and is never marked Typed
                string[] order = new string[] { "SelectedItem", "SelectedValue", "SelectedText", "Text" };
                Type type = Control.GetType();
                for (int i = 0; i < order.Length; i++)
                {
                    string name = order[i];
                    // when a property is redeclared with "new", the most derived declaration is
                    // the one read, hence the ordering by Depth
                    PropertyInfo found = (from p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                        where p.Name == name && p.GetIndexParameters().Length == 0
                        orderby SettingsSnapshot.Depth(p.DeclaringType) descending
                        select p).FirstOrDefault();
                    if (found == null)
                    {
                        continue;
                    }
                    object taken;
                    try
                    {
                        // a getter that throws just moves on to the next property name
                        taken = found.GetValue(Control, null);
                    }
                    catch
                    {
                        continue;
                    }
                    if (taken is bool)
                    {
                        value = (bool)taken ? SettingsSnapshot.Ticked : SettingsSnapshot.NotTicked;
                        typed = false;
                        break;
                    }
                    if (taken != null && !string.IsNullOrWhiteSpace(taken.ToString()))
                    {
                        value = taken.ToString();
                        break;
                    }
                }
                if (value == null)
                {
                    return;
                }
                Add(Path, Control, title, value, typed);
            }

            private void Add(SectionPath Path, Control Control, string Title, string Value, bool Typed = false)
            {
                Record(Path, Title, Control.Name, Value, Control.Enabled, Typed);
            }

            private void Record(SectionPath Path, string Name, string ControlName, string Text, bool Enabled, bool Typed = false)
            {
                // the path's own Hidden, inherited from every parent segment, hides items even
                // when their own label looks harmless
                bool hiding = Path.Hidden || SettingsSnapshot.IsSecret(Name) || SettingsSnapshot.IsSecret(ControlName) || SettingsSnapshot.IsSecretValue(Text);
                if (hiding)
                {
                    SecretsLeftOut++;
                    return;
                }

                // a section is created only when its first item is recorded, so branches that
                // record nothing leave no empty section; the root path has a null Trail, which
                // Take later fills with the screen name
                if (Path.Section == null)
                {
                    Path.Section = new SettingsSection(Path.Trail, Path.Selected);
                    owner.sections.Add(Path.Section);
                }
                // a missing label becomes "Setting"; a label is cut to MaxLabelLength and a value
                // to MaxValueLength, and an enabled item carries no state
                Path.Section.AddItem(new SettingsItem(SettingsSnapshot.Shorten(string.IsNullOrEmpty(Name) ? "Setting" : Name, SettingsSnapshot.MaxLabelLength), SettingsSnapshot.Shorten(Text ?? string.Empty, SettingsSnapshot.MaxValueLength), Enabled ? null : SettingsSnapshot.Disabled, Typed));
            }

            private static string TitleFor(Control Control, SectionPath Path, bool Heading)
            {
                string title = SettingsSnapshot.LabelFor(Control);
                if (title != null)
                {
                    return title;
                }
                // for lists and grids the section they sit in is a better title than their bound
                // field or control name
                if (Heading && !string.IsNullOrEmpty(Path.Last))
                {
                    return Path.Last;
                }
                // falls back from bound field to control name to section to "Setting", so a title
                // is never null
                return SettingsSnapshot.BoundFieldName(Control) ?? SettingsSnapshot.TitleFromName(Control.Name) ?? Path.Last ?? "Setting";
            }
        }

        private struct Bounds
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public Bounds(int Left, int Top, int Width, int Height)
            {
                this.Left = Left;
                this.Top = Top;
                this.Right = Left + Width;
                this.Bottom = Top + Height;
            }
        }

        public static bool IsSettingsScreen(Form Form)
        {
            if (Form == null)
            {
                return false;
            }
            // a form whose type name ends in panel, tabpage or control, with optional digits, is
            // taken as a settings screen unless it is excluded by name
            if (EndsInDraroroPanel.IsMatch(Form.GetType().Name))
            {
                return !ExcludedForms.Contains(Form.GetType().Name);
            }
            return false;
        }

        public static bool IsSettings(Form Form)
        {
            BaseLicensedForm licensed = Form as BaseLicensedForm;
            // the name test is tried first; a licensed form that fails it can still declare itself
            // through IsSettingsForm
            if (IsSettingsScreen(Form))
            {
                return true;
            }
            if (licensed != null)
            {
                return licensed.IsSettingsForm;
            }
            return false;
        }

        public static bool IsDraroroForm(Form Form)
        {
            string source = Form.GetType().Assembly.GetName().Name;
            if (AddOnForAssembly.ContainsKey(source))
            {
                return true;
            }
            // besides the mapped assemblies, any assembly whose name starts "Draroro." counts
            return source.StartsWith("Draroro.", StringComparison.OrdinalIgnoreCase);
        }

        public static string AddOnFor(Form Form)
        {
            if (Form == null)
            {
                return null;
            }
            BaseLicensedForm licensed = Form as BaseLicensedForm;
            if (licensed != null)
            {
                // a licence feature name is mapped to its add-on, "Triage" to Retail and "Lead
                // Flow" to Channels; any other feature falls back to the assembly table
                string installed = QUAVONEXLicense.FeatureName(licensed.License);
                if (installed == Carriers)
                {
                    return Carriers;
                }
                if (installed == "Triage")
                {
                    return Retail;
                }
                if (installed == Channels || installed == "Lead Flow")
                {
                    return Channels;
                }
                if (installed == PackBench)
                {
                    return PackBench;
                }
                if (installed == Archiving)
                {
                    return Archiving;
                }
            }
            string addOnName;
            return AddOnForAssembly.TryGetValue(Form.GetType().Assembly.GetName().Name, out addOnName) ? addOnName : null;
        }

        public static bool IsSecret(string Text)
        {
            // a trailing colon or space is trimmed first so that "key$" in the pattern matches a
            // caption like "Encryption key:"
            return !string.IsNullOrEmpty(Text) && ValueIsSecret.IsMatch(Text.TrimEnd(':', ' '));
        }

        public static bool IsSecretValue(string Value)
        {
            // catches values that embed a credential, such as a connection string holding
            // "Password="
            return !string.IsNullOrEmpty(Value) && ValueHolds.IsMatch(Value);
        }

        /// <summary>
        /// checks JSON against the shape and limits ToJson keeps; an empty list means no problem
        /// was found
        /// </summary>
        public static IList<string> ContractProblems(string Json)
        {
            List<string> problems = new List<string>();
            int bytes = Encoding.UTF8.GetByteCount(Json ?? string.Empty);
            if (bytes > MaxJsonBytes)
            {
                problems.Add("its JSON is " + MaxJsonBytes.ToString() + " bytes or more");
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                // the JSON reader turns the document into XML elements named after its keys, with
                // array entries as "item" elements, which is why the lookups below use "item"
                using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(Json ?? string.Empty), XmlDictionaryReaderQuotas.Max))
                {
                    doc.Load(reader);
                }
            }
            catch (Exception ex)
            {
                problems.Add("it is not valid JSON: " + ex.Message);
                // nothing else can be checked once the JSON fails to parse
                return problems;
            }

            XmlElement root = doc.DocumentElement;
            Func<XmlNode, string, string> text = delegate(XmlNode node, string name) { return node[name] == null ? null : node[name].InnerText; };

            if (text(root, "kind") != "screen")
            {
                problems.Add("kind is not 'screen'");
            }
            string addOn = text(root, "addOn");
            if (!new[] { DraroroSage200, Retail, SettingsSnapshot.Channels, PackBench, Carriers, Archiving }.Contains(addOn))
            {
                problems.Add("addOn '" + addOn + "' is not an installed Draroro tool");
            }
            string screen = text(root, "screen") ?? string.Empty;
            if (screen.Trim().Length == 0 || screen.Length > MaxScreenLength)
            {
                problems.Add("screen is blank or longer than " + MaxScreenLength.ToString());
            }
            if ((text(root, "tab") ?? string.Empty).Length > MaxScreenLength)
            {
                problems.Add("tab is longer than " + MaxScreenLength.ToString());
            }

            XmlNodeList sections = root["sections"] == null ? null : root["sections"].SelectNodes("item");
            // a screen that lists no sections passes only when it carries a message
            if (sections == null || sections.Count == 0)
            {
                if (string.IsNullOrEmpty(text(root, "message")))
                {
                    problems.Add("it lists no sections and carries no message");
                }
                return problems;
            }
            if (sections.Count > MaxSections)
            {
                problems.Add(sections.Count.ToString() + " sections - more than " + MaxSections.ToString());
            }

            int count = 0;
            foreach (XmlNode section in sections)
            {
                string title = text(section, "title") ?? string.Empty;
                if (title.Length == 0 || title.Length > MaxTitleLength)
                {
                    problems.Add("a section title is blank or longer than " + MaxTitleLength.ToString() + ": '" + title + "'");
                }
                string tab = text(section, "tab");
                if (tab != null && tab != string.Empty)
                {
                    // sections must not carry a tab key; the screen's tab sits at the top level
                    problems.Add("a section keeps the tab '" + tab + "' - a settings section is flat, and one carrying it is treated as a page by a model pointed at this shape");
                }
                IEnumerable items = section["items"] == null ? null : section["items"].SelectNodes("item");
                foreach (XmlNode item in items ?? new XmlNode[0])
                {
                    count++;
                    string label = text(item, "label") ?? string.Empty;
                    string value = text(item, "value");
                    string state = text(item, "state");
                    if (label.Trim().Length == 0 || label.Length > MaxLabelLength)
                    {
                        problems.Add("an item label is blank or longer than " + MaxLabelLength.ToString() + ": '" + label + "'");
                    }
                    // a null value is a problem, while the "(blank)" text ToJson writes for an
                    // empty value passes
                    if (value == null || value.Length > MaxValueLength)
                    {
                        problems.Add("the value for '" + label + "' is blank or longer than " + MaxValueLength.ToString());
                    }
                    if (state != null && state != "disabled")
                    {
                        problems.Add("the state '" + state + "' is set on '" + label + "', and only 'disabled' means anything");
                    }
                    if (IsSecret(label))
                    {
                        problems.Add("the label '" + label + "' looks like a stored password, token or licence key");
                    }
                    if (IsSecretValue(value))
                    {
                        problems.Add("the value of '" + label + "' looks like a stored password, token or licence key");
                    }
                }
            }
            // the "More settings" row counts here too, which is why Prune leaves room for it
            // within MaxItems
            if (count > MaxItems)
            {
                problems.Add(count.ToString() + " items - more than " + MaxItems.ToString());
            }
            return problems;
        }

        public static SettingsSnapshot Take(Form Form)
        {
            if (Form == null)
            {
                throw new ArgumentNullException("Form");
            }
            SettingsSnapshot snapshot = new SettingsSnapshot();
            snapshot.AddOn = AddOnFor(Form) ?? string.Empty;

            // anything that is not a settings screen is walked as a plain form, which records
            // buttons, check boxes and lists but not typed text
            bool settingsScreen = IsSettings(Form);

            Walker walker = new Walker(snapshot, !settingsScreen);
            // the form is walked before Screen is worked out, because TitledScreen needs the first
            // panel the walk found
            walker.WalkChildren(Form, new SectionPath(null, true, null));

            // a settings screen is named from its caption and panel, any other form from its class
            // name; only the latter also sends its class name
            snapshot.Screen = Shorten(settingsScreen ? TitledScreen(Form, snapshot.AddOn, walker.FirstPanel) : LeadingContent(Form), MaxScreenLength);
            if (!settingsScreen)
            {
                snapshot.FormClass = Form.GetType().FullName;
            }

            // a panel's title wins over the first tab's caption as the snapshot's Tab
            snapshot.Tab = Shorten((walker.FirstPanel != null ? walker.PanelTitle : walker.FirstTab) ?? string.Empty, MaxScreenLength);

            // a control that belonged to no panel keeps the screen's caption for its section
            foreach (SettingsSection section in snapshot.sections.Where((SettingsSection s) => s.Title == null))
            {
                section.Title = snapshot.Screen;
            }
            snapshot.SecretsLeftOut = walker.SecretsLeftOut;

            snapshot.Prune();
            return snapshot;
        }

        // the caption label to the left of a control on its row, or else the one just above it
        private static string LabelFor(Control Control)
        {
            Control parent = Control.Parent;
            if (parent == null)
            {
                return null;
            }
            Bounds bounds = new Bounds(Control.Left, Control.Top, Control.Width, Control.Height);
            List<Control> siblings = parent.Controls.Cast<Control>().Where((Control c) => c != Control && Shows(c)).ToList();
            // link labels and labels that are empty after Clean are never used as captions
            List<Label> labels = siblings.OfType<Label>().Where((Label l) => !(l is LinkLabel) && Clean(l.Text).Length > 0).ToList();

            // a label beside a control ends at most 2 px past its left edge and overlaps its row
            // with 4 px slack; no other control may stand between them, and the nearest such label
            // wins
            Label beside = labels
                .Where((Label l) => l.Right <= bounds.Left + 2 && l.Top < bounds.Bottom + 4 && l.Bottom > bounds.Top - 4)
                .Where((Label l) => !siblings.Any((Control s) => !(s is Label) && s.Left >= l.Right - 2 && s.Right <= bounds.Left + 2 && s.Top < bounds.Bottom && s.Bottom > bounds.Top))
                .OrderByDescending((Label l) => l.Right)
                .FirstOrDefault();
            if (beside != null)
            {
                return Clean(beside.Text);
            }

            // a label above must end at most 4 px below the control's top and no more than 24 px
            // above it, and overlap it across; the lowest such label wins
            Label above = labels
                .Where((Label l) => l.Bottom <= bounds.Top + 4 && l.Top < bounds.Top && bounds.Top - l.Bottom <= 24 && l.Left < bounds.Right && l.Right > bounds.Left)
                .OrderByDescending((Label l) => l.Bottom)
                .FirstOrDefault();
            return above == null ? null : Clean(above.Text);
        }

        private static string BoundFieldName(Control Control)
        {
            try
            {
                // the first binding with a field name gives the title; any failure reading the
                // bindings just yields null
                foreach (object o in Control.DataBindings)
                {
                    BindingMemberInfo info = ((Binding)o).BindingMemberInfo;
                    string field = info.BindingField;
                    if (string.IsNullOrEmpty(field))
                    {
                        continue;
                    }
                    return Humanise(field);
                }
            }
            catch
            {
            }
            return null;
        }

        internal static string TitleFromName(string Name)
        {
            if (string.IsNullOrEmpty(Name))
            {
                return null;
            }
            // namespace words are cut from either end only at a capital, over and over until none
            // remains; "EGSCarrierName1" loses "EGS", then its trailing digit, and becomes
            // "Carrier name"
            string key = Name;
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (string ns in MintedNamespaces)
                {
                    if (key.Length <= ns.Length || !key.EndsWith(ns, StringComparison.OrdinalIgnoreCase) || !char.IsUpper(key[key.Length - ns.Length]))
                    {
                        if (key.Length > ns.Length && key.StartsWith(ns, StringComparison.OrdinalIgnoreCase) && char.IsUpper(key[ns.Length]))
                        {
                            key = key.Substring(ns.Length);
                            changed = true;
                        }
                        continue;
                    }
                    key = key.Substring(0, key.Length - ns.Length);
                    changed = true;
                }
            }
            key = key.TrimEnd('1', '2', '3', '4', '5', '6', '7', '8', '9', '0');
            // a name that is nothing but a namespace word, or nothing at all, gives no title
            if (key.Length == 0 || MintedNamespaces.Any((string w) => string.Equals(w, key, StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }
            return Humanise(key);
        }

        internal static string Humanise(string Entry)
        {
            if (string.IsNullOrEmpty(Entry))
            {
                return Entry;
            }
            // words are split at underscores and case changes; "MaxWeightKG" becomes "Max weight
            // KG", with only the first word capitalised and all-capital words of two or more
            // letters kept
            string spaced = Regex.Replace(Regex.Replace(Entry.Replace('_', ' '), @"([a-z0-9])([A-Z])", "$1 $2"), @"([A-Z]+)([A-Z][a-z])", "$1 $2");
            string[] words = spaced.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length <= 1 || !words[i].All((char c) => char.IsUpper(c) || char.IsDigit(c)))
                {
                    words[i] = i == 0 ? char.ToUpperInvariant(words[i][0]).ToString() + words[i].Substring(1) : words[i].ToLowerInvariant();
                }
            }
            return string.Join(" ", words);
        }

        private static string DisplayName(string Name)
        {
            string shown;
            if (DisplayNames.TryGetValue(Name, out shown))
            {
                return shown;
            }
            return SplitWords(Name);
        }

        private static string SplitWords(string Name)
        {
            return Regex.Replace(Regex.Replace(Name, @"([a-z0-9])([A-Z])", "$1 $2"), @"([A-Z]+)([A-Z][a-z])", "$1 $2");
        }

        // a panel is headed by its first captioned group box, else by its own text, else by its class name
        private static string SectionTitle(Control Panel)
        {
            GroupBox group = ReadingOrder(Panel.Controls.OfType<GroupBox>().Where(Shows)).FirstOrDefault((GroupBox g) => Clean(g.Text).Length > 0);
            if (group != null)
            {
                return Clean(group.Text);
            }
            if (Clean(Panel.Text).Length > 0)
            {
                return Clean(Panel.Text);
            }
            string name = Panel.GetType().Name;
            // the type name always ends in "Panel" here, as the walker checks before calling, so
            // the cut cannot go negative
            name = name.Substring(0, name.Length - "Panel".Length);
            if (name.Length != 0)
            {
                return SplitWords(name);
            }
            return "Settings";
        }

        private static string TitledScreen(Form Form, string AddOn, Control Panel)
        {
            string title = Clean(Form.Text);
            if (Panel != null)
            {
                string area = AreaOf(Panel.GetType());
                if (title.Length == 0)
                {
                    title = "Settings";
                }
                if (area != null)
                {
                    return area + " - " + title;
                }
                return title;
            }
            // a caption that says nothing is prefixed with the add-on name; Trim drops the stray "
            // - " edge when that name is empty
            if (UninformativeCaptions.Contains(title))
            {
                title = (AssemblyAddOn(Form, AddOn) + " - " + (title.Length == 0 ? "Settings" : title)).Trim();
            }
            return title;
        }

        private static string LeadingContent(Form Form)
        {
            Type type = Form.GetType();
            string name = type.Name;
            // "CarrierRatesForm" becomes "Carrier Rates"; a class named just "Form" is kept whole
            if (name.Length > 4 && name.EndsWith("Form", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - 4);
            }
            string area = AreaOf(type);
            if (area != null)
            {
                return area + " - " + SplitWords(name);
            }
            return SplitWords(name);
        }

        private static string AssemblyAddOn(Form Form, string AddOn)
        {
            string source = Form.GetType().Assembly.GetName().Name;
            string addOnName;
            if (AddOnForAssembly.TryGetValue(source, out addOnName))
            {
                return addOnName;
            }
            // the last dotted part of the assembly name, split into words, stands in when the
            // assembly is not in the table
            string last = source.Substring(source.LastIndexOf('.') + 1);
            if (last.Length != 0)
            {
                return DisplayName(last);
            }
            return AddOn ?? string.Empty;
        }

        private static string AreaOf(Type Type)
        {
            string space = Type.Namespace ?? string.Empty;
            // the area is the last namespace segment after "Sage200."; a namespace ending
            // ".Forms", or one with no segment after "Sage200.", gives no area
            int at = space.LastIndexOf("Sage200.", StringComparison.Ordinal);
            if (at < 0)
            {
                return null;
            }
            string area = space.Substring(at + "Sage200.".Length);
            area = area.Substring(area.LastIndexOf('.') + 1);
            if (area.Length == 0 || string.Equals(area, "Forms", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return DisplayName(area);
        }

        // a control counts as shown when it would be visible once its parents are,
        // which is what a screen that is not on top still says about it
        private static bool Shows(Control Control)
        {
            // the private GetState method is looked up once; if the lookup or a call fails,
            // Visible is used from then on
            if (!getStateLooked)
            {
                getState = typeof(Control).GetMethod("GetState", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(int) }, null);
                getStateLooked = true;
            }
            if (getState != null)
            {
                try
                {
                    // Visible returns false for every control on a form that is not shown, while
                    // this state flag keeps what the control itself was set to
                    return (bool)getState.Invoke(Control, new object[] { StateVisible });
                }
                catch
                {
                    getState = null;
                }
            }
            return Control.Visible;
        }

        private static IEnumerable<T> ReadingOrder<T>(IEnumerable<T> Controls) where T : Control
        {
            // tops are grouped into fixed 8-pixel bands read left to right, so tops of 10 and 14
            // share a row while 15 and 16 do not
            return Controls.OrderBy((T c) => c.Top / 8).ThenBy((T c) => c.Left).ThenBy((T c) => c.Top);
        }

        private static IEnumerable<Control> Descendants(Control Root)
        {
            foreach (Control child in Root.Controls)
            {
                yield return child;
                foreach (Control inner in Descendants(child))
                {
                    yield return inner;
                }
            }
        }

        private static int Depth(Type Declaring)
        {
            int rank = 0;
            // counts the type and all its base types, so a more derived declaring type ranks
            // higher
            for (Type t = Declaring; t != null; t = t.BaseType)
            {
                rank++;
            }
            return rank;
        }

        private static int RowCount(Control Control)
        {
            // rows are read from Items as a collection, else from a public Count on Items, else
            // from DataSource as a collection, else taken as 0
            PropertyInfo itemsProperty = Control.GetType().GetProperty("Items", BindingFlags.Instance | BindingFlags.Public);
            object items = itemsProperty == null ? null : itemsProperty.GetValue(Control, null);
            ICollection collection = items as ICollection;
            if (collection != null)
            {
                return collection.Count;
            }
            PropertyInfo countProperty = items == null ? null : items.GetType().GetProperty("Count", BindingFlags.Instance | BindingFlags.Public);
            if (countProperty != null)
            {
                return Convert.ToInt32(countProperty.GetValue(items, null));
            }
            PropertyInfo sourceProperty = Control.GetType().GetProperty("DataSource", BindingFlags.Instance | BindingFlags.Public);
            collection = (sourceProperty == null ? null : sourceProperty.GetValue(Control, null)) as ICollection;
            if (collection != null)
            {
                return collection.Count;
            }
            return 0;
        }

        private static string Counted(int Count)
        {
            return Count.ToString() + (Count == 1 ? " row" : " rows");
        }

        internal static string Clean(string Text)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return string.Empty;
            }
            StringBuilder clean = new StringBuilder(Text.Length);
            for (int i = 0; i < Text.Length; i++)
            {
                char c = Text[i];
                // a single '&' is an access-key marker and is dropped, while "&&" stands for one
                // '&'; "&Carrier name:" becomes "Carrier name"
                if (c == '&')
                {
                    if (i + 1 < Text.Length && Text[i + 1] == '&')
                    {
                        clean.Append('&');
                        i++;
                    }
                }
                else
                {
                    clean.Append(char.IsWhiteSpace(c) || char.IsControl(c) ? ' ' : c);
                }
            }
            return Regex.Replace(clean.ToString(), @"\s+", " ").Trim().TrimEnd(':').Trim();
        }

        private static string SettingValue(string Text)
        {
            if (string.IsNullOrWhiteSpace(Text))
            {
                return Blank;
            }
            // line breaks become " / ", so "a\r\n\r\nb" gives "a / b"; whitespace-only text
            // becomes "(blank)"
            string[] lines = Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select((string l) => l.Trim()).Where((string l) => l.Length > 0).ToArray();
            return new string(string.Join(" / ", lines).Select((char c) => char.IsControl(c) ? ' ' : c).ToArray());
        }

        private static string Shorten(string Text, int Max)
        {
            if (string.IsNullOrEmpty(Text) || Text.Length <= Max)
            {
                return Text ?? string.Empty;
            }
            // the result never exceeds Max, including the three dots; Max must be at least 3
            return Text.Substring(0, Max - 3).TrimEnd() + "...";
        }

        // keeps the selected tab's sections first, then trims to the item and byte ceilings
        private void Prune()
        {
            // sections emptied by a skip or a secret are removed before counting, so they never
            // use up a place among MaxSections
            sections.RemoveAll((SettingsSection s) => s.Items.Count == 0);
            foreach (SettingsSection section in sections)
            {
                section.Title = Shorten(section.Title, MaxTitleLength);
            }
            int total = sections.Sum((SettingsSection s) => s.Items.Count);
            int dropped = 0;

            if (sections.Count > MaxSections)
            {
                // selected sections are taken first, then non-selected ones in screen order until
                // MaxSections is reached
                List<SettingsSection> keep = sections.Where((SettingsSection s) => s.Selected).Take(MaxSections).ToList();
                foreach (SettingsSection section in sections.Where((SettingsSection s) => !s.Selected))
                {
                    if (keep.Count >= MaxSections)
                    {
                        break;
                    }
                    keep.Add(section);
                }
                dropped += sections.Where((SettingsSection s) => !keep.Contains(s)).Sum((SettingsSection s) => s.Items.Count);
                // RemoveAll keeps the original order, so keep only decides which sections stay,
                // not where they sit
                sections.RemoveAll((SettingsSection s) => !keep.Contains(s));
            }

            int over = sections.Sum((SettingsSection s) => s.Items.Count) - MaxItems;
            // one more is taken whenever anything is dropped, to leave room for the "More
            // settings" row added at the end; with 310 items, over is 10 and becomes 11, leaving
            // 299 plus that row for exactly MaxItems
            if (over > 0 || dropped > 0)
            {
                over++;
            }
            // items come off non-selected sections first and then selected ones, each time from
            // the last section backwards and from the end of each section, so the selected tab
            // keeps its leading settings longest
            foreach (bool selected in new bool[] { false, true })
            {
                for (int i = sections.Count - 1; i >= 0 && over > 0; i--)
                {
                    if (sections[i].Selected == selected)
                    {
                        int n = Math.Min(over, sections[i].Items.Count);
                        sections[i].RemoveLast(n);
                        over -= n;
                        dropped += n;
                    }
                }
            }

            // the 160-byte margin is room for the "More settings" row added after this loop, which
            // this check does not yet count; each pass drops the single item with the longest
            // label plus value, wherever it is
            while (Encoding.UTF8.GetByteCount(ToJson()) > MaxJsonBytes - 160)
            {
                SettingsSection longestIn = null;
                SettingsItem longest = null;
                foreach (SettingsSection section in sections)
                {
                    foreach (SettingsItem item in section.Items)
                    {
                        if (longest == null || item.Value.Length + item.Label.Length > longest.Value.Length + longest.Label.Length)
                        {
                            longest = item;
                            longestIn = section;
                        }
                    }
                }
                if (longest == null)
                {
                    break;
                }
                longestIn.RemoveItem(longest);
                dropped++;
            }

            sections.RemoveAll((SettingsSection s) => s.Items.Count == 0);
            // total was counted before any trimming, and the "More settings" row is added after
            // this, so it is never part of ItemCount
            ItemCount = total - dropped;
            NotShown = dropped;
            if (dropped > 0 && sections.Count > 0)
            {
                sections[sections.Count - 1].AddItem(new SettingsItem(MoreLabel, "(" + dropped.ToString() + " more)", null, false));
            }
        }

        public string ToJson()
        {
            return ToJson(false);
        }

        public string ToJson(bool KeepTypedBack)
        {
            StringBuilder json = new StringBuilder("{\"kind\":\"screen\"");
            json.Append(",\"addOn\":").Append(ElneTia.Quote(AddOn));
            json.Append(",\"screen\":").Append(ElneTia.Quote(Screen));
            json.Append(",\"tab\":").Append(ElneTia.Quote(Tab));
            if (FormClass != null)
            {
                json.Append(",\"formClass\":").Append(ElneTia.Quote(FormClass));
            }
            json.Append(",\"sections\":[");
            for (int i = 0; i < sections.Count; i++)
            {
                SettingsSection section = sections[i];
                if (i > 0)
                {
                    json.Append(',');
                }
                json.Append("{\"title\":").Append(ElneTia.Quote(section.Title));
                // "selected" and "state" are written only when they hold something, and formClass
                // only for forms that are not settings screens
                if (section.Selected)
                {
                    json.Append(",\"selected\":true");
                }
                json.Append(",\"items\":[");
                for (int j = 0; j < section.Items.Count; j++)
                {
                    SettingsItem item = section.Items[j];
                    if (j > 0)
                    {
                        json.Append(',');
                    }
                    // with KeepTypedBack, typed values are sent as "(set)" and blank ones stay
                    // "(blank)", so the layout is kept without what was typed
                    string value = KeepTypedBack && item.Typed && item.Value != Blank ? Entered : item.Value;
                    json.Append("{\"label\":").Append(ElneTia.Quote(item.Label)).Append(",\"value\":").Append(ElneTia.Quote(value));
                    if (item.State != null)
                    {
                        json.Append(",\"state\":").Append(ElneTia.Quote(item.State));
                    }
                    json.Append('}');
                }
                json.Append("]}");
            }
            return json.Append("]}").ToString();
        }

        public string ToText()
        {
            StringBuilder text = new StringBuilder();
            // a summary line first, with Tab after the crumb only when there is one, then each
            // section and its items indented beneath
            text.AppendLine(string.Format("{0} - {1}{2}: {3} settings, {4} not shown, {5} secrets left out, {6} bytes", new object[] { AddOn, Screen, Tab.Length > 0 ? Crumb + Tab : string.Empty, ItemCount, NotShown, SecretsLeftOut, Encoding.UTF8.GetByteCount(ToJson()) }));
            foreach (SettingsSection section in sections)
            {
                text.AppendLine("[" + section.Title + (section.Selected ? "] (selected)" : "]"));
                foreach (SettingsItem item in section.Items)
                {
                    text.AppendLine("  " + item.Label + ": " + item.Value + (item.State != null ? " (" + item.State + ")" : string.Empty));
                }
            }
            return text.ToString();
        }
    }
}
