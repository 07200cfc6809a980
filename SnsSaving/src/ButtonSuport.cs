/*
 * Keeps one button sound volume shared by all instances, stored unchecked.
 */
using UnityEngine;

public class ButtonSuport : MonoBehaviour
{
    public static float seVolume = 1.0f;       //ボタンの効果音の音量

    public static void SetSEVolume(float volume)
    {
        seVolume = volume;
    }
}
