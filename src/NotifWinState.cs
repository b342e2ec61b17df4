/// <summary>
/// Errors and notifications are separate open states, so the window shows one list at a time.
/// </summary>
enum NotifWinState
{
    /// <summary> 
    /// Notif win is Closed. 
    /// </summary> 
    NotifWinClosed,

    /// <summary> 
    /// Notif win is opened showing Errors. 
    /// </summary>
    NotifWinOpenedShowingErr,

    /// <summary> 
    /// Notif win is opened showing Notifications. 
    /// </summary>
    NotifWinOpenedShowingNotifs,
}
