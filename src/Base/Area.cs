/*
 * Area is a map object for a monitored region, held as a list of polygon points, with an ID, name,
 * selection and hover flags, elevation, level, visibility and tags. Its location lives in one
 * PointF Position, and the X and Y properties are read-write views over it that replace the whole
 * point on each write. Type always reports 节点 through GetTypeString, and IDType builds on Type.
 * The Category, Description, DisplayName and Browsable attributes decide how each property appears
 * in a property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Hydro.Core.Model;
using Newtonsoft.Json;
namespace Hydro.MapView.Base
{
    /// <summary>
    /// 监测区
    /// </summary>
    [Serializable]
    public class Area: BaseModel, IBaseViewModel
    {
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<System.Drawing.PointF> Points { get; set; }

        /// <summary>
        /// ID标识
        /// </summary>
        [Category("基本信息")]
        [Description("对象的ID唯一标识")]
        [DisplayName(" 编号 ")]
        public string ID { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 选中
        /// </summary>
        [Category("其他参数")]
        [Description("选中")]
        [DisplayName("选中")]
        [Browsable(false)]
        public bool Selected { get; set; }

        /// <summary>
        /// 高亮
        /// </summary>
        [Category("其他参数")]
        [Description("鼠标悬于上方")]
        [DisplayName("鼠标悬于上方")]
        [Browsable(false)]
        public bool Hovered { get; set; }

        /// <summary>
        /// regionName
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public string regionName
        {
            // JsonIgnore keeps this value out of Newtonsoft JSON, so it is not restored when an
            // area is deserialized and must be set again afterwards.
            get;
            set;
        }
        #region 可见
        /// <summary>
        /// X坐标
        /// </summary>
        [Category("基本信息")]
        [Description("X坐标")]
        [DisplayName("X坐标")]
        [Browsable(true)]
        public float X
        {
            // Reads straight from Position, so X and Position.X can never disagree.
            get { return this.Position.X; }
            // PointF is a struct, so its X cannot be changed in place through the property. A new
            // point is built that keeps the current Y.
            set { this.Position = new System.Drawing.PointF(value, this.Position.Y); }
        }

        /// <summary>
        /// Works the same way as X, over the Y part of Position.
        /// </summary>
        [Category("基本信息")]
        [Description("Y坐标")]
        [DisplayName("Y坐标")]
        [Browsable(true)]
        public float Y
        {
            get { return this.Position.Y; }
            // For example, if Position is (3,5), setting Y to 9 stores a new point (3,9).
            set { this.Position = new System.Drawing.PointF(this.Position.X, value); }
        }

        /// <summary>
        /// 标高
        /// </summary>
        [Category("基本信息")]
        [Description("标高")]
        [DisplayName("标高")]
        [Browsable(true)]
        public float Elev { get; set; }

        /// <summary>
        /// 级别
        /// </summary>
        [Category("其他参数")]
        [Description("对象的等级")]
        [DisplayName("级别")]
        public int Level { get; set; }

        ///<summary>
        ///<see cref="MapViewEnum.MapObjectType">对象类型</see>
        /// </summary>
        [Category("基本信息")]
        [Description("类型")]
        [DisplayName("类型")]
        public MapViewEnum.MapObjectType Type
        {
            get
            {
                // Delegates to GetTypeString, so the grid shows the same fixed value that the
                // method returns.
                return GetTypeString();
            }
        }
        /// <summary>
        /// ID类型
        /// </summary>
        [Category("其他参数")]
        [Description("ID类型")]
        [DisplayName("ID类型")]
        [Browsable(false)]
        public string IDType
        {
            get
            {
                // Joins type and ID with a tab, for example "节点\tA1". A null ID concatenates as
                // empty, giving "节点\t".
                return Type.ToString() + "\t" + ID;
            }
        }
        /// <summary>
        /// 标签
        /// </summary>
        [Category("其他参数")]
        [Description("标签")]
        [DisplayName("标签")]
        [Editor(typeof(MyEditor), typeof(UITypeEditor))]
        public TagList Tags { get; set; }

        #endregion 可见
        public MapViewEnum.MapObjectType GetTypeString()
        {
            // The result is a constant and does not depend on any state of the area.
            return MapViewEnum.MapObjectType.节点;
        }
        public bool isNode()
        {
            // Returns false for every area, whatever Type reports.
            return false;
        }
        #region 不可见
        /// <summary>
        /// 位置
        /// </summary>
        [Category("其他参数")]
        [Description("选中")]
        [DisplayName("位置信息")]
        [Browsable(false)]
        public System.Drawing.PointF Position { get; set; } = new System.Drawing.PointF(0, 0);


        /// <summary>
        /// 是否显示
        /// </summary>
        [Category("其他参数")]
        [Description("对象的等级")]
        [DisplayName("是否显示")]
        public bool Visible { get; set; } = true;
        #endregion

    }
}
