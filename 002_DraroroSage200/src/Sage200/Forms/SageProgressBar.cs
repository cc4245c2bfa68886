/*
 * Custom-drawn progress bar that paints fixed-width chunks on a dark trough. It either fills them
 * up to a 0–100 percentage or slides a group of them as a marquee. Value and Indeterminate store
 * their state and call Redraw, which repaints at once. A timer runs only in indeterminate mode and
 * advances the marquee offset that OnPaint reads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Draroro.Sage200.Forms
{
  public class SageProgressBar : Control
  {
    private const int BarInset = 2;
    private const int ChunkWidth = 8;
    private const int ChunkGap = 2;
    private const int ChunkPitch = 10;
    private const int TimerInterval = 30;
    private const int AnimationStep = 4;
    private const int MarqueeChunks = 5;
    private readonly Timer animationTimer;
    private int currentValue;
    private bool indeterminate;
    private int animationOffset;
    public static readonly Color SageChunk = Color.FromArgb(64, 159, 139);
    public static readonly Color SageTrough = Color.FromArgb(77, 79, 83);

    public SageProgressBar()
    {
      // OnPaint alone draws the control, with double buffering, which avoids background-erase
      // flicker on every timer tick.
      this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
      this.animationTimer = new Timer();
      this.animationTimer.Interval = TimerInterval;
      this.animationTimer.Tick += new EventHandler(this.AnimationTimer_Tick);
    }

    public int Value
    {
      get => this.currentValue;
      set
      {
        // Values are clamped to 0–100, so 150 is stored as 100. An unchanged value skips the
        // repaint.
        int clamped = Math.Max(0, Math.Min(100, value));
        if (clamped == this.currentValue)
          return;
        this.currentValue = clamped;
        this.Redraw();
      }
    }

    public bool Indeterminate
    {
      get => this.indeterminate;
      set
      {
        if (value == this.indeterminate)
          return;
        this.indeterminate = value;
        // Switching mode restarts the marquee from its left edge and starts or stops the timer to
        // match.
        this.animationOffset = 0;
        this.animationTimer.Enabled = value;
        this.Redraw();
      }
    }

    private void AnimationTimer_Tick(object sender, EventArgs e)
    {
      // Each 30 ms tick moves the marquee 4 pixels. The offset wraps at the track width plus 50,
      // the distance the chunk group needs to enter fully and then leave. For example, a 204-pixel
      // control has a 200-pixel track and wraps at 250.
      int max = Math.Max(AnimationStep + TimerInterval, this.TrackWidth + 50);
      this.animationOffset = (this.animationOffset + AnimationStep) % max;
      this.Redraw();
    }

    /// <summary>
    /// The control width minus the two-pixel inset on each side, never negative.
    /// </summary>
    private int TrackWidth => Math.Max(0, this.Width - 4);

    private void Redraw()
    {
      // Update forces the paint to happen now rather than waiting in the message queue, but only
      // once a window handle exists.
      this.Invalidate();
      if (!this.IsHandleCreated)
        return;
      this.Update();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics graphics = e.Graphics;
      graphics.Clear(SageTrough);
      int trackWidth = this.TrackWidth;
      int barHeight = this.Height - 4;
      // A control too small for the inset shows only the trough.
      if (trackWidth <= 0 || barHeight <= 0)
        return;
      using (SolidBrush brush = new SolidBrush(SageChunk))
      {
        if (this.indeterminate)
          this.DrawMarquee(e.Graphics, (Brush) brush, trackWidth, barHeight);
        else
          this.DrawChunks(e.Graphics, (Brush) brush, trackWidth * this.currentValue / 100, barHeight, 0);
      }
    }

    private void DrawChunks(Graphics g, Brush brush, int fillWidth, int barHeight, int slotOffset)
    {
      // Only whole chunks are drawn, one every 10 pixels. For example, a 200-pixel track at 37%
      // fills 74 pixels, which fits chunks starting at 0 through 60, seven in all.
      for (int x = slotOffset; x + ChunkWidth <= fillWidth; x += ChunkPitch)
        g.FillRectangle(brush, BarInset + x, BarInset, ChunkWidth, barHeight);
    }

    private void DrawMarquee(Graphics g, Brush brush, int trackWidth, int barHeight)
    {
      for (int index = 0; index < MarqueeChunks; ++index)
      {
        // The five chunks start 50 pixels behind the offset and are clipped to the track. At
        // offset 0 none is visible; the chunks then slide in from the left and are cut off at the
        // right edge.
        int baseOffset = this.animationOffset - 50 + index * ChunkPitch;
        int x1 = Math.Max(0, baseOffset);
        int x2 = Math.Min(trackWidth, baseOffset + ChunkWidth);
        if (x2 > x1)
          g.FillRectangle(brush, BarInset + x1, BarInset, x2 - x1, barHeight);
      }
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      this.Invalidate();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The timer is unhooked and disposed so that no later tick can repaint a disposed control.
        this.animationTimer.Tick -= new EventHandler(this.AnimationTimer_Tick);
        this.animationTimer.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
