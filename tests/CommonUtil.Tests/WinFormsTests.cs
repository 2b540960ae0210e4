/*
 * Drives the custom WinForms controls through small subclasses that call their protected
 * OnKeyDown, OnMouseDown and OnDrawItem. Each control is first shown on a real form, so handles,
 * layout and caret positions exist. AutoCompleteRichTextBox must list matches for the text at the
 * caret, place the list on its own parent next to the caret, and insert the chosen entry between
 * the prefix and postfix. ClosableTabControl must draw a close box at each tab's right edge and
 * remove a tab when it is clicked. CustomForm must lay out labelled fields and return their values
 * as JSON.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUtil.CustomControls;
using Xunit;

namespace CommonUtil.Tests
{
    /// <summary>Keys reach the control through its own KeyDown and TextChanged handlers, as a user's do.</summary>
    class TypedRichTextBox : AutoCompleteRichTextBox
    {
        public void Press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
        public void Type(string text)
        {
            // Each character first raises KeyDown (as Keys.A) so the control's key handling runs
            // once per character, then goes in as selected text at the caret, as typing would.
            foreach (char c in text) { Press(Keys.A); SelectedText = c.ToString(); }
        }
    }

    class ClickableTabControl : ClosableTabControl
    {
        public void ClickAt(Point p) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
        /// <summary>
        /// Draws tab index as selected into the given Graphics, so pixels can be checked on a
        /// bitmap instead of the screen.
        /// </summary>
        public void Draw(Graphics g, int index) { OnDrawItem(new DrawItemEventArgs(g, Font, GetTabRect(index), index, DrawItemState.Selected)); }
    }

    class KeyTextBox : TextBox
    {
        public void Press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
    }

    public class WinFormsTests
    {
        /// <summary>
        /// Showing the form and pumping messages creates the handles; before that, focus, caret
        /// positions and tab rectangles are not meaningful.
        /// </summary>
        static Form Show(Control c)
        {
            var form = new Form { Width = 500, Height = 400 };
            form.Controls.Add(c);
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void AutoCompleteOffersMatchesAndCompletes()
        {
            var rtb = new TypedRichTextBox { Width = 300, Height = 200, CompleteCnt_prefix = "<", CompleteCnt_postfix = ">" };
            // After "1 ab" the list shows ab, abc, ab cd, then xab: entries starting with the
            // typed text come before ones that only contain it, and zzz is left out. Typing "zg"
            // lists 中国, so matching is not only on literal characters.
            foreach (var w in new[] { "ab", "中国", "abc", "xab", "zzz", "ab cd" }) rtb.AddAutoCnt(w);
            var uc = new UserControl { Left = 40, Top = 30, Width = 440, Height = 340 };
            uc.Controls.Add(rtb);
            using (Show(uc))
            {
                rtb.Focus();
                rtb.Type("1 ab");
                Assert.True(rtb.lbAutoComplete.Visible);
                Assert.Same(uc, rtb.lbAutoComplete.Parent);
                Point caret = rtb.GetPositionFromCharIndex(rtb.SelectionStart);
                // The text box sits at uc's origin, so its caret position needs no conversion to
                // compare with the list's location in uc: caret plus (15, 10).
                Assert.Equal(new Point(caret.X + 15, caret.Y + 10), rtb.lbAutoComplete.Location);
                Assert.Equal(new[] { "ab", "abc", "ab cd", "xab" }, rtb.lbAutoComplete.Items.Cast<object>().Select(o => o.ToString()));
                // Down, Down, Up leaves index 1, "abc", which Return then inserts.
                rtb.Press(Keys.Down);
                rtb.Press(Keys.Down);
                rtb.Press(Keys.Up);
                Assert.Equal(1, rtb.lbAutoComplete.SelectedIndex);
                rtb.Press(Keys.Return);
                // Return replaces the typed "ab" with the selection wrapped in the prefix and
                // postfix and closes the list.
                Assert.Equal("1 <abc>", rtb.Text);
                Assert.False(rtb.lbAutoComplete.Visible);

                rtb.Type(" zg");
                Assert.Equal(new[] { "中国" }, rtb.lbAutoComplete.Items.Cast<object>().Select(o => o.ToString()));
                rtb.Press(Keys.Escape);
                Assert.False(rtb.lbAutoComplete.Visible);

                // With ShowMACafterSpace off, the match text runs from the start of the line,
                // spaces included, so "ab c" on the second line matches only "ab cd".
                rtb.ShowMACafterSpace = false;
                rtb.Text = "";
                rtb.Type("zz\nab c");
                Assert.Equal(new[] { "ab cd" }, rtb.lbAutoComplete.Items.Cast<object>().Select(o => o.ToString()));
            }
        }

        [Fact]
        public void LineModeOnAFormCompletesTheCaretsLineStart()
        {
            // The text box sits directly on the form, so the list goes on the form. The typed "ab"
            // is replaced up to the caret, and " c" stays after the postfix.
            var rtb = new TypedRichTextBox { Width = 300, Height = 200, ShowMACafterSpace = false, CompleteCnt_prefix = "<", CompleteCnt_postfix = ">" };
            rtb.AddAutoCnt("ab");
            using (var form = Show(rtb))
            {
                rtb.Focus();
                // Forty words wrap over several display lines in 300 px, so the line start must
                // come from the newline, not from the wrapped display line.
                rtb.Text = string.Join(" ", Enumerable.Repeat("wrapped", 40)) + "\n c\nzz";
                rtb.SelectionStart = rtb.Text.IndexOf("\n c") + 1;
                rtb.Type("ab");
                Assert.Same(form, rtb.lbAutoComplete.Parent);
                Assert.True(rtb.lbAutoComplete.Visible);
                rtb.Press(Keys.Return);
                Assert.EndsWith("\n<ab> c\nzz", rtb.Text);
            }
        }

        [Fact]
        public void TabCloseBoxRemovesPageAndTabsDraw()
        {
            // The test puts the close box's corner at (Right - 15, Y + 2). A pixel 6 px into it
            // must be black and one just up-left of that white. Some pixel near the tab's left
            // must differ from the magenta background, showing the title was drawn.
            var tabs = new ClickableTabControl { Width = 400, Height = 200 };
            tabs.TabPages.Add(new TabPage("first page"));
            tabs.TabPages.Add(new TabPage("second page"));
            using (Show(tabs))
            {
                using (var bmp = new Bitmap(400, 60))
                {
                    var g = Graphics.FromImage(bmp);
                    g.Clear(Color.Magenta);
                    tabs.Draw(g, 1);
                    Rectangle r = tabs.GetTabRect(1);
                    var box = new Point(r.Right - 15 + 6, r.Y + 2 + 6);
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(box.X, box.Y).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(box.X - 4, box.Y - 1).ToArgb());
                    bool title = false;
                    for (int x = r.X + 2; x < r.X + 30; x++)
                        for (int y = r.Y + 2; y < r.Bottom; y++)
                            title |= bmp.GetPixel(x, y).ToArgb() != Color.Magenta.ToArgb();
                    Assert.True(title);
                }

                tabs.SelectedIndex = 1;
                Rectangle tab = tabs.GetTabRect(1);
                // A click near the tab's left edge is outside the close box and removes nothing.
                tabs.ClickAt(new Point(tab.X + 5, tab.Y + 5));
                Assert.Equal(2, tabs.TabCount);
                // A click at (Right - 9, Y + 8) falls inside the box and removes that tab. The
                // last click, on a control with no tabs, must not throw.
                tabs.ClickAt(new Point(tab.Right - 9, tab.Y + 8));
                Assert.Equal(new[] { "first page" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                tab = tabs.GetTabRect(0);
                tabs.ClickAt(new Point(tab.Right - 9, tab.Y + 8));
                Assert.Equal(0, tabs.TabCount);
                tabs.ClickAt(new Point(tab.Right - 9, tab.Y + 8));
            }
        }

        [Fact]
        public void CustomFormReturnsJsonOfItsFields()
        {
            // CustomForm puts each label in column 0 and its control in column 1 of a
            // TableLayoutPanel, in the given order. KeyTextBox is used for the last field only so
            // Return can be pressed on it.
            var name = new TextBox { Text = "张三" };
            var city = new KeyTextBox { Text = "北京" };
            var form = new CustomForm(new[] { new KeyValuePair<string, Control>("名称", name), new KeyValuePair<string, Control>("城市", city) });
            form.Show();
            Application.DoEvents();
            var table = (TableLayoutPanel)city.Parent;
            for (int i = 0; i < 2; i++)
            {
                var label = table.GetControlFromPosition(0, i);
                Assert.Equal(i == 0 ? "名称" : "城市", label.Text);
                Assert.Same(i == 0 ? (Control)name : city, table.GetControlFromPosition(1, i));
            }
            Assert.True(city.Top > name.Top);
            city.Press(Keys.Return);
            // Keys follow field order and the Chinese text stays unescaped. Return also hides the
            // form.
            Assert.Equal("{\"名称\":\"张三\",\"城市\":\"北京\"}", form.rst);
            Assert.False(form.Visible);

            form = new CustomForm(new[] { new KeyValuePair<string, Control>("a", new TextBox { Text = "1" }) });
            form.Show();
            // With one field the form has exactly one direct Button, and clicking it stores the
            // same JSON.
            form.Controls.OfType<Button>().Single().PerformClick();
            Assert.Equal("{\"a\":\"1\"}", form.rst);
        }
    }
}
