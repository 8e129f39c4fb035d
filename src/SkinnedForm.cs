/*
 * Subclasses call SetFrameImages once their controls are laid out, plus the box image setters for
 * each button they want drawn; until the frame is set, painting and mouse handling do nothing
 * beyond the plain Form. OnPaint draws corners, tiled edges and the boxes from the hotBox and
 * pressedBox state that the mouse handlers update. A left press either captures a box, starts a
 * move from the top strip, or starts a resize from a border band; OnMouseMove applies the drag and
 * OnMouseUp ends it and fires the box's action.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TormeRa
{
    /// <summary>
    /// A borderless form that draws its own frame from images once SetFrameImages is called, with
    /// the close, minimise, maximise/restore and help buttons at offsets from the top-right
    /// corner. The top of the frame moves the window; the other edges, BorderThickness wide,
    /// resize it.
    /// </summary>
    public class SkinnedForm : Form
    {
        /// <summary>
        /// Width in pixels of the band along the left, right and bottom edges that starts a resize;
        /// see getEdgesAt.
        /// </summary>
        protected int BorderThickness;
        /// <summary>
        /// Box offsets are from the form's top-right corner: X is added to Width, so it must be
        /// negative for the box to land inside the form.
        /// </summary>
        protected Point closeBoxOffset;
        protected Point minBoxOffset;
        protected Point maxBoxOffset;
        protected Point helpBtnOffset;

        private const int CloseBox = 0, MinBox = 1, MaxBox = 2, HelpBtn = 3, RestoreBox = 4;
        /// <summary>
        /// Indexed by the edge bits from getEdgesAt: 1 to 3 are side edges, 4 is the bottom, 5
        /// bottom-left, and 6 or 7 include bottom-right.
        /// </summary>
        private static readonly Cursor[] edgeCursors = { Cursors.Default, Cursors.SizeWE, Cursors.SizeWE, Cursors.SizeWE,
            Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeNWSE, Cursors.SizeNWSE };

        // top_1, top_2, top_3, left, right, bot_1, bot_2, bot_3
        private Bitmap[] frame;
        // Indexed by box; each holds the normal, pressed, hilite and disabled images.
        private Bitmap[][] boxImages = new Bitmap[5][];
        /// <summary>
        /// Box under the mouse, or -1; drawn highlighted, or pressed when it equals pressedBox.
        /// </summary>
        private int hotBox = -1;
        private int pressedBox = -1;
        // -1 when not dragging, 0 when moving, else the edges being dragged (1 left, 2 right, 4 bottom).
        private int dragEdges = -1;
        private Point dragStart;
        /// <summary>
        /// Screen point and form bounds when the drag began; each move offsets these originals by
        /// the total mouse travel.
        /// </summary>
        private Rectangle dragBounds;

        protected void SetFrameImages(Bitmap top1, Bitmap top2, Bitmap top3, Bitmap left, Bitmap right, Bitmap bot1, Bitmap bot2, Bitmap bot3)
        {
            frame = new Bitmap[] { top1, top2, top3, left, right, bot1, bot2, bot3 };
            // Child bounds are saved before the border is removed and the client area grown, so
            // each control can then be shifted by the frame's left width and top height and keep
            // its place inside the frame. Only controls present at this call are moved.
            Rectangle[] bounds = new Rectangle[Controls.Count];
            for (int i = 0; i < bounds.Length; i++)
                bounds[i] = Controls[i].Bounds;

            FormBorderStyle = FormBorderStyle.None;
            ResizeRedraw = true;
            // Example: left and right images 6 wide, top 30 and bottom 8 high grow a 400x300
            // client area to 412x338.
            ClientSize += new Size(left.Width + right.Width, top1.Height + bot1.Height);
            for (int i = 0; i < bounds.Length; i++)
                Controls[i].Bounds = new Rectangle(bounds[i].X + left.Width, bounds[i].Y + top1.Height, bounds[i].Width, bounds[i].Height);
        }

        protected void SetCloseBoxImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
            boxImages[CloseBox] = new Bitmap[] { normal, pressed, hilite, disabled };
        }

        protected void SetMinBoxImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
            boxImages[MinBox] = new Bitmap[] { normal, pressed, hilite, disabled };
        }

        protected void SetMaxBoxImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
            boxImages[MaxBox] = new Bitmap[] { normal, pressed, hilite, disabled };
        }

        protected void SetRestoreBoxImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
            boxImages[RestoreBox] = new Bitmap[] { normal, pressed, hilite, disabled };
        }

        protected void SetHelpButtonImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
            boxImages[HelpBtn] = new Bitmap[] { normal, pressed, hilite, disabled };
        }

        private Rectangle getBoxBounds(int box)
        {
            Point offset = new Point[] { closeBoxOffset, minBoxOffset, maxBoxOffset, helpBtnOffset }[box];
            // The size comes from the box's normal image. Example: offset (-30, 4) on a 438-wide
            // form puts the box at X 408.
            return new Rectangle(new Point(Width + offset.X, offset.Y), boxImages[box][0].Size);
        }

        private bool isBoxEnabled(int box)
        {
            return new bool[] { ControlBox, MinimizeBox, MaximizeBox, HelpButton }[box];
        }

        private Bitmap getBoxImage(int box)
        {
            // The maximise box swaps to the restore images while maximised, but only if restore
            // images were set.
            Bitmap[] images = boxImages[box == MaxBox && WindowState == FormWindowState.Maximized && boxImages[RestoreBox] != null ? RestoreBox : box];
            if (!isBoxEnabled(box))
                return images[3];
            if (box == hotBox)
                return images[box == pressedBox ? 1 : 2];
            return images[0];
        }

        private int getBoxAt(Point p)
        {
            // The restore box is not scanned because it shares the maximise box's place, and boxes
            // without images are skipped.
            for (int box = CloseBox; box <= HelpBtn; box++)
            {
                if (boxImages[box] != null && getBoxBounds(box).Contains(p))
                    return box;
            }
            return -1;
        }

        private int getEdgesAt(Point p)
        {
            // Maximised or minimised windows offer no resize edges, so the cursor stays default
            // and no resize starts.
            if (WindowState != FormWindowState.Normal)
                return 0;
            // Example: with BorderThickness 4 on a 438x452 form, point (2, 450) is both left and
            // bottom, giving 5.
            return (p.X < BorderThickness ? 1 : 0) | (p.X >= Width - BorderThickness ? 2 : 0) | (p.Y >= Height - BorderThickness ? 4 : 0);
        }

        private void tile(Graphics g, Bitmap image, int x, int y, int width, int height)
        {
            using (TextureBrush brush = new TextureBrush(image))
            {
                // Moves the texture origin to (x, y), so each piece starts at the image's top-left
                // instead of lining up with the form's origin.
                brush.TranslateTransform(x, y);
                g.FillRectangle(brush, x, y, width, height);
            }
        }

        private void clickBox(int box)
        {
            switch (box)
            {
                case CloseBox:
                    Close();
                    break;
                case MinBox:
                    WindowState = FormWindowState.Minimized;
                    break;
                case MaxBox:
                    WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
                    break;
                case HelpBtn:
                    // Raises HelpButtonClicked as the built-in help button would; the cancel flag
                    // is not read here.
                    OnHelpButtonClicked(new CancelEventArgs());
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (frame == null)
                return;

            Graphics g = e.Graphics;
            // bottom is the y where the bottom row starts; the side pieces are tiled in the gap
            // between top and bottom.
            int top = frame[0].Height, bottom = Height - frame[5].Height;
            g.DrawImage(frame[0], 0, 0);
            // Example: with corners 20 and 30 wide on a 438-wide form, the middle piece is tiled
            // across 388 pixels from x 20.
            tile(g, frame[1], frame[0].Width, 0, Width - frame[0].Width - frame[2].Width, top);
            g.DrawImage(frame[2], Width - frame[2].Width, 0);
            tile(g, frame[3], 0, top, frame[3].Width, bottom - top);
            tile(g, frame[4], Width - frame[4].Width, top, frame[4].Width, bottom - top);
            g.DrawImage(frame[5], 0, bottom);
            tile(g, frame[6], frame[5].Width, bottom, Width - frame[5].Width - frame[7].Width, frame[6].Height);
            g.DrawImage(frame[7], Width - frame[7].Width, bottom);

            for (int box = CloseBox; box <= HelpBtn; box++)
            {
                if (boxImages[box] != null)
                    g.DrawImage(getBoxImage(box), getBoxBounds(box));
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (frame == null || e.Button != MouseButtons.Left)
                return;

            // A press on a box captures it and marks it hot at once so it redraws pressed; no drag
            // starts.
            hotBox = pressedBox = getBoxAt(e.Location);
            if (pressedBox >= 0)
            {
                Invalidate();
                return;
            }
            dragEdges = getEdgesAt(e.Location);
            // With no edge hit, only the top frame strip of a normal window starts a move (0); any
            // other press starts nothing.
            if (dragEdges == 0 && (e.Y >= frame[0].Height || WindowState != FormWindowState.Normal))
                dragEdges = -1;
            // The start point is kept in screen terms because the form itself moves under the
            // mouse while dragging.
            dragStart = new Point(Left + e.X, Top + e.Y);
            dragBounds = Bounds;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (frame == null)
                return;

            if (dragEdges >= 0)
            {
                int dx = Left + e.X - dragStart.X, dy = Top + e.Y - dragStart.Y;
                Rectangle b = dragBounds;
                if (dragEdges == 0)
                    b.Offset(dx, dy);
                if ((dragEdges & 1) != 0)
                {
                    // Left edge: the width shrinks by dx but not below MinimumSize.Width, and X is
                    // recomputed from the original right side so that side stays put. Example: X
                    // 100, width 400, dx 50 gives width 350 at X 150; with a minimum of 380 it
                    // gives 380 at X 120.
                    b.Width = Math.Max(MinimumSize.Width, b.Width - dx);
                    b.X = dragBounds.Right - b.Width;
                }
                if ((dragEdges & 2) != 0)
                    b.Width += dx;
                if ((dragEdges & 4) != 0)
                    b.Height += dy;
                Bounds = b;
                return;
            }

            int box = getBoxAt(e.Location);
            if (box != hotBox)
            {
                hotBox = box;
                Invalidate();
            }
            // The cursor follows the edge bits so the user sees where a resize would start.
            Cursor = edgeCursors[getEdgesAt(e.Location)];
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int box = pressedBox;
            // Releasing ends both a box press and any drag, whichever one started.
            pressedBox = dragEdges = -1;
            if (box < 0)
                return;

            Invalidate();
            // The click counts only if the mouse is released over the same box it was pressed on
            // and that box's Form flag is on.
            if (box == getBoxAt(e.Location) && isBoxEnabled(box))
                clickBox(box);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears the highlight once the mouse leaves the form, and resets any resize cursor.
            if (hotBox >= 0)
            {
                hotBox = -1;
                Invalidate();
            }
            Cursor = Cursors.Default;
        }
    }
}
