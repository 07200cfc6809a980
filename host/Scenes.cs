/*
 * Builds the objects of three scenes in code and registers each builder under its scene name, so
 * that SceneManager runs it when that scene loads. A builder creates GameObjects, adds components
 * and fills the scripts' fields with them. In the load action, SceneManager calls the builder and
 * only then EngineLoop.AwakeNew, so every field is set before any Awake runs. Updating and
 * GameResultLoader share the common message and loading UI, and BuildGlobalCommon skips building
 * it while an active one exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// What the game's scenes hold, built in code in place of the Unity editor's scene files: the
/// objects each script finds by name or is given. Art is a blank placeholder. Title, HomeMenu and
/// GameMatchLoader have no builder, so they load blank.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Must run before the frame that performs a load of these names, because the builder lookup
    /// happens inside the queued load action. A name with no builder loads blank, and registering a
    /// name again replaces its builder.
    /// </summary>
    public static void Register()
    {
        SceneManager.RegisterScene("Updating", BuildUpdating);
        SceneManager.RegisterScene("GameResultLoader", BuildGameResultLoader);
        SceneManager.RegisterScene("GameResult", BuildGameResult);
    }

    /// <summary>
    /// A new GameObject starts as a root; setting the parent moves it from the roots into the
    /// parent's children.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    private static T Add<T>(GameObject parent, string name) where T : Component, new()
    {
        return Child(parent, name).AddComponent<T>();
    }

    //シーンをまたいで残る共通UI(メッセージとローディング)
    private static void BuildGlobalCommon()
    {
        // GameObject.Find matches only active objects, so an active GlobalCommonUI left from
        // earlier keeps a second one from being built.
        if (GameObject.Find("GlobalCommonUI") != null)
        {
            return;
        }
        GameObject root = new GameObject("GlobalCommonUI");
        GlobalCommon common = root.AddComponent<GlobalCommon>();
        GameObject message = Child(root, "Message");
        common.globalMessageUI = message.AddComponent<GlobalMessageUI>();
        common.globalMessageUI.messageText = message.AddComponent<Text>();
        common.loadingObject = Child(root, "Loading");
        common.loadingObject.SetActive(false);
    }

    private static void BuildUpdating()
    {
        BuildGlobalCommon();
        GameObject root = new GameObject("Updating");
        Updating updating = root.AddComponent<Updating>();
        // The fade's controller: each "Start" trigger moves on one state, each lasting a second.
        updating.fadeAnimator = root.AddComponent<Animator>();
        // With these three states, two Start triggers reach LogoFade, and a third is ignored
        // because SetTrigger does nothing at the last state.
        updating.fadeAnimator.states.AddRange(new[] { "Idle Out", "Logo", "LogoFade" });
        updating.messageText = Add<Text>(root, "Message");
        updating.timeText = Add<Text>(root, "Time");
        updating.versionText = Add<Text>(root, "Version");
        updating.singleSlider = Add<Slider>(root, "Single Slider");
        updating.totalSlider = Add<Slider>(root, "Total Slider");
    }

    //試合から引き継ぐプレイヤーとカメラ
    private static void BuildGameResultLoader()
    {
        BuildGlobalCommon();
        new GameObject("GameResultLoader").AddComponent<GameResultLoader>();
        GameObject transfer = new GameObject("Transfer Objects");
        // Marking the root keeps Players and their PlayerScripts through the next Single load.
        // Main Camera is a separate root without the mark, so that load removes it.
        Object.DontDestroyOnLoad(transfer);
        GameObject players = Child(transfer, "Players");
        Add<PlayerScript>(players, "Player0");
        // GlobalScript.Instance must be set when this runs; any playerNumber other than 2 gives
        // only Player0.
        if (GlobalScript.Instance.matchInfo.playerNumber == 2)
        {
            Add<PlayerScript>(players, "Player1");
        }
        GameObject camera = new GameObject("Main Camera");
        camera.AddComponent<Animation>();
        camera.AddComponent<AudioSource>();
    }

    private static void BuildGameResult()
    {
        GameObject root = new GameObject("GameResult");
        // Unlike the other two builders, this one builds no common UI.
        GameResult result = root.AddComponent<GameResult>();
        root.AddComponent<AudioSource>();

        // Prefabs sit under an inactive holder, so only their copies take part in the scene.
        GameObject prefabs = Child(root, "Prefabs");
        prefabs.SetActive(false);
        result.pointItemPrefab = Child(prefabs, "Point Item");
        result.pointItemPrefab.AddComponent<TweenPosition>();
        Add<UILabel>(result.pointItemPrefab, "Label");
        Add<UILabel>(result.pointItemPrefab, "AddLabel");
        Add<UILabel>(result.pointItemPrefab, "PointLabel");
        // Copy keeps activeSelf, so RewardLabel starts hidden in every copy of the point item.
        Add<UILabel>(result.pointItemPrefab, "RewardLabel").gameObject.SetActive(false);
        result.separatorPrefab = Child(prefabs, "Separator");
        result.separatorPrefab.AddComponent<TweenPosition>();

        result.panelObject = Child(root, "Panel");
        GameObject total = Child(root, "Total");
        result.totalScoreLabel = Add<UILabel>(total, "Score");
        Add<UILabel>(total, "Label");
        result.missionLabel = Add<UILabel>(root, "Mission Label");
        result.buttonsTween = Child(root, "Buttons").AddComponent<TweenPosition>();
        result.effectGroup = Child(root, "Effect");
        result.effectGroup.SetActive(false);
        result.adMessageLabel = Add<UILabel>(root, "Ad Message");
        result.adButton = Child(root, "Ad Button");
    }
}
