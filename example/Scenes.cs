/*
 * Builds the three scenes in code: Register hands each scene name and its builder to
 * Engine.RegisterScene, and each builder creates GameObjects, adds the controller scripts, wires
 * button clicks to their methods and fills private fields by reflection with Set. The helpers
 * build on one another: Ui makes a RectTransform child, Text and Field add components to one, Btn
 * adds a label child, and ScriptBtn adds a script whose method handles the click. Common gives
 * each scene its canvas, notification panel, Close button and dispatcher, and Design and
 * Production add the main camera with a ground plane.
 */
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// HomeScene, DesignScene and ProductionScene as Unity's scene files hold them: the objects, the
/// scripts on them with their serialized fields, and the buttons' clicks.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("HomeScene", Home);
        Engine.RegisterScene("DesignScene", Design);
        Engine.RegisterScene("ProductionScene", Production);
    }

    /// <summary>
    /// HomeScene gets no Home button; the settings window is a child of the canvas and holds the
    /// language buttons and the four database fields.
    /// </summary>
    private static void Home()
    {
        var canvas = Common(false);
        var home = canvas.gameObject.AddComponent<HomeCanvasController>();
        Text("Title_TA", canvas, "Expi 4.0 digital twin");
        Btn("Settings", canvas, home.OnSettingsPressed, "Settings_TA");
        var settings = Ui("SettingsWin", canvas);
        Text("Language_TA", settings, "Language");
        Btn("SK", settings, home.OnSkLang);
        Btn("EN", settings, home.OnEnLang);
        Btn("DE", settings, home.OnDeLang);
        Text("OpcUaServer_TA", canvas, "Aggregating OPC UA server");
        var connectOpcUa = Btn("ConnectOpcUa", canvas, home.ConnectToAggrOpcUaServerAsync, "Connect_TA");
        Text("AasxRepo_TA", canvas, "AASX repository");
        var connectAasx = Btn("ConnectAasx", canvas, home.ConnectAasxRepoAsync, "Connect_TA");
        // Both Connect buttons start non-interactable, so the host's click command refuses them
        // until interactable is set again.
        connectOpcUa.interactable = connectAasx.interactable = false;
        Btn("Reset", canvas, home.ResetServers, "Reset_TA");
        Set(home, "_settingsWin", settings.gameObject,
            "_opcUaAggrServerPath", Field("OpcUaServerPath", canvas),
            "_connectOpcUaAggrServer", connectOpcUa,
            "_reconnectOpcUaAggrServer", Btn("ReconnectOpcUa", canvas, home.ReconnectAggrOpcUaServerAsync, "Reconnect_TA"),
            "_aasxRepoUrl", Field("AasxRepoUrl", canvas),
            "_connectAasxRepo", connectAasx,
            "_reconnectAasxRepo", Btn("ReconnectAasx", canvas, home.ReconnectAasxRepoAsync, "Reconnect_TA"),
            "_designScene", ScriptBtn<SceneButton>("Design", canvas, r => r.OnClick).GetComponent<Button>(),
            "_productionScene", ScriptBtn<SceneButton>("Production", canvas, r => r.OnClick).GetComponent<Button>(),
            "_dbServer", Field("DbServer", settings, "DbServer_TA"),
            "_dbInstance", Field("DbInstance", settings, "DbInstance_TA"),
            "_dbUName", Field("DbUser", settings, "DbUser_TA"),
            "_dbUPswd", Field("DbPassword", settings, "DbPassword_TA"));
    }

    private static void Design()
    {
        var camera = MainCamera();
        // CameraController, CharacterController and Camera all sit on the one camera object.
        Set(camera.AddComponent<CameraController>(), "_controller", camera.AddComponent<CharacterController>(), "_mainCam", camera.GetComponent<Camera>());
        var canvas = Common(true);
        var design = canvas.gameObject.AddComponent<DesignController>();
        Set(design, "_name", Text("SelectedName", canvas));
        foreach (var field in new[] { "Pos", "Rot", "Scale" }.SelectMany(r => new[] { "X", "Y", "Z" }.Select(q => r + q)))
        {
            // Moves the axis letter to the front of the field name: "RotY" gives "_yAxisRot",
            // "ScaleZ" gives "_zAxisScale".
            Set(design, $"_{char.ToLower(field.Last())}Axis{field.Substring(0, field.Length - 1)}", Field(field, canvas));
        }
    }

    private static void Production()
    {
        MainCamera();
        // The controller lives on its own root object; Set is called here as an extension method.
        new GameObject("ProductionController").AddComponent<ProductionController>().Set("_realProduct", Product("RealProduct"));
        var canvas = Common(true);
        var settings = Ui("VirtualProductionSettings", canvas);
        Set(canvas.gameObject.AddComponent<ProductionCanvasController>(),
            "_spawnX", Field("SpawnX", settings, "SpawnX_TA"), "_spawnY", Field("SpawnY", settings, "SpawnY_TA"), "_spawnZ", Field("SpawnZ", settings, "SpawnZ_TA"));
        Set(ScriptBtn<ShowVirtualProductionSettings>("VirtualSettings", canvas, r => r.OnClick), "_virtualProductionSettings", settings.gameObject);
        ScriptBtn<StartProduction>("StartProduction", canvas, r => r.OnClick).product = Product("VirtualProduct");

        var info = canvas.gameObject.AddComponent<InfoPanelController>();
        var scrollView = Ui("Scroll View", canvas);
        var content = Ui("Content", Ui("Viewport", scrollView));
        var title = Text("InfoTitle", content);
        var filter = Field("Filter", content);
        // The filter's label is a child of the filter field itself, not of the content.
        Text("Filter_TA", filter.transform, "Filter");
        Btn("Save", content, info.OnSaveClick, "Save_TA");
        Btn("OK", content, info.OnOKClick, "OK_TA");
        var item = Ui("Item", content);
        Text("Label", item);
        Field("Value", item);
        // The item row is built, deactivated and then passed as _itemPrefab.
        item.gameObject.SetActive(false);
        Set(info, "_scrollView", scrollView, "_scrollViewContent", content, "_title", title, "_itemPrefab", item.gameObject, "_filter", filter);
    }

    /// <summary>
    /// The canvas with the parts that every scene has: notification counters and their list,
    /// Close, Home (but in HomeScene), and the main-thread dispatcher.
    /// </summary>
    private static Transform Common(bool homeButton)
    {
        // A new dispatcher object is created in every scene build.
        new GameObject("UnityMainThreadDispatcher", typeof(UnityMainThreadDispatcher));
        var canvas = Ui("Canvas", null);
        var notifications = Ui("Notifications", canvas).gameObject.AddComponent<NotificationHandlingScript>();
        var list = Ui("NotifScrollView", notifications.transform);
        Set(notifications, "_notifBtn", Btn("Infos", notifications.transform, notifications.OnNotifBtnClick),
            "_errNotif", Btn("Errors", notifications.transform, notifications.OnErrBtnClick),
            "_scrollView", list, "_scrollViewContent", Text("NotifContent", list));
        ScriptBtn<CloseApp>("Close", canvas, r => r.Clicked);
        if (homeButton)
            ScriptBtn<SceneButton>("Home", canvas, r => r.OnClick);
        return canvas;
    }

    private static GameObject MainCamera()
    {
        // Camera.main finds the camera by the MainCamera tag, which the host's pick command needs.
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(2.5f, 8, -8);
        camera.transform.rotation = Quaternion.Euler(40, 0, 0);
        // A root object with a 50 × 0.02 × 50 BoxCollider, so show lists it as a 3D object and
        // pick can target it.
        new GameObject("Plane", typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(50, 0.02f, 50);
        return camera;
    }

    private static GameObject Product(string tag)
    {
        // Name and tag are both the argument; the conveyor sensor compares the tag
        // "VirtualProduct".
        var product = new GameObject(tag, typeof(BoxCollider)) { tag = tag };
        product.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        product.MarkAsAsset();
        return product;
    }

    private static Transform Ui(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // A null parent makes the object a root, as for the canvas.
        go.transform.SetParent(parent);
        return go.transform;
    }

    private static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var label = Ui(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static TMP_InputField Field(string name, Transform parent, string label = null)
    {
        if (label != null)
            Text(label, parent, label.Replace("_TA", ""));
        return Ui(name, parent).gameObject.AddComponent<TMP_InputField>();
    }

    private static Button Btn(string name, Transform parent, UnityAction onClick, string label = null)
    {
        var button = Ui(name, parent).gameObject.AddComponent<Button>();
        // The label child is named label, or NAME plus "Label", and always shows the button's
        // name: Btn("Settings", …, "Settings_TA") shows "Settings".
        Text(label ?? name + "Label", button.transform, name);
        // A null onClick adds no listener; ScriptBtn relies on this to add its own once the script
        // exists.
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// A button labelled NAME_TA whose click calls a script on the button itself.
    /// </summary>
    private static T ScriptBtn<T>(string name, Transform parent, Func<T, UnityAction> onClick) where T : Component
    {
        var script = Btn(name, parent, null, name + "_TA").gameObject.AddComponent<T>();
        // The script must exist before onClick(script) can pick its method, as in r => r.OnClick.
        script.GetComponent<Button>().onClick.AddListener(onClick(script));
        return script;
    }

    /// <summary>
    /// Sets serialized fields, as a scene file does: name, value, name, value...
    /// </summary>
    private static void Set(this Component script, params object[] namesAndValues)
    {
        // Names and values alternate, so the array must have even length; GetField finds only
        // private instance fields of the runtime type, and a wrong name returns null, so SetValue
        // throws NullReferenceException.
        for (var i = 0; i < namesAndValues.Length; i += 2)
        {
            script.GetType().GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(script, namesAndValues[i + 1]);
        }
    }
}
