/*
 * Shows text on a full-screen panel, either waiting for a touch or simply left up with a lock
 * flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The full-screen message held by GlobalCommon.
/// </summary>
public class GlobalMessageUI : MonoBehaviour
{
    public Text messageText;
    public bool locked;         //タッチで閉じられない表示

    public void First()
    {
        gameObject.SetActive(true);
        messageText.text = string.Empty;
        locked = false;
    }

    public void Off()
    {
        gameObject.SetActive(false);
    }

    //メッセージを表示してタッチを待つ
    public IEnumerator MessageAndTouch(string message)
    {
        messageText.text = message;
        // Ends only when the first touch is lifted. locked is not checked here, and the text stays
        // until something changes it.
        while (!(Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended))
        {
            yield return null;
        }
    }

    public void MessageOnly(string message, bool lockMessage)
    {
        messageText.text = message;
        locked = lockMessage;
    }
}
