/*
 * Builds networks from INP text or through the editing API, runs the hydraulic solver with Calc,
 * and checks heads, flows and losses against values worked by hand. It also covers the sharing of
 * a total demand over meter sets and the runs driven by the optimiser. Each test writes its INP to
 * a file first, because Calc, WaterDistribution and the optimiser all take a path. Networks built
 * in code are written out through BuildToInp before they are solved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Hydro.CommonBase;
using Hydro.HydraulicOptimizer;
using Hydro.MapView;
using Hydro.MapView.Common;
using Xunit;

public class CalcTests
{
    /// <summary>
    /// One reservoir at head 50 feeds junction J (elevation 0, demand 20) through a pipe of length
    /// 1000, diameter 100 and coefficient 100, so every result can be worked out by hand.
    /// </summary>
    const string SinglePipe = "[JUNCTIONS]\nJ\t0\t20\n[RESERVOIRS]\nR\t50\n[PIPES]\nP\tR\tJ\t1000\t100\t100\t0\n[COORDINATES]\nJ\t1\t0\nR\t0\t0\n";

    [Fact]
    public void Calc_SinglePipe_GivesHazenWilliamsResults()
    {
        var path = TestFiles.Write("single.inp", SinglePipe);
        var net = new MapViewNetWork();
        net.BuildFromInp(path);

        net.Calc(path);

        // The whole demand of 20 flows through P, and Hazen-Williams gives a loss of about 10.4,
        // so J's pressure is 50 − 10.4 = 39.6. The velocity of 0.71 matches 20 m³/h through a 100
        // mm bore: 0.00556 m³/s over an area of 0.00785 m².
        Assert.Equal(39.6, net.GetNode("J")[0].EN_PRESSURE, 1);
        Assert.Equal(50, net.GetNode("R")[0].EN_HEAD, 3);
        var pipe = net.Links["P"];
        Assert.Equal(20, pipe.EN_FLOW, 3);
        Assert.Equal(0.71, pipe.EN_VELOCITY, 2);
        Assert.Equal(10.4, pipe.EN_HEADLOSS, 1);
    }

    [Fact]
    public void Calc_LoopWithPumpValveEmitterAndClosedPipe_ConservesFlow()
    {
        var net = new MapViewNetWork();
        // The network is read from the data file and written out again, so Calc solves the file as
        // BuildToInp writes it.
        net.BuildFromInp(TestFiles.Data("loop.inp"));
        var path = Path.Combine(TestFiles.NewFolder(), "loop.inp");
        net.BuildToInp(path);

        net.Calc(path);

        // Reservoirs and tanks are skipped because they supply the flow. At every other node, the
        // flow in over links that end there minus the flow out over links that start there must
        // equal the node's demand.
        foreach (var node in net.Nodes.ViewNodes.Where(n => n.isNode() && !(n is ReservoirViewModel) && !(n is TankViewModel)))
        {
            double inflow = net.Links.ViewLinks.Where(l => l.EndNode == node).Sum(l => l.EN_FLOW)
                - net.Links.ViewLinks.Where(l => l.StartNode == node).Sum(l => l.EN_FLOW);
            Assert.Equal(node.EN_DEMAND, inflow, 2);
        }
        // P6, the closed pipe, must carry neither flow nor line loss, and no link other than the
        // pump may show a negative line loss.
        Assert.Equal(0, net.Links["P6"].EN_FLOW);
        Assert.Equal(0, net.Links["P6"].EN_HEADLOSS_LINE);
        Assert.All(net.Links.ViewLinks.Where(l => !(l is PumpViewModel)), l => Assert.True(l.EN_HEADLOSS_LINE >= 0, l.ID));
        Assert.Equal(5, net.Links["V1"].EN_FLOW, 3);
        // V1's loss is asserted as 0.05 times its flow of 5.
        Assert.Equal(0.05 * 5, net.Links["V1"].EN_HEADLOSS, 3);
        var nozzle = net.GetNode("N1")[0];
        // The emitter N1's demand must follow the square root of its own pressure, with the
        // coefficient written out in full.
        Assert.Equal(10 * Math.Sqrt(0.09806613580198487) / 1000 * 60 * Math.Sqrt(nozzle.EN_PRESSURE), nozzle.EN_DEMAND, 3);
        var pump = net.pumps.Single();
        // The pump curve 60 − 0.002q² is scaled by 0.9, as in the affinity laws: the flow is
        // divided by 0.9 before the curve is read, and the head is multiplied by 0.81 = 0.9².
        double q = pump.EN_FLOW / 0.9;
        Assert.Equal(0.81 * (60 - 0.002 * q * q), pump.EN_HEADLOSS, 2);
        var p3 = net.Links["P3"];
        // P3's minor loss is K·v²/2g with K = 1 and g = 9.8, compared after rounding to four
        // places.
        Assert.Equal(Math.Round(1 * Math.Pow(p3.EN_VELOCITY, 2) / 2 / 9.8, 4), p3.EN_HEADLOSS_MINOR, 4);
    }

    [Fact]
    public void Calc_PumpAddedThroughTheApi_RunsOnItsRatedPoint()
    {
        var net = new MapViewNetWork();
        var r = net.AddReservoir(new PointF(0, 0));
        r.Head = 10;
        var j0 = net.AddJunction(new PointF(10, 0));
        var j1 = net.AddJunction(new PointF(20, 0));
        j1.Demand = 30;
        // The rated flow of 30 matches J1's demand of 30 exactly, so the pump must run at its
        // rated point. That means a flow of 30 and a rise of 20 above the reservoir's head of 10,
        // which leaves J0 at 10 + 20 = 30.
        var pump = net.AddPump(r, j0);
        (pump.额定流量, pump.额定扬程) = (30, 20);
        var pipe = net.AddPipe(j0, j1);
        (pipe.Length, pipe.Diameter, pipe.Roughness) = (100, 100, 110);
        // An empty report means the network passed every check.
        Assert.Equal("", net.CheckValidate());
        var path = Path.Combine(TestFiles.NewFolder(), "pump.inp");
        net.BuildToInp(path);

        net.Calc(path);

        Assert.Equal(30, pump.EN_FLOW, 3);
        Assert.Equal(30, j0.EN_PRESSURE, 3);
    }

    [Fact]
    public void WaterDistribution_SharesTheTotalOverMeterSets_AndCalcByValUsesTheGivenHead()
    {
        // Three meters, M1 to M3, each marked Meter in its comment columns, hang off J1 behind one
        // reservoir at head 50.
        var path = TestFiles.Write("meters.inp", string.Join("\n",
            "[JUNCTIONS]", "J1\t0\t0", "M1\t1\t3\t\t;\t1\tMeter", "M2\t2\t3\t\t;\t1\tMeter", "M3\t0\t3\t\t;\t1\tMeter",
            "[RESERVOIRS]", "R1\t50", "[PIPES]", "P1\tR1\tJ1\t500\t100\t110\t0", "P2\tJ1\tM1\t100\t50\t110\t0",
            "P3\tJ1\tM2\t100\t50\t110\t0", "P4\tJ1\tM3\t100\t50\t110\t0",
            "[COORDINATES]", "J1\t0\t0", "M1\t1\t0", "M2\t2\t0", "M3\t3\t0", "R1\t-1\t0", ""));
        var settings = new List<WaterEquivalentSettings>
        {
            Setting(new[] { "M1", "M2" }),
            Setting(new[] { "M3" })
        };
        var net = new MapViewNetWork();
        net.BuildFromInp(path);

        // The total of 30 is shared over the two meter sets, giving every meter 10. The reservoir
        // then shows a demand of −30, since it supplies the whole draw.
        net.WaterDistribution(path, null, settings, 30, 50);

        Assert.All(net.meters, m => Assert.Equal(10, m.Demand, 3));
        Assert.Equal(-30, net.GetNode("R1")[0].EN_DEMAND, 3);

        var param = new WdnmoParam();
        // The trial values 20 and 10 used below are per set: 20 over M1 and M2 gives 10 each, and
        // 10 goes to M3 alone, the same split as above.
        param.UpdateWParamByWaterEquivalentSettings(settings, 30);
        var wdo = new WDNModelOptimizer(new GeneticParams(0));
        // Init returns null when it succeeds.
        Assert.Null(wdo.Init(null, path, _ => { }, _ => { }, null, param, false, false));
        var result = new Result { arrayTryValue = new[] { 20.0, 10.0 }, ObjFunctionValue = 50 };
        net.CalcByVal(wdo, result);
        var pressures = net.Nodes.ViewNodes.ToDictionary(n => n.ID, n => n.EN_PRESSURE);
        Assert.All(net.meters, m => Assert.Equal(10, m.EN_DEMAND, 3));

        // A head of 60 instead of the file's 50 must raise every junction and meter pressure by
        // exactly 10 over the pressures of the previous run.
        net.CalcByValAndHead(wdo, result, 60);

        Assert.All(net.junctions.Concat<NodeViewModel>(net.meters), n => Assert.Equal(pressures[n.ID] + 10, n.EN_PRESSURE, 3));
    }

    [Fact]
    public void Calc_ThrowsWithTheReason()
    {
        var folder = TestFiles.NewFolder();
        // Each bad input must throw with its cause in the message: the missing file's name, the
        // unknown node X, a network with no reservoir, and a junction K that no pipe reaches.
        var missing = Assert.Throws<Exception>(() => new MapViewNetWork().Calc(Path.Combine(folder, "none.inp")));
        Assert.Contains("none.inp", missing.Message);

        var unknownNode = TestFiles.Write("a.inp", SinglePipe.Replace("P\tR\tJ", "P\tR\tX"));
        Assert.Contains("X", Assert.Throws<Exception>(() => new MapViewNetWork().Calc(unknownNode)).Message);

        var noSource = TestFiles.Write("b.inp", "[JUNCTIONS]\nJ\t0\t1\nK\t0\t1\n[PIPES]\nP\tJ\tK\t10\t100\t100\t0\n");
        Assert.Contains("水库", Assert.Throws<Exception>(() => new MapViewNetWork().Calc(noSource)).Message);

        var isolated = TestFiles.Write("c.inp", SinglePipe.Replace("J\t0\t20\n", "J\t0\t20\nK\t0\t1\n"));
        Assert.Contains("计算失败", Assert.Throws<Exception>(() => new MapViewNetWork().Calc(isolated)).Message);

        // The optimiser's error callback does not throw on its thread, and a later run on the same
        // calc waits for its own result.
        var c = new calc();
        Assert.Null(Record.Exception(() => c.onError("断开")));
        var param = new WdnmoParam();
        param.ResultPoints.Add(new TimePoint { Key = "Press_J" });
        // The single result point keyed Press_J must come back as the 39.6 that Calc gives for J
        // on the same network.
        Assert.Equal(39.6, c.GetCalcResult(TestFiles.Write("d.inp", SinglePipe), param).Single().Value, 1);
    }

    static WaterEquivalentSettings Setting(string[] meters)
    {
        // Builds one meter set whose only water equivalent has ID 1, Count 2, MinRatedFlow 0.5 and
        // RatedFlow 1. Both sets in the sharing test use this shape.
        var setting = new WaterEquivalentSettings();
        setting.Meters.AddRange(meters);
        setting.waterEquivalents.WaterEquivalentCollection = new WaterEquivalentCollection
        {
            new WaterEquivalent { ID = 1, Count = 2, MinRatedFlow = 0.5, RatedFlow = 1 }
        };
        return setting;
    }
}
