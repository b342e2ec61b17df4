// Stand-in for the OPC UA stack: a client session over one line protocol on TCP. Requests:
// "BROWSE" (answered by "NODE <node>" lines and "END") and "WRITE <id> <value>" (answered by "OK"
// or "ERR <message>"); the server pushes "CHANGE <node>" for every value change.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace OpcUa
{
    public sealed class Session
    {
        private readonly TcpClient _tcp;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;
        private readonly BlockingCollection<string> _replies = new BlockingCollection<string>();
        private readonly object _requestLock = new object();
        private volatile bool _closed;

        private Session(TcpClient tcp)
        {
            _tcp = tcp;
            _reader = new StreamReader(tcp.GetStream());
            _writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A value change pushed by the server: the node with its new value and time stamp.
        /// </summary>
        public event Action<NodeInfo> ValueChanged;

        /// <summary>
        /// The connection ended without Close.
        /// </summary>
        public event Action<Exception> SessionLost;

        /// <summary>
        /// Opens a session to "opc.tcp://host:port".
        /// </summary>
        public static Session Connect(string endpointUrl)
        {
            var uri = new Uri(endpointUrl);
            if (uri.Scheme != "opc.tcp")
                throw new ArgumentException($"{endpointUrl} is not an opc.tcp endpoint");
            return new Session(new TcpClient(uri.Host, uri.Port));
        }

        public List<NodeInfo> Browse() => Request("BROWSE").ConvertAll(r => NodeInfo.Parse(r.Substring(5)));

        /// <summary>
        /// Throws ServiceException when the server refuses the value.
        /// </summary>
        public void Write(string nodeId, object value) => Request("WRITE\t" + nodeId + "\t" + NodeInfo.Format(value));

        public void Close()
        {
            _closed = true;
            _tcp.Close();
        }

        private List<string> Request(string request)
        {
            lock (_requestLock)
            {
                _writer.WriteLine(request);
                var lines = new List<string>();
                while (true)
                {
                    if (!_replies.TryTake(out var reply, 10000))
                        throw new IOException("The OPC UA server did not answer");
                    if (reply.StartsWith("ERR\t"))
                        throw new ServiceException(reply.Substring(4));
                    if (reply == "OK" || reply == "END")
                        return lines;
                    lines.Add(reply);
                }
            }
        }

        private void ReadLoop()
        {
            try
            {
                string line;
                while ((line = _reader.ReadLine()) != null)
                {
                    if (line.StartsWith("CHANGE\t"))
                        Notify(NodeInfo.Parse(line.Substring(7)));
                    else
                        _replies.Add(line);
                }
                throw new IOException("The OPC UA server closed the session");
            }
            catch (Exception e)
            {
                if (!_closed)
                    SessionLost?.Invoke(e);
            }
        }

        /// <summary>
        /// A handler's exception does not end the session.
        /// </summary>
        private void Notify(NodeInfo node)
        {
            try
            {
                ValueChanged?.Invoke(node);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("OPC UA value change handler failed: " + e.Message);
            }
        }
    }

    public sealed class ServiceException : Exception
    {
        public ServiceException(string message) : base(message)
        {
        }
    }
}
