/*
 * Extends RichTextBox with a pop-up ListBox of completion candidates taken from lAutoCnt. A key
 * that the list does not consume sets the typing flag. The next TextChanged clears that flag,
 * takes either the word before the caret or the current line up to the caret, and
 * ShowMatchAutoContent fills, positions and shows the list. While the list is visible, Up, Down,
 * Return, Space and Escape drive it, and AppendToRTB swaps the typed fragment for the chosen
 * candidate. matchedStart carries the fragment's start from ShowMatchAutoContent to AppendToRTB,
 * so an insertion is only correct right after a match run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using ListItem = System.Web.UI.WebControls.ListItem;


namespace CommonUtil.CustomControls
{
    public partial class AutoCompleteRichTextBox : RichTextBox
    {
        // 补全窗口
        public ListBox lbAutoComplete 
            = new ListBox() 
                {   Name = "lbAutoComplete__byJD"
                    , BorderStyle = BorderStyle.FixedSingle 
                    , TabIndex = 1
                    , HorizontalScrollbar = true
                    , Width = 150
                    , Height = 180
                };
        /// <summary>
        /// Caret offset where the fragment being completed begins. ShowMatchAutoContent sets it to
        /// the caret minus the input length, and AppendToRTB moves it past the inserted text.
        /// </summary>
        private int matchedStart = 0;
        // 补全字符串池
        public List<string> lAutoCnt = new List<string>();
        // 补全方式:空格分割or行分割
        public bool ShowMACafterSpace = true;
        // 补全后的前缀(空格)后缀(空格)
        public string CompleteCnt_prefix = "";
        /// <summary>
        /// Wrapped around every inserted candidate; for example, prefix "" and postfix " " turn
        /// "select" into "select ".
        /// </summary>
        public string CompleteCnt_postfix = "";

        

        /// <summary>
        /// Shows the full text of the highlighted candidate when Up or Down moves the selection,
        /// which helps with the 150-pixel-wide list.
        /// </summary>
        System.Windows.Forms.ToolTip tooltip = new System.Windows.Forms.ToolTip();


        public AutoCompleteRichTextBox()
        {
            InitializeComponent();
            Init();
        }
        
        private void Init()
        {
            this.TextChanged += new System.EventHandler(this.AutoCompleteRichTextBox_TextChanged);
            this.KeyDown += new KeyEventHandler(this.AutoCompleteRichTextBox_KeyDown);
            // 补全事件
            this.MouseClick += (a, e) =>
            {
                // A click re-runs the matcher with null EventArgs. TextChanged only proceeds while
                // typing is still set, for example after an arrow key that moved the caret without
                // changing the text.
                if(!String.IsNullOrWhiteSpace(this.Text))
                    AutoCompleteRichTextBox_TextChanged(a, null);
            };
            // Each side checks the other's focus before hiding, because clicking the list moves
            // focus away from the text box. Hiding on the text box's Leave alone would remove the
            // list before a double-click could reach it.
            this.Leave += (a, b) =>
            {
                // textBox失去焦点时, 如果ListBox没有焦点就隐藏
                if(!lbAutoComplete.Focused)
                {
                    lbAutoComplete.Hide();
                }
            };
            lbAutoComplete.Leave += (a,b)=>
            {
                // ListBox失去焦点时，如果textBox没有焦点就隐藏
                if(!this.Focused)
                {
                    lbAutoComplete.Hide();
                }
            };
            // Double-click inserts the highlighted candidate; this works once ShowMatchAutoContent
            // has added the list to a container.
            lbAutoComplete.MouseDoubleClick += (a, b) =>
            {
                AppendToRTB();
            };
            lbAutoComplete.KeyDown += (a,b)=>
            {
                // Escape pressed while the list itself has focus closes it without inserting
                // anything.
                if(b.KeyCode == Keys.Escape)
                {
                    lbAutoComplete.Hide();
                }
            };
        }
        /// <summary>
        /// Adds a candidate unless it is null, empty, whitespace or already present, using exact
        /// case-sensitive comparison, so the pool never holds duplicates.
        /// </summary>
        public void AddAutoCnt(string cnt)
        {
            if(!String.IsNullOrWhiteSpace(cnt) && !lAutoCnt.Exists(p => p == cnt))
            {
                lAutoCnt.Add(cnt);
            }
        }

        /// <summary>
        /// Navigation keys are consumed only while the list is visible and non-empty. Any other key
        /// hides the list and sets typing, so the following TextChanged runs a match.
        /// </summary>
        private void AutoCompleteRichTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // 如果没有显示就不处理上下左右等键盘事件
            if((e.KeyCode == Keys.Up  || e.KeyCode == Keys.Down  || e.KeyCode == Keys.Return || (ShowMACafterSpace && e.KeyCode == Keys.Space) || e.KeyCode == Keys.Escape)
                && lbAutoComplete.Visible && lbAutoComplete.Items.Count > 0)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        // At the first item Up is left unhandled, so the caret moves in the text
                        // instead.
                        if (lbAutoComplete.SelectedIndex > 0)
                        {
                            e.Handled = true;
                            lbAutoComplete.SelectedIndex -= 1;
                            tooltip.SetToolTip(lbAutoComplete, lbAutoComplete.SelectedItem.ToString());
                        }
                        break;
                    case Keys.Down:
                        // At the last item Down is left unhandled and reaches the text box.
                        if (lbAutoComplete.SelectedIndex < lbAutoComplete.Items.Count - 1)
                        {
                            e.Handled = true;
                            lbAutoComplete.SelectedIndex += 1;
                            tooltip.SetToolTip(lbAutoComplete, lbAutoComplete.SelectedItem.ToString());
                        }
                        break;
                    case Keys.Return:
                        e.Handled = true;
                        AppendToRTB();
                        break;
                    // The outer condition already lets Space through only in word mode; this check
                    // keeps the same rule.
                    case Keys.Space:
                        if (ShowMACafterSpace)
                        {
                            e.Handled = true;
                            AppendToRTB();
                        }
                        break;
                    // Escape hides the list but leaves e.Handled false, so the key still reaches
                    // the RichTextBox.
                    case Keys.Escape:
                        lbAutoComplete.Hide();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                lbAutoComplete.Hide();
                typing = true;
            }
        }
        /// <summary>
        /// Set by KeyDown and cleared by the first TextChanged that acts on it, so text changes not
        /// preceded by a key press do not open the list.
        /// </summary>
        private bool typing = false;
        private void AutoCompleteRichTextBox_TextChanged(object sender, EventArgs e)
        {
            // Hidden first so that every text change, including one that finds no match, closes a
            // stale list.
            lbAutoComplete.Hide();
            if (this.Text.Length > 0 && this.Focused && typing)
            {
                typing = false;
                if (ShowMACafterSpace)
                {
                    // Word mode uses only the text before the caret, taking the last piece after
                    // splitting on spaces, line breaks and tabs; for example, "select na" gives
                    // "na".
                    string preRchText = this.Text.Substring(0, this.SelectionStart);
                    string[] strs = preRchText.Split(false, new string[] { " ", "\n", "\r\n", "\t" });
                    preRchText = strs[strs.Length - 1];
                    ShowMatchAutoContent(preRchText);
                }
                else
                {
                    // 从光标所在行开始匹配
                    string cnt = GetCurrentLineStart(this.Text);
                    // Line mode skips a line start that is empty or whitespace only.
                    if(!string.IsNullOrWhiteSpace(cnt))
                        ShowMatchAutoContent(cnt);
                }
            }

        }

        /// <summary>
        /// Counts the line breaks before the caret to get the caret's line index. "\r\n" is listed
        /// first so a CRLF pair counts as one break. The loop then caps the index at the last line
        /// of the whole text, but only when the text holds a line break.
        /// </summary>
        private int GetCurrentLineIndex(string lineCnt)
        {
            string[] NextLineSplit = new string[]{"\r\n", "\r", "\n"};
            int idx = lineCnt.Substring(0, this.SelectionStart).Split(NextLineSplit, StringSplitOptions.None).Length - 1;

            foreach(string nlstr in NextLineSplit)
            {
                if(lineCnt.Contains(nlstr))
                {
                    string[] lines = lineCnt.Split(NextLineSplit, StringSplitOptions.None);
                    if(idx >= lines.Length)
                        idx = lines.Length - 1;
                    break;
                }
            }
            return idx;
        }
        /// <summary>
        /// Returns the text between the last line break before the caret and the caret. For
        /// example, "ab\ncd" with the caret at the end splits into ["ab","cd"], idx is 1 and "cd"
        /// comes back. Because idx is counted on the same prefix, it points at that last piece.
        /// </summary>
        private string GetCurrentLineStart(string lineCnt)
        {
            string[] NextLineSplit = new string[]{"\r\n", "\r", "\n"};
            int idx = GetCurrentLineIndex(lineCnt);
            string[] lines = lineCnt.Substring(0, this.SelectionStart).Split(NextLineSplit, StringSplitOptions.None);
            if(idx >= lines.Length)
                idx = lines.Length - 1;
            return lines[idx];
        }

        /// <summary>
        /// 追加函数
        /// </summary>
        private void AppendToRTB()
        {
            // With no highlighted candidate there is nothing to insert.
            if(lbAutoComplete.SelectedIndex < 0)
            {
                return;
            }
            // TextChanged is detached during the two Text assignments so the rewrite does not
            // re-enter the matcher, and it is re-attached at the end.
            this.TextChanged -=  new System.EventHandler(this.AutoCompleteRichTextBox_TextChanged);
            string cnt = CompleteCnt_prefix + lbAutoComplete.SelectedItem.ToString() + CompleteCnt_postfix;
            // Example: matchedStart 7, caret 9 after typing "na", candidate "name" with empty
            // affixes. "na" is removed, "name" is inserted at 7, and the caret lands at 11.
            int iEnd = matchedStart + cnt.Length;
            // Deletes the typed fragment between matchedStart and the caret, which relies on the
            // caret staying where it was during the match run.
            this.Text = this.Text.Remove(matchedStart, this.SelectionStart - matchedStart);
            this.Text = this.Text.Insert(matchedStart, cnt);
            this.SelectionStart = iEnd;
            matchedStart = iEnd;
            lbAutoComplete.Hide();
            this.TextChanged +=  new System.EventHandler(this.AutoCompleteRichTextBox_TextChanged);
        }


        /// <summary>
        /// Fills the list in ranked order and shows it beside the caret.
        /// </summary>
        private void ShowMatchAutoContent(string input)
        {
            lbAutoComplete.Items.Clear();
            if(!String.IsNullOrWhiteSpace(input))
            {
                // Works on a copy so that matched entries can be removed without touching
                // lAutoCnt.
                List<string> lComment = lAutoCnt.ToList();

                // First pass: exact matches and entries starting with the lowercased input, in
                // pool order. Each hit is removed and i is decremented so the next entry is not
                // skipped.
                for(int i = 0; i < lComment.Count; ++i)
                {
                    // 完全匹配
                    if (lComment[i] == input)
                    {
                        lbAutoComplete.Items.Add(new ListItem(lComment[i], lComment[i]));
                        lComment.RemoveAt(i--);
                    }
                    // 头部匹配
                    else if (lComment[i].StartsWith(input.ToLower()))
                    {
                        lbAutoComplete.Items.Add(new ListItem(lComment[i], lComment[i]));
                        lComment.RemoveAt(i--);
                    }
                }
                // Second pass over the remaining entries: substring matches first, otherwise a
                // match against the lowercased result of StringHelp.GetShortPinyin for the entry.
                // For example, with pool ["name","rename"] and input "name", the first pass takes
                // "name" and this pass takes "rename".
                foreach (var item in lComment)
                {
                    if (item.Contains(input))
                    {
                        lbAutoComplete.Items.Add(new ListItem(item, item));
                    }
                    else 
                    {
                        // 判断是否是缩写
                        string info = StringHelp.GetShortPinyin(item).ToLower();
                        if (info.Contains(input))
                        {
                            lbAutoComplete.Items.Add(new ListItem(item, item));
                        }
                    }
                }
            }
            // Input that is null, empty or whitespace leaves the list empty, so nothing is shown.
            if (lbAutoComplete.Items.Count > 0)
            {
                matchedStart = this.SelectionStart - input.Length;
                lbAutoComplete.Show(); 
                // The caret's pixel position inside the text box, shifted 15 right and 10 down, is
                // the list's starting location.
                Point pLocRelRichTextBox = this.GetPositionFromCharIndex(this.SelectionStart);
                int x = pLocRelRichTextBox.X + 15;
                int y = pLocRelRichTextBox.Y + 10;
                Point pLocRelContainer = new Point(x, y);
                

                // Converts that location into the coordinates of the nearest UserControl or Form
                // ancestor, which also becomes the list's parent.
                ContainerControl uc = latestUserControl(this, ref pLocRelContainer);
                lbAutoComplete.Location = pLocRelContainer;
                // 必须用control.add的方式添加才能在鼠标双击事件
                if (uc != null)
                {
                    // When no such ancestor is found, the list gets a location but is not added to
                    // any container.
                    uc.Controls.Add(lbAutoComplete);
                    // 将控件移动到最前
                    lbAutoComplete.BringToFront(); 
                }
                // Preselects the first candidate so Return or Space can complete straight away.
                lbAutoComplete.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Walks up Parent, adding each passed control's Left and Top to pLoc, and returns the
        /// first UserControl or Form. It returns null after 10 levels or when the chain ends. For
        /// example, pLoc (55,30) in a box at (5,8) inside a panel at (10,10) on a form becomes
        /// (70,48).
        /// </summary>
        ContainerControl latestUserControl(Control ctrl, ref Point pLoc, int deep = 0)
        {
            ContainerControl uc = null;
            if(deep < 10 && ctrl != null)
            {
                if(ctrl is UserControl || ctrl is Form)
                    uc = (ContainerControl)ctrl;
                else
                {
                    pLoc = new Point(pLoc.X + ctrl.Left, pLoc.Y + ctrl.Top);
                    uc = latestUserControl(ctrl.Parent, ref pLoc, deep + 1);
                }
            }
            return uc;
        }
    }
}
