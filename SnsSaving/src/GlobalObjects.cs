using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared objects kept across scenes: the effect UI, the message box and the ad banner state.
/// </summary>
public class GlobalObjects : MonoBehaviour
{
    public enum MessageType
    {
        Non,
        ConfirmOKMessage,
        ConfirmOKCancelMessage,
    }

    public MessageType CurrentMesage = MessageType.Non;
    public string messageText = string.Empty;   //表示中のメッセージ
    public EffectUI effectUI;
    public bool adBannerShown;
    /// <summary>
    /// The social service is outside the game; the requests made to it are kept here.
    /// </summary>
    public readonly List<string> socialRequests = new List<string>();
    private GameObject messageTarget;

    public void RequestSocialUpdate(string target)
    {
        socialRequests.Add(target);
    }

    public EffectUI GetEffectUI()
    {
        return effectUI;
    }

    public void HideAdBanner()
    {
        adBannerShown = false;
    }

    /// <summary>
    /// Shows the box until its "OK Button" or "Cancel Button" is clicked; the clicked name is then
    /// sent to the target's OnButtonClicked. No caller asks for autoClose.
    /// </summary>
    public void ShowMessageBox(MessageType type, string message, bool autoClose, GameObject target)
    {
        CurrentMesage = type;
        messageText = message;
        messageTarget = target;
    }

    //メッセージボックスのボタン
    void OnButtonClicked(string buttonName)
    {
        if (CurrentMesage == MessageType.Non)
        {
            return;
        }
        CurrentMesage = MessageType.Non;
        messageText = string.Empty;
        GameObject target = messageTarget;
        messageTarget = null;
        if (target)
        {
            target.SendMessage("OnButtonClicked", buttonName);
        }
    }
}
