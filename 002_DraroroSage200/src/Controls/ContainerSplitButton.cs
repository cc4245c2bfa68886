/*
 * A split button that a ControlPanel can host, keeping its alignment and taking the panel as
 * parent.
 */
namespace Draroro.Sage200.Controls
{
    using Sage.Common.Controls;

    public class ContainerSplitButton : SplitButton, IControlPanelSiteable
    {
        public ControlAlignmentInContainer ControlAlignment { get; set; }
        public void SetParentInternal(ControlPanel owner)
        {
            Parent = owner;
        }
    }
}
