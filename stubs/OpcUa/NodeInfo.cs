// Stand-in for the OPC UA stack: a node as the line protocol carries it. One line per node, tab
// separated: id, parent id, data type ("Object" for object nodes, else Double, Boolean or String),
// writable (1/0), time stamp, value.
using System;
using System.Globalization;

namespace OpcUa
{
    public sealed class NodeInfo
    {
        public string NodeId { get; set; }
        public string ParentId { get; set; } = "";
        public string DataType { get; set; } = "Object";
        public bool Writable { get; set; }
        public DateTime TimeStamp { get; set; } = DateTime.UtcNow;
        public object Value { get; set; }

        public bool IsVariable => DataType != "Object";

        public string ToLine() => string.Join("\t", NodeId, ParentId, DataType, Writable ? "1" : "0",
            TimeStamp.ToString("o", CultureInfo.InvariantCulture), Format(Value));

        public static NodeInfo Parse(string line)
        {
            var f = line.Split('\t', 6);
            TryParseValue(f[2], f[5], out var value);
            return new NodeInfo
            {
                NodeId = f[0],
                ParentId = f[1],
                DataType = f[2],
                Writable = f[3] == "1",
                TimeStamp = DateTime.Parse(f[4], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                Value = value
            };
        }

        public static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

        /// <summary>
        /// False when the text is not a value of the type.
        /// </summary>
        public static bool TryParseValue(string dataType, string text, out object value)
        {
            value = null;
            switch (dataType)
            {
                case "Double":
                    var isDouble = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d);
                    value = d;
                    return isDouble;
                case "Boolean":
                    var isBool = bool.TryParse(text, out var b);
                    value = b;
                    return isBool;
                case "String":
                    value = text;
                    return true;
                default:
                    return dataType == "Object";
            }
        }
    }
}
