/*
 * Plain data classes with public setters that mirror the node, object and PLC-node interfaces;
 * Value is held as a string, and a PLC row nests a whole OpcUaNodeSerialization for its
 * aggregating node.
 */
using System;
using System.Collections.Generic;

namespace ExpiCore.Serialization
{
    public class OpcUaNodeSerialization
    {
        public string NodeId { get; set; }
        public string Value { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsVariableCategory { get; set; }
    }

    public class ExpiObjectSerialization
    {
        public string ExpiObjectName { get; set; }
        public string ExpiObjectNameForSearch { get; set; }
        public List<OpcUaNodeSerialization> Nodes { get; set; }
    }

    public class PlcOpcUaNodeSerialization
    {
        public string Endpoint { get; set; }
        public string NodeId { get; set; }
        public string AasProperty { get; set; }
        public OpcUaNodeSerialization PlcAggrOpcUaServerNodeId { get; set; }
        public bool IsSensor { get; set; }
    }
}
