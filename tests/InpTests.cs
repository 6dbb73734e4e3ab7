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
        Assert.True(net.BuildFromInp(TestFiles.Data("network.inp")));

        Assert.Equal(new[] { "J1", "M1", "N1", "R1", "T1" }, net.Nodes.ViewNodes.Select(n => n.ID).OrderBy(i => i));
        var j1 = Assert.IsType<JunctionViewModel>(net.GetNode("J1")[0]);
        Assert.Equal(10, j1.Demand);
        Assert.Equal(1, j1.Level);
        Assert.Equal(new[] { "a", "b" }, j1.Tags);
        Assert.Equal(new[] { "P1", "P2", "P3", "P4" }, j1.Links.Select(l => l.ID).OrderBy(i => i));
        var meter = Assert.IsType<MeterViewModel>(net.GetNode("M1")[0]);
        Assert.Equal("1", meter.DlTemplateID);
        Assert.Equal(2, meter.Level);
        Assert.Equal(new[] { "m" }, meter.Tags);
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

        var p1 = Assert.IsType<PipeViewModel>(net.Links["P1"]);
        Assert.Same(reservoir, p1.StartNode);
        Assert.Same(j1, p1.EndNode);
        Assert.Equal(1000, p1.Length);
        Assert.Equal(StatusType.开启, p1.Status);
        Assert.Equal(new[] { "main" }, p1.Tags);
        Assert.Equal(StatusType.关闭, net.Links["P2"].Status);
        Assert.Equal(StatusType.关闭, net.Links["P3"].Status);
        var valve = Assert.IsType<ValveViewModel>(net.Links["V1"]);
        Assert.Equal("GPV", valve.Type);
        Assert.Equal("GPVDefault", valve.Setting);
        Assert.Equal(0.2f, valve.MinorLoss);
        Assert.Equal(2, valve.Level);
        var pump = Assert.IsType<PumpViewModel>(net.Links["Pu1"]);
        Assert.Equal("C1", pump.HeadCurve);
        Assert.Equal(3, pump.流量扬程曲线._data.Count);
        Assert.Same(tank, pump.EndNode);
    }
}
