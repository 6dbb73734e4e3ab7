/*
 * Holds a water distribution network as lists of node and link view models, and moves it between
 * INP text, JSON and the hydraulic solver. BuildFromInp (or loadInpFile_old) fills Nodes and Links
 * and sets coordinates. BuildRelation then joins every link to its end nodes by sorted merges,
 * turns two-link valve and pump nodes into links, and rebuilds Hash_ID and the curve table
 * dict_dataset. Editing methods add, remove, rename, copy, offset and splice sub-networks, and
 * expand repeaters in place, keeping IDs unique through Hash_ID or a scan of Nodes and Links. The
 * calculation methods request Press/Head/Demand and Flow/Velocity/Headloss results, sort the
 * results, Nodes and Links by the same string order and copy values back in one forward merge.
 * BuildToInp writes the lists back into an INP template section by section, after a timestamped
 * backup.
 */
using DevExpress.XtraEditors;
using Hydro.CommonBase;
using Hydro.Core;
using Hydro.Core.Model;
using Hydro.Core.ObjectEnum;
using Hydro.HydraulicOptimizer;
using Hydro.Inp;
using Hydro.MapView.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static Hydro.MapView.MapViewEnum;
using Group = Hydro.MapView.MapViewEnum.Group;

namespace Hydro.MapView
{
    /// <summary>
    /// 拓展了网络对象
    /// </summary>
    [Serializable]
    public class MapViewNetWork : NetWork
    { 
        #region 拓展
        /// <summary>
        /// 为了本工程顺利运转，使用旧的反序列化方法
        /// </summary>
        bool use_old = false;
        /// <summary>
        /// 是否已经完成计算
        /// </summary>
        private bool _isCalculated;
        /// <summary>
        /// 网络节点
        /// </summary>
        private NodeViewModelList _nodes = new NodeViewModelList();
        /// <summary>
        /// 网络节点
        /// </summary>
        public new NodeViewModelList Nodes
        {
            get
            {
                // Returns the typed list kept in this class, so Add and Remove on it change the
                // network directly.
                return _nodes;
            }
            set
            {
                // Stores the same list object in both the base NetWork and the local field, so
                // both views point at one collection. The list created at field initialisation is
                // not handed to the base until this setter runs.
                base.Nodes = _nodes = value;
            }
        }
        /// <summary>
        /// 网络管线
        /// </summary>
        private LinkViewModelList _links = new LinkViewModelList();
        /// <summary>
        /// 网络管线
        /// </summary>
        public new LinkViewModelList Links
        {
            get
            {
                return _links;
            }
            set
            {
                // Same pairing as Nodes: base.Links and _links receive one shared list object.
                base.Links = _links = value;
            }
        }

        /// <summary>
        /// 起始点
        /// </summary>
        public NodeViewModel StartPoint { set; get; }

        /// <summary>
        /// 终止点
        /// </summary>
        public NodeViewModel EndPoint
        {
            set; get;
        }
        /// <summary>
        /// 根据着色类型返回最大值和最小值
        /// </summary>
        /// <param name="colourType"></param>
        public double[] getMinMax(ColourType colourType)
        {
            // Both bounds start at 0, so any ColourType not handled below returns {0, 0}. For
            // handled types the LINQ Max and Min throw InvalidOperationException when the filtered
            // sequence is empty.
            double max = 0;
            double min = 0;
            switch (colourType)
            {
                case ColourType.节点自由压力:
                    // Reservoirs and tanks are left out of all three node ranges, so their fixed
                    // heads or levels do not stretch the colour scale. Example: junction pressures
                    // 12, 30 and 18 with a reservoir at 100 give {12, 30}.
                    max = Nodes.Where(node => node is not ReservoirViewModel && node is not TankViewModel).Max(node => node.EN_PRESSURE);
                    min = Nodes.Where(node => node is not ReservoirViewModel && node is not TankViewModel).Min(node => node.EN_PRESSURE);
                    break;
                case ColourType.节点绝对压力:
                    max = Nodes.Where(node => node is not ReservoirViewModel && node is not TankViewModel).Max(node => node.EN_HEAD);
                    min = Nodes.Where(node => node is not ReservoirViewModel && node is not TankViewModel).Min(node => node.EN_HEAD);
                    break;
                case ColourType.节点需水量:
                    max = Nodes.Where(node => node is not ReservoirViewModel && node is not TankViewModel).Max(node => node.EN_DEMAND);
                    min = Nodes.Where(node => node is not ReservoirViewModel && node is not TankViewModel).Min(node => node.EN_DEMAND);
                    break;
                case ColourType.管线流量:
                    // Link ranges cover every link type, including valves, pumps and repeaters,
                    // and use the signed flow or velocity, so reversed flow can make min negative.
                    max = Links.Max(link => link.EN_FLOW);
                    min = Links.Min(link => link.EN_FLOW);
                    break;
                case ColourType.管线流速:
                    max = Links.Max(link => link.EN_VELOCITY);
                    min = Links.Min(link => link.EN_VELOCITY);
                    break;
            }
            // Returned as {min, max}, in that order.
            return new double[] { min, max };
        }
        #endregion
        /// <summary>
        /// 名称
        /// </summary>
        public string Name;
        /// <summary>
        /// ID哈希
        /// </summary>
        [JsonIgnore]
        public HashSet<string> Hash_ID;
        /// <summary>
        /// 曲线数据
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Dataset> dict_dataset = new Dictionary<string, Dataset>();
        #region 序列化处理

