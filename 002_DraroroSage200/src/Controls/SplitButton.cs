namespace Draroro.Sage200.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A button with a drop-down part: clicking the arrow at its right (or anywhere, when AlwaysDropDown is set)
    /// opens its ContextMenuStrip under it; the image keys name the button's look in each state.
    /// </summary>
    public class SplitButton : Button
    {
        private const int SplitWidth = 18;

        public string NormalImage { get; set; }
        public string HoverImage { get; set; }
        public string ClickedImage { get; set; }
        public string FocusedImage { get; set; }
        public string DisabledImage { get; set; }
        public bool CalculateSplitRect { get; set; }
        public bool AlwaysHoverChange { get; set; }
        public bool AlwaysDropDown { get; set; }

        /// <summary>The arrow part of the button.</summary>
        private Rectangle SplitRect => new Rectangle(Width - SplitWidth, 0, SplitWidth, Height);

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && ContextMenuStrip != null && (AlwaysDropDown || SplitRect.Contains(e.Location)))
            {
                ContextMenuStrip.Show(this, new Point(0, Height));
                return;
            }

            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle split = SplitRect;
            int x = split.Left + split.Width / 2, y = split.Top + split.Height / 2;
            e.Graphics.FillPolygon(Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText, new[] { new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 2) });
            e.Graphics.DrawLine(SystemPens.ButtonShadow, split.Left, 4, split.Left, Height - 5);
        }
    }
}
