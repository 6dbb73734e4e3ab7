/*
 * Expands a template network into a chain of copies placed end to start, standing as one link
 * between its start and end nodes. Load fetches and caches the template by TemplateID and decides
 * from the view settings whether the repeater is shown or collapsed. Only when it is shown does
 * Load build netList, by cloning the template RepeatTimes times. Each clone is named from the
 * prefix and GetIndex, rescaled by ChangeNetbyParam for floor templates, expanded through its own
 * repeaters, and joined so the next clone starts where the chain ends. CalcDistance supplies the
 * path lengths used for plan scaling, and ToString writes the repeater as a tab-separated record.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Hydro.Core;
using Hydro.Core.Model;
using Hydro.CommonBase;
using Hydro.HydraulicOptimizer;
using Hydro.Inp;
using Hydro.MapView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using static Hydro.MapView.MapViewEnum;

namespace Hydro.MapView
{
    [Serializable]
    public class RepeaterViewModel : LinkViewModel
    {
        #region 写入文件
        /// <summary>
        /// Cached template; Load fills it on first use and reuses it afterwards.
        /// </summary>
        public Template template;
        [NonSerialized]
        public MapViewNetWork netList;
        
        /// <summary>
        /// First clone's start node and last clone's end node, set by Load, so the expanded chain
        /// can be joined to the surrounding network.
        /// </summary>
        public NodeViewModel StartNode_inner;
		public NodeViewModel EndNode_inner;
		public bool isLoadded;

        [Category("基本信息")]
		[DisplayName("对象前缀名称")]
		[Browsable(true)]
		public String NetworkPreName { get; set; }

		[Category("基本信息")]
        [DisplayName("显示名称")]
        [Browsable(true)]
        public String NetworkShowName { get; set; }

        [Category("计算参数")]
        [DisplayName("模板ID")]
        [Browsable(false)]
        public string TemplateID { get; set; }

        [Category("计算参数")]
        [DisplayName("模板名称")]
        [Browsable(true)]
        public string TempName { get { return TemplateList.GetTemplate(TemplateID)?.Name; } }

        [Category("计算参数")]
        [DisplayName("重复次数")]
        [Browsable(true)]
        public int RepeatTimes { get; set; }

        [Category("计算参数")]
        [DisplayName("海森威廉系数")]
        [Browsable(false)]
        public float Roughness { get; set; }

        [Category("计算参数")]
        [DisplayName("局部阻力系数")]
        [Browsable(false)]
        public override float MinorLoss { get; set; }

        [Category("基本信息")]
        [DisplayName("长度(m)")]
        [Browsable(true)]
        public float Length { get; set; }

        [Category("基本信息")]
        [DisplayName("口径(mm)")]
        [Browsable(false)]
        public float Diameter { get; set; }

        [Category("计算参数")]
        [DisplayName("显示状态")]
        [Browsable(true)]
        public RepeatStatus Status { get; set; }

		[Category("基本信息")]
        [DisplayName("前缀最小序号")]
        [Browsable(true)]
        public int NetworkPreStartNum { get; set; } = 1;

        [Category("基本信息")]
        [DisplayName("前缀正序")]
        [Browsable(true)]
        public bool NetworkIsAscNum { get; set; } = true;
        
        #endregion

		#region 累计网络
		/// <summary>
		/// Returns false when no template matches TemplateID or the repeater ends up collapsed, and
		/// true once netList is built. Template loading and visibility by level run only on the
		/// first call.
		/// </summary>
		public bool Load(int MaxLevel, dict<string, object> param, Dictionary<TemplateType, bool> viewModel, bool viewMode = true)
        {
            if (template == null)
            {
                template = TemplateList.GetTemplate(this.TemplateID);
                if (template == null) return false;
                template.loadInpFile();
                template.network.MapObjects.ForEach(o =>
                {
                    if (o.Level > MaxLevel)
                    {
                        o.Visible = false;
                    }
                    else
                    {
                        o.Visible = true;
                    }
                });
                var net = template.network;
                // Uses the first node matching each template node name as the network's entry and
                // exit.
                net.StartPoint = net.GetNode(template.Node1)[0];
                net.EndPoint = net.GetNode(template.Node2)[0];
            }

            #region 判断是否使用显示名称等
            //计算需要输出的网络是否开启
            if (!viewMode)
            {
                // A false viewMode always collapses. Otherwise the per-type flag decides, and a
                // null flag table means shown.
                Status = RepeatStatus.收起;
            }
            else if (viewModel != null)
            {
                if (viewModel[template.Type])
                {
                    Status = RepeatStatus.显示;
                }
                else
                {
                    Status = RepeatStatus.收起;
                }
            }
            else
            {
                Status = RepeatStatus.显示;
            }
            #endregion


            #region 拓扑结构调整
            //dict参数结构为：“户数”-400;“层数”-6;”系统最大流量“-4000
            if (param.Contains("层数") && param["层数"] > 0 && template.Type == MapViewEnum.TemplateType.楼层模板)
            {
                // For floor templates a positive 层数 overwrites RepeatTimes, so the new count is
                // kept and also written by ToString.
                RepeatTimes = (int)param["层数"];
            }

            // The template type, Status and RepeatTimes are settled before this return, even for a
            // collapsed repeater.
            if (Status == RepeatStatus.收起)
                return false;

            PointF3D netStartpoint = StartNode.Position3D;

            netList = new MapViewNetWork();

            for (int i = 0; i < RepeatTimes; i++)
            {
                var net = template.network.CreateNew(netStartpoint); //从模板复制一个对象

                int index = GetIndex(i);

                // The index gets two digits, so prefix F with index 3 gives F03. An index of 0
                // adds no suffix, leaving just F.
                net.Name = NetworkPreName + (index == 0 ? "" : index.ToString("00"));

                net.StartPoint = net.GetNode(template.Node1)[0];
                net.EndPoint = net.GetNode(template.Node2)[0];

                if (template.Type == TemplateType.楼层模板)
                {
                    ChangeNetbyParam(net, param);
                }
                if (i == 0)
                {
                    //项目树中提取出的网络的起始点
                    StartNode_inner = net.StartPoint;
                }
                //项目树中提取出的网络的结束点
                EndNode_inner = net.EndPoint;

                // Nested repeaters inside the clone expand with the same level limit, parameters
                // and view flags.
                net.LoadRepeaters(MaxLevel, param, viewModel);

                net.Rename();
                netList.AddJoinNet(net);
                // Reads the chain's end after the append, so each clone starts at the position
                // where the previous one finished.
                netStartpoint = netList.EndPoint.Position3D; //将下一层的网络的xyz坐标赋值到Netwoork的起始位置
            }

            #endregion

            return true;
        }

		private void ChangeNetbyParam(MapViewNetWork net,dict<string,object> param)
        {
            #region 节点的层高调整
            //节点的层高调整：节点的Z= 除非min，max外的其他冲高按比例压缩
            if (param.Contains("层高") && param["层高"] > 0 && net.StartPoint!=null && net.EndPoint!=null)
            {
                float floorHeight = Math.Abs(net.StartPoint.Elev - net.EndPoint.Elev);
                float ratio = floorHeight > 0 ? ((float)param["层高"] / floorHeight) : 1;
                net.Nodes.ForEach(n =>
                {
                    // Heights are scaled about the start node's elevation, which stays fixed. For
                    // example, a start at 0, an end at 3 and 层高 4.5 give a ratio of 1.5, so a node
                    // at 2 moves to 3. Equal start and end elevations give no ratio, so the
                    // heights stay as they are.
                    n.Elev = (n.Elev - net.StartPoint.Elev) * ratio + net.StartPoint.Elev;
                });

            }
            #endregion


            #region 区段流量调整
            if (param.Contains("系统最大流量") && param["系统最大流量"] > 0 && net.StartPoint != null && net.EndPoint != null)
            {
                Dictionary<NodeViewModel, float> Distance = new Dictionary<NodeViewModel, float>();
                // Fills path lengths from the start node to every node reached through the links.
                CalcDistance(net, net.StartPoint, Distance);

                float sumDistance = 0;
                net.meters.ForEach(m =>
                    {
                        sumDistance += Distance[m];
                    });
                // Average path length from the start node to the meters. With no meters, or none
                // away from the start node, there is no ratio and the layout stays as it is.
                float averageDistance = sumDistance / net.meters.Count;

                // For example, an average of 20 and a value of 40 give a ratio of 2, so a node 5
                // units from the start in plan moves to 10. The start node stays put.
                float ratio = averageDistance > 0 ? ((float)param["系统最大流量"] / averageDistance) : 1;
                net.Nodes.ForEach(n =>
                {
                    n.X = (n.X - net.StartPoint.X) * ratio + net.StartPoint.X;
                    n.Y = (n.Y - net.StartPoint.Y) * ratio + net.StartPoint.Y;
                });
            }
            #endregion

            #region 户数控制户内冲水器点位
            //户数控制户内冲水器点位：根据选择的模板，更改每个网络的最大level，隐含对应的h1-5等，nodport认为都已经设置好主链路关系
            if (param.Contains("户数") && template.Type == TemplateType.楼层模板)
            {
                // 户数 acts as a level limit: with 3, objects at level 4 and above are hidden and
                // the rest shown.
                int MaxLevel = (int)param["户数"];
                net.MapObjects.ForEach(o =>
                {
                    if (o.Level > MaxLevel)
                    {
                        o.Visible = false;
                    }
                    else
                    {
                        o.Visible = true;
                    }
                });
            }
            #endregion
        }

        /// <summary>
        /// Measures plan (X, Y) lengths along links outward from startNode, storing each node's
        /// running total in Distance.
        /// </summary>
        public static void CalcDistance(MapViewNetWork net, NodeViewModel startNode, Dictionary<NodeViewModel, float> Distance)
        {
            Queue<NodeViewModel> open = new Queue<NodeViewModel>();

            Distance[startNode] = 0;

            open.Enqueue(startNode);
            while (open.Count > 0)
            {
                var current = open.Dequeue();
                foreach (var p in net.Links)
                {
                    // Along a link's own direction, a node is revisited whenever a shorter total
                    // is found, so its onward nodes are updated too.
                    if (p.StartNode == current)
                    {
                        var end = p.EndNode;
                        float newD = Distance[current] + (float)Math.Sqrt(Math.Pow(current.X - end.X, 2) + Math.Pow(current.Y - end.Y, 2));
                        if (!Distance.ContainsKey(end) || Distance[end] > newD)
                        {
                            Distance[p.EndNode] = newD;
                            open.Enqueue(p.EndNode);
                        }

                        continue;
                    }

                    if (p.EndNode == current)
                    {
                        // Against a link's direction, only a node not yet reached is set and
                        // queued, so such links never lower an existing value.
                        if (!Distance.ContainsKey(p.StartNode))
                        {
                            var end = p.StartNode;
                            float newD = Distance[current] + (float)Math.Sqrt(Math.Pow(current.X - end.X, 2) + Math.Pow(current.Y - end.Y, 2));
                            if (!Distance.ContainsKey(end) || Distance[end] > newD)
                            {
                                Distance[p.StartNode] = newD;
                            }

                            open.Enqueue(p.StartNode);
                            continue;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Maps a loop position to a name number. With RepeatTimes 3 and start 1, ascending gives
        /// 1, 2, 3 and descending gives 3, 2, 1.
        /// </summary>
        public int GetIndex(int i)
        {
            int index = 0;
            if (NetworkIsAscNum)
            {
                index = NetworkPreStartNum + i;
            }
            else
            {
                index = RepeatTimes - 1 - i + NetworkPreStartNum;
            }
            return index;
        }

        public enum RepeatStatus
        {
            收起,
            显示,
        }
        #endregion

        public override string ToString()
        {
            //非自定义管段类型，设置默认口径和海明威廉系数，加快循环的新建对象

            Roughness = Diameter = 101;
            // Fields are tab-separated, with a lone semicolon marking where the link-specific
            // fields begin.
            return $"{ID}\t{Node1}\t{Node2}\t{Length}\t{Diameter}\t{Roughness}\t{MinorLoss}\t;\t{Level}\t{"Repeater"}\t{Tags}\t{TemplateID}\t{RepeatTimes}\t"+
                $"{Status}\t{NetworkPreName}\t{NetworkPreStartNum}\t{NetworkIsAscNum}\t{NetworkShowName}\t";

        }
    }




}
