/*
 * Presents a network link to the map and the property grid on top of LinkCalcModel. Most members
 * are re-declared with new only to attach grid attributes, and their accessors forward to the base
 * class. Position, X, Y and Elev are computed from StartNode and EndNode as the midpoint and the
 * mean elevation, and their setters discard values. The endpoints are NodeViewModel instances that
 * JSON serialization skips. GetTypeString maps the runtime subclass to a map object type, which
 * Type and IDType expose. Tags is edited through MyEditor, which accepts it because TagList is a
 * List<string>.
 */
using DevExpress.XtraEditors;
using Hydro.Core.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Numerics;
using System.Windows.Forms;
using System.ComponentModel;
using Hydro.Core.ObjectEnum;

namespace Hydro.MapView
{
    [Serializable]
    public class LinkViewModel : LinkCalcModel, IBaseViewModel
    {
        /// <summary>
        /// 坐标位置信息
        /// </summary>
        private PointF _position { get; set; } = new PointF(0, 0);
        /// <summary>
        /// 是否显示
        /// </summary>
        [Category("其他参数")]
        [Description("对象的等级")]
        [DisplayName("是否显示")]
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Leaves StartNode and EndNode null, so Position and Elev fall back while Points and
        /// ToArray need both nodes set first.
        /// </summary>
        public LinkViewModel()
            : base()
        {
        }

