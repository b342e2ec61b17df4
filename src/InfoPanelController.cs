/*
 * Opens a scroll panel when the user clicks a scene object. The panel lists the OPC UA nodes of
 * the matching object from OpcUaClientService, with one cloned row per node holding a label and a
 * value field. The name of the clicked collider's parent is kept in _nodeId and used to find the
 * object. While the panel is open, server value-change events update the matching row. Editing an
 * editable node puts a "* " prefix on its row, and Save writes the marked rows through the OPC UA
 * client and then rebuilds the list. A filter field hides rows whose label does not contain its
 * text, ignoring case.
 */
using ExpiCore;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanelController : MonoBehaviour
{
    #region Enums
    #endregion
    #region Innerclasses
    #endregion
    #region Serialized fields
    [SerializeField] private Transform _scrollView;
    [SerializeField] private Transform _scrollViewContent;
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private GameObject _itemPrefab;
    [SerializeField] private TMP_InputField _filter;
    #endregion
    #region Fields
    /// <summary>
    /// Reused by Update every frame for the mouse raycast.
    /// </summary>
    private Ray _ray;
    private RaycastHit _hit;
    private string _nodeId; //required for opc ua notifications
    /// <summary>
    /// Rows built by the last CreateScrollViewContent call; ValueOnServerChanged searches them.
    /// </summary>
    private List<GameObject> _goItems;
    #endregion
    #region Events


    private void OnEnable()
    {
        EventManager.Instance.StartListening("valueOnServerChanged", param => ValueOnServerChanged((IOpcUaNode)param));
    }

    private void OnDisable()
    {
        EventManager.Instance.StopListening("valueOnServerChanged", param => ValueOnServerChanged((IOpcUaNode)param));
    }

    #endregion
    #region Unity lifecycle methods
    void Start()
    {
        _scrollView.gameObject.SetActive(false);
        _filter.onValueChanged.AddListener((a) => OnFilterTextChanged());
    }

    /// <summary>
    /// Updates one row when the server reports a new value. It does nothing unless the panel is
    /// open and the node belongs to the shown object.
    /// </summary>
    private void ValueOnServerChanged(IOpcUaNode node)
    {
        try
        {
            //check if scrollView window is visible
            var win = FindObjectsOfType<RectTransform>().FirstOrDefault(r => r.name == "Scroll View");
            if (win == null || !win.gameObject.activeInHierarchy)
                return;

            //check if scrollview window has object with changed value 
            if (String.IsNullOrEmpty(_nodeId) || !node.NodeId.Contains(_nodeId + "."))
                return;
            
            //get uiItem named as opc ua NodeId
            var item = _goItems.First(r => r.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text.Replace(" :", "").Replace("* ", "") == node.NodeId);

            //set changed value, without marking the item as edited
            item.transform.GetChild(1).gameObject.GetComponent<TMP_InputField>().SetTextWithoutNotify(node.Value.ToString());

            // Applies the filter again to the rows, now that one has a new value.
            ExecuteFilter();
        }
        catch (Exception e)
        {
            NotificationHandlingService.Instance.AddError(e);
        }     
    }

    void Update()
    {
        // The panel opens only on the frame the left button is pressed, when the hit is not
        // "Plane" and the panel is not already open. Hits on product-tagged objects are ignored.
        _ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(_ray, out _hit))
        {
            if (_hit.collider.name != "Plane" && Input.GetMouseButtonDown(0)
                && !_scrollView.gameObject.activeInHierarchy)
            {
                var go = _hit.collider.gameObject;
                if (go.CompareTag("VirtualProduct") || go.CompareTag("RealProduct"))
                    return;
                try
                {
                    _nodeId = go.transform.parent.name;
                    // The title shows the second dot-separated segment and then the full id;
                    // "Line.Robot1" gives "Robot1" and "(Line.Robot1)". An id with no dot throws
                    // here, and the panel stays closed.
                    _title.text = _nodeId.Split('.')[1] + Environment.NewLine + "(" + _nodeId + ")";
                    CreateScrollViewContent();

                    _scrollView.gameObject.SetActive(true);
                }
                catch(Exception e)
                {
                    NotificationHandlingService.Instance.AddError(e);
                }
            }
        }
    }
    #endregion
    #region Methods

    private void CreateScrollViewContent()
    {
        // Returns early with no items if no object matches the id.
        _goItems = new List<GameObject>();

        // Finds the object whose ExpiObjectName equals the clicked id.
        var obj = OpcUaClientService.Instance._expiObjects.FirstOrDefault(r => r.ExpiObjectName == this._nodeId);

        if (obj == null)
            return;

        // The prefab is activated while cloning so the clones are active, then it is hidden again.
        _itemPrefab.SetActive(true);

        foreach (var node in obj.Nodes)
        {
            var item_go = Instantiate(_itemPrefab);

            //set label
            item_go.GetComponentInChildren<TextMeshProUGUI>().text = node.NodeId + " :";

            //set value
            item_go.GetComponentInChildren<TMP_InputField>().text = (node.Value != null ? node.Value.ToString() : string.Empty);

            if (OpcUaClientService.Instance._editableNodeIds.Contains(node.NodeId))
            {
                // Only nodes listed in _editableNodeIds can be edited; for the others the field is
                // made non-interactable.
                item_go.GetComponentInChildren<TMP_InputField>().onValueChanged.AddListener((a) => OnValueChanged(item_go));
            }
            else
            {
                item_go.GetComponentInChildren<TMP_InputField>().interactable = false;
            }

            item_go.transform.SetParent(_scrollViewContent);
            // The scale is reset after parenting because SetParent keeps the world transform by
            // default, which can change the local scale.
            item_go.transform.localScale = Vector2.one;

            _goItems.Add(item_go);
        }
        _itemPrefab.SetActive(false);
        // An empty filter shows every item.
        _filter.text = string.Empty;
    }

    /// <summary>
    /// Adds the edit marker at most once, so repeated edits keep a single prefix:
    /// "Line.Robot1.Speed :" becomes "* Line.Robot1.Speed :".
    /// </summary>
    private void OnValueChanged(GameObject item_go)
    {
        if (!item_go.GetComponentInChildren<TextMeshProUGUI>().text.StartsWith("* "))
        {
            item_go.GetComponentInChildren<TextMeshProUGUI>().text = "* " + item_go.GetComponentInChildren<TextMeshProUGUI>().text;
        }
    }

    #endregion
    #region Callbacks
    public void OnOKClick()
    {
        _scrollView.gameObject.SetActive(false);
        try
        {
            DeleteClones();
        }
        catch(Exception e)
        {
            NotificationHandlingService.Instance.AddError(e);
        }
    }

    private void DeleteClones()
    {
        // Only children whose name contains "(Clone)", which Instantiate adds to copies, are
        // destroyed, so the prefab and any fixed children stay. Destroy takes effect at the end of
        // the frame.
        foreach (Transform item in _scrollViewContent)
        {
            if (item.name.Contains("(Clone)"))
                Destroy(item.gameObject);
        }
        _filter.text = null;
    }

    public void OnSaveClick()
    {
        try
        {
            // Each marked row is written with its label stripped back to the node id and the field
            // text sent as a string. If one write throws, the rows already written stay written,
            // the rest are skipped and the list is not rebuilt.
            foreach (Transform item in _scrollViewContent)
            {
                if (item.name.Contains("(Clone)") && item.GetComponentInChildren<TextMeshProUGUI>().text.StartsWith("* "))
                {
                    var opcUaNodeId = item.GetComponentInChildren<TextMeshProUGUI>().text.Replace(" :", "").Replace("* ", "");
                    var writeValue = item.GetComponentInChildren<TMP_InputField>().text;
                    OpcUaClientService.Instance._opcUaClientInstance.WriteValue(opcUaNodeId, writeValue);
                }
            }
            // Rebuilding reloads the values from the service and removes the "* " markers.
            DeleteClones();
            CreateScrollViewContent();
        }
        catch (Exception e)
        {
            NotificationHandlingService.Instance.AddError(e);
        }
    }

    private void OnFilterTextChanged()
    {
        try
        {
            ExecuteFilter();
        }
        catch (Exception e)
        {
            NotificationHandlingService.Instance.AddError(e);
        }
    }

    private void ExecuteFilter()
    {
        // Walks the children of the scroll view's first grandchild starting at index 5; the
        // children before that index are never shown or hidden here. An empty filter shows every
        // row. Otherwise the label is matched case-insensitively, so "speed" shows
        // "Line.Robot1.Speed :".
        for (int i = 5; i < _scrollView.transform.GetChild(0).GetChild(0).childCount; i++)
        {
            if (string.IsNullOrEmpty(_filter.text))
            {
                _scrollView.transform.GetChild(0).GetChild(0).transform.GetChild(i).gameObject.SetActive(true);
            }
            else if (_scrollView.transform.GetChild(0).GetChild(0).transform.GetChild(i).gameObject.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text.ToUpper().Contains(_filter.text.ToUpper()))
            {
                _scrollView.transform.GetChild(0).GetChild(0).transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                _scrollView.transform.GetChild(0).GetChild(0).transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    } 

    #endregion
}
