/*
 * Holds process-wide settings shared by the scene scripts: the resources folder, the product spawn
 * point and the database login values, behind a lazily created singleton.
 */
using System;
using System.IO;
using System.Net;

internal sealed class Expi40StateHolder {
    private static Expi40StateHolder _expi40StateHolderInstance = null;

    private static readonly object _padlock = new object();

    internal string _resourcesPath;

    internal float _productsPosX;

    /// <summary>
    /// -1 marks the spawn point as unset; spawning code refuses to create products while Y is below
    /// zero.
    /// </summary>
    internal float _productsPosY = -1;

    internal float _productsPosZ;

    internal string _dbServer;

    internal string _dbInstance;

    internal string _dbUName;

    internal string _dbUPswd;

    internal bool _dbConnected;

    public static Expi40StateHolder Instance {
        get {
            if (Expi40StateHolder._expi40StateHolderInstance == null) {
                lock (Expi40StateHolder._padlock) {
                    if (Expi40StateHolder._expi40StateHolderInstance == null) {
                        Expi40StateHolder._expi40StateHolderInstance = new Expi40StateHolder();
                    }
                }
            }

            return Expi40StateHolder._expi40StateHolderInstance;
        }
    }

    /// <summary>
    /// Raises the per-host HTTP connection limit to 100 for the whole process, then prefers a
    /// UnityOpcuaResources folder beside the executable, falling back to a fixed subfolder of one
    /// on the desktop.
    /// </summary>
    private Expi40StateHolder() {
        ServicePointManager.DefaultConnectionLimit = 100;

        if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnityOpcuaResources"))) {
            this._resourcesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnityOpcuaResources");
        }
        else {
            this._resourcesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                               "UnityOpcuaResources", "20230513");
        }
    }
}
