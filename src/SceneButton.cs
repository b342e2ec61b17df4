/*
 * Loads the scene named after this object plus Scene, e.g. Production opens ProductionScene,
 * reporting exceptions as errors.
 */
using ExpiCore;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneButton : MonoBehaviour {
    public void OnClick() {
        try {
            SceneManager.LoadScene(gameObject.name + "Scene");
        }
        catch (Exception exp) {
            NotificationHandlingService.Instance.AddError(exp);
        }
    }
}
