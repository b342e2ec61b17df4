/*
 * Keeps two counter buttons, one for errors and one for notifications, in step with the lists held
 * by NotificationHandlingService, and shows either list in one shared scroll window. Each
 * onNotification event refreshes the counter that matches the payload type. It refreshes the
 * window text only when the window is showing that list, and _winState records which list that is.
 * Clicking a button opens its list, switches the open window to it, or closes the window if that
 * list is already showing.
 */
using ExpiCore;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationHandlingScript : MonoBehaviour
{
    #region Enums
    #endregion
    #region Innerclasses
    #endregion
    #region Serialized fields
    [SerializeField] private Button _notifBtn;
    [SerializeField] private Button _errNotif;

    [SerializeField] private Transform _scrollView;
    [SerializeField] private TextMeshProUGUI _scrollViewContent;
    #endregion
    #region Fields
    /// <summary>
    /// Records which list the shared window is showing; it is compared with the window's active
    /// state before the content is refreshed.
    /// </summary>
    private NotifWinState _winState;
    #endregion
    #region Events

    #endregion
    #region Unity lifecycle methods
    void Start()
    {
        _scrollView.gameObject.SetActive(false);
        _winState = NotifWinState.NotifWinClosed;
    }

    private void OnEnable()
    {
        EventManager.Instance.StartListening("onNotification", (param) => OnNotification(param));

        // Calling with no argument refreshes both counters, so they also count notifications added
        // while this object was disabled.
        OnNotification();
    }

    private void OnNotification(object param = null)
    {
        // An Exception payload refreshes only the error counter and a string only the notification
        // counter; null or any other payload refreshes both.
        switch (param)
        {
            case System.Exception _:
                SetErrors();
                break;
            case string _:
                SetAiNotifs();
                break;
            default:
                SetErrors();
                SetAiNotifs();
                break;
        }
    }

    private void SetErrors()
    {
        (_errNotif.gameObject.GetComponentInChildren<TextMeshProUGUI>()).text = "E: " +
                        (NotificationHandlingService.Instance.Errors.Count < 100 ? NotificationHandlingService.Instance.Errors.Count.ToString() : "99+");

        // The window text is rebuilt only when the window is open on the error list, so an open
        // notification list is left alone.
        if (_scrollView.gameObject.activeInHierarchy && this._winState == NotifWinState.NotifWinOpenedShowingErr)
        {
            _scrollViewContent.text = GenerateContent(NotificationHandlingService.Instance.Errors);
        }
    }

    private void SetAiNotifs()
    {
        (_notifBtn.gameObject.GetComponentInChildren<TextMeshProUGUI>()).text = "I: " +
                    (NotificationHandlingService.Instance.Notifications.Count < 100 ? NotificationHandlingService.Instance.Notifications.Count.ToString() : "99+");

        if (_scrollView.gameObject.activeInHierarchy && this._winState == NotifWinState.NotifWinOpenedShowingNotifs)
        {
            _scrollViewContent.text = GenerateContent(NotificationHandlingService.Instance.Notifications);
        }
    }

    private void OnDisable()
    {
        EventManager.Instance.StopListening("onNotification", (param) => OnNotification(param));
    }
    #endregion
    #region Methods
    #endregion
    #region Callbacks
    /// <summary>
    /// Three cases: a closed window opens on errors, a window already showing errors closes, and a
    /// window showing notifications switches to errors without closing.
    /// </summary>
    public void OnErrBtnClick()
    {
        if (!_scrollView.gameObject.activeInHierarchy)
        {
            _scrollViewContent.text = GenerateContent(NotificationHandlingService.Instance.Errors);
            _scrollView.gameObject.SetActive(true);
            this._winState = NotifWinState.NotifWinOpenedShowingErr;
        }
        else
        {
            if (this._winState == NotifWinState.NotifWinOpenedShowingErr)
            {
                _scrollView.gameObject.SetActive(false);
                this._winState = NotifWinState.NotifWinClosed;
            }
            else
            {
                _scrollViewContent.text = GenerateContent(NotificationHandlingService.Instance.Errors);
                this._winState = NotifWinState.NotifWinOpenedShowingErr;
            }
        }
        
    }

    /// <summary>
    /// Mirrors OnErrBtnClick for the notification list.
    /// </summary>
    public void OnNotifBtnClick()
    {
        if (!_scrollView.gameObject.activeInHierarchy)
        {
            _scrollViewContent.text = GenerateContent(NotificationHandlingService.Instance.Notifications);
            _scrollView.gameObject.SetActive(true);
            this._winState = NotifWinState.NotifWinOpenedShowingNotifs;
        }
        else
        {
            if (this._winState == NotifWinState.NotifWinOpenedShowingNotifs)
            {
                _scrollView.gameObject.SetActive(false);
                this._winState = NotifWinState.NotifWinClosed;
            }
            else
            {
                _scrollViewContent.text = GenerateContent(NotificationHandlingService.Instance.Notifications);
                this._winState = NotifWinState.NotifWinOpenedShowingNotifs;
            }
        }
    }

    /// <summary>
    /// Builds one line per item in list order, as "[time]: text" followed by a newline; an empty
    /// list gives an empty string.
    /// </summary>
    private string GenerateContent(List<INotificationItem> notifications)
    {
        string content = string.Empty;
        notifications.ForEach(r =>
                        content += "[" + r.Time.ToString() + "]: " + r.Text + "\n");
        return content;
    }
    #endregion
}
