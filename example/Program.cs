using System;
using System.Drawing;
using System.IO;
using Hydro.MapView;

// Reads a small network, adds a meter and a pipe to it, checks it, writes it to a new INP file
// and calculates it. Run from the output folder: the export template is read from there.
class Program
{
    static void Main()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        var net = new MapViewNetWork();
        net.BuildFromInp(Path.Combine(folder, "network.inp"));

        var meter = net.AddMeter(new PointF(300, 50));
        meter.Elev = 3;
        meter.Demand = 5;
        var pipe = net.AddPipe(net.GetNode("J2")[0], meter);
        pipe.Length = 100;
        pipe.Diameter = 50;

        string problems = net.CheckValidate();
        Console.WriteLine(problems == "" ? "检查通过" : problems);

        string output = Path.Combine(folder, "network_new.inp");
        net.BuildToInp(output);
        net.Calc(output);
        Console.WriteLine();

        net.Nodes.ForEach(n => Console.WriteLine($"节点 {n.ID}\t压力 {n.EN_PRESSURE:0.00} m"));
        net.Links.ForEach(l => Console.WriteLine($"管段 {l.ID}\t流量 {l.EN_FLOW:0.00} m³/h"));
    }
}
