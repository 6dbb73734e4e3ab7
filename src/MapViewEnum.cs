/*
 * Groups the map view's enums and constant tables: object kinds, template kinds, mouse editing
 * modes, factory kinds, INP section names and curve fitting degrees.
 */
namespace Hydro.MapView
{
    public class MapViewEnum
    {
        /// <summary>
        /// Members number from zero in declaration order, so inserting one shifts the value of
        /// every later member.
        /// </summary>
        public enum MapObjectType
        {
            /// <summary>
            /// 全部 and 水泵点 have no entry in Default.PreName.
            /// </summary>
            全部,
            节点,
            水库,
            水池,
            水表,
            喷头,
            管线,
            阀门,
            重复器,
            水泵,
            阀门点,
            水泵点
        }
        public enum TemplateType// 模板类型
        {
            全部,
            小区模板,
            单元模板,
            单元分区模板,
            楼层模板,
            其他
            
        }
        public enum MouseState
        {
            /// <summary>
            /// As the first member, 无 is the default value of a MouseState field.
            /// </summary>
            无,
            新增节点,
            新建水库,
            新建水池,
            新建水表,
            新增喷头,
            新增管线,
            新增立管,
            新建阀门,
            新建重复器,
            新建水泵,
            设置底图范围
        }
        /// <summary>
        /// 工厂类型
        /// </summary>
        public enum FactoryType
        {
            水厂,
            泵站
        }

        /// <summary>
        /// INP section names.
        /// </summary>
        public static class Group
        {
            public const string JUNCTIONS = "JUNCTIONS";
            public const string RESERVOIRS = "RESERVOIRS";
            public const string TANKS = "TANKS";
            public const string PIPES = "PIPES";
            public const string VALVES = "VALVES";
            public const string PUMPS = "PUMPS";
            public const string CURVES = "CURVES";
            public const string COORDINATES = "COORDINATES";
            public const string STATUS = "STATUS";
            public const string EMITTERS = "EMITTERS";
            public const string REPEATERS = "REPEATERS";
        }

        /// <summary>
        /// Fitting degrees of the curve kinds.
        /// </summary>
        public static class token_DataType
        {
            /// <summary>
            /// Equals the degree Dataset uses when none is given.
            /// </summary>
            public const int Pump_Head = 2;
        }


     
    }
}
