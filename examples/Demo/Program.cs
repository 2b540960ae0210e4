/*
 * Builds a demo window around a closable tab control: the first tab holds an autocomplete rich
 * text box seeded with five words, the second a button that opens a two-field CustomForm and shows
 * its rst value, and the third stays empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CommonUtil.CustomControls;

namespace Demo
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for COM-based parts such as dialogs and
        /// the clipboard.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var editor = new AutoCompleteRichTextBox { Dock = DockStyle.Fill, CompleteCnt_postfix = " " };
            foreach (var word in new[] { "select", "from", "where", "中国", "北京" }) editor.AddAutoCnt(word);
            var page = new UserControl { Dock = DockStyle.Fill };
            page.Controls.Add(editor);

            var ask = new Button { Text = "Ask...", Dock = DockStyle.Top };
            // Each click builds a new form, and ShowDialog blocks until that form closes, so rst
            // is read only afterward.
            ask.Click += (s, e) =>
            {
                var form = new CustomForm(new[] {
                    new KeyValuePair<string, Control>("Name", new TextBox()),
                    new KeyValuePair<string, Control>("City", new TextBox()) });
                form.ShowDialog();
                MessageBox.Show(form.rst);
            };

            var tabs = new ClosableTabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(new TabPage("Editor"));
            tabs.TabPages.Add(new TabPage("Form"));
            tabs.TabPages.Add(new TabPage("Empty"));
            tabs.TabPages[0].Controls.Add(page);
            tabs.TabPages[1].Controls.Add(ask);

            var main = new Form { Text = "CommonUtil demo", Width = 600, Height = 400 };
            main.Controls.Add(tabs);
            Application.Run(main);
        }
    }
}
