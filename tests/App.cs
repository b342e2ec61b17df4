/*
 * Drives the program through the host's typed commands (click, type, wait and the like) and reads
 * back its state for the tests. Restart clears the three service singletons and the notification
 * lists before Host.Start. Reset restarts and then resets the servers and fills the settings
 * fields. Connect builds on Reset to reach a connected state. WaitFor polls by running short waits
 * so frames keep advancing. Tests run one at a time because they share these static singletons.
 */
using ExpiCore;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the program as the example does, through its typed commands.
/// </summary>
internal static class App
{
    public static string Resources => Expi40StateHolder.Instance._resourcesPath;

    public static void Run(params string[] commands) => commands.ToList().ForEach(r => Host.Execute(r));

    /// <summary>
    /// A new start of the program: its singletons anew, HomeScene loaded.
    /// </summary>
    public static void Restart()
    {
        try
        {
            // Any exception is swallowed, so a restart also works when nothing was connected.
            OpcUaClientService.Instance.Disconnect();
        }
        catch (Exception)
        {
        }
        foreach (var type in new[] { typeof(OpcUaClientService), typeof(AasxRepoService), typeof(Expi40StateHolder) })
        {
            // Nulls the first private static field whose type is the class itself; First throws if
            // a class has no such field.
            type.GetFields(BindingFlags.NonPublic | BindingFlags.Static).First(r => r.FieldType == type).SetValue(null, null);
        }
        NotificationHandlingService.Instance.Errors.Clear();
        NotificationHandlingService.Instance.Notifications.Clear();
        Host.Start();
    }

    /// <summary>
    /// Restart, reset the servers and fill in the connection fields.
    /// </summary>
    public static void Reset(string password = "expi")
    {
        Restart();
        ResetServers();
        Run("click Settings", "type DbServer localhost", "type DbInstance expi40", "type DbUser expi", "type DbPassword " + password,
            "type OpcUaServerPath opc.tcp://localhost:4840");
    }

    public static void ResetServers()
    {
        Run("click Reset", "wait 0.5");
        // 4840 matches the opc.tcp URL and 51310 the AASX repository URL; a port counts as ready
        // once a TCP connect succeeds.
        WaitFor(() => Listening(4840) && Listening(51310));
    }

    public static void Connect(bool aasx = true)
    {
        Reset();
        Run("click ConnectOpcUa");
        WaitFor(() => OpcUaClientService.Instance._opcUaServerConnected);
        if (aasx)
        {
            Run("type AasxRepoUrl http://localhost:51310", "click ConnectAasx");
            WaitFor(() => AasxRepoService.Instance._aasxRepoConnected);
        }
    }

    public static void WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        // Gives up silently after 15 seconds of real time, and the caller's assertions then report
        // the failure.
        while (!condition() && watch.Elapsed.TotalSeconds < 15)
            Run("wait 0.05");
    }

    /// <summary>
    /// A PLC of the line writes one value through the server.
    /// </summary>
    public static void Plc(string nodeId, string value)
    {
        // Runs the PlugAndProduce tool from the resources under the dotnet host and waits for it;
        // a nonzero exit code fails the test.
        var plc = Process.Start("dotnet", $"{Path.Combine(Resources, "PlugAndProduce", "PlugAndProduce.dll")} write opc.tcp://localhost:4840 {nodeId} {value}");
        plc.WaitForExit();
        Assert.Equal(0, plc.ExitCode);
    }

    public static T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>(true).FirstOrDefault(r => r.name == name);

    public static string Text(string name) => Find<TextMeshProUGUI>(name).text;

    /// <summary>
    /// A button counts as enabled only when it is interactable and active in the hierarchy; an
    /// unknown name makes Find return null, so this throws.
    /// </summary>
    public static bool Enabled(string button) => Find<Button>(button).interactable && Find<Button>(button).gameObject.activeInHierarchy;

    public static string[] Errors => NotificationHandlingService.Instance.Errors.Select(r => r.Text).ToArray();

    public static string[] Notifications => NotificationHandlingService.Instance.Notifications.Select(r => r.Text).ToArray();

    private static bool Listening(int port)
    {
        try
        {
            using (new TcpClient("localhost", port))
                return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
