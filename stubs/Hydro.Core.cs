// Stand-in for Hydro.Core, the maker's network and calculation-model library, which cannot be
// had here. It holds only the members that Hydro.MapView calls: the network, node and link
// models with their calculation results, and the status and pump-kind enums.
using System;
using System.Collections.Generic;
using Hydro.Core.Model;
using Hydro.Core.ObjectEnum;
using Newtonsoft.Json;

namespace Hydro.Core
{
    [Serializable]
    public class NetWork
    {
        public List<NodeCalcModel> Nodes { get; set; } = new List<NodeCalcModel>();
        public List<LinkCalcModel> Links { get; set; } = new List<LinkCalcModel>();
    }
}

namespace Hydro.Core.ObjectEnum
{
    public enum StatusType
    {
        无,
        开启,
        关闭,
        Active,
        Closed = 关闭
    }

    public enum PumpType
    {
        工频泵,
        变频泵
    }
}

namespace Hydro.Core.Model
{
    [Serializable]
    public class BaseModel
    {
    }

    [Serializable]
    public class NodeCalcModel : BaseModel
    {
        private List<LinkCalcModel> _links = new List<LinkCalcModel>();

        public string ID { get; set; }
        public string Name { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Elev { get; set; }
        public bool Selected { get; set; }
        public bool Hovered { get; set; }
        public StatusType Status { get; set; }

        /// <summary>
        /// The links that touch this node; never null.
        /// </summary>
        [JsonIgnore]
        public List<LinkCalcModel> Links
        {
            get { return _links ?? (_links = new List<LinkCalcModel>()); }
            set { _links = value; }
        }

        public float EN_PRESSURE { get; set; }
        public float EN_HEAD { get; set; }
        public float EN_DEMAND { get; set; }

        /// <summary>
        /// The node's [COORDINATES] row.
        /// </summary>
        public string ToCoorString()
        {
            return $"{ID}\t{X}\t{Y}";
        }
    }

    [Serializable]
    public class LinkCalcModel : BaseModel
    {
        private string _node1;
        private string _node2;

        public string ID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The start node's ID: that of StartNode once one is set, so renamed nodes carry their
        /// links' names with them.
        /// </summary>
        public string Node1
        {
            get { return StartNode != null ? StartNode.ID : _node1; }
            set { _node1 = value; }
        }

        public string Node2
        {
            get { return EndNode != null ? EndNode.ID : _node2; }
            set { _node2 = value; }
        }

        [JsonIgnore]
        public NodeCalcModel StartNode { get; set; }
        [JsonIgnore]
        public NodeCalcModel EndNode { get; set; }

        public bool Selected { get; set; }
        public bool Hovered { get; set; }
        public StatusType Status { get; set; }
        public float Diameter { get; set; }
        public float Length { get; set; }
        public float Roughness { get; set; }
        public virtual float MinorLoss { get; set; }

        public float EN_FLOW { get; set; }
        public float EN_VELOCITY { get; set; }
        public float EN_HEADLOSS { get; set; }
        public float EN_HEADLOSS_MINOR { get; set; }
        public float EN_HEADLOSS_LINE { get; set; }

        /// <summary>
        /// The link's [STATUS] row with its line end, or "" when the link has no status.
        /// </summary>
        public string ToStatusString()
        {
            switch (Status)
            {
                case StatusType.开启:
                    return $"{ID}\tOPEN\r\n";
                case StatusType.关闭:
                    return $"{ID}\tCLOSED\r\n";
                case StatusType.Active:
                    return $"{ID}\tACTIVE\r\n";
                default:
                    return "";
            }
        }
    }
}
