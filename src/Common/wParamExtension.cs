/*
 * Replaces a WdnmoParam's imported variable sets and variables with ones built from
 * water-equivalent settings. Each setting becomes one vSet of its meter IDs and one paired
 * variable. The variable's expression starts with that setting's share of the total demand and
 * then lists the setting's equivalent units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hydro.CommonBase;

namespace Hydro.MapView.Common
{
    public static class wParamExtension
    {
        public static void UpdateWParamByWaterEquivalentSettings(this Hydro.CommonBase.WdnmoParam wdnmoParam, List<WaterEquivalentSettings> settings,double TotalDemand) 
        {
            var setID = 1;
            // If every setting has no meters, this is 0, and the double division below gives NaN.
            int SumCount = settings.Sum(s => s.Meters.Count);
            wdnmoParam.VarSets_Import = new List<vSet>();
            wdnmoParam.Vars_Import = new List<variable>();
            settings.ForEach(s =>
            {
                // The share is proportional to the meter count. With TotalDemand 100 and 3 of 12
                // meters, the share is 25.
                double currentDemand = TotalDemand * s.Meters.Count / SumCount;
                vSet vset = new vSet();
                // Set IDs run 10001, 10002 and so on, and the matching variable IDs run 20001,
                // 20002, so each pair shares the same suffix.
                vset.ID = 10000 + setID;
                vset.Name = $"水表集合{setID}";
                vset.IndicatorType = "节点自由压力";
                vset.ObjectType = "节点";
                vset.defaultExpress = "最小值";
                vset.isNode = true;
                vset.IDs = s.Meters;
                wdnmoParam.VarSets_Import.Add(vset);

                //变量
                variable rangeVar = new variable(1);
                rangeVar.ID = 20000 + setID;
                rangeVar.Name = $"水量分配参数{setID}";
                // The expression starts as "<share>:", for example "25:", and the triples are
                // appended after the colon.
                rangeVar.expressString = $"{currentDemand}:";
                s.waterEquivalents.WaterEquivalentCollection.ForEach(w =>
                {
                    // Each unit's triple is repeated w.Count times. A count of 0 adds nothing.
                    for (int i = 0; i < w.Count; i++)
                    {
                        // A comma is added only when the last character is not the colon, so the
                        // first triple follows the colon directly. For example, "25:" becomes
                        // "25:A,0.1,0.5" and then "25:A,0.1,0.5,A,0.1,0.5".
                        if (rangeVar.expressString[rangeVar.expressString.Length - 1] != ':')
                        {
                            rangeVar.expressString += ",";
                        }
                        rangeVar.expressString += $"{w.ID},{w.MinRatedFlow},{w.RatedFlow}";
                    }
                });
                rangeVar.IndicatorType = "当量分配";
                rangeVar.logicType = "水量分配";
                // Wraps the set name in {| |} to point this variable at the vSet built just above.
                rangeVar.modelObjectID = "{|" + vset.Name + "|}";
                rangeVar.expressType = "基准值(界面)";
                wdnmoParam.Vars_Import.Add(rangeVar);

                // Incremented once per setting, which keeps the set and variable numbering in
                // step.
                ++setID;
            });

        }
    }
}
