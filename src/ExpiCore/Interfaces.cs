using System;
using System.Collections.Generic;

namespace ExpiCore
{
    public interface INotificationItem
    {
        DateTime Time { get; }
        string Text { get; }
    }

    /// <summary>
    /// A node of the OPC UA server: an object (Value null) or a variable.
    /// </summary>
    public interface IOpcUaNode
    {
        string NodeId { get; }
        object Value { get; set; }
        DateTime TimeStamp { get; set; }
        bool IsVariableCategory { get; }
    }

    /// <summary>
    /// A top object of the server (a machine) with every node under it.
    /// </summary>
    public interface IExpiObject
    {
        string ExpiObjectName { get; }
        string ExpiObjectNameForSearch { get; }
        List<IOpcUaNode> Nodes { get; }
    }

    /// <summary>
    /// A row of table PlcOpcUaNodes joined to the aggregating server's node it names.
    /// </summary>
    public interface IPlcOpcUaNode
    {
        string Endpoint { get; }
        string NodeId { get; }
        string AasProperty { get; }
        IOpcUaNode PlcAggrOpcUaServerNodeId { get; }
        bool IsSensor { get; }
    }

    public interface IOpcUaClient
    {
        bool ConnectDb(string server, string instance, string user, string password);
        void Connect();
        void Reconnect();
        void Disconnect();
        List<IExpiObject> GetAllExpiObjects();
        List<string> GetEditableNodeIds();
        Dictionary<string, List<IOpcUaNode>> GetUnityData();
        List<IPlcOpcUaNode> GetPlcOpcUaNodes();
        void WriteValue(string nodeId, object value);
    }

    /// <summary>
    /// A machine behaviour that is given the machine's editable nodes and their server changes.
    /// </summary>
    public interface IReadItem
    {
        List<IOpcUaNode> Nodes { get; set; }
    }

    /// <summary>
    /// A machine behaviour that reports changes with "onWriteItemValueChanged".
    /// </summary>
    public interface IWriteItem
    {
        bool IsOnlyVirtual { get; set; }
        string ObjectName { get; set; }
    }

    public interface IWriteItemPassedData
    {
        string ObjectName { get; }
        string Property { get; }
        object Value { get; }
    }
}
