/*
 * Counts a fade down in Update and raises finishFlag when it runs out.
 */
using UnityEngine;

/// <summary>
/// Screen fade: StartFade runs for its delay plus fadeTime, then sets finishFlag.
/// </summary>
public class EffectUI : MonoBehaviour
{
    public float fadeTime = 0.5f;
    public bool finishFlag;
    public bool fadeIn;
    public bool nowLoading;
    /// <summary>
    /// Negative means no fade is running, so Update does nothing.
    /// </summary>
    private float fadeLeft = -1.0f;

    public void ClearFade()
    {
        fadeLeft = -1.0f;
        finishFlag = false;
    }

    public void StartFade(bool fadeIn, float delay)
    {
        this.fadeIn = fadeIn;
        // Example: delay 0.2 with fadeTime 0.5 sets 0.7 s, so finishFlag rises after about seven
        // 0.1 s frames.
        fadeLeft = delay + fadeTime;
        finishFlag = false;
    }

    public void SetNowLoading(bool flag)
    {
        nowLoading = flag;
    }

    void Update()
    {
        if (fadeLeft < 0.0f)
        {
            return;
        }
        fadeLeft -= Time.deltaTime;
        if (fadeLeft <= 0.0f)
        {
            fadeLeft = -1.0f;
            finishFlag = true;
        }
    }
}
