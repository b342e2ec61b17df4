/*
 * Builds an editable scene from the OPC UA client's object list. Start instantiates one prefab per
 * object from its asset bundle and places it using position and rotation values from the client's
 * data. Update selects the collider under a left click and fills nine input fields from the
 * transform of that collider's parent. The field listeners write edited values back to that
 * parent. The _loadingNewData flag keeps the programmatic fill from being written straight back.
 */
using ExpiCore;
using System;
using System.Linq;
using UnityEngine;
using System.IO;
using Assets.Scripts.Items;
using TMPro;

public class DesignController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TMP_InputField _xAxisPos;
    [SerializeField] private TMP_InputField _yAxisPos;
    [SerializeField] private TMP_InputField _zAxisPos;

    [SerializeField] private TMP_InputField _xAxisRot;
    [SerializeField] private TMP_InputField _yAxisRot;
    [SerializeField] private TMP_InputField _zAxisRot;

    [SerializeField] private TMP_InputField _xAxisScale;
    [SerializeField] private TMP_InputField _yAxisScale;
    [SerializeField] private TMP_InputField _zAxisScale;

    /// <summary>
    /// Holds the collider object hit by the last selection click. Edits go to its parent, which
    /// must exist. It stays null until the first click.
    /// </summary>
    private GameObject _selectedGameObject;
    /// <summary>
    /// This flag is true only while Update fills the fields. Every text assignment raises
    /// onValueChanged, and the handlers return at once while it is set.
    /// </summary>
    private bool _loadingNewData;

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so re-enabling does not stack duplicates.
    /// Rotation reads all three fields because Quaternion.Euler needs the full triple.
    /// </summary>
    private void OnEnable()
    {
        _xAxisPos.onValueChanged.AddListener(delegate { OnAxisPosChanged("x", _xAxisPos.text); });
        _yAxisPos.onValueChanged.AddListener(delegate { OnAxisPosChanged("y", _yAxisPos.text); });
        _zAxisPos.onValueChanged.AddListener(delegate { OnAxisPosChanged("z", _zAxisPos.text); });

        _xAxisRot.onValueChanged.AddListener(delegate { OnAxisRotChanged(); });
        _yAxisRot.onValueChanged.AddListener(delegate { OnAxisRotChanged(); });
        _zAxisRot.onValueChanged.AddListener(delegate { OnAxisRotChanged(); });

        _xAxisScale.onValueChanged.AddListener(delegate { OnAxisScaleChanged("x", _xAxisScale.text); });
        _yAxisScale.onValueChanged.AddListener(delegate { OnAxisScaleChanged("y", _yAxisScale.text); });
        _zAxisScale.onValueChanged.AddListener(delegate { OnAxisScaleChanged("z", _zAxisScale.text); });
    }

    private void OnAxisPosChanged(string axis, string newPosition)
    {
        // position shall not be changed if new gameObject is selected, only on user input
        if (_loadingNewData || _selectedGameObject == null)
            return;

        // Text that does not parse under the current culture gives 0. An empty field or a lone "-"
        // typed mid-entry moves the object to 0 on that axis until a valid number is typed.
        float newPos = float.TryParse(newPosition, out float resultAs) ? resultAs : 0;

        switch (axis)
        {
            case "x":
                // Position returns a struct copy, so the whole Vector3 is rebuilt with one
                // component replaced. The change applies in world space.
                _selectedGameObject.transform.parent.transform.position = new Vector3(newPos, _selectedGameObject.transform.parent.transform.position.y, _selectedGameObject.transform.parent.transform.position.z);
                break;
            case "y":
                _selectedGameObject.transform.parent.transform.position = new Vector3(_selectedGameObject.transform.parent.transform.position.x, newPos, _selectedGameObject.transform.parent.transform.position.z);
                break;
            case "z":
                _selectedGameObject.transform.parent.transform.position = new Vector3(_selectedGameObject.transform.parent.transform.position.x, _selectedGameObject.transform.parent.transform.position.y, newPos);
                break;
        }
    }

    private void OnAxisRotChanged()
    {
        if (_loadingNewData || _selectedGameObject == null)
            return;

        // Each edit combines the changed field with the current text of the other two.
        float newRotX = float.TryParse(_xAxisRot.text, out float parsedX) ? parsedX : 0;
        float newRotY = float.TryParse(_yAxisRot.text, out float parsedY) ? parsedY : 0;
        float newRotZ = float.TryParse(_zAxisRot.text, out float parsedZ) ? parsedZ : 0;

        // This sets the absolute world rotation. The fields are filled from eulerAngles, which lie
        // in 0 to 360, so a typed -90 shows as 270 on the next selection.
        _selectedGameObject.transform.parent.transform.rotation = Quaternion.Euler(newRotX, newRotY, newRotZ);
    }

    private void OnAxisScaleChanged(string axis, string newScale)
    {
        // scale shall not be changed if new gameObject is selected, only on user input
        if (_loadingNewData || _selectedGameObject == null)
            return;

        // An empty or unparseable field gives a scale of 0, which flattens that axis until a valid
        // value is entered.
        float newScaleValue = float.TryParse(newScale, out float resultAs) ? resultAs : 0;

        switch (axis)
        {
            case "x":
                // Scale is local, unlike position, which is set in world space.
                _selectedGameObject.transform.parent.transform.localScale = new Vector3(newScaleValue, _selectedGameObject.transform.parent.transform.localScale.y, _selectedGameObject.transform.parent.transform.localScale.z);
                break;
            case "y":
                _selectedGameObject.transform.parent.transform.localScale = new Vector3(_selectedGameObject.transform.parent.transform.localScale.x, newScaleValue, _selectedGameObject.transform.parent.transform.localScale.z);
                break;
            case "z":
                _selectedGameObject.transform.parent.transform.localScale = new Vector3(_selectedGameObject.transform.parent.transform.localScale.x, _selectedGameObject.transform.parent.transform.localScale.y, newScaleValue);
                break;
        }
    }

    private void OnDisable()
    {
        // RemoveAllListeners drops the runtime listeners added in OnEnable. Listeners set in the
        // inspector are kept.
        _xAxisPos.onValueChanged.RemoveAllListeners();
        _yAxisPos.onValueChanged.RemoveAllListeners();
        _zAxisPos.onValueChanged.RemoveAllListeners();

        _xAxisRot.onValueChanged.RemoveAllListeners();
        _yAxisRot.onValueChanged.RemoveAllListeners();
        _zAxisRot.onValueChanged.RemoveAllListeners();

        _xAxisScale.onValueChanged.RemoveAllListeners();
        _yAxisScale.onValueChanged.RemoveAllListeners();
        _zAxisScale.onValueChanged.RemoveAllListeners();
    }

    private void Start()
    {
        // The bundle is declared outside the try so the catch can unload it if a lookup or parse
        // throws.
        AssetBundle expiBundle = null;
        try
        {
            foreach (IExpiObject expiObject in OpcUaClientService.Instance._expiObjects)
            {
                // AssetBundle
                if (expiBundle != null)
                {
                    expiBundle.Unload(false);
                    expiBundle = null;
                }
                // The bundle file comes from the first repository item with a matching search
                // name. If none matches, First throws, the catch reports it, and the remaining
                // objects are skipped.
                string pathAssetBundle = Path.Combine(Expi40StateHolder.Instance._resourcesPath, "assetBundles", AasxRepoService.Instance._aasxRepoItems.First(w => w.ExpiObjectNameForSearch == expiObject.ExpiObjectNameForSearch).AssetBundle);
                expiBundle = AssetBundle.LoadFromFile(pathAssetBundle);
                // A failed load ends the whole loop, not just this object.
                if (expiBundle == null)
                {
                    NotificationHandlingService.Instance.AddError(new Exception($"Failed to load AssetBundle {pathAssetBundle} for {expiObject.ExpiObjectName}!"));
                    return;
                }

                // Instantiate prefab, set position and rotation
                var item = Instantiate(expiBundle.LoadAsset<GameObject>(expiBundle.name.ToLower().Replace(".unity3d", "")));
                item.name = expiObject.ExpiObjectName;

                // Each value is the first entry for this object whose node id ends with the given
                // suffix. float.Parse follows the current culture and throws on bad text, which
                // the catch reports.
                float xPos = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch].First(r => r.NodeId.EndsWith(".PositionX.Value")).Value.ToString());
                float yPos = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch].First(r => r.NodeId.EndsWith(".PositionY.Value")).Value.ToString());
                float zPos = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch].First(r => r.NodeId.EndsWith(".PositionZ.Value")).Value.ToString());

                // Instantiate gave the item no parent, so its local position is its world
                // position.
                item.transform.localPosition = new Vector3(xPos, yPos, zPos);

                float xRot = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch].First(r => r.NodeId.EndsWith(".RotationX.Value")).Value.ToString());
                float yRot = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch].First(r => r.NodeId.EndsWith(".RotationY.Value")).Value.ToString());
                float zRot = float.Parse(OpcUaClientService.Instance._unityData[expiObject.ExpiObjectNameForSearch].First(r => r.NodeId.EndsWith(".RotationZ.Value")).Value.ToString());

                // Rotate turns the item in its own space, so these angles are added to the
                // prefab's rotation rather than replacing it.
                item.transform.Rotate(xRot, yRot, zRot);

                // Unload(false) frees the bundle but keeps the instantiated item and its loaded
                // assets.
                expiBundle.Unload(false);
            }
        }
        catch (Exception ex)
        {
            if (expiBundle != null)
                expiBundle.Unload(false);
            NotificationHandlingService.Instance.AddError(ex);
        }
    }

    private void Update()
    {
        try
        {
            RaycastHit hit;
            // A ray is cast every frame from the mouse through the main camera. Selection only
            // happens on the frame the left button goes down.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            {
                // Hits on the collider named "Plane" are ignored, so clicking it does not select
                // or refill the fields.
                if (hit.collider.name != "Plane")
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // The flag must be set before any field text changes, or each assignment
                        // would write a half-updated value back to the object.
                        _loadingNewData = true;

                        _selectedGameObject = hit.collider.gameObject;
                        // All displayed values belong to the parent of the hit collider, which is
                        // the same transform the handlers edit.
                        _name.text = _selectedGameObject.transform.parent.name;
                        _xAxisPos.text = _selectedGameObject.transform.parent.transform.position.x.ToString();
                        _yAxisPos.text = _selectedGameObject.transform.parent.transform.position.y.ToString();
                        _zAxisPos.text = _selectedGameObject.transform.parent.transform.position.z.ToString();

                        _xAxisRot.text = _selectedGameObject.transform.parent.transform.rotation.eulerAngles.x.ToString();
                        _yAxisRot.text = _selectedGameObject.transform.parent.transform.rotation.eulerAngles.y.ToString();
                        _zAxisRot.text = _selectedGameObject.transform.parent.transform.rotation.eulerAngles.z.ToString();

                        _xAxisScale.text = _selectedGameObject.transform.parent.transform.localScale.x.ToString();
                        _yAxisScale.text = _selectedGameObject.transform.parent.transform.localScale.y.ToString();
                        _zAxisScale.text = _selectedGameObject.transform.parent.transform.localScale.z.ToString();

                        _loadingNewData = false;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception during raycast or selection is reported as a notification, and the
            // next frame runs normally.
            NotificationHandlingService.Instance.AddError(ex);
        }
    }
}
