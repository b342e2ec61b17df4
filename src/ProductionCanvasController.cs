/*
 * Binds three input fields to the product spawn point stored in Expi40StateHolder and translates
 * every label whose object name ends in _TA.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

public class ProductionCanvasController : MonoBehaviour {
    [SerializeField]
    private TMP_InputField _spawnX;

    [SerializeField]
    private TMP_InputField _spawnY;

    [SerializeField]
    private TMP_InputField _spawnZ;

    /// <summary>
    /// Listeners are added on every enable; OnDisable removes all listeners from these fields, so
    /// they do not pile up.
    /// </summary>
    private void OnEnable() {
        this._spawnX.onValueChanged.AddListener(delegate { this.OnSpawnPointChanged("x", this._spawnX.text); });
        this._spawnY.onValueChanged.AddListener(delegate { this.OnSpawnPointChanged("y", this._spawnY.text); });
        this._spawnZ.onValueChanged.AddListener(delegate { this.OnSpawnPointChanged("z", this._spawnZ.text); });
    }

    private void OnSpawnPointChanged(string axis, string newPosition) {
        // Unparseable text stores -1 for Y, which keeps spawning blocked, and 0 for X or Z; e.g.
        // an empty Y field stores -1.
        var position = axis == "y"
            ? float.TryParse(newPosition, out var positionY) ? positionY : -1f
            : float.TryParse(newPosition, out var positionXOrZ) ? positionXOrZ : 0f;

        switch (axis) {
            case "x":
            Expi40StateHolder.Instance._productsPosX = position;
            break;

            case "y":
            Expi40StateHolder.Instance._productsPosY = position;
            break;

            case "z":
            Expi40StateHolder.Instance._productsPosZ = position;
            break;
        }
    }

    private void OnDisable() {
        this._spawnX.onValueChanged.RemoveAllListeners();
        this._spawnY.onValueChanged.RemoveAllListeners();
        this._spawnZ.onValueChanged.RemoveAllListeners();
    }

    // Start is called before the first frame update
    private void Start() {
        // Includes inactive objects; each label's object name is its translation key.
        FindObjectsOfType<TextMeshProUGUI>(true)
            .Where(r => r.name.EndsWith("_TA"))
            .ToList()
            .ForEach(r => r.text = Translator.Instance.GetValue(r.name));

        // Start runs after OnEnable, so setting the text fires the listeners, which write the
        // parsed values back.
        this._spawnX.text = Expi40StateHolder.Instance._productsPosX.ToString();
        this._spawnY.text = Expi40StateHolder.Instance._productsPosY.ToString();
        this._spawnZ.text = Expi40StateHolder.Instance._productsPosZ.ToString();
    }
}
