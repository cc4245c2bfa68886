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
}

namespace Sage.Common.Collections.Generic
{
    /// <summary>A list that raises ListChanged when it changes.</summary>
    public class BindingArrayList<T> : BindingList<T> { }
}
