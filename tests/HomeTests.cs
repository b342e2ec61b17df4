/*
 * Tests the home scene. It covers the error and info counters and the list they switch, and a
 * notification script that catches up when it is re-enabled. It also covers the settings window,
 * translation, and the rule that connecting needs a server reset and every field. Most cases only
 * restart the program; the scene and close cases connect first.
 */
using ExpiCore;
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class HomeTests
{
    [Fact]
    public void Counters_count_and_the_list_switches_between_errors_and_information()
    {
        App.Restart();
        NotificationHandlingService.Instance.AddError(new Exception("boom"));
        NotificationHandlingService.Instance.AddNotification("hello");
        Assert.Equal("E: 1", App.Text("ErrorsLabel"));
        Assert.Equal("I: 1", App.Text("InfosLabel"));

        // Errors shows the error list and Infos switches it to information; a second Infos click
        // hides the list.
        App.Run("click Errors");
        Assert.Contains("]: boom", App.Text("NotifContent"));
        App.Run("click Infos");
        Assert.Contains("]: hello", App.Text("NotifContent"));
        Assert.DoesNotContain("boom", App.Text("NotifContent"));
        App.Run("click Infos");
        Assert.False(App.Find<TMPro.TextMeshProUGUI>("NotifContent").gameObject.activeInHierarchy);

        // 99 more errors make 100 in total, and the label caps its count at 99+.
        Enumerable.Range(0, 99).ToList().ForEach(r => NotificationHandlingService.Instance.AddError(new Exception("more")));
        Assert.Equal("E: 99+", App.Text("ErrorsLabel"));
    }

    [Fact]
    public void A_disabled_script_no_longer_hears_its_event()
    {
        App.Restart();
        var notifications = App.Find<NotificationHandlingScript>("Notifications").gameObject;
        // While the object is inactive, the label keeps its old count; reactivating it shows the
        // error added meanwhile.
        notifications.SetActive(false);
        NotificationHandlingService.Instance.AddError(new Exception("while disabled"));
        Assert.Equal("E: 0", App.Text("ErrorsLabel"));

        notifications.SetActive(true);
        Assert.Equal("E: 1", App.Text("ErrorsLabel"));
    }

    [Fact]
    public void Settings_window_toggles()
    {
        App.Restart();
        Assert.False(App.Find<Transform>("SettingsWin").gameObject.activeSelf);
        App.Run("click Settings");
        Assert.True(App.Find<Transform>("SettingsWin").gameObject.activeSelf);
        App.Run("click Settings");
        Assert.False(App.Find<Transform>("SettingsWin").gameObject.activeSelf);
    }

    [Fact]
    public void Language_changes_every_label_and_an_unknown_key_shows_itself()
    {
        App.Restart();
        App.Run("click Settings", "click DE");
        Assert.Equal("Einstellungen", App.Text("Settings_TA"));
        Assert.Equal("Sprache", App.Text("Language_TA"));
        App.Run("click SK");
        Assert.Equal("Expi 4.0 digitálne dvojča", App.Text("Title_TA"));
        Assert.Equal("Missing_TA", Translator.Instance.GetValue("Missing_TA"));
        App.Run("click EN");
        Assert.Equal("Settings", App.Text("Settings_TA"));
    }

    [Fact]
    public void Connect_is_possible_only_after_a_reset_with_every_field_filled()
    {
        App.Restart();
        // Every field is filled, but no reset has run yet, so connecting stays locked.
        App.Run("click Settings", "type DbServer localhost", "type DbInstance expi40", "type DbUser expi", "type DbPassword expi",
            "type OpcUaServerPath opc.tcp://localhost:4840");
        Assert.False(App.Enabled("ConnectOpcUa"));

        App.Reset();
        Assert.True(App.Enabled("ConnectOpcUa"));
        Assert.False(App.Enabled("ConnectAasx"));
        Assert.False(App.Enabled("Design"));
        // Clearing a single field locks connecting again.
        App.Run("type DbUser");
        Assert.False(App.Enabled("ConnectOpcUa"));
    }

    [Fact]
    public void Scene_buttons_open_design_and_production_and_home_returns()
    {
        App.Connect();
        App.Run("click Design");
        Assert.Equal("DesignScene", Engine.SceneName);
        App.Run("click Home");
        Assert.Equal("HomeScene", Engine.SceneName);
        // Coming back home keeps the server URL that was typed before leaving.
        Assert.Equal("opc.tcp://localhost:4840", App.Find<TMPro.TMP_InputField>("OpcUaServerPath").text);
        App.Run("click Production");
        Assert.Equal("ProductionScene", Engine.SceneName);
    }

    [Fact]
    public void Close_disconnects_and_quits()
    {
        App.Connect(aasx: false);
        App.Run("click Close");
        Assert.True(Application.QuitRequested);
        // After Close, the client's writes fail, which shows that the OPC UA session was closed.
        Assert.ThrowsAny<Exception>(() => OpcUaClientService.Instance._opcUaClientInstance.WriteValue("Line1.Conveyor1.Speed.Value", 1.0));
    }
}
