/*
 * Tests the OPC UA client service. A connection loads objects, nodes, editable ids, per-object
 * data and PLC nodes, and writes two XML files with their hashes. Other cases cover a failing
 * database login, a write that comes back as a change event and rejected writes. The last ones are
 * the session-loss error after a failed and then a good connect, and reconnecting after a server
 * reset.
 */
using ExpiCore;
using ExpiCore.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class OpcUaTests
{
    private static OpcUaClientService Service => OpcUaClientService.Instance;

    [Fact]
    public void Connect_loads_the_objects_and_writes_both_files_with_their_hashes()
    {
        App.Connect(aasx: false);
        Assert.Contains("Success Aggr OpcUa server connected", App.Notifications);
        Assert.Equal(new[] { "Line1.Conveyor1", "Line1.Conveyor2" }, Service._expiObjects.Select(r => r.ExpiObjectName));
        var nodes = Service._expiObjects[0].Nodes;
        // Conveyor1 has 22 nodes; a node without the .Value suffix carries no value and is not a
        // variable.
        Assert.Equal(22, nodes.Count);
        Assert.Null(nodes.Single(r => r.NodeId == "Line1.Conveyor1.Speed").Value);
        Assert.False(nodes.Single(r => r.NodeId == "Line1.Conveyor1.Speed").IsVariableCategory);
        Assert.Equal("/aasx/Conveyor1/Conveyor.dll", nodes.Single(r => r.NodeId == "Line1.Conveyor1.Dll.Value").Value);
        // PositionX values are editable but IsOnlyVirtual is not, so it is absent from the
        // editable ids.
        Assert.Contains("Line1.Conveyor2.PositionX.Value", Service._editableNodeIds);
        Assert.DoesNotContain("Line1.Conveyor2.IsOnlyVirtual.Value", Service._editableNodeIds);
        // _unityData is keyed by the object name plus a trailing dot and holds the same nodes as
        // that object.
        Assert.Equal(nodes, Service._unityData["Line1.Conveyor1."]);
        // Exactly one of the two PLC nodes is a sensor, mapped to Conveyor1's Sensor.Value.
        var sensor = Service._plcOpcUaNodes.Single(r => r.IsSensor);
        Assert.Equal("Line1.Conveyor1.Sensor.Value", sensor.PlcAggrOpcUaServerNodeId.NodeId);
        Assert.Equal(2, Service._plcOpcUaNodes.Count);

        var expiObjects = File.ReadAllText(Path.Combine(App.Resources, "AIService", "expiObjects.xml"));
        Assert.Contains("<ExpiObjectName>Line1.Conveyor2</ExpiObjectName>", expiObjects);
        // Each hash is computed over the file's full text as written.
        Assert.Equal(HashService.Instance.ComputeHashCode(expiObjects), Service._expiObjectsHash);
        var plcNodes = File.ReadAllText(Path.Combine(App.Resources, "AIService", "plcOpcUaNodes.xml"));
        Assert.Contains("<AasProperty>Speed</AasProperty>", plcNodes);
        Assert.Equal(HashService.Instance.ComputeHashCode(plcNodes), Service._plcOpcUaNodesHash);
    }

    [Fact]
    public void A_wrong_database_password_is_an_error_and_unlocks_the_fields()
    {
        App.Reset(password: "wrong");
        App.Run("click ConnectOpcUa");
        App.WaitFor(() => App.Errors.Any());
        Assert.Equal(new[] { "Connection to DB failed!" }, App.Errors);
        Assert.True(App.Find<TMPro.TMP_InputField>("DbPassword").interactable);
        Assert.True(App.Enabled("ConnectOpcUa"));
        Assert.False(Service._opcUaServerConnected);
    }

    [Fact]
    public void A_write_comes_back_as_a_value_change()
    {
        App.Connect(aasx: false);
        var changes = new List<IOpcUaNode>();
        Action<object> listener = r => changes.Add((IOpcUaNode)r);
        EventManager.Instance.StartListening("onValueForVirtualLineChanged", listener);
        // The string "1.75" is written, but the change arrives as the double 1.75, converted to
        // the node's type.
        Service._opcUaClientInstance.WriteValue("Line1.Conveyor1.Speed.Value", "1.75");
        App.WaitFor(() => changes.Any());
        // The listener is removed so that it collects nothing in later tests.
        EventManager.Instance.StopListening("onValueForVirtualLineChanged", listener);

        Assert.Equal(1.75, changes.Single().Value);
        Assert.Equal(1.75, Service._unityData["Line1.Conveyor1."].Single(r => r.NodeId == "Line1.Conveyor1.Speed.Value").Value);
    }

    [Fact]
    public void Unknown_nodes_values_that_do_not_convert_and_refused_writes_throw()
    {
        App.Connect(aasx: false);
        var client = Service._opcUaClientInstance;
        // There are four failures, each with its own exception type: text that is not a number, an
        // unknown object, a node without .Value, and a node the server refuses to write.
        Assert.Throws<FormatException>(() => client.WriteValue("Line1.Conveyor1.Speed.Value", "abc"));
        Assert.Throws<ArgumentException>(() => client.WriteValue("Line1.Conveyor9.Speed.Value", "1"));
        Assert.Throws<ArgumentException>(() => client.WriteValue("Line1.Conveyor1.Speed", "1"));
        Assert.Throws<OpcUa.ServiceException>(() => client.WriteValue("Line1.Conveyor1.IsOnlyVirtual.Value", true));
    }

    [Fact]
    public void A_lost_session_is_reported_once_after_a_failed_connect()
    {
        App.Reset();
        // Nothing listens on 4841, so this first connect fails with one error.
        App.Run("type OpcUaServerPath opc.tcp://localhost:4841", "click ConnectOpcUa");
        App.WaitFor(() => App.Errors.Any());
        App.Run("type OpcUaServerPath opc.tcp://localhost:4840", "click ConnectOpcUa");
        App.WaitFor(() => Service._opcUaServerConnected);
        // Resetting the servers drops the live session; the half-second wait gives a duplicate
        // report time to appear before the test checks that only one followed.
        App.Run("click Reset");
        App.WaitFor(() => App.Errors.Length > 1);
        App.Run("wait 0.5");
        Assert.Equal(new[] { "The OPC UA server closed the session" }, App.Errors.Skip(1));
    }

    [Fact]
    public void Reconnect_after_the_servers_restarted()
    {
        App.Connect();
        var before = Service._expiObjects;
        App.ResetServers();
        Assert.False(App.Enabled("Production"));
        App.Run("click ReconnectOpcUa");
        App.WaitFor(() => App.Notifications.Contains("Success Aggr OpcUa server reconnect"));
        // Reconnecting loads a new object list instead of keeping the old one.
        Assert.NotSame(before, Service._expiObjects);
        App.Run("click ReconnectAasx");
        App.WaitFor(() => App.Enabled("Production"));
        Assert.Contains("Success AASX Repo reconnect", App.Notifications);
    }
}
