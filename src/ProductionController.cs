/*
 * Builds the virtual production line and keeps it in step with the OPC UA server. Start
 * instantiates one prefab per OPC UA object from its downloaded asset bundle, places it from the
 * object's unity data and attaches components from its downloaded DLL, remembering objects that
 * implement IReadItem. Event handlers feed server value changes into those objects and rebroadcast
 * them, write item changes to the server, and spawn real products at the spawn point. Every 300
 * seconds each executable in the AIService folder runs in the background and its output becomes
 * notifications.
 */
using ExpiCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Assets.Scripts.Addons;
using UnityEngine;

public class ProductionController : MonoBehaviour {
    /// <summary>
    /// Seconds before the first AI service run and between later runs.
    /// </summary>
    private float _frequency = 300;

    /// <summary>
    /// Null until Start; value updates arriving before then, or when no object implements
    /// IReadItem, are dropped without being rebroadcast.
    /// </summary>
    private List<GameObject> _readItems;

    [SerializeField]
    private GameObject _realProduct;

    private void OnEnable() {
        EventManager.Instance.StartListening("onNewRealProduct", delegate { OnNewRealProduct(); });
        EventManager.Instance.StartListening("onValueForVirtualLineChanged",
                                             param => OnValueForVirtualLineChanged((IOpcUaNode)param));
        EventManager.Instance.StartListening("onWriteItemValueChanged",
                                             param => WriteItemValueChanged((IWriteItemPassedData)param));
    }

    private void OnValueForVirtualLineChanged(IOpcUaNode node) {
        try {
            if (this._readItems == null || !this._readItems.Any()) {
                return;
            }

            // Queued to the Unity main thread, where scene objects and their components may be
            // touched.
            UnityMainThreadDispatcher.Instance().Enqueue(() => { this.DoOnValueForVirtualLineChanged(node); });
        }
        catch (Exception exp) {
            UnityMainThreadDispatcher.Instance().Enqueue(() => { NotificationHandlingService.Instance.AddError(exp); });
        }
    }

    private void DoOnValueForVirtualLineChanged(IOpcUaNode node) {
        // Matches by name prefix: an object named "Line.Press" takes node
        // "Line.Press.Speed.Value"; Start sets each name to ExpiObjectName. Only the first match
        // is used.
        var readItem = this._readItems.FirstOrDefault(r => node.NodeId.StartsWith(r.name + "."));

        if (readItem != null) {
            if (readItem.GetComponent<MonoBehaviour>() is IReadItem iReadItemContext) {
                // A known node is updated in place so the component keeps the same object; an
                // unknown id is appended.
                var itemNode = iReadItemContext.Nodes.FirstOrDefault(r => r.NodeId == node.NodeId);

                if (itemNode != null) {
                    itemNode.Value = node.Value;
                    itemNode.TimeStamp = node.TimeStamp;
                }
                else {
                    iReadItemContext.Nodes.Add(node);
                }
            }
        }

        // Rebroadcast even when no object matched.
        EventManager.Instance.TriggerEvent("valueOnServerChanged", node);
    }

    private void OnNewRealProduct() {
        try {
            if (Expi40StateHolder.Instance._productsPosY < 0) {
                UnityMainThreadDispatcher.Instance().Enqueue(() => { NotificationHandlingService.Instance.AddError(new Exception("Spawn points are not set!")); });
                return;
            }

            // The spawn coordinates are read when the queued action runs, not when the event
            // arrived.
            UnityMainThreadDispatcher.Instance().Enqueue(() => {
                Instantiate(this._realProduct, new Vector3(Expi40StateHolder.Instance._productsPosX, Expi40StateHolder.Instance._productsPosY, Expi40StateHolder.Instance._productsPosZ), Quaternion.identity);
            });
        }
        catch (Exception exp) {
            UnityMainThreadDispatcher.Instance().Enqueue(() => { NotificationHandlingService.Instance.AddError(exp); });
        }
    }

    private void OnDisable() {
        EventManager.Instance.StopListening("onNewRealProduct", delegate { OnNewRealProduct(); });
        EventManager.Instance.StopListening("onValueForVirtualLineChanged", delegate (object param) { OnValueForVirtualLineChanged((IOpcUaNode)param); });
        EventManager.Instance.StopListening("onWriteItemValueChanged",
                                           param => WriteItemValueChanged((IWriteItemPassedData)param));
    }

