/*
 * Lets a property grid edit a string list in a modal dialog. MyEditor copies the current value
 * into a TagList, opens TagEditorForm beside the mouse cursor and, once the dialog closes, hands
 * back either the form's Tags or the original value. The form binds a ListBox to Tags and keeps a
 * text box in step with the selection. It adds, removes or overwrites entries and rebinds the list
 * after each change. Its OK and Cancel buttons set DialogResult, which ends ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Hydro.MapView
{
    public class MyEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show an ellipsis button that opens EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The dialog edits a copy of the incoming list, so Cancel leaves it as it was.
            TagList tags = null;
            // TagList derives from List<string>, so it is copied too; any other value, null
            // included, leaves tags null until the form's first Add.
            if (value is List<string> list)
            {
                tags = new TagList();
                tags.AddRange(list);
            }
            TagEditorForm tagEditorForm = new TagEditorForm(tags);
            tagEditorForm.StartPosition = FormStartPosition.Manual;
            // Puts the dialog's right edge 10 px right of the cursor and its top 10 px above it:
            // with the cursor at (800, 400) and a form 300 px wide, Location is (510, 390).
            tagEditorForm.Location = new Point(Cursor.Position.X - tagEditorForm.Width+10, Cursor.Position.Y-10);
            var result = tagEditorForm.ShowDialog();
            // Disposing frees only the window; Tags is a plain property and is still read below.
            tagEditorForm.Dispose();
            // On OK returns the edited list, a TagList also when the dialog had to create one for
            // a null value; otherwise the value unchanged.
            return result == DialogResult.OK ? tagEditorForm.Tags : value; // 示例：弹出一个编辑窗口并返回自定义类型的实例
        }
    }

    public class TagEditorForm : Form
    {
        public List<string> Tags { get; set; }

        private ListBox listBox;
        private TextBox tb_text;

        public TagEditorForm(List<string> tags)
        {
            Tags = tags;
            listBox = new ListBox();
            listBox.DataSource = Tags;
            listBox.Dock = DockStyle.Fill;
            Controls.Add(listBox);
            tb_text = new TextBox();
            tb_text.Dock = DockStyle.Top;
            Controls.Add(tb_text);
            Button AddButton = new Button();
            AddButton.Dock = DockStyle.Bottom;
            AddButton.Text = "添加";
            AddButton.Click += AddButton_Click;
            Controls.Add(AddButton);

            Button RemoveButton = new Button();
            RemoveButton.Dock = DockStyle.Bottom;
            RemoveButton.Text = "删除";
            RemoveButton.Click += RemoveButton_Click;
            Controls.Add(RemoveButton);

            Button UpdateButton = new Button();
            UpdateButton.Dock = DockStyle.Bottom;
            UpdateButton.Text = "更新";
            UpdateButton.Click += UpdateButton_Click;
            Controls.Add(UpdateButton);

            Panel okCancel = new Panel();
            okCancel.Dock = DockStyle.Bottom;
            Controls.Add(okCancel);

            Button ok = new Button();
            ok.Dock = DockStyle.Left;
            // Setting DialogResult on a form shown with ShowDialog closes it and becomes
            // ShowDialog's return value.
            ok.Click += (o, e) => DialogResult = DialogResult.OK;
            ok.Text = "确定";
            okCancel.Controls.Add(ok);
            Button cancel = new Button();
            cancel.Dock = DockStyle.Right;
            cancel.Click += (o, e) => DialogResult = DialogResult.Cancel;
            cancel.Text = "取消";
            okCancel.Controls.Add(cancel);
            // Copies the selected entry into the text box, so Update starts from the selected
            // text.
            listBox.SelectedIndexChanged += (o, e) =>
            {
                if (listBox.SelectedItem != null)
                {
                    tb_text.Text = listBox.SelectedItem.ToString();
                }
            };
            Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }
        private void AddButton_Click(object sender, EventArgs e)
        {
            // Empty text is ignored; duplicates are accepted.
            if(tb_text.Text!=null&& tb_text.Text != "")
            {
                if(Tags==null)
                {
                    Tags = new TagList();
                }
                Tags.Add(tb_text.Text);
                // A List<string> raises no change events, so the ListBox shows the new contents
                // only after DataSource is cleared and set again.
                listBox.DataSource = null;
                listBox.DataSource = Tags;
            }
        }
        private void RemoveButton_Click(object sender, EventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                
                // Removes the first entry equal to the selected text.
                Tags.Remove(listBox.SelectedItem.ToString());
                
                listBox.DataSource = null;
                listBox.DataSource = Tags;
            }
        }
        private void UpdateButton_Click(object sender, EventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                // Overwrites in place; unlike Add, this accepts empty text.
                Tags[listBox.SelectedIndex] = tb_text.Text;

                listBox.DataSource = null;
                listBox.DataSource = Tags;
            }
        }
    }
}
