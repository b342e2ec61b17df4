/*
 * Disconnects the OPC UA client, reports any failure as a notification, and then quits the
 * application.
 */
using ExpiCore;
using System;
using UnityEngine;

public class CloseApp : MonoBehaviour
{
    public void Clicked()
    {
        try
        {
            OpcUaClientService.Instance.Disconnect();
        }
        catch (Exception ex)
        {
            NotificationHandlingService.Instance.AddError(ex);
        }
        Application.Quit();
    }
}
