/*
 * Links the aggregating server's session with the database. Connect opens a session, browses every
 * node into a flat list and then reads the PlcOpcUaNodes table through _db, so ConnectDb must have
 * succeeded first. The hierarchy exists only in dotted node ids, from which GetAllExpiObjects and
 * GetUnityData group nodes under their top objects. Pushed changes update the browsed node objects
 * in place, so lists handed out earlier see new values; Reconnect replaces the session and
 * rebuilds both lists.
 */
using ExpiCore;
using MySqlConnector;
using OpcUa;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpcUaClientLib
{
    /// <summary>
    /// Client of the aggregating OPC UA server and of its database. The browsed nodes are kept and
    /// updated by the values that the server pushes; each change triggers
    /// "onValueForVirtualLineChanged", a PLC sensor turning true also "onNewRealProduct", and a lost
    /// session "onOpcUaClientEventError".
    /// </summary>
    public class OpcUaClient : IOpcUaClient
    {
        private readonly string _endpointUrl;
        private MySqlConnection _db;
        private Session _session;
        private List<OpcUaNode> _nodes = new List<OpcUaNode>();
        private List<IPlcOpcUaNode> _plcOpcUaNodes = new List<IPlcOpcUaNode>();

        public OpcUaClient(string endpointUrl, string configFolder)
        {
            _endpointUrl = endpointUrl;
        }

        public bool ConnectDb(string server, string instance, string user, string password)
        {
            try
            {
                // Any failure to build or open the connection returns false and leaves _db null.
                _db = new MySqlConnection($"Data Source={server};Initial Catalog={instance};User ID={user};Password={password}");
                _db.Open();
                return true;
            }
            catch (Exception)
            {
                _db = null;
                return false;
            }
        }

        /// <summary>
        /// Opens the session, browses the server, subscribes to its changes and reads the PLC nodes.
        /// </summary>
        public void Connect()
        {
            _session = Session.Connect(_endpointUrl);
            _session.ValueChanged += OnValueChanged;
            _session.SessionLost += e => EventManager.Instance.TriggerEvent("onOpcUaClientEventError", e);
            _nodes = _session.Browse().Select(r => new OpcUaNode
            {
                NodeId = r.NodeId,
                Value = r.Value,
                TimeStamp = r.TimeStamp,
                IsVariableCategory = r.IsVariable,
                DataType = r.DataType,
                Writable = r.Writable
            }).ToList();
            // Read after browsing, because each row is joined to a node in _nodes.
            _plcOpcUaNodes = ReadPlcOpcUaNodes();
        }

        public void Reconnect()
        {
            _session?.Close();
            Connect();
        }

        public void Disconnect()
        {
            _session?.Close();
            _db?.Close();
        }

        /// <summary>
        /// One object per top object of the server, with every node under it.
        /// </summary>
        public List<IExpiObject> GetAllExpiObjects() =>
            _nodes.Where(r => _nodes.All(q => !r.NodeId.StartsWith(q.NodeId + ".")))
                .Select(r => (IExpiObject)new ExpiObject
                {
                    // A node is top when no other node's id plus a dot starts it; for ids M1,
                    // M1.Speed and M1.Motor.On only M1 is top, and its Nodes hold both others:
                    // every descendant, not only children.
                    ExpiObjectName = r.NodeId,
                    Nodes = _nodes.Where(q => q.NodeId.StartsWith(r.NodeId + ".")).Cast<IOpcUaNode>().ToList()
                }).ToList();

        public List<string> GetEditableNodeIds() => _nodes.Where(r => r.IsVariableCategory && r.Writable).Select(r => r.NodeId).ToList();

        /// <summary>
        /// Keys are the names with a dot appended; two top objects with the same name make
        /// ToDictionary throw ArgumentException.
        /// </summary>
        public Dictionary<string, List<IOpcUaNode>> GetUnityData() =>
            GetAllExpiObjects().ToDictionary(r => r.ExpiObjectNameForSearch, r => r.Nodes);

        public List<IPlcOpcUaNode> GetPlcOpcUaNodes() => _plcOpcUaNodes;

        /// <summary>
        /// The value is converted to the variable's type; an unknown node, a value that does not
        /// convert or the server's refusal throws.
        /// </summary>
        public void WriteValue(string nodeId, object value)
        {
            // Only variable nodes qualify, so an object node's id counts as unknown.
            var node = _nodes.FirstOrDefault(r => r.NodeId == nodeId && r.IsVariableCategory)
                ?? throw new ArgumentException($"Unknown OPC UA node {nodeId}");
            // Double and Boolean map to their CLR types and every other data type to string:
            // writing the int 2 to a Double node sends the double 2.0.
            var type = node.DataType == "Double" ? typeof(double) : node.DataType == "Boolean" ? typeof(bool) : typeof(string);
            _session.Write(nodeId, Convert.ChangeType(value, type));
        }

        private List<IPlcOpcUaNode> ReadPlcOpcUaNodes()
        {
            var rows = new List<IPlcOpcUaNode>();
            using (var command = new MySqlCommand("SELECT Endpoint, NodeId, AasProperty, AggrNodeId, IsSensor FROM PlcOpcUaNodes", _db))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var aggrNodeId = reader.GetString(3);
                    var node = _nodes.FirstOrDefault(r => r.NodeId == aggrNodeId);
                    // Rows whose aggregating node id was not browsed are dropped.
                    if (node != null)
                    {
                        rows.Add(new PlcOpcUaNode
                        {
                            Endpoint = reader.GetString(0),
                            NodeId = reader.GetString(1),
                            AasProperty = reader.GetString(2),
                            PlcAggrOpcUaServerNodeId = node,
                            IsSensor = reader.GetBoolean(4)
                        });
                    }
                }
            }
            return rows;
        }

        private void OnValueChanged(NodeInfo change)
        {
            var node = _nodes.FirstOrDefault(r => r.NodeId == change.NodeId);
            if (node == null)
                return;
            // Captured before the overwrite; true.Equals holds only for a boxed bool true, so
            // null, false or the string "True" count as not true.
            var wasTrue = true.Equals(node.Value);
            node.Value = change.Value;
            node.TimeStamp = change.TimeStamp;
            // Raised on every pushed change, even when the value is the same.
            EventManager.Instance.TriggerEvent("onValueForVirtualLineChanged", node);
            // Only a rising edge of a sensor node raises onNewRealProduct: false or null to true
            // does, a repeated true does not. The comparison is by reference and matches because
            // the rows hold the same objects as _nodes.
            if (!wasTrue && true.Equals(node.Value) && _plcOpcUaNodes.Any(r => r.IsSensor && r.PlcAggrOpcUaServerNodeId == node))
            {
                EventManager.Instance.TriggerEvent("onNewRealProduct");
            }
        }
    }
}
