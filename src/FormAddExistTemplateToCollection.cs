using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Hydro.MapView;
using Newtonsoft.Json;

namespace Hydro.MapView
{
    public class DlTemplateEditor : UITypeEditor
    {


        public static ImageComboBoxEdit ImageComboBoxEdit;

        /// <summary>
        /// 获取编辑器的编辑样式，默认是DropDown
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;//返回编辑器样式
        }
        /// <summary>
        ///显示下拉控件，value，及当前的属性值
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context,
                IServiceProvider serviceProvider, object value)
        {

            // A new control on every edit, kept in a static field and so shared by all instances;
            // the previous edit's control is released first.
            ImageComboBoxEdit?.Dispose();
            ImageComboBoxEdit = new ImageComboBoxEdit();
            if (context != null && serviceProvider != null)
            {
                IWindowsFormsEditorService fes
                      = (IWindowsFormsEditorService)serviceProvider.GetService
                        (typeof(IWindowsFormsEditorService));
                if (fes != null)
                {
                    // Template list is read from Data\WaterEquivalent.Json under the working
                    // directory.
                    var Config = Path.Combine(Directory.GetCurrentDirectory(), "Data\\WaterEquivalent.Json");
                    if (File.Exists(Config))
                    {
                        //获取现有当量模板数据
                        string json = File.ReadAllText(Config);
                        if (!string.IsNullOrEmpty(json))
                        {
                            var TemModel = JsonConvert.DeserializeObject<List<EquivalentTemplateModel>>(json);
                          if (TemModel!=null)
                            {
                                foreach (var item in TemModel)
                                {
                                    var com = new ImageComboBoxItem(item.Name, item.ID);
                                    ImageComboBoxEdit.Properties.Items.Add(com);
                                }
                            }
                            // Blocks until the drop-down closes.
                            fes.DropDownControl(ImageComboBoxEdit);
                        }
                    }
                    // Returns the chosen template's ID, as a meter's DlTemplateID holds it; if
                    // nothing was shown or picked, the old value stays.
                    value = ImageComboBoxEdit.EditValue?.ToString() ?? value;
                }
            }
            return value;
        }

    }

    /// <summary>
    /// 当量模板显示下拉菜单加载
    /// </summary>
    public class EquivalentTemplateModel
    {
        /// <summary>
        /// 模板名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 标识
        /// </summary>
        public long ID { get; set; }
        /// <summary>
        /// 流量集合
        /// </summary>
        public List<WaterEquivalentModel> waterEquivalents { get; set; }
        public EquivalentTemplateModel()
        {
            // Starts as an empty list so templates without flows still have a collection to
            // enumerate.
            this.waterEquivalents = new List<WaterEquivalentModel>();
        }

    }
    /// <summary>
    /// 用水器具当量流量实体数据
    /// </summary>
    public class WaterEquivalentModel
    {
        /// <summary>
        /// 用水器具名称
        /// </summary>
        public string WaterUtensilName { get; set; }
        /// <summary>
        /// 用水器具数量
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 额定流量
        /// </summary>
        public double RatedFlow { get; set; }
        /// <summary>
        /// 最小卫生洁具额定流量
        /// </summary>
        public double MinRatedFlow { get; set; }
    }
}
