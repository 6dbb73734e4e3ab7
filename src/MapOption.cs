/*
 * Map drawing options: width multipliers for links and junctions and switches for valves,
 * junctions, status and flow direction.
 */
using System;

namespace Hydro.MapView
{
    [Serializable]
    public class MapOption
    {
        public float Link_multiply { get; set; } = 0.6667f;
        public float junction_multiply { get; set; } = 1f;
        public bool _ShowValve { get; set; } = true;
        public bool _ShowJunction { get; set; }= true;
        public bool _ShowStatus { get; set; }
        public bool _ShowFlowDirection { get; set; }
    }
}