    private void WriteItemValueChanged(IWriteItemPassedData passedData) {
        try {
            // Start set each write item's ObjectName to ExpiObjectNameForSearch, the key looked up
            // here.
            var expiObj =
                OpcUaClientService.Instance._expiObjects.FirstOrDefault(r => r.ExpiObjectNameForSearch == passedData.ObjectName);

            if (expiObj == null) {
                return;
            }

            // Takes the first node starting with the object name and containing .<Property>.Value,
            // e.g. Property Speed matches "Press.Speed.Value"; with none, First throws and the
            // error is reported.
            var nodeId = expiObj.Nodes
                                .First(r => r.NodeId.StartsWith(passedData.ObjectName) &&
                                            r.NodeId.Contains("." + passedData.Property + ".Value")).NodeId;

            OpcUaClientService.Instance._opcUaClientInstance.WriteValue(nodeId, passedData.Value);
        }
        catch (Exception exp) {
            NotificationHandlingService.Instance.AddError(exp);
        }
    }

    // Start is called before the first frame update
    private void Start() {
        // One bundle per pass; anything that throws ends the loop, leaves later objects unbuilt
        // and skips scheduling the AI services.
        this._readItems = new List<GameObject>();
        AssetBundle assetBundle = null;

        try {
            foreach (IExpiObject expiObject in OpcUaClientService.Instance._expiObjects) {
                if (assetBundle != null) {
                    assetBundle.Unload(false);
                    assetBundle = null;
                }

                // The bundle file comes from the repo item with the same search name; an object
                // without one makes First throw.
                var loadBundlePath = Path.Combine(Expi40StateHolder.Instance._resourcesPath, "assetBundles", AasxRepoService.Instance._aasxRepoItems
                    .First(w => w.ExpiObjectNameForSearch == expiObject.ExpiObjectNameForSearch).AssetBundle);

                assetBundle = AssetBundle.LoadFromFile(loadBundlePath);

                // A missing or unreadable bundle only skips this object.
                if (assetBundle == null) {
                    NotificationHandlingService.Instance.AddError(new Exception("Failed to load AssetBundle " + loadBundlePath + " for " + expiObject.ExpiObjectName + "!"));
                    continue;
                }

                // The prefab is looked up by the bundle name in lower case without .unity3d:
                // bundle press.unity3d loads asset press.
                var instance =
                    Instantiate(assetBundle.LoadAsset<GameObject>(
                                    assetBundle.name.ToLower().Replace(".unity3d", "")));

                instance.name = expiObject.ExpiObjectName;

                // Position and rotation come from this object's unity data nodes via float.Parse,
                // so a missing node or non-numeric value throws.
                var posX = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch]
                                                         .First(r => r.NodeId.EndsWith(".PositionX.Value")).Value.ToString());
                var posY = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch]
                                                         .First(r => r.NodeId.EndsWith(".PositionY.Value")).Value.ToString());
                var posZ = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch]
                                                         .First(r => r.NodeId.EndsWith(".PositionZ.Value")).Value.ToString());
                instance.transform.localPosition = new Vector3(posX, posY, posZ);

                var rotX = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch]
                                                         .First(r => r.NodeId.EndsWith(".RotationX.Value")).Value.ToString());
                var rotY = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch]
                                                         .First(r => r.NodeId.EndsWith(".RotationY.Value")).Value.ToString());
                var rotZ = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch]
                                                         .First(r => r.NodeId.EndsWith(".RotationZ.Value")).Value.ToString());
                // Rotate applies the angles in degrees on top of the prefab's own rotation.
                instance.transform.Rotate(rotX, rotY, rotZ);

                var dllFileName = AasxRepoService.Instance._aasxRepoItems
                    .First(w => w.ExpiObjectNameForSearch == expiObject.ExpiObjectNameForSearch).Dll;
                var assembly = Assembly.LoadFrom(Path.Combine(Expi40StateHolder.Instance._resourcesPath, "assetDLLs", dllFileName));
                // The entry type is named after the DLL: Press.dll gives Press.BaseClass; only a
                // lower-case .dll suffix is removed.
                instance.AddComponent(assembly.GetType(dllFileName.Replace(".dll", "") + ".BaseClass"));

                // Both is checks test the first MonoBehaviour GetComponent returns on the
                // instance.
                if (instance.GetComponent<MonoBehaviour>() is IWriteItem iWriteItemBaseContext) {
                    iWriteItemBaseContext.IsOnlyVirtual = bool
                        .Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch]
                                                 .First(r => r.NodeId.EndsWith(".IsOnlyVirtual.Value")).Value.ToString());
                    iWriteItemBaseContext.ObjectName = expiObject.ExpiObjectNameForSearch;
                }

                if (instance.GetComponent<MonoBehaviour>() is IReadItem iReadItemBaseContext) {
                    // Only nodes listed as editable are handed over;
                    // DoOnValueForVirtualLineChanged appends others as they arrive.
                    iReadItemBaseContext.Nodes = expiObject.Nodes.Where(r =>
                                                                            OpcUaClientService.Instance._editableNodeIds.Any(q => q == r.NodeId))
                                                           .ToList();
                    this._readItems.Add(instance);
                }

                // Every other type in the assembly goes onto the descendant named like the type,
                // if RecursiveFindChild finds one.
                foreach (var type in assembly.GetTypes()) {
                    if (type.Name == "BaseClass") {
                        continue;
                    }

                    var child = instance.transform.RecursiveFindChild(type.Name);

                    if (child != null) {
                        child.gameObject.AddComponent(type);
                    }
                }

                // Unload(false) releases the bundle but keeps the instantiated objects and loaded
                // assets.
                assetBundle.Unload(false);
            }

            // Invoked by method name; the first run comes after _frequency seconds.
            this.InvokeRepeating("StartAiServiceAsync", this._frequency, this._frequency);
        }
        catch (Exception exp) {
            if (assetBundle != null) {
                assetBundle.Unload(false);
            }

            NotificationHandlingService.Instance.AddError(exp);
        }
    }

    private async Task StartAiServiceAsync() {
        var producedItemsInfo = "Produced: " + GameObject.FindGameObjectsWithTag("RealProduct").Length + " (R) and " + GameObject.FindGameObjectsWithTag("VirtualProduct").Length + " (V)";
        
        NotificationHandlingService.Instance.AddNotification(producedItemsInfo);

        try {
            // Runs the executables on a thread-pool thread so frames keep rendering; exceptions
            // from there surface at the await.
            await Task.Run(() => {
                RunAiServices();
            });
        }
        catch (Exception exp) {
            NotificationHandlingService.Instance.AddError(exp);
        }
    }


    private void RunAiServices() {
        var dbConnectionString = "Data Source=" + Expi40StateHolder.Instance._dbServer + ";" +
                                 "Initial Catalog=" + Expi40StateHolder.Instance._dbInstance + ";" +
                                 "User ID=" + Expi40StateHolder.Instance._dbUName + ";" +
                                 "Password=" + Expi40StateHolder.Instance._dbUPswd;

        // Throws if the AIService folder is missing, which StartAiServiceAsync reports.
        var exeFiles = Directory.GetFiles(Path.Combine(Expi40StateHolder.Instance._resourcesPath, "AIService"), "*.exe");

        // Executables run one at a time because WaitForExit holds the loop until each exits.
        foreach (var exeFile in exeFiles) {
            using var process = new System.Diagnostics.Process();
            process.StartInfo.FileName = exeFile;

            // Three arguments: the connection string and the two hash values from
            // OpcUaClientService, each quoted.
            process.StartInfo.Arguments = string.Join(" ",
                                                      QuoteArgument(dbConnectionString),
                                                      QuoteArgument(OpcUaClientService.Instance._expiObjectsHash),
                                                      QuoteArgument(OpcUaClientService.Instance._plcOpcUaNodesHash));
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            // Handler for standard output
            process.OutputDataReceived += (s, e) => {
                // Null data marks the end of the stream.
                if (e.Data == null) {
                    return;
                }
                UnityMainThreadDispatcher.Instance().Enqueue(() => {
                    NotificationHandlingService.Instance.AddNotification(e.Data);
                });
            };
            // Handler for standard error
            process.ErrorDataReceived += (s, e) => {
                if (e.Data == null) {
                    return;
                }
                UnityMainThreadDispatcher.Instance().Enqueue(() => {
                    NotificationHandlingService.Instance.AddError(new Exception(e.Data));
                });
            };

            // Start the process
            process.Start();

            // Begin asynchronous read operations on standard output and error
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Wait for process to exit
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Wraps a value in quotes so Windows command-line parsing returns it as one argument, e.g.
    /// a\"b yields "a\\\"b", C:\dir\ yields "C:\dir\\", and null yields "".
    /// </summary>
    private static string QuoteArgument(object value) {
        var text = value?.ToString() ?? "";
        var builder = new StringBuilder("\"");
        var backslashes = 0;

        foreach (var c in text) {
            // Backslashes are only counted here because their escaping depends on the next
            // character.
            if (c == '\\') {
                backslashes++;
                continue;
            }

            if (c == '"') {
                // Before a quote the backslashes are doubled and one more escapes the quote: one
                // backslash then a quote gives three backslashes and the quote.
                builder.Append('\\', backslashes * 2 + 1);
            }
            else {
                builder.Append('\\', backslashes);
            }

            backslashes = 0;
            builder.Append(c);
        }

        // Trailing backslashes are doubled so the closing quote stays unescaped.
        builder.Append('\\', backslashes * 2);
        builder.Append('"');
        return builder.ToString();
    }
}
