/*
 * Colour modes for map display: none, node pressures/demand, pipe flow/velocity.
 */
namespace Hydro.MapView
{
    public enum ColourType
    {
        无=0,
        节点自由压力=1,
        节点绝对压力=2,
        节点需水量=3,
        管线流量=4,
        管线流速=5,
    }
}
