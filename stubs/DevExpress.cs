// Stand-in for the two DevExpress editor types that DlTemplateEditor uses (DevExpress cannot be
// had here): a drop-down list of described values, built on a WinForms ComboBox.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A drop-down list; Text is the description of the chosen item, EditValue its value.
    /// </summary>
    public class ImageComboBoxEdit : ComboBox
    {
        public ImageComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new ImageComboBoxProperties(Items);
        }

        public ImageComboBoxProperties Properties { get; }

        public object EditValue => (SelectedItem as Controls.ImageComboBoxItem)?.Value;
    }

    public class ImageComboBoxProperties
    {
        public ImageComboBoxProperties(ComboBox.ObjectCollection items)
        {
            Items = items;
        }

        public ComboBox.ObjectCollection Items { get; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value)
        {
            Description = description;
            Value = value;
        }

        public string Description { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
