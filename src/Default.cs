/*
 * Keeps default view models for each kind of map object and loads or saves them as one JSON
 * document in default.ini under the working directory; PreName holds the prefix used for object
 * names by type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Hydro.HydraulicOptimizer;
using static Hydro.MapView.MapViewEnum;
namespace Hydro.MapView
{
    public class Default
    {
        /// <summary>
        /// The path is fixed when the class is first used, so a later change of working directory
        /// does not move it.
        /// </summary>
        static string _filePath = Path.Combine(Directory.GetCurrentDirectory(), "default.ini");

        /// <summary>
        /// Types absent here, such as 全部 and 水泵点, make GetPreString throw KeyNotFoundException from
        /// the dictionary indexer.
        /// </summary>
        public static Dictionary<MapObjectType, string> PreName = new Dictionary<MapObjectType, string>
            {
                { MapObjectType.节点,"J" },
                { MapObjectType.水库,"R" },
                { MapObjectType.水池,"T" },
                { MapObjectType.水表,"M" },
                { MapObjectType.喷头,"N" },
                { MapObjectType.管线,"P" },
                { MapObjectType.阀门,"V" },
                { MapObjectType.重复器,"Rp"  },
                {MapObjectType.水泵,"Pump" },
                {MapObjectType.阀门点,"Vn"}

            };

        /// <summary>
        /// 节点默认属性
        /// </summary>
        public NodeViewModel junction;
        public ReservoirViewModel reservoir;
        public TankViewModel tank;
        public MeterViewModel meter;
        public NozzleViewModel nozzle;
        public LinkViewModel pipe;
        public ValveViewModel valve;
        public RepeaterViewModel repeater;
        public PumpViewModel pump;


        public static Default GetfaultINI()
        {
            var streamReader = new StreamReader(_filePath);
            string data = streamReader.ReadToEnd();
            streamReader.Close();
            // A missing file throws from the StreamReader constructor; an empty file makes
            // JsonConvert return null.
            return JsonConvert.DeserializeObject<Default>(data);
        }
        public void SaveFile()
        {
            var streamWriter = new StreamWriter(_filePath);
            // The whole object is written over the previous file contents.
            streamWriter.WriteLine(JsonConvert.SerializeObject(this));
            streamWriter.Close();
        }

        public static string GetPreString(IBaseViewModel obj)
        {
            return Default.PreName[obj.Type];
        }
    }
}
