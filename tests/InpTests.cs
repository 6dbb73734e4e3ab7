/*
 * Checks how MapViewNetWork reads INP text into node and link view models, turns valve and pump
 * points into links, writes INP back, and round-trips through JSON. Each test builds or loads a
 * network, runs one step, then compares object kinds, values and end-node references. Describe
 * turns a whole network into sorted text lines, so two networks can be compared in one assertion.
 * Input comes from TestData next to the test binaries or is written into a fresh temporary folder
 * by TestFiles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Hydro.Core.ObjectEnum;
using Hydro.MapView;
using Xunit;

public class InpTests
{
    [Fact]
    public void BuildFromInp_ReadsNodesLinksLevelsTagsAndCoordinates()
    {
        var net = new MapViewNetWork();
        // BuildFromInp returns true on a successful read; the network.inp fixture holds one node
        // of each kind checked below.
        Assert.True(net.BuildFromInp(TestFiles.Data("network.inp")));

        // The test does not depend on the order of ViewNodes, so IDs are sorted before comparing.
        Assert.Equal(new[] { "J1", "M1", "N1", "R1", "T1" }, net.Nodes.ViewNodes.Select(n => n.ID).OrderBy(i => i));
        // GetNode returns a list, and index 0 is the node with that ID; Assert.IsType checks the
        // exact runtime type and returns the cast object.
        var j1 = Assert.IsType<JunctionViewModel>(net.GetNode("J1")[0]);
        Assert.Equal(10, j1.Demand);
        Assert.Equal(1, j1.Level);
        Assert.Equal(new[] { "a", "b" }, j1.Tags);
        // J1 is an end of four links, so its Links list is filled while the network is built, not
        // only read from the file.
        Assert.Equal(new[] { "P1", "P2", "P3", "P4" }, j1.Links.Select(l => l.ID).OrderBy(i => i));
        var meter = Assert.IsType<MeterViewModel>(net.GetNode("M1")[0]);
        Assert.Equal("1", meter.DlTemplateID);
        Assert.Equal(2, meter.Level);
        Assert.Equal(new[] { "m" }, meter.Tags);
        // X and Y come from the COORDINATES section.
        Assert.Equal(20, meter.X);
        Assert.Equal(0, meter.Y);
        var nozzle = Assert.IsType<NozzleViewModel>(net.GetNode("N1")[0]);
        Assert.Equal(10, nozzle.FlowCoefficient);
        Assert.Equal(3, nozzle.Level);
        var reservoir = Assert.IsType<ReservoirViewModel>(net.GetNode("R1")[0]);
        Assert.Equal(50, reservoir.Head);
        Assert.Equal(45, reservoir.Elev);
        Assert.Equal(new[] { "src" }, reservoir.Tags);
        var tank = Assert.IsType<TankViewModel>(net.GetNode("T1")[0]);
        Assert.Equal(10, tank.Elev);
        Assert.Equal(5, tank.InitLevel);
        Assert.Equal(10, tank.MaxLevel);

        // Links is indexed by ID.
        var p1 = Assert.IsType<PipeViewModel>(net.Links["P1"]);
        // Assert.Same checks that the link ends are the very node objects in the index, not copies
        // with equal IDs.
        Assert.Same(reservoir, p1.StartNode);
        Assert.Same(j1, p1.EndNode);
        Assert.Equal(1000, p1.Length);
        Assert.Equal(StatusType.开启, p1.Status);
        Assert.Equal(new[] { "main" }, p1.Tags);
        // P2 and P3 are expected as 关闭, unlike P1.
        Assert.Equal(StatusType.关闭, net.Links["P2"].Status);
        Assert.Equal(StatusType.关闭, net.Links["P3"].Status);
        var valve = Assert.IsType<ValveViewModel>(net.Links["V1"]);
        Assert.Equal("GPV", valve.Type);
        Assert.Equal("GPVDefault", valve.Setting);
        // The expected value is written as a float literal so the comparison stays in float; a
        // double 0.2 would differ.
        Assert.Equal(0.2f, valve.MinorLoss);
        Assert.Equal(2, valve.Level);
        var pump = Assert.IsType<PumpViewModel>(net.Links["Pu1"]);
        Assert.Equal("C1", pump.HeadCurve);
        // The pump's 流量扬程曲线 dataset is filled from curve C1, which has three points.
        Assert.Equal(3, pump.流量扬程曲线._data.Count);
        Assert.Same(tank, pump.EndNode);
    }

    [Fact]
    public void BuildFromInp_MissingFileOrCoordinates()
    {
        // A missing file gives false rather than an exception.
        Assert.False(new MapViewNetWork().BuildFromInp(Path.Combine(TestFiles.NewFolder(), "none.inp")));
        // R1 has a COORDINATES row but J1 has none, and a node without coordinates makes
        // BuildFromInp throw with the node's ID in the message.
        var path = TestFiles.Write("a.inp", "[JUNCTIONS]\nJ1\t0\t1\n[RESERVOIRS]\nR1\t10\n[PIPES]\nP1\tR1\tJ1\t10\t100\t100\t0\n[COORDINATES]\nR1\t0\t0\n");
        var error = Assert.Throws<Exception>(() => new MapViewNetWork().BuildFromInp(path));
        Assert.Contains("J1", error.Message);
    }

    [Fact]
    public void BuildFromInp_OldLayoutWithRepeaters()
    {
        // In this layout a JUNCTIONS row carries a kind name and a level, and a PIPES row carries
        // status and level after the minor loss. A REPEATERS section lists the repeater links. The
        // trailing empty string ends the text with a newline.
        var path = TestFiles.Write("old.inp", string.Join("\n",
            "[JUNCTIONS]", "J1\t1\t10\t\tJunction\t1", "M1\t2\t5\t\tMeter\t2",
            "[RESERVOIRS]", "R1\t50\t\t0",
            "[PIPES]", "P1\tR1\tJ1\t100\t100\t110\t0\tCLOSED\t1",
            "[REPEATERS]", "Rp1\tJ1\tM1\ttpl-1\t3\t显示\tF\t2\tTrue\tfloors\t4",
            "[COORDINATES]", "J1\t1\t2", "M1\t3\t4", "R1\t0\t0", ""));
        var net = new MapViewNetWork();
        Assert.True(net.BuildFromInp(path, true));

        // The Meter kind column makes M1 a MeterViewModel even though it is listed under
        // JUNCTIONS, and its level column gives 2.
        Assert.IsType<MeterViewModel>(net.GetNode("M1")[0]);
        Assert.Equal(2, net.GetNode("M1")[0].Level);
        Assert.Equal(StatusType.关闭, net.Links["P1"].Status);
        var repeater = Assert.IsType<RepeaterViewModel>(net.Links["Rp1"]);
        // One tuple compares every repeater column in the order the REPEATERS row lists them, from
        // template ID through to level.
        Assert.Equal(("tpl-1", 3, RepeaterViewModel.RepeatStatus.显示, "F", 2, true, "floors", 4),
            (repeater.TemplateID, repeater.RepeatTimes, repeater.Status, repeater.NetworkPreName, repeater.NetworkPreStartNum, repeater.NetworkIsAscNum, repeater.NetworkShowName, repeater.Level));
        Assert.Same(net.GetNode("J1")[0], repeater.StartNode);
        Assert.Same(net.GetNode("M1")[0], repeater.EndNode);
    }

    [Fact]
    public void BuildRelation_TurnsValveAndPumpPointsIntoLinks()
    {
        // Nodes and pipes are added by hand; pipes name their ends only through the Node1 and
        // Node2 ID strings.
        var net = new MapViewNetWork();
        net.Nodes.Add(new JunctionViewModel { ID = "J1" });
        // VN is a valve placed as a point between Pa and Pb; its status, type, setting, diameter
        // and minor loss must carry over to the valve link.
        net.Nodes.Add(new ValveNodeViewModel { ID = "VN", Position = new PointF(5, 6), Elev = 7, Status = StatusType.关闭, Type = "PRV", Setting = "30", Diameter = 150, MinorLoss = 0.4f });
        net.Nodes.Add(new JunctionViewModel { ID = "J2" });
        net.Nodes.Add(new PumpNodeViewModel { ID = "PN", Node1 = "Pc", 额定流量 = 30, 额定扬程 = 20, 转速比 = 0.9, HeadCurve = "H" });
        net.Nodes.Add(new JunctionViewModel { ID = "J3" });
        net.Links.Add(new PipeViewModel { ID = "Pa", Node1 = "J1", Node2 = "VN" });
        net.Links.Add(new PipeViewModel { ID = "Pb", Node1 = "VN", Node2 = "J2" });
        net.Links.Add(new PipeViewModel { ID = "Pc", Node1 = "J2", Node2 = "PN" });
        net.Links.Add(new PipeViewModel { ID = "Pd", Node1 = "PN", Node2 = "J3" });

        // BuildRelation replaces each valve or pump point with a link of the same ID between two
        // new nodes prefixed S__ and E__, and rewires the pipes that touched the point.
        net.BuildRelation();

        // After conversion no point objects remain.
        Assert.Empty(net.valveNodes);
        Assert.Empty(net.pumpNodes);
        var valve = Assert.IsType<ValveViewModel>(net.Links["VN"]);
        Assert.Equal(("S__VN", "E__VN", StatusType.关闭), (valve.StartNode.ID, valve.EndNode.ID, valve.Status));
        Assert.Equal(("PRV", "30", 150f, 0.4f), (valve.Type, valve.Setting, valve.Diameter, valve.MinorLoss));
        // The new ends take the point's position and elevation; one of each is checked.
        Assert.Equal(new PointF(5, 6), valve.StartNode.Position);
        Assert.Equal(7, valve.EndNode.Elev);
        // Pa, which ended at VN, now ends at S__VN; Pb, which started at VN, now starts at E__VN.
        Assert.Equal(("S__VN", "E__VN"), (net.Links["Pa"].Node2, net.Links["Pb"].Node1));
        var pump = Assert.IsType<PumpViewModel>(net.Links["PN"]);
        Assert.Equal(("S__PN", "E__PN"), (pump.StartNode.ID, pump.EndNode.ID));
        Assert.Equal((30.0, 20.0, 0.9), (pump.额定流量, pump.额定扬程, pump.转速比));
        Assert.Equal("S__PN", net.Links["Pc"].Node2);
        Assert.Equal("E__PN", net.Links["Pd"].Node1);
        // The new end nodes list the pump in their Links, so relations are also built for the
        // converted links.
        Assert.Contains(pump, net.GetNode("S__PN")[0].Links);
    }

    [Fact]
    public void BuildToInp_WritesTheNetworkBackAndKeepsABackup()
    {
        var net = new MapViewNetWork();
        net.BuildFromInp(TestFiles.Data("network.inp"));
        // Adding a repeater ensures the written file has a REPEATERS section to read back.
        var repeater = net.AddRepeater(net.GetNode("J1")[0], net.GetNode("M1")[0]);
        repeater.TemplateID = "tpl-1";
        repeater.RepeatTimes = 3;
        repeater.Status = RepeaterViewModel.RepeatStatus.显示;
        repeater.NetworkPreName = "F";
        repeater.NetworkPreStartNum = 2;
        repeater.NetworkShowName = "floors";
        repeater.Tags = new TagList("x");
        var path = Path.Combine(TestFiles.NewFolder(), "out.inp");

        // The first write has no earlier file to keep. The second write keeps one backup in a bk
        // folder beside the output, so bk holds exactly one file.
        net.BuildToInp(path);
        net.BuildToInp(path);

        Assert.Single(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(path), "bk")));
        var back = new MapViewNetWork();
        Assert.True(back.BuildFromInp(path));
        // Equal descriptions mean every object's kind, ID, place, values, level, tags and ends
        // survive the write and the read.
        Assert.Equal(Describe(net), Describe(back));
        var pump = back.pumps.Single();
        // The read pump carries 转速比 0.8 and 当前转速 1500; writing it again stores the ratio as a
        // SPEED entry, checked below.
        Assert.Equal(0.8, pump.转速比, 5);
        Assert.Equal(1500, pump.当前转速);
        back.BuildToInp(path);
        Assert.Contains("SPEED\t0.8", File.ReadAllText(path));
        // The GPVDefault dataset holds two points after the read.
        Assert.Equal(2, back.dict_dataset["GPVDefault"]._data.Count);
    }

    [Fact]
    public void BuildToInp_WritesEachPumpsOwnHeadCurve()
    {
        var net = new MapViewNetWork();
        // The Add helpers create objects with generated IDs, so all three pumps share the same two
        // end nodes.
        var r = net.AddReservoir(new PointF(0, 0));
        var j = net.AddJunction(new PointF(10, 0));
        var a = net.AddPump(r, j);
        a.HeadCurvePoints = new List<PointF> { new PointF(0, 30), new PointF(20, 25) };
        var b = net.AddPump(r, j);
        b.HeadCurvePoints = new List<PointF> { new PointF(0, 50), new PointF(20, 40) };
        // Pump c has no curve points, only 额定流量 and 额定扬程; after the round trip its curve is the
        // single point (30, 20) built from those values.
        var c = net.AddPump(r, j);
        (c.额定流量, c.额定扬程) = (30, 20);
        // CheckValidate returns an empty string when it finds nothing to report.
        Assert.Equal("", net.CheckValidate());
        var path = Path.Combine(TestFiles.NewFolder(), "pumps.inp");

        net.BuildToInp(path);

        var back = new MapViewNetWork();
        back.BuildFromInp(path);
        // Local function that finds the read-back pump by ID and returns its curve points.
        List<PointF> Points(PumpViewModel pump) => back.pumps.Single(p => p.ID == pump.ID).流量扬程曲线._data;
        Assert.Equal(a.HeadCurvePoints, Points(a));
        Assert.Equal(b.HeadCurvePoints, Points(b));
        Assert.Equal(new[] { new PointF(30, 20) }, Points(c));
    }

    [Fact]
    public void Json_RoundTrip()
    {
        var net = new MapViewNetWork();
        var j = net.AddJunction(new PointF(1, 2), 3);
        j.Demand = 4;
        var m = net.AddMeter(new PointF(5, 6));
        m.DlTemplateID = "2";
        var r = net.AddReservoir(new PointF(7, 8));
        var t = net.AddTank(new PointF(9, 10));
        net.AddPipe(r, j).Length = 11;
        net.AddValve(j, m).Setting = "GPVDefault";
        var pump = net.AddPump(t, j);
        pump.转速比 = 0.7;
        pump.HeadCurvePoints = new List<PointF> { new PointF(0, 30), new PointF(10, 28), new PointF(20, 24) };
        net.AddRepeater(j, t).TemplateID = "tpl";
        // Valve and pump points are added directly, without BuildRelation, so they stay as points
        // in valveNodes and pumpNodes and must survive the JSON round trip as points.
        net.Nodes.Add(new ValveNodeViewModel { ID = "VN", Setting = "30" });
        var pn = new PumpNodeViewModel { ID = "PN", 额定扬程 = 20 };
        pn.流量扬程曲线._data.Add(new PointF(1, 2));
        net.Nodes.Add(pn);

        TemplateList.Init(Path.Combine(TestFiles.NewFolder(), "templates.json"));
        var back = new MapViewNetWork();
        // ReadFromJson returns true on success.
        Assert.True(back.ReadFromJson(net.WriteToJson()));

        Assert.Equal(Describe(net), Describe(back));
        Assert.Equal(0.7, back.pumps.Single().转速比);
        Assert.Equal(pump.HeadCurvePoints, back.pumps.Single().HeadCurvePoints);
        Assert.Equal("30", back.valveNodes.Single().Setting);
        Assert.Equal(20, back.pumpNodes.Single().额定扬程);
        Assert.Single(back.pumpNodes.Single().流量扬程曲线._data);
        Assert.Equal("2", back.meters.Single().DlTemplateID);

        // Read over the same IDs, the index gives the new objects and not the replaced ones.
        Assert.True(net.ReadFromJson(net.WriteToJson()));
        // The pipe made by AddPipe got the ID P0.
        Assert.Same(net.junctions.Single(), net.Nodes[j.ID]);
        Assert.Same(net.pipes.Single(), net.Links["P0"]);
    }

    /// <summary>
    /// Every object of the network as text: kind, ID, place, values, level, tags and ends.
    /// </summary>
    static List<string> Describe(MapViewNetWork net)
    {
        // Every node gives the shared fields; pattern matching appends the extra values of
        // reservoirs, tanks, meters and nozzles, and other kinds add nothing.
        var nodes = net.Nodes.ViewNodes.Select(n => $"{n.GetType().Name} {n.ID} {n.X} {n.Y} {n.Elev} {n.Demand} {n.Level} {n.Tags} "
            + (n is ReservoirViewModel r ? $"{r.Head}" : n is TankViewModel t ? $"{t.InitLevel} {t.MaxLevel}" : n is MeterViewModel m ? m.DlTemplateID : n is NozzleViewModel z ? $"{z.FlowCoefficient}" : ""));
        var links = net.Links.ViewLinks.Select(l => $"{l.GetType().Name} {l.ID} {l.Node1} {l.Node2} {l.Status} {l.Level} {l.Tags} "
            + (l is PipeViewModel p ? $"{p.Length} {p.Diameter} {p.Roughness} {p.MinorLoss}"
            : l is ValveViewModel v ? $"{v.Diameter} {v.Type} {v.Setting} {v.MinorLoss}"
            : l is PumpViewModel u ? $"{u.HeadCurve} {u.转速比:0.###}"
            : l is RepeaterViewModel e ? $"{e.TemplateID} {e.RepeatTimes} {e.Status} {e.NetworkPreName} {e.NetworkPreStartNum} {e.NetworkIsAscNum} {e.NetworkShowName}" : ""));
        // Sorting nodes and links together makes the comparison independent of collection order.
        return nodes.Concat(links).OrderBy(s => s).ToList();
    }
}
