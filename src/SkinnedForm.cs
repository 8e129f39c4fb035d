using System;
using System.Drawing;
using System.Windows.Forms;

namespace TormeRa
{
    public class SkinnedForm : Form
    {
        protected int BorderThickness;
        protected Point closeBoxOffset;
        protected Point minBoxOffset;
        protected Point maxBoxOffset;
        protected Point helpBtnOffset;

        protected void SetFrameImages(Bitmap top1, Bitmap top2, Bitmap top3, Bitmap left, Bitmap right, Bitmap bot1, Bitmap bot2, Bitmap bot3)
        {
        }

        protected void SetCloseBoxImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
        }

        protected void SetMinBoxImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
        }

        protected void SetMaxBoxImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
        }

        protected void SetRestoreBoxImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
        }

        protected void SetHelpButtonImages(Bitmap normal, Bitmap pressed, Bitmap hilite, Bitmap disabled)
        {
        }
    }
}
