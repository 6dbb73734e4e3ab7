/*
 * Presents a network node to the map and the property grid on top of NodeCalcModel. ID, Name, X,
 * Y, Elev and Links are re-declared with new to add grid attributes and forward to the base.
 * Position, Position3D and Move all read and write through X, Y and Elev, so the base coordinates
 * are the only stored position. GetTypeString and isNode classify the node by its runtime
 * subclass, and ToEmitterString formats a nozzle's flow coefficient as a text line.
 */
using Hydro.Core.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Numerics;
using System.Windows.Forms;
using System.Linq;

namespace Hydro.MapView
{
    [Serializable]
    public class NodeViewModel : NodeCalcModel, IBaseViewModel
    {
        /// <summary>
        /// 是否显示
        /// </summary>
        [Category("其他参数")]
        [Description("对象的等级")]
        [DisplayName("是否显示")]
        public bool Visible { get; set; } = true;
        public NodeViewModel()
        {
        }
        public NodeViewModel(PointF position)
        {
            Position = position;
        }
        /// <summary>
        /// Integer coordinates are widened to float.
        /// </summary>
        public NodeViewModel(int X, int Y)
        {
            Position = new PointF(X, Y);
        }
        /// <summary>
        /// ID
        /// </summary>
        [Category("基本信息")]
        [DisplayName("编号")]
        [Browsable(true)]
        public new string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                base.ID = value;
            }
        }
        [Category("基本信息")]
        [DisplayName("名称")]
        [Browsable(true)]
        public new string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }
        /// <summary>
        /// 坐标位置信息
        /// </summary>
        [Browsable(false)]
        public PointF3D Position3D
        {
            get
            {
                // Built fresh from X, Y and Elev on each read.
                return new PointF3D(X, Y, Elev);
            }
            set
            {
                // Sets X and Y through Position, then Elev from Z, so (1, 2, 3) gives X 1, Y 2 and
                // Elev 3.
                Position = new PointF(value.X, value.Y);
                Elev = value.Z;
            }
        }

        /// <summary>
        /// X 坐标
        /// </summary>
        [Category("基本信息")]
        [Description("X坐标")]
        [DisplayName("X坐标")]
        [Browsable(true)]
        public new float X
        {
            get
            { 
                return base.X; 
            } 
            set 
            {
                base.X = value;
            } 
        }


        /// <summary>
        /// Y 坐标
        /// </summary>
        [Category("基本信息")]
        [Description("Y坐标")]
        [DisplayName("Y坐标")]
        [Browsable(true)]
        public new float Y
        {
            get
            {
                return base.Y;
            }
            set
            {
                base.Y = value;
            }
        }
        /// <summary>
        /// 标高
        /// </summary>
        [Category("基本信息")]
        [Description("标高(m)")]
        [DisplayName("标高(m)")]
        [Browsable(true)]
        public new float Elev
        {
            get
            {
                return base.Elev;
            }
            set
            {
                base.Elev = value;
            }
        }
        /// <summary>
        /// 类型
        /// </summary>
        [Category("基本信息")]
        [Description("类型")]
        [DisplayName("类型")]
        public MapViewEnum.MapObjectType Type { get { return GetTypeString(); } }
        /// <summary>
        /// 最大口径
        /// </summary>
        [Category("计算参数")]
        [Description("最大口径(mm)")]
        [DisplayName("最大口径(mm)")]
        [Browsable(false)]
        public virtual float MaxDiameter { get; set; }
        /// <summary>
        /// 基本节点需水量
        /// </summary>
        [Category("计算参数")]
        [Description("需水量(m³/h)")]
        [DisplayName("需水量(m³/h)")]
        [Browsable(true)]
        public virtual float Demand { get; set; }
        /// <summary>
        /// 时间模式编号 --- 
        /// </summary>
        [Category("计算参数")]
        [Description("用水量模式的编号")]
        [DisplayName("模式编号")]
        [Browsable(true)]
        public virtual string PatternID { get; set; }
        /// <summary>
        /// 相关联的链路;用于计算流速，正负方向均是计算连接的管段；
        /// </summary>
        [Category("其他参数")]
        [DisplayName("链表清单")]
        [Browsable(true)]
        [JsonIgnore]
        public new List<LinkCalcModel> Links { get => base.Links; set => base.Links = value; }

        /// <summary>
        /// 相关联的链路;用于计算流速，正负方向均是计算连接的管段；
        /// </summary>
        public List<LinkViewModel> ViewLinks
        {
            get
            {
                // Each entry is cast with as, so a link that is not a LinkViewModel becomes null
                // and the count still matches Links; a null Links makes Select throw
                // ArgumentNullException.
                return Links.Select(oo => oo as LinkViewModel).ToList();
            }
        }

        /// <summary>
        /// 坐标位置信息
        /// </summary>
        [Category("其他参数")]
        [Description("选中")]
        [DisplayName("位置信息")]
        [Browsable(false)]
        public PointF Position
        {
            get
            {
                // A new PointF from the current X and Y; the struct is returned by value, so
                // changing it does not move the node.
                return new PointF(X, Y);
            }
            set
            {
                // Goes through the X and Y properties, which forward to the base coordinates.
                X = value.X;
                Y = value.Y;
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
        /// <summary>
        /// 子水厂（将每个泵站按照水厂分组）
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public string regionName { get; set; }
        /// <summary>
        /// 级别
        /// </summary>
        [Category("其他参数")]
        [Description("对象的等级")]
        [DisplayName("级别")]
        public int Level { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        [Category("其他参数")]
        [Description("ID类型")]
        [DisplayName("ID类型")]
        [Browsable(false)]
        public string IDType { get { return Type.ToString() + "\t" + ID; } }
        /// <summary>
        /// 根据偏移量移动节点
        /// </summary>
        /// <param name="vector"></param>
        public void Move(Vector3 vector)
        {
            // Adds the offset per axis: a node at (10, 20) with Elev 5 moved by (1, 2, 3) ends at
            // (11, 22) with Elev 8.
            this.X += vector.X;
            this.Y += vector.Y;
            this.Elev += vector.Z;
        }
        public MapViewEnum.MapObjectType GetTypeString()
        {
            // JunctionViewModel and the fallback both map to 节点; the other subclasses are checked
            // in this order.
            if (this is JunctionViewModel)
                return MapViewEnum.MapObjectType.节点;
            else if (this is ReservoirViewModel)
                return MapViewEnum.MapObjectType.水库;
            else if (this is TankViewModel)
                return MapViewEnum.MapObjectType.水池;
            else if (this is MeterViewModel)
                return MapViewEnum.MapObjectType.水表;
            else if (this is NozzleViewModel)
                return MapViewEnum.MapObjectType.喷头;
            else if (this is ValveNodeViewModel)
                return MapViewEnum.MapObjectType.阀门点;
            else if (this is PumpNodeViewModel)
                return MapViewEnum.MapObjectType.水泵点;
            else return MapViewEnum.MapObjectType.节点;
        }
        public bool isNode()
        {
            // True for the junction, reservoir, tank, meter and nozzle subclasses;
            // ValveNodeViewModel, PumpNodeViewModel and a plain NodeViewModel give false.
            if (this is JunctionViewModel)
                return true;
            else if (this is ReservoirViewModel)
                return true;
            else if (this is TankViewModel)
                return true;
            else if (this is MeterViewModel)
                return true;
            else if (this is NozzleViewModel)
                return true;
            else
                return false;
        }
        public string ToEmitterString()
        {
            // Returns null unless this is a NozzleViewModel with a positive FlowCoefficient, so
            // callers must skip null results.
            var nozzle = this as NozzleViewModel;
            //ID Flow_coefficient
            if (nozzle!=null&&nozzle.FlowCoefficient > 0)
            {
                // The coefficient is multiplied by the square root of the constant, divided by
                // 1000 and multiplied by 60, so a FlowCoefficient of 10 gives about 0.1879.
                var Flow_coefficient = nozzle.FlowCoefficient * Math.Pow(0.09806613580198487, 0.5) / 1000 * 60;
                // Produces one line per nozzle: the ID, a tab, the value and CRLF, with the number
                // in the current culture's default format.
                return string.Format("{0}\t{1}\r\n", this.ID, Flow_coefficient);
            }
            return null;
        }

        /// <summary>
        /// Explicit interface members that forward to the base Selected and Hovered flags.
        /// </summary>
        bool IBaseViewModel.Selected { get { return base.Selected; } set { base.Selected = value; } }
        bool IBaseViewModel.Hovered { get { return base.Hovered; } set { base.Hovered = value; } }
        /// <summary>
        /// Gives the same point as the Position3D getter.
        /// </summary>
        private PointF3D ToPointF3D()
        {
            return new PointF3D(X, Y, Elev);
        }
    }
}
