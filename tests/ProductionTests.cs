/*
 * Tests the production scene after a full connection. It covers the behaviours each machine gets
 * and starting virtual production at a spawn point. It also covers sensor values flowing between
 * products and the server, the info panel that lists, filters and saves node values, and the
 * 300-second report. OpenProduction connects and waits a tenth of a second after opening the
 * scene.
 */
using ExpiCore;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class ProductionTests
{
    private static void OpenProduction()
    {
        App.Connect();
        App.Run("click Production", "wait 0.1");
    }

    private static GameObject[] Products(string tag) => GameObject.FindGameObjectsWithTag(tag);

    /// <summary>
    /// Rows are the Item(Clone) children of Content whose label, with a leading "* " removed, is
    /// the node id plus " :"; Single throws when no row or several rows match.
    /// </summary>
    private static TMP_InputField Item(string nodeId) => App.Find<Transform>("Content").Cast<Transform>()
        .Single(r => r.name == "Item(Clone)" && r.GetComponentInChildren<TextMeshProUGUI>().text.Replace("* ", "") == nodeId + " :")
        .GetComponentInChildren<TMP_InputField>();

    [Fact]
    public void Machines_get_their_plug_in_behaviours()
    {
        OpenProduction();
        var conveyor2 = App.Find<Transform>("Line1.Conveyor2");
        Assert.Equal("(0.00, 180.00, 0.00)", conveyor2.eulerAngles.ToString());
        Assert.Equal("Conveyor.BaseClass", conveyor2.GetComponent<MonoBehaviour>().GetType().FullName);
        Assert.True(conveyor2.GetComponent<IWriteItem>().IsOnlyVirtual);
        Assert.Equal("Line1.Conveyor2.", conveyor2.GetComponent<IWriteItem>().ObjectName);
        // Conveyor2 is the virtual-only machine, and its read item lists exactly its editable node
        // ids, in the same order.
        Assert.Equal(OpcUaClientService.Instance._editableNodeIds.Where(r => r.StartsWith("Line1.Conveyor2.")),
            conveyor2.GetComponent<IReadItem>().Nodes.Select(r => r.NodeId));
        // Only the second child gets the Sensor behaviour; the first has none.
        Assert.Equal("Conveyor.Sensor", conveyor2.GetChild(1).GetComponent<MonoBehaviour>().GetType().FullName);
        Assert.Null(conveyor2.GetChild(0).GetComponent<MonoBehaviour>());
        Assert.False(App.Find<Transform>("Line1.Conveyor1").GetComponent<IWriteItem>().IsOnlyVirtual);
    }

    [Fact]
    public void Start_production_needs_the_spawn_point_and_puts_a_virtual_product_there()
    {
        OpenProduction();
        App.Run("click StartProduction");
        Assert.Equal(new[] { "Spawn points are not set!" }, App.Errors);
        Assert.Empty(Products("VirtualProduct"));

        // The spawn fields sit in the panel that VirtualSettings opens, and the product appears
        // exactly at the typed point; a second click hides the panel again.
        App.Run("click VirtualSettings", "type SpawnX 1", "type SpawnY 2", "type SpawnZ 3", "click StartProduction");
        Assert.Equal("(1.00, 2.00, 3.00)", Products("VirtualProduct").Single().transform.position.ToString());
        App.Run("click VirtualSettings");
        Assert.False(App.Find<TMP_InputField>("SpawnX").gameObject.activeInHierarchy);
    }

    [Fact]
    public void A_virtual_product_at_the_sensor_of_a_virtual_machine_is_written_to_the_server()
    {
        OpenProduction();
        var sensor = OpcUaClientService.Instance._unityData["Line1.Conveyor2."].Single(r => r.NodeId == "Line1.Conveyor2.Sensor.Value");
        // This spawn point lies at the sensor of the virtual Conveyor2, so that sensor's node in
        // _unityData turns true with no PLC involved.
        App.Run("click VirtualSettings", "type SpawnX 3.5", "type SpawnY 0.75", "type SpawnZ 0", "click StartProduction");
        App.WaitFor(() => true.Equals(sensor.Value));
        Assert.Equal(true, sensor.Value);
        Assert.Empty(App.Errors);
    }

    [Fact]
    public void A_plc_sensor_turning_true_spawns_one_real_product()
    {
        OpenProduction();
        App.Run("click VirtualSettings", "type SpawnY 1");
        App.Plc("Line1.Conveyor1.Sensor.Value", "true");
        App.WaitFor(() => Products("RealProduct").Length == 1);
        // A repeated true and a true on Conveyor2 spawn nothing; only a false-to-true change of
        // Conveyor1's sensor does, so the count reaches 2 only after false and then true.
        App.Plc("Line1.Conveyor1.Sensor.Value", "true");
        App.Plc("Line1.Conveyor2.Sensor.Value", "true");
        App.Run("wait 0.5");
        Assert.Single(Products("RealProduct"));
        App.Plc("Line1.Conveyor1.Sensor.Value", "false");
        App.Plc("Line1.Conveyor1.Sensor.Value", "true");
        App.WaitFor(() => Products("RealProduct").Length == 2);
        Assert.Equal(2, Products("RealProduct").Length);
    }

    [Fact]
    public void Server_changes_reach_the_read_items_and_the_open_info_panel()
    {
        OpenProduction();
        // "type Filter" with no text clears the filter, so the Speed row is listed.
        App.Run("pick Line1.Conveyor1", "type Filter");
        App.Plc("Line1.Conveyor1.Speed.Value", "3.5");
        // The PLC's 3.5 reaches both the open panel's field and the machine's read item.
        App.WaitFor(() => Item("Line1.Conveyor1.Speed.Value").text == "3.5");
        Assert.Equal("3.5", Item("Line1.Conveyor1.Speed.Value").text);
        var machine = App.Find<Transform>("Line1.Conveyor1").GetComponent<IReadItem>();
        Assert.Equal(3.5, machine.Nodes.Single(r => r.NodeId == "Line1.Conveyor1.Speed.Value").Value);
    }

    [Fact]
    public void The_info_panel_lists_filters_saves_edits_and_closes()
    {
        OpenProduction();
        App.Run("pick Line1.Conveyor1");
        Assert.Equal("Conveyor1\n(Line1.Conveyor1)", App.Text("InfoTitle").Replace("\r", ""));
        Assert.Equal(22, App.Find<Transform>("Content").Cast<Transform>().Count(r => r.name == "Item(Clone)" && r.gameObject.activeSelf));
        App.Run("type Filter speed");
        // The filter "speed" leaves 2 of the 22 rows active.
        Assert.Equal(2, App.Find<Transform>("Content").Cast<Transform>().Count(r => r.name == "Item(Clone)" && r.gameObject.activeSelf));
        // The node without .Value is listed read-only.
        Assert.False(Item("Line1.Conveyor1.Speed").interactable);

        // Setting the text fires onValueChanged as typing would, before Save writes the value.
        Item("Line1.Conveyor1.Speed.Value").text = "4.25";
        App.Run("click Save");
        App.WaitFor(() => 4.25.Equals(OpcUaClientService.Instance._unityData["Line1.Conveyor1."].Single(r => r.NodeId == "Line1.Conveyor1.Speed.Value").Value));
        Assert.Empty(App.Errors);
        Item("Line1.Conveyor1.Speed.Value").text = "abc";
        // Text that does not convert adds exactly one error on Save.
        App.Run("click Save");
        Assert.Single(App.Errors);

        // OK hides the scroll view and removes every listed row.
        App.Run("click OK");
        Assert.False(App.Find<Transform>("Scroll View").gameObject.activeSelf);
        Assert.DoesNotContain(App.Find<Transform>("Content").Cast<Transform>(), r => r.name == "Item(Clone)");
    }

    [Fact]
    public void Every_300_seconds_the_product_count_and_the_ai_services_are_reported()
    {
        OpenProduction();
        // Nothing is reported after 299 seconds; the 300th second triggers the report, and the AI
        // service line can come later, hence the wait.
        App.Run("skip 299");
        Assert.DoesNotContain(App.Notifications, r => r.StartsWith("Produced"));
        App.Run("skip 1");
        App.WaitFor(() => App.Notifications.Any(r => r.StartsWith("AI service")));
        Assert.Contains("Produced: 0 (R) and 0 (V)", App.Notifications);
        Assert.Contains("AI service: data checked, 2 PLC OPC UA nodes", App.Notifications);
    }
}
