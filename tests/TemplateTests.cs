/*
 * Checks TemplateList, the shared static template registry, the loading of template INP files, the
 * expansion of repeaters into stacked template copies, and the merging of one network into
 * another. Tests set TemplateList.instance to null and call Init on a new file, so each test
 * starts from the default templates. Building registers the floor template as floor1 and loads
 * building.inp, so LoadRepeaters can find the template and place copies between the building's
 * nodes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Hydro.CommonBase;
using Hydro.MapView;
using Xunit;

public class TemplateTests
{
    [Fact]
    public void TemplateList_InitSaveAddAndFind()
    {
        var path = Path.Combine(TestFiles.NewFolder(), "templates.json");
        // Clearing the instance makes Init build a new list from the given path.
        TemplateList.instance = null;

        TemplateList.Init(path);

        var templates = TemplateList.GetTemplates();
        // A new file gives four default templates.
        Assert.Equal(new[] { "小区模板", "分区模板", "单元模板", "楼层1" }, templates.Select(t => t.Name));
        // AddNewTemp numbers its names from 0 in the order they are added.
        Assert.Equal(new[] { "其他_0", "其他_1" }, new[] { TemplateList.AddNewTemp().Name, TemplateList.AddNewTemp().Name });
        var floor = TemplateList.AddTemp(new Template("floor1", "楼层", @"TestData\floor.inp", MapViewEnum.TemplateType.楼层模板));
        Assert.Same(floor, TemplateList.GetTemplate("floor1"));
        // A Floor built from another Floor resolves its template through the list by the ID
        // floor1.
        Assert.Same(floor, new Floor(new Floor(1, "floor1", 0, null)).template);
        Assert.Same(templates[1], TemplateList.GetTemplate(templates[1].ID));
        floor.loadInpFile();

        // The second save keeps the first file as .bak, and the saved JSON has no "network" key,
        // so loaded networks are not written.
        TemplateList.SaveToFile();
        TemplateList.SaveToFile();

        Assert.True(File.Exists(path + ".bak"));
        Assert.DoesNotContain("\"network\"", File.ReadAllText(path));
        TemplateList.instance = null;
        TemplateList.Init(path);
        Assert.Equal(templates.Select(t => t.ID + t.Name + t.Type), TemplateList.GetTemplates().Select(t => t.ID + t.Name + t.Type));
        Assert.Equal(@"TestData\floor.inp", TemplateList.GetTemplate("floor1").filePath);
    }

    [Fact]
    public void Template_LoadInpFile_HidesObjectsAboveMaxLevel()
    {
        // With MaxLevel 1, objects above level 1 are loaded but hidden.
        var template = new Template("t", "楼层", @"TestData\floor.inp", MapViewEnum.TemplateType.楼层模板) { MaxLevel = 1 };

        Assert.True(template.loadInpFile());

        // floor.inp holds seven map objects, and only C and H are above level 1.
        Assert.Equal(7, template.network.MapObjects.Count);
        Assert.Equal(new[] { "C", "H" }, template.network.MapObjects.Where(o => !o.Visible).Select(o => o.ID).OrderBy(i => i));
    }

    [Fact]
    public void LoadRepeaters_StacksTemplateCopiesBetweenTheBuildingsNodes()
    {
        var net = Building();

        net.LoadRepeaters(99, new dict<string, object>(), null);

        // After expansion the repeater is hidden and replaced by copies prefixed F01 to F03. P1
        // now ends at the first copy's start and P2 starts at the last copy's end, and F01_R leads
        // into F02_FS.
        Assert.False(net.repeaters.Single().Visible);
        Assert.Equal(new[] { "F01_R", "F02_R", "F03_R" }, net.Links.ViewLinks.Select(l => l.ID).Where(i => i.EndsWith("_R")).OrderBy(i => i));
        Assert.Equal("F01_FS", net.Links["P1"].Node2);
        Assert.Equal("F03_FE", net.Links["P2"].Node1);
        Assert.Equal("F02_FS", net.Links["F01_R"].Node2);
        // Each copy sits 3 above the previous one, so the top end is at 9.
        Assert.Equal(new[] { 0f, 3f, 6f, 9f }, new[] { "F01_FS", "F02_FS", "F03_FS", "F03_FE" }.Select(id => net.GetNode(id)[0].Elev));
        Assert.Equal(new PointF(105, 100), net.GetNode("F02_M")[0].Position);
        Assert.Equal(9, net.GetNode("JR")[0].Elev);
        Assert.True(net.GetNode("F03_H")[0].Visible);
    }

    [Fact]
    public void LoadRepeaters_FollowsFloorParameters()
    {
        var net = Building();
        // With 层数 2 and 层高 4.5 only two copies are made, so F03_FS does not exist. P2 then joins
        // F02_FE, at 2 × 4.5 = 9.
        var param = new dict<string, object> { { "层数", 2 }, { "层高", 4.5 }, { "户数", 1 }, { "系统最大流量", 10 } };

        net.LoadRepeaters(99, param, null);

        Assert.Empty(net.GetNode("F03_FS"));
        Assert.Equal("F02_FE", net.Links["P2"].Node1);
        Assert.Equal(9, net.GetNode("F02_FE")[0].Elev, 4);
        Assert.Equal(4.5, net.GetNode("F01_M")[0].Elev, 4);
        Assert.Equal(110, net.GetNode("F01_M")[0].X, 4);
        // With these parameters H and the C links are hidden, while M stays visible.
        Assert.False(net.GetNode("F01_H")[0].Visible);
        Assert.False(net.Links["F02_C"].Visible);
        Assert.True(net.GetNode("F01_M")[0].Visible);

        var collapsed = Building();
        // Passing false keeps the repeater visible with status 收起 and makes no copies.
        collapsed.LoadRepeaters(99, new dict<string, object>(), null, false);
        var repeater = collapsed.repeaters.Single();
        Assert.True(repeater.Visible);
        Assert.Equal(RepeaterViewModel.RepeatStatus.收起, repeater.Status);
        Assert.Empty(collapsed.GetNode("F01_FS"));

        // A flat floor without meters keeps its heights and places.
        var flat = Building(TestFiles.Write("flat.inp", "[JUNCTIONS]\nFS\t2\t0\t\t;\t0\tJunction\nFE\t2\t0\t\t;\t0\tJunction\n"
            + "[PIPES]\nR\tFS\tFE\t3\t50\t110\t0\t\t;\t0\tPipe\n[COORDINATES]\nFS\t0\t0\nFE\t4\t0\n"));
        flat.LoadRepeaters(99, param, null);
        // The flat floor's ends are at the same height and 4 apart, so the first copy's end lies
        // at X 104 with elevation 0.
        Assert.Equal((104f, 0f), (flat.GetNode("F01_FE")[0].X, flat.GetNode("F01_FE")[0].Elev));
    }

    [Fact]
    public void Add_MergesACopyWithRenamedIDsAndJoinsIt()
    {
        var net = new MapViewNetWork();
        net.BuildFromInp(TestFiles.Data("floor.inp"));
        var other = new MapViewNetWork();
        other.BuildFromInp(TestFiles.Data("floor.inp"));
        other.StartPoint = other.GetNode("FS")[0];
        other.EndPoint = other.GetNode("M")[0];
        var connect = net.GetNode("H")[0];

        // Add merges a copy of the other network shifted by (10, 0, 1) and joins it to H. It
        // returns the added objects, with the copy of M first and the joining link last.
        var added = net.Add(other, new PointF3D(10, 0, 1), true, connect);

        // The source network is left unchanged.
        Assert.Equal("FS", other.StartPoint.ID);
        Assert.Equal(0, other.StartPoint.X);
        Assert.Equal(8, net.Nodes.Count);
        // IDs are renamed during the merge, so every ID stays unique.
        Assert.Equal(net.Nodes.Count, net.Nodes.ViewNodes.Select(n => n.ID).Distinct().Count());
        Assert.Equal(net.Links.Count, net.Links.ViewLinks.Select(l => l.ID).Distinct().Count());
        var copyOfM = (NodeViewModel)added[0];
        // M's own place plus the offset (10, 0, 1) gives (15, 0, 4).
        Assert.Equal((15f, 0f, 4f), (copyOfM.X, copyOfM.Y, copyOfM.Elev));
        var join = (LinkViewModel)added.Last();
        // The joining link runs from H to the copy of the start point, which lies at X 10.
        Assert.Same(connect, join.StartNode);
        Assert.Equal(10, join.EndNode.X);
        Assert.Equal(join.EndNode.ID, join.Node2);
        Assert.All(added.OfType<LinkViewModel>(), l => Assert.Contains(l.Node1, net.Nodes.ViewNodes.Select(n => n.ID)));
    }

    /// <summary>
    /// The building network, with the floor template under ID floor1 in the template list.
    /// </summary>
    static MapViewNetWork Building(string floor = @"TestData\floor.inp")
    {
        TemplateList.instance = null;
        TemplateList.Init(Path.Combine(TestFiles.NewFolder(), "templates.json"));
        // Node1 and Node2 name FS and FE as the ends where the floor copies connect.
        TemplateList.AddTemp(new Template("floor1", "楼层", floor, MapViewEnum.TemplateType.楼层模板) { Node1 = "FS", Node2 = "FE" });
        var net = new MapViewNetWork();
        net.BuildFromInp(TestFiles.Data("building.inp"));
        return net;
    }
}
