/*
 * Manages two columns of three small notification bubbles, left and right, which Awake builds from
 * a prefab. On each side, slot 0 is the alert slot for gate and rival-attack messages and is not
 * marked NeverHideAutomatically; slots 1 and 2 hold the close-group and far-group messages and
 * stay until they are hidden explicitly. Each Show method refills a bubble's lines and callback in
 * place, so a new message of the same kind overwrites the previous one. A gate notice marks the
 * right alert bubble as important, which blocks left-side rival-attack notices while that flag is
 * set.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Selrolor;

public class InGameMiddleUIController : MonoBehaviour {

    public List<InGameSmallNotificationController> LeftNotifications;
    public List<InGameSmallNotificationController> RightNotifications;

    public RectTransform LeftList;
    public RectTransform RightList;

    public GameObject PrefabSmallNotification;

    private void Awake() {
        Build();
    }

    public void Build() {
        LeftNotifications = new List<InGameSmallNotificationController>();
        RightNotifications = new List<InGameSmallNotificationController>();

        // A bubble's index in each list is its slot role (0 alert, 1 close group, 2 far group).
        // The Show and Hide methods index these positions directly, so each side needs all three.
        for (int i = 0; i < 3; i++) {
            GameObject notificationGameObj = Instantiate(PrefabSmallNotification, Vector3.zero, Quaternion.identity);
            // SetParent keeps the world transform by default, so local scale and position are
            // reset afterwards to put the bubble at the list origin at unit size.
            notificationGameObj.transform.SetParent(LeftList);
            notificationGameObj.transform.localScale = Vector3.one;
            notificationGameObj.transform.localPosition = Vector3.zero;

            InGameSmallNotificationController notification = notificationGameObj.GetComponent<InGameSmallNotificationController>();
            notification.Invert = false;
            LeftNotifications.Add(notification);
            notification.Build();

            if (i == 0) {
                notification.SetAlertState();
            }
            // Only slot 0 may hide by itself; the group slots stay up until
            // HideCloseGroupNotification or HideFarGroupNotification is called.
            notification.NeverHideAutomatically = i > 0;
        }
        for (int i = 0; i < 3; i++) {
            GameObject notificationGameObj = Instantiate(PrefabSmallNotification, Vector3.zero, Quaternion.identity);
            notificationGameObj.transform.SetParent(RightList);
            notificationGameObj.transform.localScale = Vector3.one;
            notificationGameObj.transform.localPosition = Vector3.zero;

            InGameSmallNotificationController notification = notificationGameObj.GetComponent<InGameSmallNotificationController>();
            notification.Invert = true;
            RightNotifications.Add(notification);
            notification.Build();

            if (i == 0) {
                notification.SetAlertState();
            }
            notification.NeverHideAutomatically = i > 0;
        }
    }

    public void ShowGateNotification(string distance, string text, Action callback) {
        // Gate notices always use the right alert slot and set IsDisplayingImportantNotification
        // on it; this class never clears that flag.
        InGameSmallNotificationController targetNotification = RightNotifications[0];
        targetNotification.Show();
        targetNotification.AddLine2(distance);
        targetNotification.AddLine3(text);
        targetNotification.SetCallback(callback);
        targetNotification.IsDisplayingImportantNotification = true;
    }

    public void ShowCloseGroupNotification(string timeGap, string text, bool noJersey, JerseyType jerseyType, bool onLeftSide, Action callback) {
        InGameSmallNotificationController targetNotification = (onLeftSide == true) ? LeftNotifications[1] : RightNotifications[1];
        ShowGroupNotification(targetNotification, timeGap, text, noJersey, jerseyType, callback);
    }

    public void HideCloseGroupNotification(bool onLeftSide) {
        InGameSmallNotificationController targetNotification = (onLeftSide == true) ? LeftNotifications[1] : RightNotifications[1];
        // Hide is called only on a bubble that reports itself as shown.
        if (targetNotification.IsShown()) {
            targetNotification.Hide();
        }
    }

    public void ShowFarGroupNotification(string timeGap, string text, bool noJersey, JerseyType jerseyType, bool onLeftSide, Action callback) {
        InGameSmallNotificationController targetNotification = (onLeftSide == true) ? LeftNotifications[2] : RightNotifications[2];
        ShowGroupNotification(targetNotification, timeGap, text, noJersey, jerseyType, callback);
    }

    public void HideFarGroupNotification(bool onLeftSide) {
        InGameSmallNotificationController targetNotification = (onLeftSide == true) ? LeftNotifications[2] : RightNotifications[2];
        if (targetNotification.IsShown()) {
            targetNotification.Hide();
        }
    }

    private void ShowGroupNotification(InGameSmallNotificationController selectedBubble, string timeGap, string text, bool noJersey, JerseyType jerseyType, Action callback) {
        selectedBubble.Show();
        selectedBubble.AddLine1(timeGap, noJersey, jerseyType);
        selectedBubble.AddLine2(text);
        selectedBubble.SetCallback(callback);
    }

    public void ShowRivalAttackingNotification(string rank, string name, string text, bool noJersey, JerseyType jerseyType, bool onLeftSide, Action callback) {
        // This check runs before the sound, so a suppressed notice is silent. A right-side notice
        // is never suppressed here and overwrites slot 0, gate text included.
        if (onLeftSide && RightNotifications[0].IsDisplayingImportantNotification) { return; }
        Singleton<SoundManager>.Instance.PlaySound("ATTACK", false);
        InGameSmallNotificationController targetNotification = (onLeftSide == true) ? LeftNotifications[0] : RightNotifications[0];
        targetNotification.Show();
        targetNotification.AddLine1(rank, noJersey, jerseyType);
        targetNotification.AddLine2(name);
        targetNotification.AddLine3(text);
        targetNotification.SetCallback(callback);
        targetNotification.ShowingRivalAttackingNotification = true;
    }

    public bool IsAlreadyShowingRivalAttackingNotification(bool onLeftSide) {
        InGameSmallNotificationController targetNotification = (onLeftSide == true) ? LeftNotifications[0] : RightNotifications[0];
        // Reads the flag that ShowRivalAttackingNotification sets; nothing in this class resets
        // it.
        return targetNotification.ShowingRivalAttackingNotification;
    }
}
