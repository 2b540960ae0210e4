/*
 * Draws each tab header itself and adds a small close box at the header's right edge; a left click
 * inside that box on the selected tab removes the tab. DrawItem and MouseDown both compute the box
 * from GetTabRect with the same offsets, so changing CLOSE_SIZE or an offset in one handler must
 * be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUtil.CustomControls
{
    public partial class ClosableTabControl :TabControl
    {
        /// <summary>
        /// Side length of the square close box, in pixels.
        /// </summary>
        protected int CLOSE_SIZE = 12;

        public ClosableTabControl() 
        {
            InitializeComponent();
            // Owner drawing makes DrawItem fire for each header, and the padding widens headers to
            // leave room for the box.
            DrawMode = TabDrawMode.OwnerDrawFixed;     // 自绘标签页
            Padding = new Point(10, 3);//  设置标签页标题的一点位移量

            DrawItem +=new DrawItemEventHandler(ClosableTabControl_DrawItem);
            MouseDown +=new MouseEventHandler(ClosableTabControl_MouseDown);
        }

        private void ClosableTabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                // 标题
                Rectangle headerRect = GetTabRect(e.Index);
                e.Graphics.DrawString(TabPages[e.Index].Text, Font, SystemBrushes.ControlText, headerRect.X + 2, headerRect.Y + 2);

                // Draw the Close button.
                using (Pen whiteSpacePen = new Pen(Color.White))
                {
                    // Moves the rectangle to the header's right edge less CLOSE_SIZE+3 and 2
                    // pixels down; for example, a header at X 100 with width 80 gives a box from X
                    // 165 to 177.
                    headerRect.Offset(headerRect.Width - (CLOSE_SIZE + 3), 2);
                    headerRect.Width = CLOSE_SIZE;
                    headerRect.Height = CLOSE_SIZE;
                    e.Graphics.DrawRectangle(whiteSpacePen, headerRect);
                }
                Color brushColor = e.State == DrawItemState.Selected ? Color.White : Color.White;
                using (Brush br = new SolidBrush(brushColor))
                    e.Graphics.FillRectangle(br, headerRect);

                using (Pen closeButtonPen = new Pen(Color.Black))
                {
                    // The two strokes of the X are inset 3 pixels from the box corners.
                    Point p1 = new Point(headerRect.X + 3, headerRect.Y + 3);
                    Point p2 = new Point(headerRect.X + headerRect.Width - 3, headerRect.Y + headerRect.Height - 3);
                    e.Graphics.DrawLine(closeButtonPen, p1, p2);

                    Point p3 = new Point(headerRect.X + 3, headerRect.Y + headerRect.Height - 3);
                    Point p4 = new Point(headerRect.X + headerRect.Width - 3, headerRect.Y + 3);
                    e.Graphics.DrawLine(closeButtonPen, p3, p4);
                }
            }
            catch(Exception ee)
            {
                // Drawing errors are only written to the console, so painting continues.
                Console.WriteLine(ee);
            }
        }
        private void ClosableTabControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the currently selected tab's box is hit-tested.
            if (e.Button == MouseButtons.Left && SelectedIndex >= 0) // Only in case Left mouse button is pressed
            {
                int x = e.X;
                int y = e.Y;
                Rectangle headerRect = GetTabRect(SelectedIndex);
                headerRect.Offset(headerRect.Width - (CLOSE_SIZE + 3), 2);
                headerRect.Width = CLOSE_SIZE;
                headerRect.Height = CLOSE_SIZE;

                // The comparisons are strict, so clicks on the box's edge pixels do not count.
                bool wasCloseButtonClicked = (x > headerRect.X && x < headerRect.Right && y > headerRect.Y && y < headerRect.Bottom);

                if (wasCloseButtonClicked)
                {
                    TabPages.Remove(SelectedTab);
                }
            }
        }
    }
}
