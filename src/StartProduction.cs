/*
 * Spawns the assigned product prefab at the spawn point stored in Expi40StateHolder on each click,
 * reporting an error instead while Y is below zero, the unset marker.
 */
using ExpiCore;
using System;
using UnityEngine;

public class StartProduction : MonoBehaviour {
    public GameObject product;

    public void OnClick() {
        try {
            if (Expi40StateHolder.Instance._productsPosY < 0) {
                NotificationHandlingService.Instance.AddError(new Exception("Spawn points are not set!"));
                return;
            }

            Instantiate(this.product, new Vector3(Expi40StateHolder.Instance._productsPosX, Expi40StateHolder.Instance._productsPosY, Expi40StateHolder.Instance._productsPosZ), Quaternion.identity);
        }
        catch (Exception exp) {
            NotificationHandlingService.Instance.AddError(exp);
        }
    }
}