        /// <summary>
        /// 节点
        /// </summary>
        [JsonIgnore]
        public List<JunctionViewModel> junctions
        {
            get
            {
                // Builds a new list on each read by filtering Nodes by type, so adding to the
                // returned list does not change the network; use the setter or Nodes.
                return Nodes.FindAll(n => n is JunctionViewModel).Select(n => n as JunctionViewModel).ToList();
            }
            set
            {
                // A null value leaves the current objects untouched. ReadFromJson relies on this,
                // so a type missing from the JSON keeps what is already loaded.
                if (value == null)
                    return;
                // Replaces every node of this type at once: all existing ones are removed first,
                // then the given ones are appended at the end of Nodes.
                Nodes.RemoveAll(n => n is JunctionViewModel);
                Nodes.AddRange(value);
            }
        }
        /// <summary>
        /// 水源
        /// </summary>
        [JsonIgnore]
        public List<ReservoirViewModel> reservoirs
        {
            get
            {
                return Nodes.FindAll(n => n is ReservoirViewModel).Select(n => n as ReservoirViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Nodes.RemoveAll(n => n is ReservoirViewModel);
                Nodes.AddRange(value);
            }
        }
        /// <summary>
        /// 水塔
        /// </summary>
        [JsonIgnore]
        public List<TankViewModel> tanks
        {
            get
            {
                return Nodes.FindAll(n => n is TankViewModel).Select(n => n as TankViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Nodes.RemoveAll(n => n is TankViewModel);
                Nodes.AddRange(value);
            }
        }
        /// <summary>
        /// 水表节点
        /// </summary>
        [JsonIgnore]
        public List<MeterViewModel> meters
        {
            get
            {
                return Nodes.FindAll(n => n is MeterViewModel).Select(n => n as MeterViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Nodes.RemoveAll(n => n is MeterViewModel);
                Nodes.AddRange(value);
            }
        }
        /// <summary>
        /// 消防栓
        /// </summary>
        [JsonIgnore]
        public List<NozzleViewModel> nozzles
        {
            get
            {
                return Nodes.FindAll(n => n is NozzleViewModel).Select(n => n as NozzleViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Nodes.RemoveAll(n => n is NozzleViewModel);
                Nodes.AddRange(value);
            }
        }
        /// <summary>
        /// 管线
        /// </summary>
        [JsonIgnore]
        public List<PipeViewModel> pipes
        {
            get
            {
                // Link-typed lists work like the node ones: each read is a fresh filtered copy,
                // and each write swaps out all links of that type.
                return Links.FindAll(n => n is PipeViewModel).Select(n => n as PipeViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Links.RemoveAll(n => n is PipeViewModel);
                Links.AddRange(value);
            }
        }
        /// <summary>
        /// 阀门
        /// </summary>
        [JsonIgnore]
        public List<ValveViewModel> valves
        {
            get
            {
                return Links.FindAll(n => n is ValveViewModel).Select(n => n as ValveViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Links.RemoveAll(n => n is ValveViewModel);
                Links.AddRange(value);
            }
        }
        /// <summary>
        /// 阀门节点
        /// </summary>
        [JsonIgnore]
        public List<ValveNodeViewModel> valveNodes
        {
            get
            {
                return Nodes.FindAll(n => n is ValveNodeViewModel).Select(n => n as ValveNodeViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Nodes.RemoveAll(n => n is ValveNodeViewModel);
                Nodes.AddRange(value);
            }
        }
        /// <summary>
        /// 分网
        /// </summary>
        [JsonIgnore]
        public List<RepeaterViewModel> repeaters
        {
            get
            {
                // Each read is a snapshot list. LoadRepeaters iterates it while Links grows,
                // without disturbing the loop.
                return Links.FindAll(n => n is RepeaterViewModel).Select(n => n as RepeaterViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;

                Links.RemoveAll(n => n is RepeaterViewModel);
                Links.AddRange(value);
            }
        }
        /// <summary>
        /// 分区
        /// </summary>
        public List<AreaViewModel> areas = new List<AreaViewModel>();
        /// <summary>
        /// 水泵
        /// </summary>
        [JsonIgnore]
        public List<PumpViewModel> pumps
        {
            get
            {
                return Links.FindAll(n => n is PumpViewModel).Select(n => n as PumpViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Links.RemoveAll(n => n is PumpViewModel);
                Links.AddRange(value);
            }
        }
        /// <summary>
        /// 水泵节点
        /// </summary>
        [JsonIgnore]
        public List<PumpNodeViewModel> pumpNodes
        {
            get
            {
                return Nodes.FindAll(n => n is PumpNodeViewModel).Select(n => n as PumpNodeViewModel).ToList();
            }
            set
            {
                if (value == null)
                    return;
                Nodes.RemoveAll(n => n is PumpNodeViewModel);
                Nodes.AddRange(value);
            }
        }

        #region 反序列化使用
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<JunctionViewModel> Deserialized_junctions { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<TankViewModel> Deserialized_tanks { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<ReservoirViewModel> Deserialized_reservoirs { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<MeterViewModel> Deserialized_meters { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<NozzleViewModel> Deserialized_nozzles { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<PipeViewModel> Deserialized_pipes { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<ValveViewModel> Deserialized_valves { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<ValveNodeViewModel> Deserialized_valveNodes { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<RepeaterViewModel> Deserialized_repeaters { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<PumpViewModel> Deserialized_pumps { set; get; }
        /// <summary>
        /// 反序列化使用
        /// </summary>
        public List<PumpNodeViewModel> Deserialized_pumpNodes { set; get; }
        #endregion
        #endregion

        /// <summary>
        /// 从json恢复
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public bool ReadFromJson(string json)
        {
            try
            {
                // The JSON is first read into a separate instance, whose Deserialized_* lists
                // carry the per-type objects. The typed setters then copy those lists into this
                // network.
                MapViewNetWork net = JsonConvert.DeserializeObject<MapViewNetWork>(json);
                // Each assignment removes this network's objects of that type and appends the read
                // ones, so the order in Nodes and Links follows this assignment order.
                junctions = net.Deserialized_junctions;
                tanks = net.Deserialized_tanks;
                reservoirs = net.Deserialized_reservoirs;
                meters = net.Deserialized_meters;
                nozzles = net.Deserialized_nozzles;
                pipes = net.Deserialized_pipes;
                valves = net.Deserialized_valves;
                valveNodes = net.Deserialized_valveNodes;
                repeaters = net.Deserialized_repeaters;
                pumps = net.Deserialized_pumps;
                pumpNodes = net.Deserialized_pumpNodes;
                // StartPoint and EndPoint come from the JSON as they were read.
                StartPoint = net.StartPoint;
                EndPoint = net.EndPoint;
                return true;
            }
            catch (Exception)
            {
                // Any failure, whether in parsing or during the assignments, returns false. Lists
                // already replaced before the failure stay replaced.
                return false;
            }
        }
        /// <summary>
        /// 写为对应位置文件
        /// </summary>
        /// <returns></returns>
        public string WriteToJson()
        { 
            // Serialises a temporary instance whose Deserialized_* lists are filled from the typed
            // getters. The temporary instance's own Nodes and Links stay empty, so every object
            // appears once, under its type list, which is the shape ReadFromJson expects.
            return JsonConvert.SerializeObject(new MapViewNetWork()
            {
                Deserialized_junctions = this.junctions,
                Deserialized_tanks = this.tanks,
                Deserialized_reservoirs = this.reservoirs,
                Deserialized_meters = this.meters,
                Deserialized_nozzles = this.nozzles,
                Deserialized_pipes = this.pipes,
                Deserialized_valves = this.valves,
                Deserialized_valveNodes = this.valveNodes,
                Deserialized_repeaters = this.repeaters,
                Deserialized_pumps = this.pumps,
                Deserialized_pumpNodes = this.pumpNodes,
                StartPoint = this.StartPoint,
                EndPoint = this.EndPoint
            });
        }
        #region Add操作
        /// <summary>
        /// 添加内节点
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public JunctionViewModel AddJunction(string ID, PointF position, float z = 0)
        {
            // Uses the given ID as is, with no check against existing nodes or Hash_ID.
            // BuildRelation relies on this to create its S__ and E__ junctions with fixed names.
            var j = new JunctionViewModel();
            j.ID = ID;
            j.Demand = 0;
            j.PatternID = "";
            j.Elev = z;
            j.X = position.X;
            j.Y = position.Y;
            Nodes.Add(j);
            return j;
        }
        /// <summary>
        /// 添加小区节点
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public JunctionViewModel AddJunction(PointF position, float z = 0)
        {
            // Picks the first free ID of the form prefix plus number, starting at 0. The prefix
            // comes from Default.GetPreString for the new object, and only Nodes is searched, not
            // Links or Hash_ID.
            var j = new JunctionViewModel();
            var num = 0;
            var ID = $"{Default.GetPreString(j)}{num}";
            // Example: if prefix0 and prefix1 are already node IDs, the loop stops at num 2 and
            // the junction gets prefix2. Each step is a linear scan of Nodes.
            while (Nodes.Find(p0 => p0.ID == ID) != null)
            {
                num++;
                ID = $"{Default.GetPreString(j)}{num}";
            }
            j.ID = ID;
            // Elev is set to 0 here and then to z below, so the value passed as z is the one that
            // stays.
            j.Elev = 0;
            j.Demand = 0;
            j.PatternID = "";
            j.Elev = z;
            j.X = position.X;
            j.Y = position.Y;
            Nodes.Add(j);
            return j;
        }
        /// <summary>
        /// 添加水表节点
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public MeterViewModel AddMeter(PointF position)
        {
            // Same ID search as AddJunction, within Nodes. The meter starts at zero elevation and
            // demand with no pattern.
            var j = new MeterViewModel();
            var num = 0;
            var ID = $"{Default.GetPreString(j)}{num}";
            while (Nodes.Find(p0 => p0.ID == ID) != null)
            {
                num++;
                ID = $"{Default.GetPreString(j)}{num}";
            }
            j.ID = ID;
            j.Elev = 0;
            j.Demand = 0;
            j.PatternID = "";
            j.X = position.X;
            j.Y = position.Y;
            Nodes.Add(j);
            return j;

        }
        /// <summary>
        /// 添加水源
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public ReservoirViewModel AddReservoir(PointF position)
        {
            var j = new ReservoirViewModel();
            var num = 0;
            var ID = $"{Default.GetPreString(j)}{num}";
            while (Nodes.Find(p0 => p0.ID == ID) != null)
            {
                num++;
                ID = $"{Default.GetPreString(j)}{num}";
            }
            j.ID = ID;
            j.Elev = 0;
            j.Demand = 0;
            j.PatternID = "";
            // A new reservoir starts with a head of 100; the other nodes made by these methods
            // leave Head unset.
            j.Head = 100;
            j.X = position.X;
            j.Y = position.Y;
            Nodes.Add(j);
            return j;

        }
        /// <summary>
        /// 添加水塔
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public TankViewModel AddTank(PointF position)
        {
            // Same ID search within Nodes. Level, diameter and volume fields keep the defaults of
            // TankViewModel.
            var j = new TankViewModel();
            var num = 0;
            var ID = $"{Default.GetPreString(j)}{num}";
            while (Nodes.Find(p0 => p0.ID == ID) != null)
            {
                num++;
                ID = $"{Default.GetPreString(j)}{num}";
            }
            j.ID = ID;
            j.Elev = 0;
            j.Demand = 0;
            j.PatternID = "";
            j.X = position.X;
            j.Y = position.Y;
            Nodes.Add(j);
            return j;

        }
        /// <summary>
        /// 添加管线
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns></returns>
        public PipeViewModel AddPipe(NodeViewModel node1, NodeViewModel node2)
        {
            // Link IDs are searched only in Links, so a link may receive an ID that a node already
            // uses.
            var j = new PipeViewModel();
            var num = 0;
            var ID = $"{Default.GetPreString(j)}{num}";
            while (Links.Find(p0 => p0.ID == ID) != null)
            {
                num++;
                ID = $"{Default.GetPreString(j)}{num}";
            }

            j.ID = ID;
            j.Diameter = 100;
            j.MinorLoss = 0;
            j.Roughness = 100;
            j.Status = StatusType.无;
            j.StartNode = node1;
            j.EndNode = node2;
            // Length -1 marks the pipe as not yet measured. CheckValidate reports any pipe with
            // Length <= 0, so this value is flagged until a real length is set.
            j.Length = -1;
            Links.Add(j);
            return j;
        }
        /// <summary>
        /// 添加阀门
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns></returns>
        public ValveViewModel AddValve(NodeViewModel node1, NodeViewModel node2)
        {
            // The new valve gets diameter 100 and status 无, and keeps TypeViewModel defaults for
            // type and setting. BuildRelation overwrites ID, type, setting, status, diameter and
            // minor loss right after calling this.
            var j = new ValveViewModel();
            var num = 0;
            var ID = $"{Default.GetPreString(j)}{num}";
            while (Links.Find(p0 => p0.ID == ID) != null)
            {
                num++;
                ID = $"{Default.GetPreString(j)}{num}";
            }

            j.ID = ID;
            j.Diameter = 100;
            j.Status = StatusType.无;
            j.StartNode = node1;
            j.EndNode = node2;
            Links.Add(j);
            return j;
        }
        /// <summary>
        /// 添加分网
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns></returns>
        public RepeaterViewModel AddRepeater(NodeViewModel node1, NodeViewModel node2)
        {
            // Only ID and end nodes are set; Node1 and Node2 text is not filled here.
            var j = new RepeaterViewModel();
            var num = 0;
            var ID = $"{Default.GetPreString(j)}{num}";
            while (Links.Find(p0 => p0.ID == ID) != null)
            {
                num++;
                ID = $"{Default.GetPreString(j)}{num}";
            }

            j.ID = ID;
            j.StartNode = node1;
            j.EndNode = node2;
            Links.Add(j);
            return j;
        }
        /// <summary>
        /// 添加水泵
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns></returns>
        public PumpViewModel AddPump(NodeViewModel node1, NodeViewModel node2)
        {
            // Only ID and end nodes are set. BuildRelation copies the rated values and head curve
            // onto the result itself.
            var j = new PumpViewModel();
            var num = 0;
            var ID = $"{Default.GetPreString(j)}{num}";
            while (Links.Find(p0 => p0.ID == ID) != null)
            {
                num++;
                ID = $"{Default.GetPreString(j)}{num}";
            }

            j.ID = ID;
            j.StartNode = node1;
            j.EndNode = node2;
            Links.Add(j);
            return j;
        }
        #endregion

        /// <summary>
        /// 移除记录
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public List<IBaseViewModel> Remove(List<IBaseViewModel> list)
        {
            // Returns only the objects that were actually removed, so the caller can restore
            // exactly those. Null entries are skipped.
            List<IBaseViewModel> objs = new List<IBaseViewModel>();
            list.ForEach(o =>
            {
                if (o == null) return;
                // Selection is cleared on every non-null object, including ones that are not found
                // in the network.
                o.Selected = false;
                if (o is NodeViewModel node)
                {
                    // Removing a node first removes each link listed in its Links collection. The
                    // removed links come before the node in the result, so the links never point
                    // to a missing node while it is still listed.
                    node.Links.ForEach(l =>
                    {
                        if (Links.Remove(l))
                            objs.Add(l as LinkViewModel);
                    });
                    if (Nodes.Remove(node))
                    {
                        objs.Add(node);
                    }
                }
                else if (o is LinkViewModel link)
                {
                    if (Links.Remove(link))
                    {
                        objs.Add(link);
                    }
                }
            });
            return objs;
        }
        /// <summary>
        /// 切换点
        /// </summary>
        /// <param name="source"></param>
        /// <param name="newPoint"></param>
        public void ChangePoint(NodeViewModel source, NodeViewModel newPoint)
        {
            // Every link that starts or ends at source is redirected to newPoint. The old node
            // stays in Nodes but is hidden rather than removed.
            Links.ForEach(l =>
            {
                if (l.StartNode == source)
                    l.StartNode = newPoint;
                else if (l.EndNode == source)
                    l.EndNode = newPoint;
            });
            source.Visible = false;
        }
        /// <summary>
        /// 切换节点ID
        /// </summary>
        /// <param name="node"></param>
        /// <param name="ID"></param>
        public void ChangeNodeID(NodeViewModel node, string ID)
        {
            // A link listed on the node whose StartNode is this node gets the new ID in Node1;
            // every other listed link gets it in Node2. Hash_ID is not updated here.
            node.ID = ID;
            node.Links.ForEach(l =>
            {
                if (l.StartNode == node)
                {
                    l.Node1 = node.ID;
                }
                else
                    l.Node2 = node.ID;
            });
        }
        /// <summary>
        /// 获取一个推荐的ID名，不重名
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string GetValidID(IBaseViewModel obj)
        {
            // Searches Hash_ID, not Nodes or Links, so Hash_ID must be filled first, as
            // BuildRelation and Add(MapViewNetWork) do.
            var preName = Default.GetPreString(obj);
            var index = 0;
            var newID = preName + index;
            // Trace with prefix P where P0 and P1 are used: first pass sets P0 and index 1, second
            // sets P1 and index 2, third sets P2, which is free and returned.
            while (Hash_ID.Contains(newID))
            {
                newID = preName + index;
                index++;
            }
            return newID;
        }

        /// <summary>
        /// 复制管网
        /// </summary>
        /// <param name="basepoint">基点坐标</param>
        /// <returns></returns>
        public MapViewNetWork CreateNew(PointF3D basepoint)
        {
            // The copy is shifted so its StartPoint lands on basepoint, which requires StartPoint
            // to be set. The offset is taken from this network's StartPoint, which has the same
            // coordinates as the copy's.
            var currentNet = Common.Copy.DeepCopy(this);
            var BasePos = StartPoint.Position3D;
            currentNet.Nodes.ForEach(n =>
            {
                // Example: StartPoint at (10, 20, 5) and basepoint (110, 20, 0) move every node of
                // the copy by +100 in X, 0 in Y and -5 in elevation.
                n.X += basepoint.X - BasePos.X;
                n.Y += basepoint.Y - BasePos.Y;
                n.Elev += basepoint.Z - BasePos.Z;
            });
            return currentNet;
        }

        /// <summary>
        /// 拼接作为加入
        /// </summary>
        /// <param name="network"></param>
        public void AddJoinNet(MapViewNetWork network)
        {
            // An empty network simply takes over the other network's objects and both end markers.
            if (Nodes.Count == 0)
            {
                Nodes.AddRange(network.Nodes);
                Links.AddRange(network.Links);
                StartPoint = network.StartPoint;
                EndPoint = network.EndPoint;
                return;
            }

            // Otherwise the chain is spliced: links at the current EndPoint are moved onto the
            // joined network's StartPoint. The old EndPoint remains in Nodes, hidden, and the
            // joined network's EndPoint becomes the new end.
            ChangePoint(EndPoint, network.StartPoint);
            Nodes.AddRange(network.Nodes);
            Links.AddRange(network.Links);
            EndPoint = network.EndPoint;
        }

        /// <summary>
        /// 加入一个管网
        /// </summary>
        /// <param name="net0"></param>
        /// <param name="offset"></param>
        /// <param name="isCopy"></param>
        /// <param name="ConnectNode"></param>
        /// <returns></returns>
        public List<IBaseViewModel> Add(MapViewNetWork net0, PointF3D offset = null, bool isCopy = false, NodeViewModel ConnectNode = null)
        {
            // A missing offset means no shift. The result lists every object taken over, so the
            // caller can select or undo them together.
            if (offset == null)
                offset = new PointF3D(0, 0, 0);
            //生成包含所有对象的列表
            List<IBaseViewModel> objectList = new List<IBaseViewModel>();
            // Created on first use; objects already in the network are in it only if BuildRelation
            // or an earlier Add filled it.
            Hash_ID ??= new HashSet<string>();
            //复制
            var net = isCopy ? Copy.DeepCopy(net0) : net0;
            net.Nodes.ForEach(n =>
            {
                // A clashing node ID is replaced through net.ChangeNodeID, which also rewrites
                // Node1 or Node2 on that node's links, keeping the link text in line with the new
                // ID.
                if (Hash_ID.Contains(n.ID))
                {
                    var newID = GetValidID(n);
                    net.ChangeNodeID(n, newID);
                }
                // The offset is applied to every node, so an object added twice without isCopy is
                // shifted twice.
                n.X += offset.X;
                n.Y += offset.Y;
                n.Elev += offset.Z;
                Nodes.Add(n);
                Hash_ID.Add(n.ID);
                objectList.Add(n);
                // Keeps the incoming EndPoint at index 0 of the result by swapping it with
                // whatever was first. Example: for nodes A, B, E with E as EndPoint, the list
                // becomes E, B, A.
                if (n == net.EndPoint && objectList[0] != n)
                {
                    var index = objectList.IndexOf(n);
                    var old = objectList[0];
                    objectList[0] = n;
                    objectList[index] = old;
                }
            });

            net.Links.ForEach(l =>
            {
                // Clashing link IDs are replaced directly. Links refer to nodes by object, so
                // their Node1 and Node2 text does not need changing.
                if (Hash_ID.Contains(l.ID))
                {
                    var newID = GetValidID(l);
                    l.ID = newID;
                }
                Links.Add(l);
                Hash_ID.Add(l.ID);
                objectList.Add(l);
            });
            //连接
            if (ConnectNode != null)
            {
                // When ConnectNode is given, a new pipe joins it to the incoming StartPoint. Its
                // ID comes from AddPipe's scan of Links and is then recorded in Hash_ID.
                var j = AddPipe(ConnectNode, net.StartPoint);
                objectList.Add(j);
                Hash_ID.Add(j.ID);
            }
            //返回
            return objectList;
        }
        /// <summary>
        /// 匹配和处理
        /// </summary>
        /// <param name="listA_source"></param>
        /// <param name="listB_source"></param>
        /// <param name="treat"></param>
        public void MatchAndTreat(List<NodeViewModel> listA_source, List<NodeViewModel> listB_source, Action<NodeViewModel, NodeViewModel> treat)
        {
            // Sorts copies of both lists by ID and walks them together, calling treat once for
            // each pair with equal IDs. The source lists are not reordered.
            var listA = listA_source.OrderBy(a => a.ID).ToList();
            var listB = listB_source.OrderBy(b => b.ID).ToList();
            int indexA = 0, indexB = 0;
            // Example: A IDs [a, b, d] and B IDs [b, c, d] call treat(b, b) and treat(d, d).
            // Duplicate IDs are paired one to one in sorted order, and extras are skipped.
            while (indexA < listA.Count && indexB < listB.Count)
            {
                var cA = listA[indexA].ID;
                var cB = listB[indexB].ID;
                if (string.Compare(cA, cB) == 0)
                {
                    treat(listA[indexA], listB[indexB]);
                    indexA++;
                    indexB++;
                }
                else if (string.Compare(cA, cB) < 0)
                    indexA++;
                else
                    indexB++;
            }
        }
        /// <summary>
        /// 匹配和处理
        /// </summary>
        /// <param name="listA_source"></param>
        /// <param name="listB_source"></param>
        /// <param name="treat"></param>
        public void MatchAndTreat(List<LinkViewModel> listA_source, List<LinkViewModel> listB_source, Action<LinkViewModel, LinkViewModel> treat)
        {
            // Same forward merge as the node version, pairing links by equal ID.
            var listA = listA_source.OrderBy(a => a.ID).ToList();
            var listB = listB_source.OrderBy(b => b.ID).ToList();
            int indexA = 0, indexB = 0;
            while (indexA < listA.Count && indexB < listB.Count)
            {
                var cA = listA[indexA].ID;
                var cB = listB[indexB].ID;
                if (string.Compare(cA, cB) == 0)
                {
                    treat(listA[indexA], listB[indexB]);
                    indexA++;
                    indexB++;
                }
                else if (string.Compare(cA, cB) < 0)
                    indexA++;
                else
                    indexB++;
            }
        }


        /// <summary>
        /// 加入管网
        /// </summary>
        /// <param name="objects"></param>
        public void Add(List<IBaseViewModel> objects)
        {
            // Objects that are neither nodes nor links are ignored. No ID check is made and
            // Hash_ID is not updated.
            Nodes.AddRange(objects.FindAll(o => o is NodeViewModel).Select(o => o as NodeViewModel));
            Links.AddRange(objects.FindAll(o => o is LinkViewModel).Select(o => o as LinkViewModel));
        }
        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            // Only the two lists are emptied; Hash_ID, dict_dataset and the end markers keep their
            // values.
            Nodes.Clear();
            Links.Clear();
        }

        /// <summary>
        /// 获取管网中的地图对象
        /// </summary>
        [JsonIgnore]
        public List<IBaseViewModel> MapObjects
        {
            get
            {
                // Builds a new list on each read; changing the list does not change the network,
                // but changing the objects in it does.
                List<BaseModel> objs = new List<BaseModel>();
                objs.AddRange(Nodes);
                objs.AddRange(Links);
                return objs.Select(o => o as IBaseViewModel).ToList();
            }
        }
        /// <summary>
        /// 重命名管网的元素
        /// </summary>
        public void Rename()
        {
            // Prefixes every node and link ID with Name and an underscore. Example: Name "N1"
            // turns J3 into N1_J3. Link Node1 and Node2 text and Hash_ID are not changed.
            MapObjects.ForEach(o =>
            {
                o.ID = Name + "_" + o.ID;
            });
        }

        /// <summary>
        /// 启用一个拓扑节点
        /// </summary>
        /// <param name="repeater"></param>
        public void Add(RepeaterViewModel repeater)
        {
            // 把源链接的节点指向新的节点
            ChangePoint(repeater.StartNode, repeater.StartNode_inner);
            // 链接一个分支
            MoveDownNetwork(repeater);
            // 切换分支的末尾节点
            ChangePoint(repeater.EndNode, repeater.EndNode_inner);

            // 拆解并添加网络节点
            Nodes.AddRange(repeater.netList.Nodes);
            // The order matters: links are first moved off the repeater's start node, then the
            // downstream part is shifted by MoveDownNetwork, then links at the end node are moved
            // to EndNode_inner. Only after that are the repeater's stored sub-network objects
            // added, so they are not moved by the shift.
            Links.AddRange(repeater.netList.Links);
        }
        /// <summary>
        /// 加载分网
        /// </summary>
        /// <param name="MaxLevel"></param>
        /// <param name="param"></param>
        /// <param name="viewModel"></param>
        /// <param name="ViewMode"></param>
        public void LoadRepeaters(int MaxLevel, dict<string, object> param, Dictionary<TemplateType, bool> viewModel, bool ViewMode = true)
        {
            // For each repeater, Load decides whether its sub-network is expanded. On failure the
            // repeater stays collapsed and visible. On success its sub-network is spliced in
            // through Add and the repeater link is hidden.
            repeaters.ForEach(r =>
            {
                // Repeaters that appear only inside newly added sub-networks are not part of this
                // snapshot, so they are not loaded in this pass.
                if (!r.Load(MaxLevel, param, viewModel, ViewMode))
                {
                    r.Status = RepeaterViewModel.RepeatStatus.收起;
                    r.Visible = true;
                }
                else
                {
                    Add(r);
                    r.Visible = false;
                }
            });
        }

        /// <summary>
        /// 下游移动
        /// </summary>
        /// <param name="repeater"></param>
        public void MoveDownNetwork(RepeaterViewModel repeater)
        {
            // Starts a fresh visited table for each call and marks the repeater's start node as
            // visited, so the walk does not go through that node.
            visited = new Dictionary<NodeViewModel, bool>();
            visited.Add(repeater.StartNode, true);
            var v1 = repeater.EndNode_inner;
            var v2 = repeater.EndNode;
            // The offset is EndNode_inner minus EndNode. Example: EndNode (0, 0, 0) and
            // EndNode_inner (50, 10, 2) shift every node reached from EndNode by (50, 10, 2).
            PointF3D offset = new PointF3D(v1.X - v2.X, v1.Y - v2.Y, v1.Elev - v2.Elev);
            BFS(this, repeater.EndNode, new System.Numerics.Vector3(offset.X, offset.Y, offset.Z));
        }

        #region 广度优先搜索

        /// <summary>
        /// 记录是否被访问过
        /// </summary>
        private Dictionary<NodeViewModel, bool> visited;
        public void BFS(MapViewNetWork net, NodeViewModel startNode, System.Numerics.Vector3 vector)
        {
            // Breadth-first walk from startNode that moves each reached node once by vector.
            // visited must already exist, as MoveDownNetwork ensures; nodes already in it are
            // neither moved nor passed through.
            Queue<NodeViewModel> queue = new Queue<NodeViewModel>();
            visited[startNode] = true;
            queue.Enqueue(startNode);

            while (queue.Count > 0)
            {
                var p = queue.Dequeue();
                p.Move(vector);
                // Every dequeue scans all links of net, so the walk costs nodes reached times link
                // count. Links are followed in both directions.
                foreach (var l in net.Links)
                {
                    if (l.StartNode == p && !visited.ContainsKey(l.EndNode))
                    {
                        visited[l.EndNode] = true;
                        queue.Enqueue(l.EndNode);
                    }
                    else if (l.EndNode == p && !visited.ContainsKey(l.StartNode))
                    {
                        visited[l.StartNode] = true;
                        queue.Enqueue(l.StartNode);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 根据名称获取节点
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public List<NodeViewModel> GetNode(string node)
        {
            // Returns every node with this ID: an empty list when there is none, more than one
            // entry when IDs repeat.
            return Nodes.FindAll(n => n.ID == node);
        }


        /// <summary>
        /// 计算管网
        /// </summary>
        /// <param name="inpPath"></param>
        /// <returns></returns>
        public List<TimePoint> Calc(string inpPath, string configPath = null)
        {
            // 计算参数
            WdnmoParam param = new WdnmoParam();
            // Three result keys are requested per node and three per link, e.g. Press_J1, Head_J1
            // and Demand_J1 for node J1. SetNodeFromWparam and SetLinkFromWparam later throw if
            // any of them is missing from the result.
            Nodes.ForEach(n =>
            {
                param.ResultPoints.Add(new TimePoint() { Key = $"Press_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Head_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Demand_{n.ID}" });
            });
            Links.ForEach(n =>
            {
                param.ResultPoints.Add(new TimePoint() { Key = $"Flow_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Velocity_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Headloss_{n.ID}" });
            });

            // 开始计算
            calc C = new calc();
            // Runs the solver on the INP file at inpPath, not on the in-memory lists, so the file
            // has to describe the same objects as Nodes and Links.
            var csvResult = C.GetCalcResult(inpPath, param, configPath);
            // A null result is passed back as is, and no node or link value is changed.
            if (csvResult == null)
                return csvResult;

            //按照字典顺序排序一下
            csvResult.Sort((a, b) => string.Compare(a.Key, b.Key));
            // Results, Nodes and Links are sorted with the same string comparison, so each setter
            // can match them in a single forward pass. As a side effect, Nodes and Links are left
            // in ID order.
            Nodes.Sort((a, b) => string.Compare(a.ID, b.ID));
            Links.Sort((a, b) => string.Compare(a.ID, b.ID));
            // Each call rescans the sorted result from the start for one value kind and writes it
            // onto every node or link.
            SetNodeFromWparam(this, csvResult, "Press");
            SetNodeFromWparam(this, csvResult, "Head");
            SetNodeFromWparam(this, csvResult, "Demand");
            SetLinkFromWparam(this, csvResult, "Flow");
            SetLinkFromWparam(this, csvResult, "Velocity");
            SetLinkFromWparam(this, csvResult, "Headloss");

            // 重新计算局部水头损失
            Links.ForEach(l =>
            {
                // Minor loss is K·v²/(2·9.8), rounded to 4 places. Example: MinorLoss 0.5 and
                // velocity 2 give 0.5·4/19.6 = 0.10204, stored as 0.102.
                l.EN_HEADLOSS_MINOR = (float)Math.Round(l.MinorLoss * Math.Pow(l.EN_VELOCITY, 2) / 2 / 9.8, 4);
                // The rest of the solver's head loss is treated as line loss. Example: total 1.5
                // with minor 0.102 leaves 1.398.
                l.EN_HEADLOSS_LINE = l.EN_HEADLOSS - l.EN_HEADLOSS_MINOR;
            });
            // Set only after every value has been copied; a throw in the setters leaves it
            // unchanged.
            _isCalculated = true;
            return csvResult;
        }
        /// <summary>
        /// 水量平差
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public List<TimePoint> WaterDistribution(string inpPath, string configPath = null, List<WaterEquivalentSettings> settings = null, double TotalDemand = -1, double InitPress = 100)
        {
            // The default of -1 forces callers to pass a total demand; any negative value throws
            // before the solver runs.
            if (TotalDemand < 0)
                throw new Exception("TotalDemand must be set");

            WdnmoParam param = new WdnmoParam();
            // The allocation settings and total demand go into the solver parameters. A null
            // settings list is passed on as is.
            param.UpdateWParamByWaterEquivalentSettings(settings, TotalDemand);



            // The initial pressure is sent to the solver as the input value named initPress.
            param.ScadaPoints.Add(new TimePoint
            {
                Key = "initPress",
                Value = InitPress,
            });

            Nodes.ForEach(n =>
            {
                param.ResultPoints.Add(new TimePoint() { Key = $"Press_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Head_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Demand_{n.ID}" });
            });
            Links.ForEach(n =>
            {
                param.ResultPoints.Add(new TimePoint() { Key = $"Flow_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Velocity_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Headloss_{n.ID}" });
            });

            calc C = new calc();
            // As in Calc, the solver reads the INP file at inpPath.
            var csvResult = C.GetCalcResult(inpPath, param, configPath);

            if (csvResult == null)
                return csvResult;

            //按照字典顺序排序一下
            csvResult.Sort((a, b) => string.Compare(a.Key, b.Key));
            Nodes.Sort((a, b) => string.Compare(a.ID, b.ID));
            Links.Sort((a, b) => string.Compare(a.ID, b.ID));
            SetNodeFromWparam(this, csvResult, "Press");
            SetNodeFromWparam(this, csvResult, "Head");
            SetNodeFromWparam(this, csvResult, "Demand");
            SetLinkFromWparam(this, csvResult, "Flow");
            SetLinkFromWparam(this, csvResult, "Velocity");
            SetLinkFromWparam(this, csvResult, "Headloss");

            // 重新计算局部水头损失
            Links.ForEach(l =>
            {
                l.EN_HEADLOSS_MINOR = (float)Math.Round(l.MinorLoss * Math.Pow(l.EN_VELOCITY, 2) / 2 / 9.8, 4);
                l.EN_HEADLOSS_LINE = l.EN_HEADLOSS - l.EN_HEADLOSS_MINOR;
            });

            Nodes.ForEach(n =>
            {
                // Unlike Calc, the demands the solver assigned are written back into Demand, so
                // the allocation persists in the model and in later exports.
                n.Demand = n.EN_DEMAND;
            });

            _isCalculated = true;
            return csvResult;
        }

        /// <summary>
        /// 根据平差结果计算该体系值
        /// </summary>
        /// <param name="wdo">水力模型对象</param>
        /// <param name="val">平差结果</param>
        public List<TimePoint> CalcByVal(WDNModelOptimizer wdo, Result val)
        {
            // 计算参数
            WdnmoParam param = new WdnmoParam();
            // Requests the same six result keys as Calc, but runs through the optimizer with a
            // given trial result instead of reading an INP file.
            Nodes.ForEach(n =>
            {
                param.ResultPoints.Add(new TimePoint() { Key = $"Press_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Head_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Demand_{n.ID}" });
            });
            Links.ForEach(n =>
            {
                param.ResultPoints.Add(new TimePoint() { Key = $"Flow_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Velocity_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Headloss_{n.ID}" });
            });
            //并且设置水源值

            // 更新水力计算参数配置
            calcParam calcParam = new calcParam();
            // The trial variable values are passed as is. The list of fixed settings starts empty
            // and then receives one head setting per reservoir.
            calcParam.vars = val.arrayTryValue;
            calcParam.setVars = new List<SetVar>();
            reservoirs.ForEach(r =>
            {
                // Every reservoir gets the same head, taken from the result's objective function
                // value and cast to float.
                calcParam.setVars.Add(new SetVar(r.ID, true, (int)SetTypeEnum.Head, (float)val.ObjFunctionValue));
            });

            //配置计算
            param = wdo.CalcbyResult(calcParam, param);

            //赋值给对应节点和管线
            List<TimePoint> csvResult = param.ResultPoints;

            // 空结果错误提示
            if (csvResult == null)
                return csvResult;


            //按照字典顺序排序一下
            csvResult.Sort((a, b) => string.Compare(a.Key, b.Key));
            // Same sort and merge as Calc. The minor and line head losses are not recomputed here,
            // so they keep their earlier values.
            Nodes.Sort((a, b) => string.Compare(a.ID, b.ID));
            Links.Sort((a, b) => string.Compare(a.ID, b.ID));
            SetNodeFromWparam(this, csvResult, "Press");
            SetNodeFromWparam(this, csvResult, "Head");
            SetNodeFromWparam(this, csvResult, "Demand");
            SetLinkFromWparam(this, csvResult, "Flow");
            SetLinkFromWparam(this, csvResult, "Velocity");
            SetLinkFromWparam(this, csvResult, "Headloss");

            _isCalculated = true;
            return csvResult;
        }
        /// <summary>
        /// 检查管网的有效性
        /// </summary>
        /// <returns></returns>
        public string CheckValidate()
        {
            // BuildRelation runs first, so links are joined to nodes again and Nodes and Links are
            // re-sorted before checking.
            BuildRelation();

            System.Text.StringBuilder result_sb = new System.Text.StringBuilder();

            // The walk starts only from the first link, so Links must not be empty. Any node not
            // connected to that link is reported as isolated.
            var visited_link = new List<LinkViewModel>() { Links[0] }.Distinct().ToList();

            HashSet<NodeViewModel> visitedNodes = new HashSet<NodeViewModel>();
            // Reset for each check; TraversePipeNetworkALL records every node and link it reaches
            // here.
            FindObjs = new HashSet<IBaseViewModel>();
            //起始管段
            visited_link.ForEach(o =>
            {
                TraversePipeNetworkALL(o, visitedNodes);     
            });

            // Example: in a network of two disconnected parts, every node of the part not holding
            // Links[0] gets an isolated-node line.
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (!FindObjs.Contains(Nodes[i]))
                {
                    result_sb.AppendLine($"节点{Nodes[i].ID}是孤立点");
                }
            }

            pipes.ForEach(p =>
            {
                if (p.StartNode is null || p.EndNode is null)
                {
                    result_sb.AppendLine($"{p.ID}管道未连接");
                }
                // Catches pipes made by AddPipe, whose length starts at -1, as well as explicit
                // zero lengths.
                if (p.Length <= 0)
                {
                    result_sb.AppendLine($"{p.ID}管道长度小于等于0");
                }
                // Roughness and diameter must lie in (0.1, 10000]. Example: 0.1 is reported, 0.11
                // and 10000 pass, 10000.5 is reported. The result is an empty string when nothing
                // is found.
                if (p.Roughness <= 0.1 || p.Roughness > 10000)
                {
                    result_sb.AppendLine($"{p.ID}粗糙系数设置错误");
                }
                if (p.Diameter <= 0.1 || p.Diameter > 10000)
                {
                    result_sb.AppendLine($"{p.ID}管径设置错误");
                }
            });
            return result_sb.ToString();
        }

        /// <summary>
        /// 从起始管段出发遍历所有相连的节点和管段
        /// </summary>
        /// <param name="startLink">起始管段</param>
        /// <param name="visitedNodes">已访问的节点</param>
        /// <param name="direction">0 不限流向，1 不回到正向流动管段的起点，-1 不回到反向流动管段的终点</param>
        private void TraversePipeNetworkALL(LinkViewModel startLink, HashSet<NodeViewModel> visitedNodes = null, int direction = 0)
        {
            // Breadth-first walk over links. A node is processed once, after which every link at
            // it whose two ends are not both visited is queued, so a link can be queued more than
            // once.
            Queue<LinkViewModel> linkQueue = new Queue<LinkViewModel>();
            linkQueue.Enqueue(startLink);
            if (visitedNodes == null)
                visitedNodes = new HashSet<NodeViewModel>();

            while (linkQueue.Count > 0)
            {
                var currentLink = linkQueue.Dequeue();
                foreach (var node in new NodeViewModel[] { currentLink.StartNode, currentLink.EndNode })
                {
                    // direction 1 with flow >= 0 skips the start node, so the walk only moves
                    // toward the link's end. direction -1 with flow <= 0 skips the end node.
                    // CheckValidate uses 0, which follows both ends.
                    if (direction == 1 && currentLink.EN_FLOW >= 0 && node == currentLink.StartNode)
                        continue;
                    if (direction == -1 && currentLink.EN_FLOW <= 0 && node == currentLink.EndNode)
                        continue;
                    // A link with a missing end node simply stops the walk on that side.
                    if (node == null || visitedNodes.Contains(node))
                        continue;

                    visitedNodes.Add(node);
                    // 记录节点
                    if (!FindObjs.Contains(node))
                    {
                        FindObjs.Add(node);
                    }

                    // Neighbours are taken from ViewLinks, not from Links, and FindObjs must have
                    // been created before this call.
                    foreach (var connectedLink in node.ViewLinks)
                    {
                        // 两端节点都已访问过的管段不再处理
                        if (visitedNodes.Contains(connectedLink.StartNode) && visitedNodes.Contains(connectedLink.EndNode))
                            continue;

                        // 记录管段
                        if (!FindObjs.Contains(connectedLink))
                        {
                            FindObjs.Add(connectedLink);
                        }
                        linkQueue.Enqueue(connectedLink);
                    }
                }
            }
        }
        /// <summary>
        /// Shared between CheckValidate and TraversePipeNetworkALL; holds every node and link
        /// reached by the last check.
        /// </summary>
        private HashSet<IBaseViewModel> FindObjs;

        /// <summary>
        /// 根据传入平差结果和当前节点水头重新计算
        /// </summary>
        /// <param name="wdo"></param>
        /// <param name="val"></param>
        /// <param name="Head"></param>
        /// <returns></returns>
        public List<TimePoint> CalcByValAndHead(WDNModelOptimizer wdo, Result val, double Head)
        {
            // 计算参数
            WdnmoParam param = new WdnmoParam();
            // Same as CalcByVal, except that all reservoirs get the head passed in rather than the
            // objective function value.
            Nodes.ForEach(n =>
            {
                param.ResultPoints.Add(new TimePoint() { Key = $"Press_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Head_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Demand_{n.ID}" });
            });
            Links.ForEach(n =>
            {
                param.ResultPoints.Add(new TimePoint() { Key = $"Flow_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Velocity_{n.ID}" });
                param.ResultPoints.Add(new TimePoint() { Key = $"Headloss_{n.ID}" });
            });
            //并且设置水源值

            // 更新水力计算参数配置
            calcParam calcParam = new calcParam();
            calcParam.vars = val.arrayTryValue;
            calcParam.setVars = new List<SetVar>();
            reservoirs.ForEach(r =>
            {
                // Each reservoir's head is fixed to Head cast to float.
                calcParam.setVars.Add(new SetVar(r.ID, true, (int)SetTypeEnum.Head, (float)Head));
            });

            //配置计算
            param = wdo.CalcbyResult(calcParam, param);

            //赋值给对应节点和管线
            List<TimePoint> csvResult = param.ResultPoints;

            // 空结果错误提示
            if (csvResult == null)
                return csvResult;


            //按照字典顺序排序一下
            csvResult.Sort((a, b) => string.Compare(a.Key, b.Key));
            Nodes.Sort((a, b) => string.Compare(a.ID, b.ID));
            Links.Sort((a, b) => string.Compare(a.ID, b.ID));
            SetNodeFromWparam(this, csvResult, "Press");
            SetNodeFromWparam(this, csvResult, "Head");
            SetNodeFromWparam(this, csvResult, "Demand");
            SetLinkFromWparam(this, csvResult, "Flow");
            SetLinkFromWparam(this, csvResult, "Velocity");
            SetLinkFromWparam(this, csvResult, "Headloss");

            _isCalculated = true;
            return csvResult;
        }
        /// <summary>
        /// 根据计算结果设置Node
        /// </summary>
        /// <param name="net"></param>
        /// <param name="list"></param>
        /// <param name="valueType"></param>
        /// <exception cref="Exception"></exception>
        private void SetNodeFromWparam(MapViewNetWork net, List<TimePoint> list, string valueType)
        {
            // Forward merge that needs both lists sorted with the same string comparison and a
            // non-empty result list. index1 never moves back, so each node's key must lie at or
            // after the previous node's key.
            int index0 = 0, index1 = 0;
            // 两个列表都至少有一个元素
            index0 = 0;
            index1 = 0;
            while (index0 < net.Nodes.Count)
            {
                var v_in = net.Nodes[index0];
                var v_out = list[index1];
                // Example for "Head" with Nodes [A, B] and keys [Demand_A, Demand_B, Head_A,
                // Head_B, …]: A advances index1 to 2, and B continues from there to 3.
                while (valueType + "_" + v_in.ID != v_out.Key && index1 < list.Count - 1)
                {
                    index1++;
                    v_out = list[index1];
                }
                // The scan throws only once it has reached the last key without a match; a node
                // whose key is missing makes the whole update fail part way through.
                if (index1 == list.Count - 1 && valueType + "_" + v_in.ID != v_out.Key)
                {
                    throw new Exception("未找到Node[" + v_in.ID + "]的" + valueType);
                }
                // Values are rounded to 4 decimals before the cast to float. A valueType not
                // listed here is still matched but writes nothing.
                switch (valueType)
                {
                    case "Press":
                        v_in.EN_PRESSURE = (float)Math.Round(v_out.Value, 4);
                        break;
                    case "Head":
                        v_in.EN_HEAD = (float)Math.Round(v_out.Value, 4);
                        break;
                    case "Demand":
                        v_in.EN_DEMAND = (float)Math.Round(v_out.Value, 4);
                        break;
                }
                index0++;
            }
        }
        /// <summary>
        /// 根据计算结果设置Link
        /// </summary>
        /// <param name="net"></param>
        /// <param name="list"></param>
        /// <param name="valueType"></param>
        /// <exception cref="Exception"></exception>
        private static void SetLinkFromWparam(MapViewNetWork net, List<TimePoint> list, string valueType)
        {
            // Same forward merge as SetNodeFromWparam, applied to Links with the link value keys.
            int index0 = 0, index1 = 0;
            // 两个列表都至少有一个元素
            index0 = 0;
            index1 = 0;
            while (index0 < net.Links.Count)
            {
                var v_in = net.Links[index0];
                var v_out = list[index1];
                while (valueType + "_" + v_in.ID != v_out.Key && index1 < list.Count - 1)
                {
                    index1++;
                    v_out = list[index1];
                }
                if (index1 == list.Count - 1 && valueType + "_" + v_in.ID != v_out.Key)
                {
                    throw new Exception("未找到Link[" + v_in.ID + "]的" + valueType);
                }
                switch (valueType)
                {
                    case "Flow":
                        v_in.EN_FLOW = (float)Math.Round(v_out.Value, 4);
                        break;
                    case "Velocity":
                        v_in.EN_VELOCITY = (float)Math.Round(v_out.Value, 4);
                        break;
                    case "Headloss":
                        v_in.EN_HEADLOSS = (float)Math.Round(v_out.Value, 4);
                        break;
                }
                index0++;
            }
        }

        /// <summary>
        /// 根据节点水量大小，修正需水量
        /// </summary>
        public void SetNodeDemand()
        {
            // Every node in Nodes is a NodeViewModel, so each one whose Demand is exactly zero
            // gets 0.01. Nonzero demands, including negative ones, are kept.
            Nodes.ForEach(n =>
            {
                if (n is NodeViewModel j)
                {
                    if (j.Demand == 0)
                        j.Demand = 0.01f;
                }
                else if (n is MeterViewModel m)
                {
                    if (m.Demand == 0)
                        m.Demand = 0.01f;
                }
                else if (n is NozzleViewModel f)
                {
                    if (f.Demand == 0)
                        f.Demand = 0.01f;
                }
            });
        }

        #region 构建管网(文件寻址、文本解析、计算、和结果保存)

        /// <summary>
        /// 分类冲洗文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool BuildFromInp(string filePath, bool use_old = false)
        {
            // The flag is stored in the field and chooses the older, purely positional parser.
            this.use_old = use_old;
            if (this.use_old)
                return loadInpFile_old(filePath);

            #region 文件存在性检查

            // A null or missing path returns false. Malformed content does not return false; it
            // throws.
            if (filePath == null) return false;
            if (!File.Exists(filePath)) return false;

            #endregion

            #region 初始化

            // The curve table and both object lists are replaced, so a reload starts clean.
            // Coordinates are collected separately and matched to nodes after reading.
            List<Coor> ListCoordinates = new List<Coor>();
            //用于读取曲线数据
            dict_dataset = new Dictionary<string, Dataset>();
            //初始化读取输入文件
            StreamReader readInput = new StreamReader(filePath);
            //提高网络拓扑速度
            Nodes = new NodeViewModelList();
            Links = new LinkViewModelList();
            #endregion

            #region 开始读取
            string strLine;
            string groupName = "";
            while ((strLine = readInput.ReadLine()) != null)
            {
                // A line starting with "[" switches the section; its name is kept until the next
                // header. Lines before any header fall under the empty name and are ignored.
                if (strLine.Trim().StartsWith("["))
                {
                    groupName = strLine.TrimStart('[').TrimEnd(']');
                    continue;
                }
                else
                {
                    var nLine = strLine.Trim('\t').Trim(' ');
                    // Blank lines and lines starting with ";" are skipped; the check is made after
                    // removing tabs and spaces on both sides.
                    if (nLine.Length < 1 || nLine[0] == ';')
                        continue;
                    // Parts is built from the untrimmed line. Fields are taken by fixed positions
                    // from the front and, with negative indexes, from the stored markers.
                    var parts = new Parts(strLine);
                    //优化，将list的调用先放到字典中，将字典的查找做优化
                    groupName = groupName.ToUpper();

                    //放在这里以做统一处理
                    IBaseViewModel temp = null;
                    // The section name is upper-cased before matching, so lowercase headers are
                    // accepted.
                    switch (groupName)
                    {
                        case MapViewEnum.Group.JUNCTIONS:
                            //是否为水表
                            NodeViewModel node = null;
                            // The field at -2 chooses the node type: Meter and Nozzle get their
                            // extra field from -4, and any other value gives a plain junction.
                            if (parts[-2] == "Meter")
                            {
                                node = new MeterViewModel() { DlTemplateID = parts.ToString(-4, "") };
                            }
                            else if (parts[-2] == "Nozzle")
                            {
                                node = new NozzleViewModel() { FlowCoefficient = parts.ToFloat(-4, 0) };
                            }
                            else
                            {
                                node = new JunctionViewModel();
                            }

                            temp = node;
                            
                            //指定ID、海拔、需水量、需水量模板
                            node.ID = parts.ToString(0);
                            node.Elev = parts.ToFloat(1);
                            node.Demand = parts.ToFloat(2);
                            node.PatternID = parts.ToString(3);
                            // A pattern of NONE is stored as null, meaning no demand pattern.
                            if (node.PatternID == "NONE")
                                node.PatternID = null;
                            node.Level = parts.ToInt(-1);                         

                            Nodes.Add(node);
                            break;

                        case MapViewEnum.Group.RESERVOIRS:
                            var rese = new ReservoirViewModel();
                            temp = rese;
                            rese.ID = parts.ToString(0);
                            rese.Head = parts.ToFloat(1);
                            rese.PatternID = parts.ToString(2);
                            rese.Level = parts.ToInt(-1);
                            // Reservoir elevation is read from the field at -2.
                            rese.Elev= parts.ToFloat(-2);

                            Nodes.Add(rese);
                            break;

                        case MapViewEnum.Group.TANKS:
                            var tank = new TankViewModel();
                            temp = tank;
                            tank.ID = parts.ToString(0);
                            tank.Elev = parts.ToFloat(1);
                            tank.InitLevel = parts.ToFloat(2);
                            tank.MinLevel = parts.ToFloat(3);
                            tank.MaxLevel = parts.ToFloat(4);
                            tank.Diameter = parts.ToFloat(5);
                            tank.MinVol = parts.ToFloat(6);
                            tank.VolCurve = parts.ToString(7);
                            // Overflow is always reset to empty; it is not read from the file.
                            tank.Overflow = "";
                            tank.Level = parts.ToInt(-1);

                            Nodes.Add(tank);
                            break;

                        case MapViewEnum.Group.PIPES:
                            var pipe = new PipeViewModel();

                            //读取为Link
                            if (parts[-2] == "Repeater")
                            {
                                // A PIPES line marked Repeater at -2 becomes a repeater link. Its
                                // hydraulic fields use the same defaults as pipes, and the repeat
                                // settings are read from -4 to -10.
                                var repeater = new RepeaterViewModel();
                                temp = repeater;
                                repeater.ID = parts.ToString(0);
                                repeater.Node1 = parts.ToString(1);
                                repeater.Node2 = parts.ToString(2);
                                repeater.Length = parts.ToFloat(3, 0.1f);
                                repeater.Diameter = parts.ToFloat(4, 150);
                                repeater.Roughness = parts.ToFloat(5, 100);
                                repeater.MinorLoss = parts.ToFloat(6, 0);
                                repeater.Level = parts.ToInt(-1);
                                repeater.TemplateID = parts.ToString(-4);
                                repeater.RepeatTimes = parts.ToInt(-5, 1);

                                // An unparsable status keeps the repeater's default status.
                                if (Enum.TryParse(parts[-6], out RepeaterViewModel.RepeatStatus status))
                                {
                                    repeater.Status = status;
                                }
                                repeater.NetworkPreName = parts.ToString(-7);
                                repeater.NetworkPreStartNum = parts.ToInt(-8);
                                repeater.NetworkIsAscNum = parts.ToBool(-9, false);

                                repeater.NetworkShowName = parts.ToString(-10);
                                Links.Add(repeater);


                                break;
                            }
                            
                            
                            {
                                // Missing pipe values fall back to length 0.1, diameter 150,
                                // roughness 100, minor loss 0 and status OPEN.
                                temp = pipe;
                                pipe.ID = parts.ToString(0);
                                pipe.Node1 = parts.ToString(1);
                                pipe.Node2 = parts.ToString(2);
                                pipe.Length = parts.ToFloat(3, 0.1f);
                                pipe.Diameter = parts.ToFloat(4, 150);
                                pipe.Roughness = parts.ToFloat(5, 100);
                                pipe.MinorLoss = parts.ToFloat(6, 0);
                                // Status text goes through StringToStatus, so unknown words give 无
                                // rather than failing.
                                pipe.Status = StringToStatus(parts.ToString(7, "OPEN"));
                                pipe.Level = parts.ToInt(-1);

                                Links.Add(pipe);
                            }
                            break;

                        case MapViewEnum.Group.VALVES:
                            var valve = new ValveViewModel();
                            temp = valve;
                            valve.ID = parts.ToString(0);
                            valve.Node1 = parts.ToString(1);
                            valve.Node2 = parts.ToString(2);
                            valve.Diameter = parts.ToFloat(3);
                            valve.Type = parts.ToString(4);
                            valve.Setting = parts.ToString(5);
                            valve.MinorLoss = parts.ToFloat(6);
                            valve.Level = parts.ToInt(-1);
                            Links.Add(valve);
                            break;

                        case MapViewEnum.Group.PUMPS:
                            var pump = new PumpViewModel();
                            temp = pump;
                            pump.ID = parts.ToString(0);
                            pump.Node1 = parts.ToString(1);
                            pump.Node2 = parts.ToString(2);
                            // Reads label/value pairs from field 3 onward until ToString returns
                            // null. Example: "P1 N1 N2 HEAD C1 SPEED 0.9" sets HeadCurve to C1 and
                            // 转速比 to 0.9. Other labels are skipped two fields at a time.
                            int i = 3;
                            string label;
                            while ((label = parts.ToString(i)) != null)
                            {
                                label = label.ToUpper();
                                switch (label)
                                {
                                    case "HEAD":
                                        pump.HeadCurve = parts.ToString(i + 1, "PumpDefault");
                                        break;
                                    case "SPEED":
                                        pump.转速比 = parts.ToFloat(i + 1, 0);
                                        break;
                                }
                                i += 2;
                            }

                            pump.Level = parts.ToInt(-1);
                            Links.Add(pump);

                            break;
                        case MapViewEnum.Group.CURVES:
                            // Each CURVES line adds one (x, y) point to the curve of that name.
                            // The curve is created with the pump-head type the first time the name
                            // appears.
                            var name = parts.ToString(0, "");
                            if (!dict_dataset.ContainsKey(name))
                            {
                                var d = new Dataset(name, null, MapViewEnum.token_DataType.Pump_Head);
                                dict_dataset.Add(name, d);
                            }
                            dict_dataset[name]._data.Add(new PointF(parts.ToFloat(1, 0), parts.ToFloat(2, 0)));
                            break;

                        case MapViewEnum.Group.COORDINATES:
                            string ID = parts[0];
                            // Lines whose X or Y does not parse as a number are dropped, and the
                            // node is then reported as missing a coordinate below.
                            if (!float.TryParse(parts[1], out float x))
                                break;
                            if (!float.TryParse(parts[2], out float y))
                                break;
                            ListCoordinates.Add(new Coor(ID, new PointF(x, y)));
                            break;

                        case MapViewEnum.Group.STATUS:
                            // Only links read earlier are searched, so STATUS lines change a link
                            // only if its PIPES, VALVES or PUMPS line comes before them in the
                            // file.
                            var link = Links.Find(l => l.ID == parts.ToString(0));
                            if (link != null)
                                link.Status = StringToStatus(parts.ToString(1, "OPEN"));
                            break;

                        default:
                            break;
                    }

                    if (temp != null)
                    {
                        // Every object created from the line gets its tags from the field at -3.
                        temp.Tags = new TagList(parts.ToString(-3));
                    }
                }
            }
            // Reading is complete here; every node and link has its ID and Node1/Node2 text, but
            // no object references yet.
            readInput.Close();
            #endregion

            //检查用的模型
            if (!dict_dataset.ContainsKey("GPVDefault"))
            {
                // A GPVDefault curve with two points is added only when the file did not define
                // one.
                var d = new Dataset("GPVDefault", null, MapViewEnum.token_DataType.Pump_Head)
                {
                    Data = new List<PointF>() { new PointF(0, 0), new PointF(100, 0) }
                };
                dict_dataset.Add("GPVDefault", d);
            }
            if (!dict_dataset.ContainsKey("PumpDefault"))
            {
                // A fixed PumpDefault curve is added only when the file did not define one. Pumps
                // whose HEAD value is missing refer to this name.
                var d = new Dataset("PumpDefault", null, MapViewEnum.token_DataType.Pump_Head)
                {
                    Data = new List<PointF>() {
                    new PointF(0,45.38f),
                    new PointF(83.333336f,45.25f),
                    new PointF(111.111115f,45.12f),
                    new PointF(138.88889f,44.96f),
                    new PointF(166.66667f,44.76f),
                    new PointF(194.44444f,44.52f),
                    new PointF(222.22223f,44.24f),
                    new PointF(250f,43.92f),
                    new PointF(277.77777f,43.56f),
                    new PointF(305.55554f,43.17f),
                    new PointF(333.33334f,42.73f),
                    new PointF(361.1111f,42.25f),
                    new PointF(388.8889f,41.74f),
                    new PointF(416.66666f,41.18f),
                    new PointF(444.44446f,40.58f),
                    new PointF(472.22223f,39.95f),
                    new PointF(500f,39.28f),
                    new PointF(527.7778f,38.56f),
                    new PointF(555.55554f,37.81f),
                    new PointF(583.3333f,37.02f),
                    new PointF(611.1111f,36.19f),
                    new PointF(638.8889f,35.32f),
                    new PointF(666.6667f,34.41f),
                    new PointF(694.44446f,33.46f),
                    new PointF(722.2222f,32.47f),
                    new PointF(750f,31.44f),
                    new PointF(777.7778f,30.37f),
                    new PointF(805.55554f,29.27f)
                }
                };
                dict_dataset.Add("PumpDefault", d);
            }
            #region 保存坐标到节点
            // 保存坐标到节点
            int index0 = 0, index1 = 0;
            //***注意使用下面的方法前必须先排序***
            Nodes.Sort((a, b) => string.Compare(a.ID, b.ID));
            // Both lists are sorted by ID so one forward pass can match them. ListCoordinates must
            // be non-empty whenever there are nodes.
            ListCoordinates.Sort((a, b) => string.Compare(a.ID, b.ID));
            // 两个列表都至少有一个元素
            index0 = 0; index1 = 0;
            while (index0 < Nodes.Count)
            {
                var v_in = Nodes[index0];
                var v_out = ListCoordinates[index1];
                // Coordinates whose ID belongs to no node are skipped. Example: nodes [A, C] with
                // coordinates [A, B, C] pass over B and take C's position.
                while (v_in.ID != v_out.ID && index1 < ListCoordinates.Count)
                {
                    index1++;
                    if (index1 < ListCoordinates.Count)
                        v_out = ListCoordinates[index1];
                }
                if (index1 == ListCoordinates.Count)
                {
                    // A node with no coordinate line ends the load with an exception rather than
                    // false.
                    throw new Exception("未找到Node[" + v_in.ID + "]的坐标");
                }
                v_in.X = v_out.Position.X;
                v_in.Y = v_out.Position.Y;
                index0++;
            }
            #endregion

            // Joins links to nodes, converts valve and pump nodes and fills Hash_ID; the result is
            // true only after this completes.
            BuildRelation();

            return true;
        }
        /// <summary>
        /// 状态解析
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private StatusType StringToStatus(string status)
        {
            // CLOSED, CLOESD and 0 give 关闭; OPEN and 1 give 开启; ACTIVE gives Active. Anything
            // else, including null and lowercase words, gives 无.
            switch (status)
            {
                case "CLOESD":
                case "CLOSED":
                case "0":
                    return StatusType.关闭;
                case "OPEN":
                case "1":
                    return StatusType.开启;
                case "ACTIVE":
                    return StatusType.Active;
                default:
                    return StatusType.无;
            }
        }
        /// <summary>
        /// 查找实在网络中的原名，还原出中文名
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string ToDisplyName(string id)
        {
            // Null or empty IDs return null without reading the file.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            // The template list is read from Data\WaterEquivalent.Json under the current working
            // directory on every call; a missing or empty file gives null.
            string path = Path.Combine(Directory.GetCurrentDirectory(), "Data\\WaterEquivalent.Json");
            var configList = new List<EquivalentTemplateModel>();
            if (File.Exists(path))
            {
                string configTxt = File.ReadAllText(path);
                if (!string.IsNullOrEmpty(configTxt))
                {
                    // Convert.ToInt64 runs only while entries exist, so a non-numeric id throws
                    // FormatException only when the file has at least one template.
                    configList = JsonConvert.DeserializeObject<List<EquivalentTemplateModel>>(configTxt);
                }
            }

            // 根据Id找到模板名称
            return configList.Where(x => x.ID == Convert.ToInt64(id)).FirstOrDefault()?.Name;
        }
        /// <summary>
        /// 建立起关联关系
        /// </summary>
        public void BuildRelation()
        {
            // Rebuilds all link-to-node references from each link's Node1 and Node2 text through
            // two sorted merges. Links with Nodes empty would fail, because Nodes[0] is read for
            // each link.
            int index0 = 0, index1 = 0;
            // Each call joins the links anew, so every node holds each of its links once.
            Nodes.ForEach(n => n.Links.Clear());
            //***注意使用下面的方法前必须先排序***
            Nodes.Sort((a, b) => string.Compare(a.ID, b.ID));
            // Links are ordered by start node ID so that one pass over the sorted Nodes can serve
            // every link.
            Links.Sort((a, b) => string.Compare(a.Node1, b.Node1));
            //***注意使用下面的方法前必须先排序***
            index1 = 0;
            index0 = 0;
            // 先按 Link 的 Node1 属性对链接进行排序，然后查找对应的节点
            while (index0 < Links.Count)
            {
                var link = Links[index0];
                var node = Nodes[index1];
                var index2 = index1;
                // Example: Nodes [A, B, C] and links by Node1 [A, A, C, X]. Both A links stop at
                // index 0, C advances to 2, and X runs off the end.
                while (node.ID != link.Node1 && index1 < Nodes.Count)
                {
                    index1++;
                    if (index1 < Nodes.Count)
                        node = Nodes[index1];
                }
                // An unknown node ID hides the link and restores the scan position, so later links
                // are not affected. The hidden link keeps its earlier StartNode, if any.
                if (index1 == Nodes.Count)
                {
                    index1 = index2;
                    index0++;
                    link.Visible = false;
                    continue;
                }
                link.StartNode = node;
                link.Node1 = node.ID;
                // Each node records the largest diameter among its attached links.
                if (node.MaxDiameter < link.Diameter)
                {
                    node.MaxDiameter = link.Diameter;
                }
                // 一个节点链接多个管段
                node.Links.Add(link);
                index0++;
            }

            // Second merge, by end node ID, sets EndNode and adds the link to that node's list. A
            // link whose two ends are the same node is listed twice there.
            Links.Sort((a, b) => string.Compare(a.Node2, b.Node2));
            //***注意使用下面的方法前必须先排序***
            index1 = 0;
            index0 = 0;
            // 先按 Link 的 Node2 属性对链接进行排序，然后查找对应的节点
            while (index0 < Links.Count)
            {
                var link = Links[index0];
                var node = Nodes[index1];
                var index2 = index1;
                while (node.ID != link.Node2 && index1 < Nodes.Count)
                {
                    index1++;
                    if (index1 < Nodes.Count)
                        node = Nodes[index1];
                }
                if (index1 == Nodes.Count)
                {
                    index1 = index2;
                    index0++;
                    link.Visible = false;
                    continue;
                }
                link.EndNode = node;
                link.Node2 = node.ID;
                if (node.MaxDiameter < link.Diameter)
                {
                    node.MaxDiameter = link.Diameter;
                }
                // 一个节点链接多个管段
                node.Links.Add(link);
                index0++;
            }

            #region 带有阀门的节点的处理

            // A valve node with exactly two links is replaced by a valve link. The valve runs
            // between two new junctions "S__ID" and "E__ID" placed at the node's position and
            // elevation, S__ on the link that ends at the node, and it keeps the node's ID,
            // status, type, setting, diameter and minor loss. Valve nodes with any other link
            // count stay as nodes.
            var VNToRemove = valveNodes.ToList();

            // New junctions and valves are appended after the sort, so Nodes is no longer in ID
            // order when this method returns. The loop walks a snapshot list, so adding to Nodes
            // here is allowed.
            foreach (var vn in VNToRemove)
            {
                if (vn.Links.Count == 2)
                {
                    if (vn.Links[0].StartNode.ID == vn.ID)
                        vn.Links.Reverse();
                    // The S__ and E__ IDs are used without any uniqueness check.
                    var jS = AddJunction("S__" + vn.ID, vn.Position, vn.Elev);
                    if (vn.Links[0].StartNode.ID == vn.ID)
                    {
                        vn.Links[0].StartNode = jS;
                    }
                    else
                    {
                        vn.Links[0].EndNode = jS;
                    }
                    jS.Links.Add(vn.Links[0]);
                    var jE = AddJunction("E__" + vn.ID, vn.Position, vn.Elev);
                    if (vn.Links[1].StartNode.ID == vn.ID)
                    {
                        vn.Links[1].StartNode = jE;
                    }
                    else
                    {
                        vn.Links[1].EndNode = jE;
                    }
                    jE.Links.Add(vn.Links[1]);

                    // AddValve first gives the valve a generated ID, which is then overwritten
                    // with the valve node's ID.
                    var v = AddValve(jS, jE);
                    v.ID = vn.ID;
                    v.Status = vn.Status;
                    v.Type = vn.Type;
                    v.Setting = vn.Setting;
                    v.Diameter = vn.Diameter;
                    v.MinorLoss = vn.MinorLoss;
                    jS.Links.Add(v);
                    jE.Links.Add(v);

                    //移除vn
                    Nodes.Remove(vn);
                }
            }

            #endregion

            #region 带有泵的节点的处理

            // Works on a snapshot, as for valve nodes, so AddJunction and AddPump can change Nodes
            // and Links during the loop.
            var PNToRemove = pumpNodes.ToList();
            foreach (var pn in PNToRemove)
            {
                //多余两个管线视作失效
                if (pn.Links.Count == 2)
                {
                    //默认管段0是入流管段
                    if (pn.Links[0].ID != pn.Node1)
                    {
                        //变为首位
                        var temp = pn.Links[0];
                        // With two links, moving the first to the end swaps them. Node1 of a pump
                        // node is compared with link IDs here, not with node IDs.
                        pn.Links.RemoveAt(0);
                        pn.Links.Add(temp);
                    }

                    var jS = AddJunction("S__" + pn.ID, pn.Position, pn.Elev);
                    if (pn.Links[0].StartNode.ID == pn.ID)
                    {
                        pn.Links[0].StartNode = jS;
                    }
                    else
                    {
                        pn.Links[0].EndNode = jS;
                    }
                    jS.Links.Add(pn.Links[0]);

                    //构造新节点
                    var jE = AddJunction("E__" + pn.ID, pn.Position, pn.Elev);
                    if (pn.Links[1].StartNode.ID == pn.ID)
                    {
                        pn.Links[1].StartNode = jE;
                    }
                    else
                    {
                        pn.Links[1].EndNode = jE;
                    }
                    jE.Links.Add(pn.Links[1]);

                    //构造新管段
                    var v = AddPump(jS, jE);
                    //泵作为管线加入到管网中
                    v.Status = pn.Status;
                    // The pump takes over the pump node's ID and rated values, so the node's
                    // identity carries over to the new link.
                    v.ID = pn.ID;
                    v.额定功率 = pn.额定功率;
                    v.额定扬程 = pn.额定扬程;
                    v.额定流量 = pn.额定流量;
                    v.HeadCurve = pn.HeadCurve;
                    v.额定转速 = pn.额定转速;
                    v.转速比 = pn.转速比;
                    jS.Links.Add(v);
                    jE.Links.Add(v);

                    //移除pn
                    Nodes.Remove(pn);
                }
            }
            #endregion

            // Rebuilt when missing, since the pump curve step below writes to it.
            if (dict_dataset == null)
                dict_dataset = new Dictionary<string, Dataset>();
            pumps.ForEach(p =>
            {
                // Curves held by each pump are added to the shared table under their names; a name
                // already in the table keeps its existing curve.
                foreach (var item in p.Datasets)
                {
                    if (!dict_dataset.ContainsKey(item.Value.Name))
                        dict_dataset.Add(item.Value.Name, item.Value);
                }
            });
            // Each pump's head curve is looked up by name. If the name is unknown, a curve named
            // "ID_Head" is created. An empty curve gets a single point at the rated flow and head.
            // A pump's own curve whose name another curve in the table holds takes the name
            // "ID_Head"; the curve joins the table and HeadCurve is set to its name.
            pumps.ForEach(pump =>
            {
                if (dict_dataset.ContainsKey(pump.HeadCurve))
                {
                    var d = dict_dataset[pump.HeadCurve];
                    if (!pump.Datasets.ContainsKey("流量扬程曲线"))
                    {
                        pump.Datasets.Add("流量扬程曲线", d);
                    }
                    else
                    {
                        pump.Datasets["流量扬程曲线"] = d;
                    }
                    d.pump = pump;
                }

                if (!pump.Datasets.ContainsKey("流量扬程曲线"))
                {
                    pump.Datasets.Add("流量扬程曲线", new Dataset(pump.ID + "_Head", pump, MapViewEnum.token_DataType.Pump_Head));
                }

                if (pump.Datasets["流量扬程曲线"].Data.Count <= 0)
                {
                    pump.Datasets["流量扬程曲线"].Data.Add(new PointF((float)pump.额定流量, (float)pump.额定扬程));
                }

                Dataset head = pump.Datasets["流量扬程曲线"];
                if (dict_dataset.TryGetValue(head.Name, out var same) && same != head)
                    head.Name = pump.ID + "_Head";
                dict_dataset[head.Name] = head;
                pump.HeadCurve = head.Name;
            });
            // Rebuilt from every node and link after all conversions, so it includes the S__ and
            // E__ junctions. Repeated IDs collapse into one entry.
            Hash_ID = new HashSet<string>();
            Nodes.ForEach(o =>
            {
                Hash_ID.Add(o.ID);
            });
            Links.ForEach(o =>
            {
                Hash_ID.Add(o.ID);
            });

        }


        /// <summary>
        /// 分类冲洗文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool loadInpFile_old(string filePath)
        {
            #region 文件存在性检查

            // Older positional format: each field is read by its position, and only Tank is built
            // through a constructor. Unlike BuildFromInp, it does not read CURVES or STATUS, does
            // not convert valve or pump nodes and does not fill Hash_ID.
            if (filePath == null) return false;
            if (!File.Exists(filePath)) return false;

            #endregion

            #region 初始化

            List<Coor> ListCoordinates = new List<Coor>();
            //初始化读取输入文件
            using StreamReader readInput = new StreamReader(filePath);
            //提高网络拓扑速度
            Nodes = new NodeViewModelList();
            Links = new LinkViewModelList();
            #endregion

            #region 开始读取
            string strLine;
            string groupName = "";
            while ((strLine = readInput.ReadLine()) != null)
            {
                if (strLine.Trim().StartsWith("["))
                {
                    groupName = strLine.TrimStart('[').TrimEnd(']');
                    continue;
                }
                else
                {
                    var nLine = strLine.Trim('\t').Trim(' ');
                    if (nLine.Length < 1 || nLine[0] == ';')
                        continue;

                    // Empty tab-separated fields become "_", so the split below keeps every
                    // position. Example: "J1\t10\t\tP1" turns into fields J1, 10, _, P1.
                    strLine = strLine.Replace("\t\t", "\t_\t").Replace("\t \t", "\t_\t");
                    // Tabs, spaces and ";" all separate fields, so a trailing ";" comment becomes
                    // extra fields.
                    var parts = new Parts(strLine.Split(new char[] { '\t', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries));

                    //设置父属性
                    switch (groupName)
                    {
                        case MapViewEnum.Group.JUNCTIONS:
                            //是否为水表
                            NodeViewModel node = null;
                            // Field 4 chooses the node type and field 5 holds the level.
                            if (parts[4] == "Meter")
                            {
                                node = new MeterViewModel();
                                meters.Add(node as MeterViewModel);
                            }
                            else if (parts[4] == "Nozzle")
                            {
                                node = new NozzleViewModel();
                            }
                            else
                            {
                                node = new JunctionViewModel();
                            }
                            node.ID = parts[0];
                            // Fields that do not parse keep the object's default value instead of
                            // failing.
                            if (float.TryParse(parts[1], out float z))
                                node.Elev = z;
                            if (float.TryParse(parts[2], out float demand))
                                node.Demand = demand;
                            node.PatternID = parts[3];
                            if (int.TryParse(parts[5], out int v))
                            {
                                node.Level = v;
                            }
                            Nodes.Add(node);

                            break;

                        case MapViewEnum.Group.RESERVOIRS:
                            var rese = new ReservoirViewModel();
                            rese.ID = parts[0];
                            if (float.TryParse(parts[1], out float head))
                                rese.Head = head;
                            // The pattern is read only when a third field exists; otherwise it is
                            // an empty string.
                            rese.PatternID = parts.Length > 2 ? parts[2] : "";
                            if (int.TryParse(parts[3], out int lev))
                            {
                                rese.Level = lev;
                            }
                            Nodes.Add(rese);

                            break;

                        case MapViewEnum.Group.TANKS:
                            // The tank takes its first nine fields as raw text through the
                            // constructor, and its level comes from field 9.
                            var tank = new TankViewModel(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5], parts[6], parts[7], parts[8]);
                            if (int.TryParse(parts[9], out int lever))
                            {
                                tank.Level = lever;
                            }
                            Nodes.Add(tank);

                            break;

                        case MapViewEnum.Group.PIPES:
                            var pipe = new PipeViewModel();
                            pipe.ID = parts[0];
                            pipe.Node1 = parts[1];
                            pipe.Node2 = parts[2];
                            if (float.TryParse(parts[3], out float length))
                                pipe.Length = length;
                            if (float.TryParse(parts[4], out float diameter))
                                pipe.Diameter = diameter;
                            if (float.TryParse(parts[5], out float roughness))
                                pipe.Roughness = roughness;
                            if (float.TryParse(parts[6], out float minorloss))
                                pipe.MinorLoss = minorloss;
                            // A pipe line with no status field gets 无 instead of OPEN.
                            pipe.Status = parts.Length > 7 ? StringToStatus(parts[7]) : StatusType.无;

                            if (int.TryParse(parts[8], out int level))
                            {
                                pipe.Level = level;

                            }
                            Links.Add(pipe);

                            break;

                        case MapViewEnum.Group.VALVES:
                            var valve = new ValveViewModel();
                            valve.ID = parts[0];
                            valve.Node1 = parts[1];
                            valve.Node2 = parts[2];
                            if (float.TryParse(parts[3], out float diameter2))
                                valve.Diameter = diameter2;
                            valve.Type = parts[4];
                            valve.Setting = parts[5];
                            if (float.TryParse(parts[6], out float minorloss2))
                                valve.MinorLoss = minorloss2;
                            if (int.TryParse(parts[7], out int level2))
                            {
                                valve.Level = level2;
                            }
                            Links.Add(valve);
                            break;
                        case MapViewEnum.Group.REPEATERS:
                            var repeater = new RepeaterViewModel();
                            // This format keeps repeaters in their own REPEATERS section, with the
                            // template ID at field 3 and the level at field 10.
                            repeater.ID = parts[0];
                            repeater.Node1 = parts[1];
                            repeater.Node2 = parts[2];
                            repeater.TemplateID = parts[3];
                            if (int.TryParse(parts[4], out int RepeatTimes))
                            {
                                repeater.RepeatTimes = RepeatTimes;
                            }

                            if (Enum.TryParse(parts[5], out RepeaterViewModel.RepeatStatus status))
                            {
                                repeater.Status = status;
                            }
                            repeater.NetworkPreName = parts[6];

                            if (int.TryParse(parts[7], out int NetworkPreStartNum))
                            {
                                repeater.NetworkPreStartNum = NetworkPreStartNum;
                            }

                            if (bool.TryParse(parts[8], out bool NetworkIsAscNum))
                            {
                                repeater.NetworkIsAscNum = NetworkIsAscNum;
                            }

                            repeater.NetworkShowName = parts[9];

                            if (int.TryParse(parts[10], out int level3))
                            {
                                repeater.Level = level3;
                            }

                            Links.Add(repeater);
                            break;

                        case MapViewEnum.Group.COORDINATES:
                            string ID = parts[0];
                            if (!float.TryParse(parts[1], out float x))
                                break;
                            if (!float.TryParse(parts[2], out float y))
                                break;
                            ListCoordinates.Add(new Coor(ID, new PointF(x, y)));
                            break;

                        default:
                            break;
                    }

                }
            }
            // Text reading is complete. Links still hold only Node1 and Node2 text until the
            // merges below join them to nodes.
            readInput.Close();


            #endregion

            #region 保存坐标到节点
            // 保存坐标到节点
            int index0 = 0, index1 = 0;
            //***注意使用下面的方法前必须先排序***
            Nodes.Sort((a, b) => string.Compare(a.ID, b.ID));
            // Same sorted coordinate merge as BuildFromInp: every node needs a coordinate,
            // otherwise an exception is thrown.
            ListCoordinates.Sort((a, b) => string.Compare(a.ID, b.ID));
            // 两个列表都至少有一个元素
            index0 = 0; index1 = 0;
            while (index0 < Nodes.Count)
            {
                var v_in = Nodes[index0];
                var v_out = ListCoordinates[index1];
                while (v_in.ID != v_out.ID && index1 < ListCoordinates.Count)
                {
                    index1++;
                    if (index1 < ListCoordinates.Count)
                        v_out = ListCoordinates[index1];
                }
                if (index1 == ListCoordinates.Count)
                {
                    throw new Exception("未找到Node[" + v_in.ID + "]的坐标");
                }
                v_in.X = v_out.Position.X;
                v_in.Y = v_out.Position.Y;
                index0++;
            }
            #endregion

            #region 保存管线的起始节点和中止节点
            // 保存管线的起始节点和中止节点
            // 查找 Node1 连接的节点
            Links.Sort((a, b) => string.Compare(a.Node1, b.Node1));
            //***注意使用下面的方法前必须先排序***
            index0 = 0; index1 = 0;
            // 先按 Link 的 Node1 属性对链接进行排序，然后查找对应的节点
            for (index1 = 0; index1 < Links.Count; index1++)
            {
                // Same merge as BuildRelation, but an unknown start or end node ID throws instead
                // of hiding the link. Node link lists are not cleared first.
                var link = Links[index1];
                var node = Nodes[index0];
                while (node.ID != link.Node1 && index0 < Nodes.Count)
                {
                    index0++;
                    if (index0 < Nodes.Count)
                        node = Nodes[index0];
                }
                if (index0 == Nodes.Count)
                {
                    throw new Exception("未找到Link[" + link.ID + "]的起始节点[" + link.Node1 + "]");
                }
                link.StartNode = node;
                if (node.MaxDiameter < link.Diameter)
                    node.MaxDiameter = link.Diameter;
                // 一个节点链接多个管段
                node.Links.Add(link);
            }
            Links.Sort((a, b) => string.Compare(a.Node2, b.Node2));
            //***注意使用下面的方法前必须先排序***
            index0 = 0;
            index1 = 0;
            // 先按 Link 的 Node2 属性对链接进行排序，然后查找对应的节点
            for (index1 = 0; index1 < Links.Count; index1++)
            {
                var link = Links[index1];
                var node = Nodes[index0];
                while (node.ID != link.Node2 && index0 < Nodes.Count)
                {
                    index0++;
                    if (index0 < Nodes.Count)
                        node = Nodes[index0];
                }
                if (index0 == Nodes.Count)
                {
                    throw new Exception("未找到Link[" + link.ID + "]的终止节点[" + link.Node2 + "]");
                }
                link.EndNode = node;
                if (node.MaxDiameter < link.Diameter)
                    node.MaxDiameter = link.Diameter;
                // 一个节点链接多个管段
                node.Links.Add(link);
            }
            #endregion

            return true;
        }

        /// <summary>
        /// 处理完管线流态调试后清除其中的变量
        /// </summary>
        public void ClearMinorLoss()
        {
            // Sets every link's minor loss coefficient to zero.
            Links.ForEach(l =>
            {
                l.MinorLoss = 0;
            });
        }
        /// <summary>
        /// https://www.free-pdh.com/how-to-calculate-minor-loss/#the-complete-equation-to-calculate-the-minor-pressure-lossThis article will explain how to calculate minor pressure loss with a complete step-by-step equation.
        /// </summary>
        public void CalcLinkMinorLoss()
        {
            // Rebuilds every minor loss coefficient from the flow directions of the last
            // calculation. All coefficients are zeroed first, so the sums below start clean.
            Links.ForEach(l =>
            {
                l.MinorLoss = 0;
            });
            Nodes.ForEach(n =>
            {
                // A link's flow is taken as entering the node when it starts there with negative
                // flow, or ends there with positive flow. Links with zero flow count neither way.
                var inLinks = n.ViewLinks.FindAll(l => l.StartNode == n ? l.EN_FLOW < 0 : l.EN_FLOW > 0);
                var outLinks = n.ViewLinks.FindAll(l => l.StartNode == n ? l.EN_FLOW > 0 : l.EN_FLOW < 0);
                // One link in and one out: the bend and diameter change loss is added to the
                // outgoing link.
                if (inLinks.Count == 1 && outLinks.Count == 1)
                {
                    var link_down = inLinks[0];
                    var link_up = outLinks[0];
                    var angle = GetAngle(link_down, link_up);
                    float minorloss = 0;
                    minorloss += GetMinorLossByAngle(angle);
                    minorloss += GetChangeDiameterMinorLoss(link_down, link_up);
                    link_up.MinorLoss += minorloss;
                }
                // Several links merging into one: each incoming link carries its own loss against
                // the single outgoing link.
                if (outLinks.Count == 1 && inLinks.Count > 1)
                {
                    var link_up = outLinks[0];
                    foreach (var link_down in inLinks)
                    {
                        var angle = GetAngle(link_down, link_up);
                        float minorloss = 0;
                        minorloss += GetMinorLossByAngle(angle);
                        minorloss += GetChangeDiameterMinorLoss(link_down, link_up);
                        link_down.MinorLoss += minorloss;
                    }
                }
                // One link splitting into several: each outgoing link carries the loss against the
                // single incoming link.
                if (outLinks.Count > 1 && inLinks.Count == 1)
                {
                    var link_down = inLinks[0];
                    foreach (var link_up in outLinks)
                    {
                        var angle = GetAngle(link_down, link_up);
                        float minorloss = 0;
                        minorloss += GetMinorLossByAngle(angle);
                        minorloss += GetChangeDiameterMinorLoss(link_down, link_up);
                        link_up.MinorLoss += minorloss;
                    }
                }
                // Many to many: each outgoing link gets the sum over all incoming links, divided
                // by the number of outgoing links. Example: 3 in and 2 out give each outgoing link
                // the sum of three terms halved.
                if (outLinks.Count > 1 && inLinks.Count > 1)
                {
                    var count = outLinks.Count;
                    foreach (var link_up in outLinks)
                    {
                        foreach (var link_down in inLinks)
                        {
                            var angle = GetAngle(link_down, link_up);
                            float minorloss = 0;
                            minorloss += GetMinorLossByAngle(angle);
                            minorloss += GetChangeDiameterMinorLoss(link_down, link_up);
                            link_up.MinorLoss += minorloss / count;
                        }
                    }
                }
            });
        }

        private static float GetChangeDiameterMinorLoss(LinkViewModel link_down, LinkViewModel link_up)
        {
            // D1 is the incoming link's diameter and D2 the outgoing one's. Equal diameters give
            // 0.
            var D1 = link_down.Diameter;
            var D2 = link_up.Diameter;
            float minorloss = 0;
            if (D1 >= D2)
            {
                // Flow into a smaller or equal pipe uses (1 - D2/D1)²; example: 200 to 100 gives
                // 0.25. Flow into a larger pipe uses 0.5·(1 - D1/D2); example: 100 to 200 gives
                // 0.25.
                minorloss = (float)Math.Pow(1 - D2 / D1, 2);
            }
            else
            {
                minorloss = 0.5f * (float)(1 - D1 / D2);
            }

            return minorloss;
        }
        private static double GetAngle(LinkViewModel link_down, LinkViewModel link_up)
        {
            // Directions are taken from each link's drawn start to end in X, Y and elevation, not
            // from the flow direction.
            var v1 = new Vector3D(link_down.EndNode.X - link_down.StartNode.X, link_down.EndNode.Y - link_down.StartNode.Y, link_down.EndNode.Elev - link_down.StartNode.Elev);
            var v2 = new Vector3D(link_up.EndNode.X - link_up.StartNode.X, link_up.EndNode.Y - link_up.StartNode.Y, link_up.EndNode.Elev - link_up.StartNode.Elev);
            // A link of zero length has no direction, so it is treated as straight and adds no
            // bend loss.
            if (v1.Length == 0 || v2.Length == 0)
                return 0;
            var angle = Vector3D.CalculateAngle(v1, v2);
            return angle;
        }
        private static float GetMinorLossByAngle(double angle)
        {
            // K = 0.946·sin²(θ/2) + 2.05·sin⁴(θ/2), with θ passed to Math.Sin as radians. Example:
            // θ = 0 gives 0, θ = π/2 gives 0.473 + 0.5125 = 0.9855, θ = π gives 2.996.
            return (float)(0.946 * Math.Pow(Math.Sin(Math.Abs(angle) / 2), 2) + 2.05 * Math.Pow(Math.Sin(Math.Abs(angle) / 2), 4));
        }


        /// <summary>
        /// 更新 inp文档
        /// </summary>
        /// <param name="filePath">目标文件</param>
        /// <param name="sourcePath">模板文件</param>
        public void BuildToInp(string filePath, string userCoorString = null, string sourcePath = null, bool isReplace = false)
        {
            // The text layout comes from a template. When isReplace is false it is the export
            // template under the current directory, and a missing template returns silently.
            // Otherwise the file at sourcePath is used, which defaults to the target file itself.
            if (sourcePath == null)
                sourcePath = filePath;

            #region 读取文件头模板
            string tempString = "";
            if (!isReplace)
            {
                // Only this template path makes the method exit without writing; a missing
                // sourcePath with isReplace set throws from File.ReadAllText.
                var path = Path.Combine(Directory.GetCurrentDirectory(), "template\\inp\\导出模板.inp");
                if (!File.Exists(path))
                {
                    return;
                }
                tempString = File.ReadAllText(path);
            }
            else
            {
                tempString = File.ReadAllText(sourcePath);
            }


            // 定义一个替换字典
            var replacements = new Dictionary<string, string>
            {
                { "{junctions}", "{0}" },
                { "{reservoirs}", "{1}" },
                { "{tanks}", "{2}" },
                { "{pipes}", "{3}" },
                { "{valves}", "{4}" },
                { "{pumps}", "{5}" },
                { "{coor}", "{6}" },
                { "{curve}", "{7}" }
            };
            // Named placeholders in the template become numbered tokens. The sections themselves
            // are then replaced whole by the regex step below.
            replacements.ToList().ForEach(m =>
            {
                tempString = tempString.Replace(m.Key, m.Value);
            });


            #endregion

            #region Junction

            var junctionStringBuilder = new StringBuilder();
            junctionStringBuilder.AppendLine(";ID              	Elev        	Demand      	Pattern         Type");
            // Hidden nodes are skipped. Only junction, meter and nozzle nodes are written here,
            // each followed by its level, type word and tags, and meters and nozzles also by their
            // extra field.
            Nodes.ForEach(o =>
            {
                if (!o.Visible)
                    return;

                if (o is JunctionViewModel j)
                {
                    junctionStringBuilder.AppendLine(j.ToString() + $"{j.Level}\tJunction\t{j.Tags}");
                }
                else if (o is MeterViewModel j1)
                {
                    junctionStringBuilder.AppendLine(j1.ToString() + $"{j1.Level}\tMeter\t{j1.Tags}\t{j1.DlTemplateID}");
                }
                else if (o is NozzleViewModel j2)
                {
                    junctionStringBuilder.AppendLine(j2.ToString() + $"{j2.Level}\tNozzle\t{j2.Tags}\t{j2.FlowCoefficient}");
                }
            });
            string junctions = junctionStringBuilder.ToString();
            #endregion

            #region Reservoir

            string reservoirs;
            var ReservoirStringBuilder = new StringBuilder();
            ReservoirStringBuilder.AppendLine(";ID              \tHead        	Pattern ");
            this.reservoirs.ForEach(o =>
            {
                if (!o.Visible)
                    return;

                // Each reservoir line is followed by level, elevation and tags.
                ReservoirStringBuilder.AppendLine(o.ToString() + $"{o.Level}\t{o.Elev}\t{o.Tags}");
            });
            reservoirs = ReservoirStringBuilder.ToString();
            #endregion

            #region Tanks

            string tanks;
            var tankStringBuilder = new StringBuilder();
            tankStringBuilder.AppendLine(";ID              	Elevation   	InitLevel   	MinLevel    	MaxLevel    	Diameter    	MinVol      	VolCurve        	Overflow");
            this.tanks.ForEach(o =>
            {
                if (!o.Visible)
                    return;

                tankStringBuilder.AppendLine(o.ToString() + $"{o.Level}\tTank\t{o.Tags}");
            });
            tanks = tankStringBuilder.ToString();
            #endregion

            #region Pipes

            string pipes;
            var pipeStringBuilder = new StringBuilder();
            pipeStringBuilder.AppendLine(";ID              	Node1           	Node2           	Length      	Diameter    	Roughness   	MinorLoss   	Status");
            // Pipes get the Pipe marker and tags; repeaters are written only through their own
            // ToString. Hidden links are left out.
            Links.ForEach(o =>
            {
                if (!o.Visible)
                    return;

                if (o is PipeViewModel r)
                {
                    pipeStringBuilder.AppendLine(r.ToString() + $"{r.Level}\tPipe\t{r.Tags}");

                }
                else if (o is RepeaterViewModel r2)
                {
                    pipeStringBuilder.AppendLine(r2.ToString());
                }
            });
            pipes = pipeStringBuilder.ToString();
            #endregion

            #region Valve

            string valves;
            var valveStringBuilder = new StringBuilder();
            valveStringBuilder.AppendLine(";ID              	Node1           	Node2           	Diameter    	Type	Setting     	MinorLoss  ");
            this.valves.ForEach(o =>
            {
                if (!o.Visible)
                    return;

                valveStringBuilder.AppendLine(o.ToString() + $"{o.Level}\tValve\t{o.Tags}");
            });
            valves = valveStringBuilder.ToString();
            #endregion

            #region Pumps

            string pumps;
            var pumpStringBuilder = new StringBuilder();
            pumpStringBuilder.AppendLine(";ID              	Node1           	Node2           	Diameter    	Type	Setting     	MinorLoss  ");
            this.pumps.ForEach(o =>
            {
                if (!o.Visible)
                    return;

                pumpStringBuilder.AppendLine(o.ToString() + $"{o.Level}\tPump\t{o.Tags}");
            });
            pumps = pumpStringBuilder.ToString();
            #endregion

            #region Curves
            var curveStringBuilder = new StringBuilder();
            // The GPVDefault points are always written as fixed text; every other curve in
            // dict_dataset follows under the PUMP heading.
            curveStringBuilder.AppendLine(";ID              	X-Value     	Y-Value\r\n" +
";HEADLOSS:\r\n" +
" GPVDefault      	0           	0\r\n" +
" GPVDefault      	100         	0           ");
            if (dict_dataset != null)
                curveStringBuilder.AppendLine(";PUMP: ");
            foreach (var item in dict_dataset.Where(d => d.Key != "GPVDefault"))
            {
                curveStringBuilder.AppendLine(item.Value.ToString());
            }
            string curves = curveStringBuilder.ToString();
            #endregion

            #region Coordinates

            string coordinates;
            var coorStringBuilder = new StringBuilder();
            // A supplied coordinate text replaces the generated one completely. Generated
            // coordinates include hidden nodes too.
            if (userCoorString == null)
            {
                coorStringBuilder.AppendLine(";Node            	X-Coord           	Y-Coord");
                Nodes.ForEach(o =>
                {
                    coorStringBuilder.AppendLine(o.ToCoorString());
                });
                coordinates = coorStringBuilder.ToString();
            }
            else
            {
                coordinates = userCoorString;
            }

            #endregion

            #region Emitters

            string emitters;
            var emitterStringBuilder = new StringBuilder();
            emitterStringBuilder.AppendLine(";Junction        	Coefficient");
            // Emitter and status text is built for every node and link, visible or not.
            Nodes.ForEach(o =>
            {
                emitterStringBuilder.Append(o.ToEmitterString());
            });
            emitters = emitterStringBuilder.ToString();
            #endregion

            #region Status

            string status;
            var statusStringBuilder = new StringBuilder();
            statusStringBuilder.AppendLine(";ID              	Status/Setting" + "\r\n");
            // Each link adds only what its ToStatusString returns.
            Links.ForEach(o =>
            {
                statusStringBuilder.Append(o.ToStatusString());
            });
            status = statusStringBuilder.ToString();
            #endregion

            // 替换各个部分
            string newTextContent = tempString;
            // Each call replaces one bracketed section. A section missing from the template stays
            // missing, since Regex.Replace leaves text without a match unchanged.
            newTextContent = replaceContent(newTextContent, Group.JUNCTIONS, junctions);
            newTextContent = replaceContent(newTextContent, Group.RESERVOIRS, reservoirs);
            newTextContent = replaceContent(newTextContent, Group.TANKS, tanks);
            newTextContent = replaceContent(newTextContent, Group.PIPES, pipes);
            newTextContent = replaceContent(newTextContent, Group.VALVES, valves);
            newTextContent = replaceContent(newTextContent, Group.PUMPS, pumps);
            newTextContent = replaceContent(newTextContent, Group.CURVES, curves);
            newTextContent = replaceContent(newTextContent, Group.COORDINATES, coordinates);
            newTextContent = replaceContent(newTextContent, Group.EMITTERS, emitters);
            newTextContent = replaceContent(newTextContent, Group.STATUS, status);

            //// 将修改后的内容写回到 INP 文件

            if (true)
            {
                // Before writing, the current target is copied into a bk folder beside it, named
                // with the file name, a yyyyMMddHHmmss timestamp and the extension. Errors while
                // copying are not caught.
                string bkPath = Path.Combine(Path.GetDirectoryName(filePath), "bk");
                if (!Directory.Exists(bkPath))
                    Directory.CreateDirectory(bkPath);
                string newFileName = $"{Path.GetFileNameWithoutExtension(filePath)}_{DateTime.Now:yyyyMMddHHmmss}{Path.GetExtension(filePath)}";
                var savePath = Path.Combine(bkPath, newFileName);
                FileCopy.Copy(filePath, savePath, true);
            }
            try
            {
                // The read-only flag is cleared before writing. Write errors are shown in a
                // message box and not passed to the caller.
                Global.ClearFileReadOnly(filePath);
                File.WriteAllText(filePath, newTextContent);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private string replaceContent(string text, string content, string replaceString)
        {
            // Thin wrapper that forwards to ReplaceCoordinatesSection for every section name.
            return ReplaceCoordinatesSection(text, content, replaceString);
        }

        /// <summary>
        /// The pattern matches lazily from "[content]" up to the next "[" or the end of the text.
        /// The match is replaced by the header, the new body and, unless the match ran to the end of
        /// the text, "[", so the next section's bracket is restored. The Singleline option lets "."
        /// match across lines.
        /// </summary>
        public static string ReplaceCoordinatesSection(string text, string content, string str)
        {
            // 构建正则表达式
            string regexPattern = $@"(\[{content}\]).*?(\[|$)";

            // 使用正则表达式进行替换
            string replacedText = Regex.Replace(text, regexPattern, match =>
            {
                // 检查第二组是否为空或仅包含空格
                if (string.IsNullOrEmpty(match.Groups[2].Value.Trim()))
                {
                    // 保留区块头
                    return $"{match.Groups[1].Value}\n{str}\n";
                }
                else
                {
                    // Example: "[PIPES]\nold\n[VALVES]…" becomes "[PIPES]\nnew\n[VALVES]…". Since
                    // the match stops at the first "[", a "[" inside the old body ends the match
                    // early, and the rest of that body stays in place.
                    return $"{match.Groups[1].Value}\n{str}\n[";
                }
            }, RegexOptions.Singleline);

            // Every occurrence of the header is replaced. The section name goes into the pattern
            // without escaping, so it is read as regex text.
            return replacedText;
        }
        #endregion
    }
}
