/*
 * Drives the home screen's connection panel. It decides when the connect and reconnect buttons are
 * usable for two services: an aggregating OPC UA server, which also takes four database fields,
 * and an AASX repository. Each connection runs on a worker task, and the design and production
 * scene buttons are enabled only while both services report being connected. Connection state is
 * kept on the OpcUaClientService, AasxRepoService and Expi40StateHolder singletons, so Start can
 * refill the fields when the scene is entered again. The repository connect button also needs the
 * OPC UA server to be connected, so the OPC UA server is connected first.
 */
using ExpiCore;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HomeCanvasController : MonoBehaviour
{
    #region Enums
    #endregion
    #region Innerclasses
    #endregion
    #region Serialized fields
    /// <summary>
    /// Shown or hidden by OnSettingsPressed; _settingsWinVisible tracks which state it was last set
    /// to.
    /// </summary>
    [SerializeField] private GameObject _settingsWin;
    [SerializeField] private TMP_InputField _opcUaAggrServerPath;
    [SerializeField] private Button _connectOpcUaAggrServer;
    [SerializeField] private Button _reconnectOpcUaAggrServer;
    [SerializeField] private TMP_InputField _aasxRepoUrl;
    [SerializeField] private Button _connectAasxRepo;
    [SerializeField] private Button _reconnectAasxRepo;
    [SerializeField] private Button _designScene;
    [SerializeField] private Button _productionScene;

    [SerializeField] private TMP_InputField _dbServer;
    [SerializeField] private TMP_InputField _dbInstance;
    [SerializeField] private TMP_InputField _dbUName;
    [SerializeField] private TMP_InputField _dbUPswd;
    #endregion
    #region Fields

    private bool _settingsWinVisible;
    /// <summary>
    /// Permission flags that CheckEnableServerConnectButtons sets together. Start clears them, so
    /// every connect and reconnect check evaluates false until ResetServers sets them to true.
    /// </summary>
    private bool _opcUaServerCanConnect;
    private bool _opcUaServerCanReconnect;
    private bool _aasxRepoCanConnect;
    private bool _aasxRepoCanReconnect;

    #endregion
    #region Events
    /// <summary>
    /// OnEnable runs before Start, so these listeners are already attached when Start fills the
    /// fields.
    /// </summary>
    private void OnEnable()
    {
        EventManager.Instance.StartListening("onLangChanged", (param) => OnLangChanged());

        // Edits to the server path or to any database field re-evaluate the OPC UA connect button,
        // because all five values must be non-empty.
        _opcUaAggrServerPath.onValueChanged.AddListener((a) => CheckCanConnectOpcUaAggrServer());
        _dbServer.onValueChanged.AddListener((a) => CheckCanConnectOpcUaAggrServer());
        _dbInstance.onValueChanged.AddListener((a) => CheckCanConnectOpcUaAggrServer());
        _dbUName.onValueChanged.AddListener((a) => CheckCanConnectOpcUaAggrServer());
        _dbUPswd.onValueChanged.AddListener((a) => CheckCanConnectOpcUaAggrServer());
        _aasxRepoUrl.onValueChanged.AddListener((a) => CheckCanConnectAasxRepo());
    }

    private void OnDisable()
    {
        EventManager.Instance.StopListening("onLangChanged", (param) => OnLangChanged());

        // RemoveAllListeners drops every listener added in code to these fields, not only the ones
        // OnEnable attached.
        _opcUaAggrServerPath.onValueChanged.RemoveAllListeners();
        _dbServer.onValueChanged.RemoveAllListeners();
        _dbInstance.onValueChanged.RemoveAllListeners();
        _dbUName.onValueChanged.RemoveAllListeners();
        _dbUPswd.onValueChanged.RemoveAllListeners();
        _aasxRepoUrl.onValueChanged.RemoveAllListeners();
    }
    #endregion
    #region Unity lifecycle methods
    void Start()
    {
        OnLangChanged();
        SetSettingsVisibility(false);
        CheckEnableProductionAndDesignButtons();

        // Clearing the flags here means the onValueChanged listeners fired by the text assignments
        // below leave the connect buttons disabled.
        CheckEnableServerConnectButtons(false);
        _reconnectOpcUaAggrServer.interactable = false;
        _reconnectAasxRepo.interactable = false;

        //Connection with database values
        _dbServer.text = Expi40StateHolder.Instance._dbServer;
        _dbInstance.text = Expi40StateHolder.Instance._dbInstance;
        _dbUName.text = Expi40StateHolder.Instance._dbUName;
        _dbUPswd.text = Expi40StateHolder.Instance._dbUPswd;
        CanEditDbParameters(!Expi40StateHolder.Instance._dbConnected);

        //Connection with OpcUaAggrServer
        _opcUaAggrServerPath.text = OpcUaClientService.Instance._opcUaServerUrl;
        // The server path can be edited only while the OPC UA server is not connected; the
        // repository URL below follows the same rule.
        _opcUaAggrServerPath.interactable = !OpcUaClientService.Instance._opcUaServerConnected;

        //Connection with AasxRepo
        _aasxRepoUrl.text = AasxRepoService.Instance._aasxRepoUrl;
        _aasxRepoUrl.interactable = !AasxRepoService.Instance._aasxRepoConnected;
    }
    #endregion
    #region Methods

    private void CanEditDbParameters(bool canEdit)
    {
        _dbServer.interactable = canEdit;
        _dbInstance.interactable = canEdit;
        _dbUName.interactable = canEdit;
        _dbUPswd.interactable = canEdit;
    }

    /// <summary>
    /// All conditions must hold. Even with all five fields filled, the button stays disabled once
    /// _opcUaServerReconnectActive is set after a successful connect, so after that only the
    /// reconnect path applies.
    /// </summary>
    private void CheckCanConnectOpcUaAggrServer()
    {
        _connectOpcUaAggrServer.interactable = _opcUaServerCanConnect && !OpcUaClientService.Instance._opcUaServerConnected
            && !string.IsNullOrEmpty(_opcUaAggrServerPath.text)
            && !string.IsNullOrEmpty(_dbServer.text)
            && !string.IsNullOrEmpty(_dbInstance.text)
            && !string.IsNullOrEmpty(_dbUName.text)
            && !string.IsNullOrEmpty(_dbUPswd.text)
            && !OpcUaClientService.Instance._opcUaServerReconnectActive;
    }

    /// <summary>
    /// Reconnect becomes possible only after a successful connect has set
    /// _opcUaServerReconnectActive and the permission flag is set.
    /// </summary>
    private void CheckCanReconnectOpcUaAggrServer()
    {
        _reconnectOpcUaAggrServer.interactable = _opcUaServerCanReconnect && OpcUaClientService.Instance._opcUaServerReconnectActive;
    }

    private void CheckCanConnectAasxRepo()
    {
        // The first condition ties this button to the OPC UA connection. Repository connect is
        // blocked until the OPC UA connect has succeeded.
        _connectAasxRepo.interactable = OpcUaClientService.Instance._opcUaServerConnected && _aasxRepoCanConnect && !AasxRepoService.Instance._aasxRepoConnected && !string.IsNullOrEmpty(_aasxRepoUrl.text)
            && !AasxRepoService.Instance._aasxRepoReconnectActive;
    }

    private void CheckCanReconnectAasxRepo()
    {
        _reconnectAasxRepo.interactable = _aasxRepoCanReconnect && AasxRepoService.Instance._aasxRepoReconnectActive;
    }

    private void SetSettingsVisibility(bool visible)
    {
        _settingsWin.SetActive(visible);
    }

    #endregion
    #region Callbacks

    /// <summary>
    /// The method flips the window from its last state instead of reading the window's active
    /// state.
    /// </summary>
    public void OnSettingsPressed()
    {
        SetSettingsVisibility(!_settingsWinVisible);
        _settingsWinVisible = !_settingsWinVisible;
    }

    public void OnSkLang()
    {
        Translator.Instance.LangChange("SK");
    }

    public void OnEnLang()
    {
        Translator.Instance.LangChange("EN");
    }
    
    public void OnDeLang()
    {
        Translator.Instance.LangChange("DE");
    }

    /// <summary>
    /// The true argument includes inactive objects, so hidden panels are translated as well. Each
    /// label whose object name ends in "_TA" uses that name as its lookup key; for example, an
    /// object named "Title_TA" gets Translator.Instance.GetValue("Title_TA").
    /// </summary>
    private void OnLangChanged()
    {
        FindObjectsOfType<TextMeshProUGUI>(true).Where(r => r.name.EndsWith("_TA")).ToList()
            .ForEach(r => r.text = Translator.Instance.GetValue(r.name));
    }

    /// <summary>
    /// The inputs are locked before the await so the values sent cannot change and the button can't
    /// be pressed twice. The connect call runs on a thread-pool task. Unity's synchronization
    /// context resumes the rest of the method on the main thread, where the UI and singletons are
    /// updated.
    /// </summary>
    public async void ConnectToAggrOpcUaServerAsync()
    {
        try
        {
            _connectOpcUaAggrServer.interactable = false;
            _opcUaAggrServerPath.interactable = false;
            CanEditDbParameters(false);
            await Task.Run(() => OpcUaClientService.Instance.ConnectToOpcUaAggrServer(_opcUaAggrServerPath.text,
                _dbServer.text, _dbInstance.text, _dbUName.text, _dbUPswd.text));
            System.Threading.Thread.Sleep(1000);
            // The URL, flags and database values are stored on the singletons only after the
            // connect returns without throwing, so Start restores only values that worked.
            OpcUaClientService.Instance._opcUaServerUrl = _opcUaAggrServerPath.text;
            OpcUaClientService.Instance._opcUaServerConnected = true;
            OpcUaClientService.Instance._opcUaServerReconnectActive = true;
            Expi40StateHolder.Instance._dbConnected = true;
            // Passing the flag that was just set to true locks the database fields.
            CanEditDbParameters(!Expi40StateHolder.Instance._dbConnected);
            Expi40StateHolder.Instance._dbServer = _dbServer.text;
            Expi40StateHolder.Instance._dbInstance = _dbInstance.text;
            Expi40StateHolder.Instance._dbUName = _dbUName.text;
            Expi40StateHolder.Instance._dbUPswd = _dbUPswd.text;
            NotificationHandlingService.Instance.AddNotification($"Success Aggr OpcUa server connected");
        }
        catch(Exception e)
        {
            // On failure the inputs are unlocked and no state is recorded, so the user can correct
            // the values and try again.
            _connectOpcUaAggrServer.interactable = true;
            _opcUaAggrServerPath.interactable = true;
            CanEditDbParameters(true);
            NotificationHandlingService.Instance.AddError(e);
        }
        // Runs after success or failure, because the repository connect button depends on the OPC
        // UA connected flag.
        CheckCanConnectAasxRepo();
    }

    public async void ReconnectAggrOpcUaServerAsync()
    {
        try
        {
            _reconnectOpcUaAggrServer.interactable = false;
            // The connected flag is cleared before the reconnect, so the scene buttons turn off
            // while it runs. If the reconnect throws, the flag stays false and only the reconnect
            // button is re-enabled.
            OpcUaClientService.Instance._opcUaServerConnected = false;
            CheckEnableProductionAndDesignButtons();

            await Task.Run(() => OpcUaClientService.Instance.Reconnect());
            OpcUaClientService.Instance._opcUaServerConnected = true;
            CheckEnableProductionAndDesignButtons();

            NotificationHandlingService.Instance.AddNotification($"Success Aggr OpcUa server reconnect");
        }
        catch(Exception e)
        {
            _reconnectOpcUaAggrServer.interactable = true;
            NotificationHandlingService.Instance.AddError(e);
        }
        // Both repository buttons are re-evaluated because their state depends on the OPC UA
        // connection.
        CheckCanConnectAasxRepo();
        CheckCanReconnectAasxRepo();
    }

    public async void ConnectAasxRepoAsync()
    {
        try
        {
            _connectAasxRepo.interactable = false;
            _aasxRepoUrl.interactable = false;
            // Trim('/') strips leading and trailing slashes before the call; for example, "/repo/"
            // becomes "repo". The untrimmed text is what gets stored below and later restored into
            // the field.
            await Task.Run(() => AasxRepoService.Instance.ConnectToAasxRepoAndDownloadResources(_aasxRepoUrl.text.Trim('/')));
            AasxRepoService.Instance._aasxRepoUrl = _aasxRepoUrl.text;
            AasxRepoService.Instance._aasxRepoConnected = true;
            AasxRepoService.Instance._aasxRepoReconnectActive = true;
            CheckEnableProductionAndDesignButtons();

            NotificationHandlingService.Instance.AddNotification($"Success AASX Repo connected");
        }
        catch(Exception e)
        {
            _connectAasxRepo.interactable = true;
            _aasxRepoUrl.interactable = true;
            NotificationHandlingService.Instance.AddError(e);
        }
    }

    public async void ReconnectAasxRepoAsync()
    {
        try
        {
            _reconnectAasxRepo.interactable = false;
            // Same pattern as the OPC UA reconnect: the repository counts as disconnected until
            // the reconnect finishes, so the scene buttons stay off meanwhile.
            AasxRepoService.Instance._aasxRepoConnected = false;
            CheckEnableProductionAndDesignButtons();
            await Task.Run(() => AasxRepoService.Instance.ConnectToAasxRepoAndDownloadResources(_aasxRepoUrl.text.Trim('/')));
            AasxRepoService.Instance._aasxRepoConnected = true;
            CheckEnableProductionAndDesignButtons();

            NotificationHandlingService.Instance.AddNotification($"Success AASX Repo reconnect");
        }
        catch(Exception e)
        {
            _reconnectAasxRepo.interactable = true;
            NotificationHandlingService.Instance.AddError(e);
        }
    }

    private void CheckEnableProductionAndDesignButtons()
    {
        // Both scene buttons need both services connected; each connect or reconnect path calls
        // this method again after changing a flag.
        _designScene.interactable = OpcUaClientService.Instance._opcUaServerConnected && AasxRepoService.Instance._aasxRepoConnected;
        _productionScene.interactable = OpcUaClientService.Instance._opcUaServerConnected && AasxRepoService.Instance._aasxRepoConnected;
    }

    /// <summary>
    /// Sets all four permission flags in one step. Start clears them and ResetServers sets them.
    /// </summary>
    private void CheckEnableServerConnectButtons(bool enabled)
    {
        _opcUaServerCanConnect = enabled;
        _opcUaServerCanReconnect = enabled;
        _aasxRepoCanConnect = enabled;
        _aasxRepoCanReconnect = enabled;
    }

    /// <summary>
    /// Clears both connected flags before launching the batch file from the resources path. The
    /// connect checks then run with the permission flags set, and the user must connect again. If
    /// any step throws, for example Process.Start with a missing file, the permission flags are set
    /// back to false.
    /// </summary>
    public void ResetServers()
    {
        try
        {
            OpcUaClientService.Instance._opcUaServerConnected = false;
            AasxRepoService.Instance._aasxRepoConnected = false;
            CheckEnableServerConnectButtons(true);
            CheckCanConnectOpcUaAggrServer();
            CheckCanReconnectOpcUaAggrServer();
            CheckEnableProductionAndDesignButtons();
            System.Diagnostics.Process.Start(Path.Combine(Expi40StateHolder.Instance._resourcesPath, "PlugAndProduce.bat"));
            NotificationHandlingService.Instance.AddNotification($"Servers successfully restarted, please reconnect to Aggr. OpcUa server and AASX Repository");
        }
        catch(Exception e)
        {
            NotificationHandlingService.Instance.AddError(e);
            CheckEnableServerConnectButtons(false);
        }
    }
    #endregion
}
