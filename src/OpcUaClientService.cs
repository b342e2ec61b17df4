/*
 * Process-wide holder of the OPC UA client and the data it pulls. Connecting builds the client,
 * hooks its error event, opens the DB connection and then the OPC UA connection, and downloads
 * objects, editable node ids, Unity data and PLC nodes. The objects and PLC nodes are also written
 * as XML under the resources AIService folder, and a hash of each file's text is kept. Reconnect
 * repeats the download, and client errors are passed to the notification service on Unity's main
 * thread.
 */
using ExpiCore;
using ExpiCore.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class OpcUaClientService
{
    /// <summary>
    /// Created lazily by Instance.
    /// </summary>
    private static OpcUaClientService _opcUaClientServiceInstance = null;
    private static readonly object _padlock = new object();

    internal string _opcUaServerUrl;
    internal bool _opcUaServerConnected;
    internal bool _opcUaServerReconnectActive;
    internal IOpcUaClient _opcUaClientInstance;
    internal string _expiObjectsHash;
    internal List<string> _editableNodeIds;
    internal List<IExpiObject> _expiObjects = new List<IExpiObject>();
    internal Dictionary<string, List<IOpcUaNode>> _unityData = new Dictionary<string, List<IOpcUaNode>>();
    internal List<IPlcOpcUaNode> _plcOpcUaNodes;
    internal string _plcOpcUaNodesHash;

    public OpcUaClientService()
    {
    }

    /// <summary>
    /// Uses double-checked locking. The unlocked check skips the lock once the instance exists, and
    /// the check inside the lock stops two threads that both saw null from each creating an
    /// instance.
    /// </summary>
    public static OpcUaClientService Instance
    {
        get
        {
            if (_opcUaClientServiceInstance == null)
            {
                lock (_padlock)
                {
                    if (_opcUaClientServiceInstance == null)
                    {
                        _opcUaClientServiceInstance = new OpcUaClientService();
                    }
                }
            }
            return _opcUaClientServiceInstance;
        }
    }

    /// <summary>
    /// The error listener is registered before anything connects, so errors raised during
    /// connecting are reported; one left by an earlier failed connect is removed first. A failed DB
    /// connection throws before the OPC UA Connect is ever called.
    /// </summary>
    internal void ConnectToOpcUaAggrServer(string opcUaAggrServerPath, string dbServer, string dbInstance, string uname, string upswd)
    {
        // The client is replaced on every call, before the DB check, so a failed DB connection
        // still leaves the new client in this field.
        _opcUaClientInstance = new OpcUaClientLib.OpcUaClient(opcUaAggrServerPath, Path.Combine(Expi40StateHolder.Instance._resourcesPath, "clientConfig"));
        EventManager.Instance.StopListening("onOpcUaClientEventError", (param) => OnOpcUaClientError((Exception)param));
        EventManager.Instance.StartListening("onOpcUaClientEventError", (param) => OnOpcUaClientError((Exception)param));
        if (!Instance._opcUaClientInstance.ConnectDb(dbServer, dbInstance, uname, upswd))
        {
            EventManager.Instance.StopListening("onOpcUaClientEventError", (param) => OnOpcUaClientError((Exception)param));
            throw new Exception("Connection to DB failed!");
        }
        Instance._opcUaClientInstance.Connect();
        DoAfterSuccessfulConnection();
    }

    /// <summary>
    /// Overwrites every cached collection from the client. Then, for each of the two files, it
    /// deletes the old copy, serializes the new list and hashes the text read back from disk, so
    /// each hash matches the file exactly as written.
    /// </summary>
    private void DoAfterSuccessfulConnection()
    {
        Instance._expiObjects = Instance._opcUaClientInstance.GetAllExpiObjects();
        Instance._editableNodeIds = Instance._opcUaClientInstance.GetEditableNodeIds();
        Instance._unityData = Instance._opcUaClientInstance.GetUnityData();
        Instance._plcOpcUaNodes = Instance._opcUaClientInstance.GetPlcOpcUaNodes();

        string expiObjectsPath = Path.Combine(Expi40StateHolder.Instance._resourcesPath, "AIService", "expiObjects.xml");
        if (File.Exists(expiObjectsPath)) File.Delete(expiObjectsPath);
        // A null node value is stored as an empty string, and any other value is stored through
        // ToString.
        var expiObjectsSerialization = Instance._expiObjects.Select(item => new ExpiObjectSerialization()
        {
            ExpiObjectName = item.ExpiObjectName,
            ExpiObjectNameForSearch = item.ExpiObjectNameForSearch,
            Nodes = item.Nodes.Select(node => new OpcUaNodeSerialization()
            {
                NodeId = node.NodeId,
                Value = node.Value != null ? node.Value.ToString() : string.Empty,
                TimeStamp = node.TimeStamp,
                IsVariableCategory = node.IsVariableCategory
            }).ToList()
        }).ToList();
        SerializationService.Instance.Serialize(expiObjectsPath, expiObjectsSerialization);
        using (StreamReader reader = new StreamReader(expiObjectsPath))
        {
            _expiObjectsHash = HashService.Instance.ComputeHashCode(reader.ReadToEnd());
        }

        string plcOpcUaNodesPath = Path.Combine(Expi40StateHolder.Instance._resourcesPath, "AIService", "plcOpcUaNodes.xml");
        if (File.Exists(plcOpcUaNodesPath)) File.Delete(plcOpcUaNodesPath);
        // Only the node id, timestamp and category of the aggregated server node are copied, so
        // its value is not written.
        var plcOpcUaNodesSerialization = Instance._plcOpcUaNodes.Select(item => new PlcOpcUaNodeSerialization()
        {
            Endpoint = item.Endpoint,
            NodeId = item.NodeId,
            AasProperty = item.AasProperty,
            PlcAggrOpcUaServerNodeId = new OpcUaNodeSerialization() { NodeId = item.PlcAggrOpcUaServerNodeId.NodeId, TimeStamp = item.PlcAggrOpcUaServerNodeId.TimeStamp, IsVariableCategory = item.PlcAggrOpcUaServerNodeId.IsVariableCategory },
            IsSensor = item.IsSensor
        }).ToList();
        SerializationService.Instance.Serialize(plcOpcUaNodesPath, plcOpcUaNodesSerialization);
        using (StreamReader reader = new StreamReader(plcOpcUaNodesPath))
        {
            _plcOpcUaNodesHash = HashService.Instance.ComputeHashCode(reader.ReadToEnd());
        }
    }

    /// <summary>
    /// Does not report the error right away. The dispatcher queues AddError to run on Unity's main
    /// thread.
    /// </summary>
    private void OnOpcUaClientError(Exception param)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(delegate ()
        {
            NotificationHandlingService.Instance.AddError(param);
        });
    }

    /// <summary>
    /// Works on the existing client, so ConnectToOpcUaAggrServer has to have run first or the field
    /// is null. The cached lists and both hashes are then refreshed just as after the first
    /// connect.
    /// </summary>
    internal void Reconnect()
    {
        Instance._opcUaClientInstance.Reconnect();
        DoAfterSuccessfulConnection();
    }

    internal void Disconnect()
    {
        EventManager.Instance.StopListening("onOpcUaClientEventError", (param) => OnOpcUaClientError((Exception)param));
        Instance._opcUaClientInstance.Disconnect();
    }
}
