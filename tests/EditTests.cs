/*
 * Exercises the editing side of MapViewNetWork without solving anything. It covers how IDs are
 * assigned on add, how renaming and removal affect links, validation reports, the minor-loss pass,
 * colour ranges and bands, the defaults file, and a few helpers. Nodes and links are built through
 * the Add methods, and later asserts name the generated IDs directly, so the order of the calls
 * matters.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Hydro.MapView;
using Hydro.MapView.Common;
using Xunit;

public class EditTests
{
    [Fact]
    public void Adding_TakesFreeIDs_AndRemovingTakesTheLinks()
    {
        var net = new MapViewNetWork();
        var j0 = net.AddJunction(new PointF(0, 0));
        // The optional second argument sets the junction's elevation, which is read back as 2
        // below.
        var j1 = net.AddJunction(new PointF(10, 0), 2);
        var m = net.AddMeter(new PointF(20, 0));
        var r = net.AddReservoir(new PointF(-10, 0));
        var t = net.AddTank(new PointF(0, 10));
        var links = new LinkViewModel[] { net.AddPipe(r, j0), net.AddValve(j0, j1), net.AddRepeater(j1, m), net.AddPump(t, j0) };

        // Each type has its own prefix and takes the lowest free number from 0. So the first
        // junction is J0, the second J1, and the first meter M0.
        Assert.Equal(new[] { "J0", "J1", "M0", "R0", "T0" }, new NodeViewModel[] { j0, j1, m, r, t }.Select(n => n.ID));
        Assert.Equal(2, j1.Elev);
        Assert.Equal(new[] { "P0", "V0", "Rp0", "Pump0" }, links.Select(l => l.ID));
        // P0 is taken, so the next pipe gets P1.
        Assert.Equal("P1", net.AddPipe(j1, m).ID);
        // A taken ID is refused before anything is renamed.
        Assert.Throws<System.ArgumentException>(() => net.Nodes.ChangeID("J1", "M0"));
        Assert.Throws<System.ArgumentException>(() => net.Links.ChangeID("P0", "V0"));
        // Both refused renames leave J1 and P0 in place.
        Assert.Equal(new[] { "J1", "P0" }, new[] { net.Nodes["J1"].ID, net.Links["P0"].ID });
        net.BuildRelation();
        // J0 and J1 exist, so a new junction's first free ID is J2.
        Assert.Equal("J2", net.GetValidID(new JunctionViewModel()));

        // Renaming a node also rewrites the node-ID strings of every attached link, at whichever
        // end the node sits.
        net.ChangeNodeID(j0, "A");
        Assert.Equal(new[] { "A", "A", "A" }, new[] { links[0].Node2, links[1].Node1, links[3].Node2 });
        var removed = net.Remove(new List<IBaseViewModel> { j0 });
        // Removing J0 takes its three links (P0, V0 and Pump0) with it. All four objects are
        // returned, and the Add below restores them.
        Assert.Equal(new[] { "A", "P0", "Pump0", "V0" }, removed.Select(o => o.ID).OrderBy(i => i));
        Assert.Empty(net.GetNode("A"));
        Assert.Equal(new[] { "P1", "Rp0" }, net.Links.ViewLinks.Select(l => l.ID).OrderBy(i => i));

        var j2 = net.AddJunction(new PointF(5, 5));
        // ChangePoint moves m's links onto j2 and hides m rather than deleting it.
        net.ChangePoint(m, j2);
        Assert.Same(j2, links[2].EndNode);
        Assert.False(m.Visible);
        net.Add(removed);
        // There are six nodes: J1, M0, R0, T0, J2 and the restored A. The hidden M0 still counts.
        Assert.Equal(6, net.Nodes.Count);
        net.Name = "B";
        net.Rename();
        // Rename puts the network's Name and an underscore in front of every object ID.
        Assert.All(net.MapObjects, o => Assert.StartsWith("B_", o.ID));
        net.Clear();
        Assert.Empty(net.MapObjects);
    }

    [Fact]
    public void CheckValidate_NamesEveryProblem()
    {
        var net = new MapViewNetWork();
        var r = net.AddReservoir(new PointF(0, 0));
        var j = net.AddJunction(new PointF(10, 0));
        net.AddJunction(new PointF(20, 0));
        var pipe = net.AddPipe(r, j);
        pipe.Roughness = 0.05f;
        pipe.Diameter = 20000;

        // The report has one line per problem, in this order: the isolated J1, then P0's length
        // left at its default, its roughness of 0.05, and its diameter of 20000.
        var report = net.CheckValidate();

        Assert.Equal(new[] { "节点J1是孤立点", "P0管道长度小于等于0", "P0粗糙系数设置错误", "P0管径设置错误" }, report.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
        pipe.Roughness = 100;
        pipe.Diameter = 100;
        pipe.Length = 10;
        net.Remove(new List<IBaseViewModel> { net.GetNode("J1")[0] });
        // With the values fixed and J1 removed, the report is empty.
        Assert.Equal("", net.CheckValidate());
        var k = net.AddJunction(new PointF(20, 0));
        var second = net.AddPipe(j, k);
        (second.Length, second.Roughness, second.Diameter) = (10, 100, 100);
        // A second junction that is connected adds no problem. Removing its only pipe leaves k
        // isolated again.
        Assert.Equal("", net.CheckValidate());
        net.Remove(new List<IBaseViewModel> { second });
        Assert.Contains($"节点{k.ID}是孤立点", net.CheckValidate());
    }

    [Fact]
    public void MinorLoss_FromBendsAndNarrowings_AndZeroDemands()
    {
        var net = new MapViewNetWork();
        var a = net.AddJunction(new PointF(0, 0));
        var b = net.AddJunction(new PointF(10, 0));
        var v = net.AddJunction(new PointF(20, 0));
        var c = net.AddJunction(new PointF(20, 10));
        var d = net.AddJunction(new PointF(20, 30));
        var first = net.AddPipe(a, b);
        var valve = net.AddValve(b, v);
        var bend = net.AddPipe(v, c);
        var narrow = net.AddPipe(c, d);
        // a, b and v lie on one line along x. The pipe bend turns 90° at v onto y, and narrow
        // continues straight along y but halves the diameter from 200 to 100.
        first.Diameter = valve.Diameter = bend.Diameter = 200;
        narrow.Diameter = 100;
        valve.MinorLoss = 0.7f;
        a.Demand = 5;
        net.CheckValidate();
        net.Links.ForEach(l => l.EN_FLOW = 1);

        net.CalcLinkMinorLoss();

        // The pass replaces every link's loss. The straight first pipe gets 0, the valve's preset
        // 0.7 is overwritten with 0, the pipe after the right-angle turn gets 0.9855, and the pipe
        // that narrows from 200 to 100 gets 0.25.
        Assert.Equal(0, first.MinorLoss);
        Assert.Equal(0, valve.MinorLoss);
        Assert.Equal(0.9855, bend.MinorLoss, 4);
        Assert.Equal(0.25, narrow.MinorLoss, 4);
        valve.MinorLoss = 0.7f;
        // ClearMinorLoss sets every link's loss to 0, including the 0.7 put back on the valve just
        // above.
        net.ClearMinorLoss();
        Assert.Equal(0, valve.MinorLoss);
        Assert.All(net.Links.ViewLinks, l => Assert.Equal(0, l.MinorLoss));
        // SetNodeDemand raises each zero demand to 0.01 and leaves nonzero ones, such as a's 5, as
        // they are.
        net.SetNodeDemand();
        Assert.Equal(new[] { 5f, 0.01f, 0.01f, 0.01f, 0.01f }, new[] { a, b, v, c, d }.Select(n => n.Demand));

        // A straight sloping run has no bend, though its cosine rounds just past 1.
        var run = new MapViewNetWork();
        var low = run.AddJunction(new PointF(0, 0));
        // Elevations 0, 5 and 10 at x = 0, 1 and 2 put all three points on one straight line in
        // space, so rise must get no bend loss.
        var mid = run.AddJunction(new PointF(1, 0), 5);
        run.AddPipe(low, mid);
        var rise = run.AddPipe(mid, run.AddJunction(new PointF(2, 0), 10));
        run.CheckValidate();
        run.Links.ForEach(l => l.EN_FLOW = 1);
        run.CalcLinkMinorLoss();
        Assert.Equal(0, rise.MinorLoss, 4);
    }

    [Fact]
    public void Colouring_RangesAndBands()
    {
        var net = new MapViewNetWork();
        var r = net.AddReservoir(new PointF(0, 0));
        var j = net.AddJunction(new PointF(1, 0));
        var k = net.AddJunction(new PointF(2, 0));
        var p = net.AddPipe(r, j);
        var q = net.AddPipe(j, k);
        (r.EN_PRESSURE, r.EN_HEAD, r.EN_DEMAND) = (0, 100, -9);
        (j.EN_PRESSURE, j.EN_HEAD, j.EN_DEMAND) = (30, 32, 4);
        (k.EN_PRESSURE, k.EN_HEAD, k.EN_DEMAND) = (20, 25, 5);
        (p.EN_FLOW, p.EN_VELOCITY, q.EN_FLOW, q.EN_VELOCITY) = (9, 1.5f, -5, 0.5f);

        // Node ranges leave out the reservoir, whose pressure 0, head 100 and demand −9 would
        // otherwise be the extremes. Link flow keeps its sign, so q's −5 is the minimum.
        // ColourType.无 gives [0, 0].
        Assert.Equal(new double[] { 20, 30 }, net.getMinMax(ColourType.节点自由压力));
        Assert.Equal(new double[] { 25, 32 }, net.getMinMax(ColourType.节点绝对压力));
        Assert.Equal(new double[] { 4, 5 }, net.getMinMax(ColourType.节点需水量));
        Assert.Equal(new double[] { -5, 9 }, net.getMinMax(ColourType.管线流量));
        Assert.Equal(new double[] { 0.5, 1.5 }, net.getMinMax(ColourType.管线流速));
        Assert.Equal(new double[] { 0, 0 }, net.getMinMax(ColourType.无));
        Assert.True(new Colour(ColourType.节点绝对压力).isNode);
        Assert.False(new Colour(ColourType.管线流量).isNode);

        // Splitting 0 to 50 into 5 bands gives bands of width 10, labelled "low~high". The first
        // band takes the start colour, the last takes the end colour, and the ones between take a
        // blend of the two.
        var bands = Colour.GetColourItems(0, 50, 5, Color.Red, Color.Blue);
        Assert.Equal(new[] { "0~10", "10~20", "20~30", "30~40", "40~50" }, bands.Select(b => b.ToString()));
        Assert.Equal(Color.Red, bands[0].value);
        Assert.Equal(Color.Blue, bands[4].value);
        Assert.Equal(Color.FromArgb(129, 0, 126), bands[2].value);
    }

    [Fact]
    public void Default_SavesAndReadsBack()
    {
        var defaults = new Default { pipe = new PipeViewModel { Diameter = 150, Roughness = 120 }, junction = new JunctionViewModel { Demand = 2 } };

        // SaveFile writes default.ini into the current directory, and GetfaultINI reads that file
        // back.
        defaults.SaveFile();

        var back = Default.GetfaultINI();
        Assert.Equal((150f, 120f), (back.pipe.Diameter, back.pipe.Roughness));
        Assert.Equal(2, back.junction.Demand);
        Assert.True(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "default.ini")));
        // GetPreString gives the per-type ID prefix seen in the generated IDs: P for pipes and
        // Pump for pumps.
        Assert.Equal("P", Default.GetPreString(new PipeViewModel()));
        Assert.Equal("Pump", Default.GetPreString(new PumpViewModel()));
    }

    [Fact]
    public void Helpers_CopyTypesAndReadOnlyFiles()
    {
        var net = new MapViewNetWork();
        net.BuildFromInp(TestFiles.Data("floor.inp"));
        // The copy is deep: changing M's elevation in the copy leaves the original at 3, and the
        // copy's links point at the copy's own nodes.
        var copy = net.DeepCopy();
        copy.GetNode("M")[0].Elev = 99;
        Assert.Equal(3, net.GetNode("M")[0].Elev);
        Assert.Same(copy.GetNode("FE")[0], copy.Links["B"].StartNode);

        // GetObjType maps a map-object kind to its view-model type, and maps 全部 to null.
        Assert.Equal(typeof(PumpViewModel), MapViewEnum.MapObjectType.水泵.GetObjType());
        Assert.Null(MapViewEnum.MapObjectType.全部.GetObjType());
        Assert.True(MapViewEnum.MapObjectType.阀门点.isNodeType());
        Assert.True(MapViewEnum.MapObjectType.水表.isNodeType());

        var path = TestFiles.Write("ro.txt", "x");
        File.SetAttributes(path, FileAttributes.ReadOnly);
        // Clears the read-only attribute set just above.
        Global.ClearFileReadOnly(path);
        Assert.Equal(0, (int)(File.GetAttributes(path) & FileAttributes.ReadOnly));
    }
}