        public LinkViewModel(PointF startPoint, PointF endPoint)
            : base()
        {
            // The endpoint nodes are new objects carrying only a position; ID, Node1 and Node2
            // stay as the base constructor leaves them.
            StartNode = new NodeViewModel(startPoint);
            EndNode = new NodeViewModel(endPoint);
        }
        public LinkViewModel(PointF startPoint, PointF endPoint, List<PointF> points)
            : base()
        {
            StartNode = new NodeViewModel(startPoint);
            EndNode = new NodeViewModel(endPoint);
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
        [Category("基本信息")]
        [DisplayName("起始节点")]
        [Browsable(true)]
        public new string Node1
        {
            get
            {
                return base.Node1;
            }
            set
            {
                base.Node1 = value;
            }
        }
        [Category("基本信息")]
        [DisplayName("终止节点")]
        [Browsable(true)]
        public new string Node2
        {
            get
            {
                return base.Node2;
            }
            set
            {
                base.Node2 = value;
            }
        }
        [Browsable(false)]
        [JsonIgnore]
        public new NodeViewModel StartNode
        {
            get
            {
                // The cast throws InvalidCastException if the base holds a node that is not a
                // NodeViewModel; null passes through.
                return (NodeViewModel)base.StartNode;
            }
            set
            {
                base.StartNode = value;
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public new NodeViewModel EndNode
        {
            get
            {
                return (NodeViewModel)base.EndNode;
            }
            set
            {
                base.EndNode = value;
            }
        }
        /// <summary>
        /// 坐标位置信息
        /// </summary>
        public new PointF Position
        {
            get
            {
                if (StartNode == null || EndNode == null)
                {
                    return _position;
                }
                // Midpoint of the endpoints: start (0, 0) and end (10, 4) give (5, 2), which is
                // also cached in _position.
                float x = (StartNode.Position.X + EndNode.Position.X) / 2;
                float y = (StartNode.Position.Y + EndNode.Position.Y) / 2;
                _position = new PointF(x, y);
                return _position;
            }
            // Writes are discarded, so setting Position never moves the link; it moves only with
            // its nodes.
            set
            {
            }
        }
        /// <summary>
        /// 坐标位置信息
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<PointF> Points
        {
            get
            {
                // Unlike Position, this reads both endpoints directly and throws
                // NullReferenceException when either is null.
                return new List<PointF>() { StartNode.Position, EndNode.Position };
            }
        }


        /// <summary>
        /// 转换到数组
        /// </summary>
        /// <returns></returns>
        public PointF[] ToArray(bool is3Dview = false)
        {

            // The plain view uses the node X and Y unchanged.
            if (is3Dview == false)
            {
                return new PointF[]{
                new PointF(StartNode.X, StartNode.Y),
                new PointF(EndNode.X, EndNode.Y)
                };
            }
            else
            {
                // The 3D view lifts each end by twice its elevation: a node at (100, 50) with Elev
                // 5 is drawn at (100, 40).
                return new PointF[]{
                new PointF(StartNode.X, StartNode.Y-2*StartNode.Elev),
                new PointF(EndNode.X, EndNode.Y-2*EndNode.Elev)
                };

            }

        }

        /// <summary>
        /// 标高
        /// </summary>
        [Category("基本信息")]
        [DisplayName("标高(m)")]
        [Browsable(false)]
        public new float Elev
        {
            get
            {
                if (StartNode == null || EndNode == null)
                {
                    return 0;
                }
                // Mean of the endpoint elevations, so 10 and 14 give 12; with an endpoint missing
                // it is 0, and the setter discards writes.
                return (StartNode.Elev + EndNode.Elev) / 2;
            }
            set
            {
            }
        }

        /// <summary>
        /// 类型
        /// </summary>
        [Category("计算参数")]
        [DisplayName("初始状态")]
        [Browsable(true)]
        public new StatusType Status
        {
            get
            {
                return base.Status;
            }
            set
            {
                base.Status = value;
            }
        }
        /// <summary>
        /// 直径
        /// </summary>
        [Category("基本信息")]
        [DisplayName("口径(mm)")]
        [Browsable(true)]
        public new float Diameter
        {
            get
            {
                return base.Diameter;
            }
            set
            {
                base.Diameter = value;
            }
        }
        /// <summary>
        /// 长度
        /// </summary>
        [Category("基本信息")]
        [DisplayName("长度(m)")]
        [Browsable(true)]
        public new float Length
        {
            get
            {
                return base.Length;
            }
            set
            {
                base.Length = value;
            }
        }

        /// <summary>
        /// 子水厂（将每个泵站按照水厂分组）
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public string regionName { get; set; }

        /// <summary>
        /// X 坐标
        /// </summary>
        [Category("基本信息")]
        [Description("X坐标")]
        [DisplayName("X坐标")]
        [Browsable(true)]
        public float X { get { return Position.X; } set { } }
        /// <summary>
        /// Y 坐标
        /// </summary>
        [Category("基本信息")]
        [Description("Y坐标")]
        [DisplayName("Y坐标")]
        [Browsable(true)]
        public float Y { get { return Position.Y; } set { } }
        /// <summary>
        /// 级别
        /// </summary>
        [Category("其他参数")]
        [Description("对象的等级")]
        [DisplayName("级别")]
        public int Level { get; set; }
        /// <summary>
        /// 标签
        /// </summary>
        [Category("其他参数")]
        [Description("标签")]
        [DisplayName("标签")]
        [Editor(typeof(MyEditor), typeof(UITypeEditor))]
        public TagList Tags { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        [Category("基本信息")]
        [Description("类型")]
        [DisplayName("类型")]
        public MapViewEnum.MapObjectType Type { get { return GetTypeString(); } }

        /// <summary>
        /// 类型
        /// </summary>
        [Category("其他参数")]
        [Description("ID类型")]
        [DisplayName("ID类型")]
        [Browsable(false)]
        public string IDType { get { return Type.ToString() + "\t" + ID; } }

        public MapViewEnum.MapObjectType GetTypeString()
        {
            // Checks run in this order, and a plain LinkViewModel or any other subclass reports
            // 节点. IDType joins this value and ID with a tab between them.
            if (this is PipeViewModel)
                return MapViewEnum.MapObjectType.管线;
            else if (this is ValveViewModel)
                return MapViewEnum.MapObjectType.阀门;
            else if (this is RepeaterViewModel)
                return MapViewEnum.MapObjectType.重复器;
            else if (this is PumpViewModel)
                return MapViewEnum.MapObjectType.水泵;
            else return MapViewEnum.MapObjectType.节点;
        }
        public bool isNode()
        {
            // A link never reports itself as a node.
            return false;
        }
        /// <summary>
        /// Explicit interface members that forward to the base Selected and Hovered flags.
        /// </summary>
        bool IBaseViewModel.Selected { get { return base.Selected; } set { base.Selected = value; } }
        bool IBaseViewModel.Hovered { get { return base.Hovered; } set { base.Hovered = value; } }
    }
}
