/*
 * Concrete node, object and PLC-node types that OpcUaClient fills. Internal setters keep the
 * identifying members settable only inside this assembly, while Value and TimeStamp stay public
 * for pushed updates. DataType and Writable are internal and feed WriteValue and
 * GetEditableNodeIds.
 */
using ExpiCore;
using System;
using System.Collections.Generic;

namespace OpcUaClientLib
{
    public class OpcUaNode : IOpcUaNode
    {
        public string NodeId { get; internal set; }
        public object Value { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsVariableCategory { get; internal set; }
        internal string DataType { get; set; }
        internal bool Writable { get; set; }
    }

    public class ExpiObject : IExpiObject
    {
        public string ExpiObjectName { get; internal set; }
        /// <summary>
        /// The added dot makes prefix matches exact: "M1." matches "M1.Speed" but not "M10.Speed".
        /// </summary>
        public string ExpiObjectNameForSearch => ExpiObjectName + ".";
        public List<IOpcUaNode> Nodes { get; internal set; }
    }

    public class PlcOpcUaNode : IPlcOpcUaNode
    {
        public string Endpoint { get; internal set; }
        public string NodeId { get; internal set; }
        public string AasProperty { get; internal set; }
        public IOpcUaNode PlcAggrOpcUaServerNodeId { get; internal set; }
        public bool IsSensor { get; internal set; }
    }
}
