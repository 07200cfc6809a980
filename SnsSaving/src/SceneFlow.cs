using UnityEngine;
using UnityEngine.SceneManagement;

//****************************************************************************
//シーンの遷移と、シーンをまたいで使う共通オブジェクトを管理する
//****************************************************************************
public class SceneFlow
{
    public enum State
    {
        Title,
        GameMatchLoader,
        HomeMenu,
    }

    /// <summary>
    /// Makes sure the shared objects a scene asks for exist: the GlobalObjects (kept across scene
    /// loads), its EffectUI, and whether the ad banner is shown.
    /// </summary>
    public void CheckGlobalScript(bool needGlobalObjects = false, bool needEffectUI = false, bool showAdBanner = false)
    {
        if (!needGlobalObjects)
        {
            return;
        }
        GlobalObjects global = GetGlobalObjects();
        if (global == null)
        {
            GameObject go = new GameObject("GlobalObjects");
            Object.DontDestroyOnLoad(go);
            global = go.AddComponent<GlobalObjects>();
        }
        if (needEffectUI && global.effectUI == null)
        {
            global.effectUI = global.gameObject.AddComponent<EffectUI>();
        }
        global.adBannerShown = showAdBanner;
    }

    public void GoTo(State state)
    {
        SceneManager.LoadScene(state.ToString());
    }

    public static GlobalObjects GetGlobalObjects()
    {
        GameObject go = GameObject.Find("GlobalObjects");
        return go ? go.GetComponent<GlobalObjects>() : null;
    }
}
