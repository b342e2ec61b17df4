// Stand-in for the servers that the Home screen's Reset button restarts (PlugAndProduce.bat): the
// aggregating OPC UA server on opc.tcp://localhost:4840 with the address space of
// addressSpace.txt, and the AASX repository on http://localhost:51310 with one AAS per machine
// and its files under aasx/<idShort>/. "PlugAndProduce write <url> <nodeId> <value>" writes one
// value through the server, as a PLC of the line would.
using OpcUa;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 4 && args[0] == "write")
        {
            try
            {
                var session = Session.Connect(args[1]);
                session.Write(args[2], args[3]);
                session.Close();
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        var dir = AppContext.BaseDirectory;
        var nodes = new List<NodeInfo>();
        foreach (var f in File.ReadLines(Path.Combine(dir, "addressSpace.txt")).Where(r => r.Length > 0 && !r.StartsWith("#")).Select(r => r.Split(' ', 5)))
        {
            if (!nodes.Any(r => r.NodeId == f[0]))
                nodes.Add(new NodeInfo { NodeId = f[0] });
            nodes.Add(new NodeInfo { NodeId = f[0] + "." + f[1], ParentId = f[0] });
            NodeInfo.TryParseValue(f[2], f[4], out var value);
            nodes.Add(new NodeInfo { NodeId = f[0] + "." + f[1] + ".Value", ParentId = f[0] + "." + f[1], DataType = f[2], Writable = f[3] == "rw", Value = value });
        }
        new Server(nodes).Start(4840);

        var aas = nodes.Where(r => r.ParentId == "").Select(r => r.NodeId.Split('.')[1]).ToList();
        var http = new HttpListener();
        http.Prefixes.Add("http://localhost:51310/");
        http.Start();
        Console.WriteLine("PlugAndProduce serving opc.tcp://localhost:4840 and http://localhost:51310");
        while (true)
        {
            var context = http.GetContext();
            var path = context.Request.Url.AbsolutePath.Split('/', 5);
            byte[] body = null;
            if (context.Request.Url.AbsolutePath == "/server/listaas")
            {
                body = Encoding.UTF8.GetBytes("{\n  \"aaslist\": [\n"
                    + string.Join(",\n", aas.Select((r, i) => $"    \"{i} : {r} : urn:expi40:aas:{r} : {r}.aasx\""))
                    + "\n  ]\n}");
            }
            else if (path.Length == 5 && path[2] == "getfile" && int.TryParse(path[3], out var index) && index >= 0 && index < aas.Count
                && path[4].StartsWith($"aasx/{aas[index]}/") && File.Exists(Path.Combine(dir, path[4])))
            {
                body = File.ReadAllBytes(Path.Combine(dir, path[4]));
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
                context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }
}
