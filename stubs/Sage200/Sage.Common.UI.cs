// Stands in for Sage 200's Sage.Common.UI and Sage.Common.Collections.Generic: the three-state tree (nodes that are
// checked, unchecked or partly checked) and the bindable list that Sage's lists keep their columns in.
using System.ComponentModel;
using System.Windows.Forms;

namespace Sage.Common.UI
{
    public enum CheckStateEnum { Unchecked, Checked, Indeterminate }

    public class ThreeStateTreeNode : TreeNode
    {
        public CheckStateEnum CheckState { get; set; }
    }

    public class ThreeStateTreeView : TreeView
    {
        public ThreeStateTreeView() { CheckBoxes = true; }
    }

    public interface IFormArguments { }

    /// <summary>What a screen opens on: the keys of the records of a type.</summary>
    public class FormArguments : IFormArguments
    {
        public FormArguments(object[] keys, System.Type type) { Keys = keys; Type = type; }
        public object[] Keys { get; }
        public System.Type Type { get; }
    }
}

namespace Sage.Common.Collections.Generic
{
    /// <summary>A list that raises ListChanged when it changes.</summary>
    public class BindingArrayList<T> : BindingList<T> { }
}
