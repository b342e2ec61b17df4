/*
 * Links OPC UA objects to entries in an AASX repository and downloads each object's .dll and
 * .unity3d files into the resources folder. ConnectToAasxRepoAndDownloadResources works in four
 * steps: it reads the listaas response, keeps entries that match an object in OpcUaClientService,
 * empties the assetDLLs and assetBundles folders, then fetches every file named by a matched
 * object's node values. Each resulting AasxRepoItem records its file names, which
 * ProductionController.Start reads, so this download has to finish first.
 */
using Assets.Scripts.Addons;
using Assets.Scripts.Items;
using ExpiCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

internal sealed class AasxRepoService {
    internal string _aasxRepoUrl;

    internal bool _aasxRepoConnected;

    internal bool _aasxRepoReconnectActive;

    /// <summary>
    /// One entry per matched object, rebuilt on every connect, holding the repo id and the
    /// downloaded file names.
    /// </summary>
    internal List<AasxRepoItem> _aasxRepoItems;

    /// <summary>
    /// Keys are upper-case extensions as Path.GetExtension returns them for the upper-cased node
    /// value; only values ending in .DLL or .UNITY3D reach the lookup, so it cannot miss.
    /// </summary>
    private readonly Dictionary<string, string> _extensionDirDict;

    private static AasxRepoService _aasxRepoServiceInstance = null;

    private static readonly object _padlock = new object();

    public AasxRepoService() {
        this._aasxRepoItems = new List<AasxRepoItem>();

        this._extensionDirDict = new Dictionary<string, string> {
            {
                ".DLL", "assetDLLs"
            },
            {
                ".UNITY3D", "assetBundles"
            }
        };
    }

    /// <summary>
    /// Double-checked locking: the outer test avoids the lock once the instance exists, and the
    /// inner test stops two threads that both saw null from creating two instances.
    /// </summary>
    public static AasxRepoService Instance {
        get {
            if (AasxRepoService._aasxRepoServiceInstance == null) {
                lock (AasxRepoService._padlock) {
                    if (AasxRepoService._aasxRepoServiceInstance == null) {
                        AasxRepoService._aasxRepoServiceInstance = new AasxRepoService();
                    }
                }
            }

            return AasxRepoService._aasxRepoServiceInstance;
        }
    }

    /// <summary>
    /// Blocking; the list request and every download share one WebClient.
    /// </summary>
    internal void ConnectToAasxRepoAndDownloadResources(string aasxRepoUrl) {
        this._aasxRepoItems.Clear();
        using (var client = new WebClient()) {
            using (var stream = new StreamReader(client.OpenRead(aasxRepoUrl + "/server/listaas"))) {
                // Parsed by trimming and splitting, not as JSON: braces, line breaks, the aaslist
                // key and brackets are cut and the rest split on commas; each piece loses quotes
                // and spaces and is split on ':'. For "3 : Press" this yields [3, Press], the repo
                // id and the name to match; pieces without ':' are dropped.
                stream
                    .ReadToEnd()
                    .Trim('{', '}', '\r', '\n')
                    .Replace("  \"aaslist\": ", "")
                    .Trim('[', ']')
                    .Split(',')
                    .Select(w => w.Trim('\r', '\n', ' ', '"').Replace(" ", "").Split(':'))
                    .Where(arr => arr.Length > 1)
                    .ToList()
                    .ForEach(arr => {
                        // Matches the second '.'-separated part of ExpiObjectName, so "Line.Press"
                        // matches Press; every object name must contain a '.'.
                        var expiObject = OpcUaClientService.Instance
                                                           ._expiObjects
                                                           .FirstOrDefault(r => r.ExpiObjectName.Split('.')[1] ==
                                                                                arr[1]);

                        if (expiObject != null) {
                            AasxRepoService.Instance
                                           ._aasxRepoItems
                                           .Add(new AasxRepoItem(expiObject.ExpiObjectName, arr[0]));
                        }
                    });

                // Cleared before downloading, so the File.Exists check below only skips files
                // already written in this same run.
                AasxRepoService.Instance
                               ._extensionDirDict
                               .ToList()
                               .ForEach(kvp => new DirectoryInfo(Path.Combine(Expi40StateHolder.Instance._resourcesPath, kvp.Value)).EmptyDirectory());

                AasxRepoService.Instance
                               ._aasxRepoItems
                               .ForEach(item => {
                                   OpcUaClientService.Instance
                                                     ._expiObjects
                                                     .First(w => w.ExpiObjectNameForSearch ==
                                                                 item.ExpiObjectNameForSearch)
                                                     .Nodes
                                                     .ForEach(node => {
                                                         // Only non-null values ending in .dll or .unity3d,
                                                         // in any letter case, count as file references.
                                                         if (node.Value == null) {
                                                             return;
                                                         }

                                                         var nodeValue = node.Value.ToString();
                                                         var upperNodeValue = nodeValue.ToUpper();

                                                         if (!new[]
                                                                 {".DLL", ".UNITY3D"}.Any(q => upperNodeValue.EndsWith(q))) {
                                                             return;
                                                         }

                                                         // The fourth '/'-separated segment is the file name:
                                                         // "/a/b/Press.dll" splits into ["", a, b,
                                                         // Press.dll].
                                                         var arr = nodeValue.Split('/');
                                                         var fileName = arr[3];

                                                         if (!File.Exists(Path.Combine(Expi40StateHolder.Instance._resourcesPath,
                                                                                       this._extensionDirDict[
                                                                                           Path.GetExtension(
                                                                                               upperNodeValue)], fileName))) {
                                                             // The node value supplies its own leading slash,
                                                             // e.g. id 3 gives
                                                             // .../server/getfile/3/a/b/Press.dll.
                                                             var url = aasxRepoUrl + "/server/getfile/" +
                                                                       item.AasxRepoId + nodeValue;
                                                             client.DownloadFile(url,
                                                                                 Path.Combine(
                                                                                     Expi40StateHolder.Instance
                                                                                         ._resourcesPath,
                                                                                     this._extensionDirDict[
                                                                                         Path.GetExtension(
                                                                                             upperNodeValue)], fileName));
                                                         }

                                                         // Recorded whether or not a download happened.
                                                         if (upperNodeValue.EndsWith(".DLL")) {
                                                             item.SetDll(fileName);
                                                         }
                                                         else {
                                                             item.SetAssetBundle(fileName);
                                                         }
                                                     });
                               });
            }
        }
    }
}
