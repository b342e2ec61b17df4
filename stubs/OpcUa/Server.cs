// Stand-in for the OPC UA stack: the server side of the line protocol (see Session.cs). Writes are
// checked against the node's type and every change is pushed to every session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace OpcUa
{
    public sealed class Server
    {
        private readonly List<NodeInfo> _nodes;
        private readonly List<StreamWriter> _sessions = new List<StreamWriter>();

        public Server(IEnumerable<NodeInfo> nodes)
        {
            _nodes = nodes.ToList();
        }

        public void Start(int port)
        {
            var listener = TcpListener.Create(port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            lock (_sessions)
                _sessions.Add(writer);
            try
            {
                var reader = new StreamReader(client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (_sessions)
                        Handle(line.Split('\t', 3), writer);
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                lock (_sessions)
                    _sessions.Remove(writer);
                client.Close();
            }
        }

        private void Handle(string[] request, StreamWriter writer)
        {
            if (request[0] == "BROWSE")
            {
                _nodes.ForEach(r => writer.WriteLine("NODE\t" + r.ToLine()));
                writer.WriteLine("END");
                return;
            }
            if (request[0] != "WRITE" || request.Length != 3)
            {
                writer.WriteLine("ERR\tUnknown request");
                return;
            }
            var node = _nodes.FirstOrDefault(r => r.NodeId == request[1] && r.IsVariable);
            if (node == null)
                writer.WriteLine($"ERR\tUnknown node {request[1]}");
            else if (!node.Writable)
                writer.WriteLine($"ERR\tNode {node.NodeId} is not writable");
            else if (!NodeInfo.TryParseValue(node.DataType, request[2], out var value))
                writer.WriteLine($"ERR\t'{request[2]}' is not a {node.DataType} for {node.NodeId}");
            else
            {
                node.Value = value;
                node.TimeStamp = DateTime.UtcNow;
                writer.WriteLine("OK");
                foreach (var session in _sessions.ToList())
                {
                    try
                    {
                        session.WriteLine("CHANGE\t" + node.ToLine());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
