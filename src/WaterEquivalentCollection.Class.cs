/*
 * Models water-use equivalents for water fixtures. Each entry records its owner, fixture ID, count
 * and rated flows. The entries are grouped in a list type and bundled into a named template with
 * settings that also list meters. The copy constructors copy level by level: a template copy gets
 * a new collection, and that collection gets new entries, so changing the copy leaves the source
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace Hydro.MapView
{
    /// <summary>
    /// 当量数据模型
    /// </summary>
    public class WaterEquivalent
    {
        public WaterEquivalent()
        {
        }

        /// <summary>
        /// Copies all twelve properties from rhs. The ones shown are numbers and strings, so no
        /// object is shared between the two.
        /// </summary>
        public WaterEquivalent(WaterEquivalent rhs)
        {
            this.ID = rhs.ID;
            this.BelongID = rhs.BelongID;
            this.BelongType = rhs.BelongType;
            this.WaterUtensilID = rhs.WaterUtensilID;
            this.Count = rhs.Count;
            this.MinRatedFlow = rhs.MinRatedFlow;
            this.RatedFlow = rhs.RatedFlow;
            this.Flags = rhs.Flags;
            this.TagName = rhs.TagName;
            this.UseStatus = rhs.UseStatus;
            this.SortCode = rhs.SortCode;
            this.Description = rhs.Description;
        }

        /// <summary>
        /// 标识
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 属性 所属ID
        /// </summary>
        public long BelongID { get; set; }

        /// <summary>
        /// 所属类型
        /// </summary>
        public string BelongType { get; set; }

        /// <summary>
        /// 属性 WaterUtensilID
        /// </summary>
        public long WaterUtensilID { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 额定流量(m³/h)
        /// </summary>
        public double RatedFlow { get; set; }

        /// <summary>
        /// 最小额定流量(m³/h)
        /// </summary>
        public double MinRatedFlow { get; set; }

        public string Flags { get; set; }

        public string TagName { get; set; }

        /// <summary>
        /// 启用状态
        /// </summary>
        public int UseStatus { get; set; }

        /// <summary>
        /// 排序码
        /// </summary>
        public int SortCode { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// 当量集合
    /// </summary>
    public class WaterEquivalentCollection : List<WaterEquivalent>
    {
        public WaterEquivalentCollection()
        {

        }

        /// <summary>
        /// Each entry is copied with the WaterEquivalent copy constructor, so the two lists hold
        /// separate objects. rhs must not be null, because foreach dereferences it.
        /// </summary>
        public WaterEquivalentCollection(WaterEquivalentCollection rhs)
        {
            foreach (var item in rhs)
            {
                this.Add(new WaterEquivalent(item));
            }
        }
    }

    /// <summary>
    /// 当量模板
    /// </summary>
    public class WaterEquivalentTemplate
    {
        public WaterEquivalentTemplate()
        {
        }

        /// <summary>
        /// The collection is copied through the WaterEquivalentCollection copy constructor. That
        /// needs rhs.WaterEquivalentCollection to be non-null, and the parameterless constructor
        /// leaves it null until it is assigned.
        /// </summary>
        public WaterEquivalentTemplate(WaterEquivalentTemplate rhs)
        {
            this.ID = rhs.ID;
            this.Name = rhs.Name;
            this.Description = rhs.Description;
            this.WaterEquivalentCollection = new WaterEquivalentCollection(rhs.WaterEquivalentCollection);
        }

        /// <summary>
        /// 当量模板主键
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 当量名字 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 当量集合
        /// </summary>
        public WaterEquivalentCollection WaterEquivalentCollection { get; set; }
    }

    /// <summary>
    /// Both fields start as empty objects rather than null. Meters holds meter identifiers as
    /// strings.
    /// </summary>
    public class WaterEquivalentSettings
    {
        public WaterEquivalentTemplate waterEquivalents = new WaterEquivalentTemplate();

        public List<string> Meters = new List<string>();
    }


}
