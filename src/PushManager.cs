/*
 * Exposes a static push token that SendAppStarted sends, and clears Android notifications already
 * on display; Start only logs.
 */
using UnityEngine;
using Unity.Notifications;
using Unity.Notifications.Android;

public class PushManager : MonoBehaviour
{
    public static string pushToken;

    void Start()
    {
        Util.Log("STARTING PUSH MANAGER");
    }

    void Update()
    {
    }

    public static void ClearBadgeCount()
    {
        AndroidNotificationCenter.CancelAllDisplayedNotifications();
    }
}
