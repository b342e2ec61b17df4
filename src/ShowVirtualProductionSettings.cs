/*
 * Hides a settings panel at start and toggles it on each click.
 */
using UnityEngine;

public class ShowVirtualProductionSettings : MonoBehaviour {
    [SerializeField]
    private GameObject _virtualProductionSettings;

    private void Start() {
        _virtualProductionSettings.SetActive(false);
    }

    public void OnClick() {
        // Uses activeInHierarchy, so while a parent is inactive a click always activates it.
        this._virtualProductionSettings.SetActive(!this._virtualProductionSettings.activeInHierarchy);
    }
}
