/*
 * Builds an input form from label/control pairs, with one row per pair holding a right-aligned
 * label and the control filling the second column. Clicking the button, or pressing Return in the
 * last control, collects each TextBox's text under its label key. It then stores the resulting
 * JSON object in rst and closes the form, and callers read rst afterwards.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtil.CustomControls
{
    public partial class CustomForm : Form
    {
        private KeyValuePair<string, Control>[] KV;
        public string rst = "";
        /// <summary>
        /// The form grows 25 pixels per pair from a base of 72, so three pairs give 147. The passed
        /// controls are moved into the layout panel.
        /// </summary>
        public CustomForm(KeyValuePair<string, Control>[] kv)
        {
            InitializeComponent();
            KV = kv;

            // 设置行数
            tableLayoutPanel1.RowCount = KV.Count();
            
            // 调整表单高度
            this.Height = 72 + 25 * KV.Count(); 
            // 添加表单控件
            for (int i = 0; i < KV.Count(); i++)
            {
                if (i >= tableLayoutPanel1.RowStyles.Count)
                    tableLayoutPanel1.RowStyles.Add(new RowStyle());
                tableLayoutPanel1.RowStyles[i].SizeType = SizeType.Percent;
                // Integer division: with the 49-pixel panel and two pairs each row gets 24, and
                // under SizeType.Percent these act as relative weights. With no pairs the loop
                // never runs, so nothing is divided.
                tableLayoutPanel1.RowStyles[i].Height = tableLayoutPanel1.Height / KV.Count();

                tableLayoutPanel1.Controls.Add(
                    new Label() { Text = KV[i].Key, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleRight }
                    , 0, i);
                tableLayoutPanel1.Controls.Add(KV[i].Value, 1, i);
                KV[i].Value.Dock = DockStyle.Fill;
                // Tab order follows pair order, and the button comes last at Count + 1.
                KV[i].Value.TabIndex = i + 1;
                if(i == KV.Count()-1)
                {
                    // Only the last control submits on Return.
                    KV[i].Value.KeyDown += (owner, kea) =>
                    {
                        if(kea.KeyCode == Keys.Return)
                        {
                            button1_Click(null, null);
                        }
                    };
                }
            }
            button1.TabIndex = KV.Count() + 1;

        }

        private void button1_Click(object sender, EventArgs e)
        {
            Dictionary<string, string> dictrst = new Dictionary<string, string>();
            for (int i = 0; i < KV.Count(); i++)
            {
                try
                {
                    // For a value that is not a TextBox, the as-cast yields null and the .Text
                    // access throws. The exception is printed and that key is left out of the
                    // result.
                    dictrst.CreateOrUpdate(KV[i].Key, (KV[i].Value as TextBox).Text);
                }
                catch(Exception er)
                {
                    Console.WriteLine(er);
                }
            }
            // rst stays "" until a submit happens.
            rst = JsonConvert.SerializeObject(dictrst);
            Close();
        }
    }
}
