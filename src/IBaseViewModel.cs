/*
 * A map-view object exposes its identity, selection and hover state, location, elevation, level,
 * visibility, type information and tags through these members. The location is one PointF
 * Position, with separate X and Y members over it. Type and IDType are read-only, and Area derives
 * them from GetTypeString and ID. Area repeats these same attributes on its own properties.
 */
using System;
using System.ComponentModel;
using Hydro.Core.Model;
using Newtonsoft.Json;
namespace Hydro.MapView
{
   public interface IBaseViewModel
    {
        /// <summary>
        /// ID标识
        /// </summary>
        [Category("基本信息")]
        [Description("对象的ID唯一标识")]
        [DisplayName(" 编号 ")]
        string ID { get; set; }
        /// <summary>
        /// 选中
        /// </summary>
        [Category("其他参数")]
        [Description("选中")]
        [DisplayName("选中")]
        [Browsable(false)]
        bool Selected { get; set; }

        /// <summary>
        /// 高亮
        /// </summary>
        [Browsable(false)]
        bool Hovered { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        [Category("其他参数")]
        [Description("选中")]
        [DisplayName("位置信息")]
        [Browsable(false)]
        System.Drawing.PointF Position { get; set; }

        /// <summary>
        /// regionName
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        string regionName
        {
            // Marked JsonIgnore. In Area this means the region name is not saved with the object.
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
        float X { get; set; }

        /// <summary>
        /// Together with X, this mirrors Position. In Area, writing either one replaces the whole
        /// point.
        /// </summary>
        [Category("基本信息")]
        [Description("Y坐标")]
        [DisplayName("Y坐标")]
        [Browsable(true)]
        float Y { get; set; }

        /// <summary>
        /// 标高
        /// </summary>
        [Category("基本信息")]
        [Description("标高")]
        [DisplayName("标高")]
        [Browsable(true)]
        float Elev { get; set; }

        /// <summary>
        /// 级别
        /// </summary>
        [Category("其他参数")]
        [Description("对象的等级")]
        [DisplayName("级别")]
        int Level { get; set; }

        /// <summary>
        /// 是否显示
        /// </summary>
        [Category("其他参数")]
        [Description("对象的等级")]
        [DisplayName("是否显示")]
        bool Visible { get; set; }

        ///<summary>
        ///<see cref="MapViewEnum.MapObjectType">对象类型</see>
        /// </summary>
        [Category("基本信息")]
        [Description("类型")]
        [DisplayName("类型")]
        MapViewEnum.MapObjectType Type { get; }
        /// <summary>
        /// ID类型
        /// </summary>
        [Category("其他参数")]
        [Description("ID类型")]
        [DisplayName("ID类型")]
        [Browsable(false)]
        string IDType { get; }

        /// <summary>
        /// Supplies the value that the Type property returns in Area.
        /// </summary>
        MapViewEnum.MapObjectType GetTypeString();

        /// <summary>
        /// 标签
        /// </summary>
        TagList Tags { get; set; }

        /// <summary>
        /// Area returns false here, regardless of Type.
        /// </summary>
        bool isNode();
        #endregion
    }
}
