/*
 * Defines a model of a settings snapshot: a section with a title and a selection flag, holding an
 * ordered list of items, where each item has a label, a value, a state and a typed flag. Outside
 * code can only read these objects. Internal members let code in the same assembly fill a section
 * and prune it.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Draroro.Sage200.Assistant
{
    /// <summary>
    /// A captured settings state: a title plus labelled items.
    /// </summary>
    public sealed class SettingsSection
    {
        internal SettingsSection(string title, bool selected)
        {
            this.Title    = title;
            this.Selected = selected;
        }

        public string Title    { get; internal set; }
        public bool   Selected { get; }

        /// <summary>
        /// AsReadOnly wraps the live list without copying it, so callers see later additions and
        /// removals but cannot make changes themselves.
        /// </summary>
        public IList<SettingsItem> Items { get { return items.AsReadOnly(); } }

        internal void AddItem(SettingsItem item)    { items.Add(item); }
        /// <summary>
        /// Removes the first matching item. SettingsItem does not override Equals, so a match means
        /// the same instance; an absent item is ignored.
        /// </summary>
        internal void RemoveItem(SettingsItem item) { items.Remove(item); }
        /// <summary>
        /// count must lie between 0 and the item count. For example, with 5 items RemoveLast(2)
        /// drops indexes 3 and 4, while RemoveLast(6) throws.
        /// </summary>
        internal void RemoveLast(int count)         { items.RemoveRange(items.Count - count, count); }

        private readonly List<SettingsItem> items = new List<SettingsItem>();
    }

    /// <summary>
    /// One setting or status line.
    /// </summary>
    public sealed class SettingsItem
    {
        /// <summary>
        /// typed defaults to false. All four values are fixed once the item is constructed.
        /// </summary>
        internal SettingsItem(string label, string value, string state, bool typed = false)
        {
            this.Label = label;
            this.Value = value;
            this.State = state;
            this.Typed = typed;
        }

        public string Label { get; }
        public string Value { get; }
        public string State { get; }
        public bool   Typed { get; }
    }
}
