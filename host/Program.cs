/*
 * Options are applied to GlobalScript.Instance and the ad settings before the scene loads. Each
 * frame then steps the engine and compares what is visible with what was last printed. Append-only
 * lists of scenes, opened URLs, shares and analytics hits are printed from the last printed index
 * onward. Timers on the message panel and the result screen decide when to simulate a touch or
 * send the next queued click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Starts the game's scripts as Unity would: loads the scene named on the command line, runs
// frames of 0.1 s (ten times faster than real time) and prints each scene change and each text,
// label or message as it changes. It stops at a scene with no builder, or after --seconds.
public static class Program
{
    private const float FrameTime = 0.1f;
    private const string Usage = @"usage: GameHost SCENE [options]
  SCENE                     Updating, GameResultLoader or GameResult
  --touch                   touch once a waiting message has shown for a second
  --gm                      GM mode: a maintenance can be passed with a touch
  --player P,S,SP,SL,PK,G   a player's totals: point, strike, spare, split, pink pins, gold pins;
                            twice for a versus match
  --mission cleared|failed  the match was a mission; --reward N coins for clearing it and
                            --cost N pink pins to retry it
  --ticket N                the player's pink pins before this result
  --click NAME              once the totals have counted, click a result button (Restart Button,
                            OK Button, Cancel Button, Select Charactor Button, Twitter Button,
                            FB Button, SNN Button, Ad Button) or 'back'; repeat, in order
  --ad-ready                an ad is ready; --ad finished|skipped|failed says how it ends
  --seconds N               game seconds to run at most (default 60)";

    /// <summary>
    /// Creates missionInfo on first use, so --mission, --reward and --cost fill the same object in
    /// any order.
    /// </summary>
    private static MissionInfo Mission()
    {
        MatchInfo match = GlobalScript.Instance.matchInfo;
        return match.missionInfo = match.missionInfo ?? new MissionInfo { description = "Mission" };
    }

    /// <summary>
    /// Example: Score under Panel under Canvas prints "Canvas/Panel/Score".
    /// </summary>
    private static string PathOf(GameObject go)
    {
        return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
    }

    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine(Usage);
            return 2;
        }
        // First access loads the settings and the saved record, which the options below then
        // override.
        GlobalScript global = GlobalScript.Instance;
        var players = new List<Score>();
        var clicks = new Queue<string>();
        bool touch = false;
        float seconds = 60;
        // Starts after the scene name. args[++i] consumes an option's value, so a missing value
        // throws rather than printing usage.
        for (int i = 1; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--touch": touch = true; break;
                case "--gm": Infomation.IsGMMode = true; break;
                case "--player":
                    // Example: "120,3,2,1,0,1" gives point 120 and strike, spare, split, pink and
                    // gold totals 3, 2, 1, 0 and 1. Fewer than six fields throw.
                    int[] v = args[++i].Split(',').Select(int.Parse).ToArray();
                    players.Add(new Score { totalPoint = v[0], totalStrikePins = v[1], totalSparePins = v[2], totalSplitPins = v[3], totalPinkPins = v[4], totalGoldPins = v[5] });
                    break;
                case "--mission": Mission().cleared = args[++i] == "cleared"; break;
                case "--reward": Mission().coin = int.Parse(args[++i]); break;
                case "--cost": Mission().ticket = int.Parse(args[++i]); break;
                case "--ticket": global.personalInfo.ticket = int.Parse(args[++i]); break;
                case "--click": clicks.Enqueue(args[++i]); break;
                case "--ad-ready": Advertisement.ready = true; break;
                // Case is ignored, so "skipped" parses as ShowResult.Skipped.
                case "--ad": Advertisement.result = (ShowResult)Enum.Parse(typeof(ShowResult), args[++i], true); break;
                case "--seconds": seconds = float.Parse(args[++i]); break;
                default:
                    Console.WriteLine(Usage);
                    return 2;
            }
        }
        // With no --player, the match keeps its defaults: one player and no scores.
        if (players.Count > 0)
        {
            global.matchInfo.playerNumber = players.Count;
            global.matchInfo.resultScores = players.ToArray();
        }

        Scenes.Register();
        SceneManager.LoadScene(args[0]);
        var texts = new Dictionary<Component, string>();
        var blankScenes = new[] { "Title", "HomeMenu", "GameMatchLoader" };
        // Each counter is the next unprinted index into its list.
        int scenes = 0, urls = 0, shares = 0, hits = 0;
        float messageShown = 0, resultShown = 0, sinceClick = 0;
        string box = string.Empty;
        // Game time advances 0.1 s per frame, so the default 60 s is about 600 frames.
        for (float time = 0; time < seconds; time += FrameTime)
        {
            EngineLoop.Frame(FrameTime);
            Thread.Sleep(10);
            for (; scenes < SceneManager.loadedScenes.Count; scenes++)
            {
                Console.WriteLine("== scene " + SceneManager.loadedScenes[scenes]);
                // Reaching any of these scenes ends the run with 0, right after its name is
                // printed.
                if (blankScenes.Contains(SceneManager.loadedScenes[scenes]))
                {
                    return 0;
                }
            }

            foreach (GameObject go in EngineLoop.AllObjects().Where(go => go.activeInHierarchy))
            {
                Text uiText = go.GetComponent<Text>();
                UILabel uiLabel = go.GetComponent<UILabel>();
                // A Text wins over a UILabel on the same object.
                Component label = (Component)uiText ?? uiLabel;
                string text = uiText != null ? uiText.text : uiLabel?.text;
                string before;
                // Skipped when there is no label, when the text equals what was last printed, or
                // when it is empty on first sight. Example: "" then "120" then "120" prints once.
                if (label == null || (texts.TryGetValue(label, out before) ? before == text : string.IsNullOrEmpty(text)))
                {
                    continue;
                }
                texts[label] = text;
                Console.WriteLine("{0}: {1}", PathOf(go), text);
            }
            GlobalObjects globalObjects = SceneFlow.GetGlobalObjects();
            if (globalObjects != null && globalObjects.messageText != box)
            {
                box = globalObjects.messageText;
                // An empty messageText is reported as the box closing.
                Console.WriteLine(string.IsNullOrEmpty(box) ? "[message box closed]" : "[message box] " + box);
            }
            for (; urls < Application.openedURLs.Count; urls++) Console.WriteLine("[open url] " + Application.openedURLs[urls]);
            for (; shares < UM_ShareUtility.shared.Count; shares++) Console.WriteLine("[shared] " + UM_ShareUtility.shared[shares]);
            for (; hits < GoogleAnalytics.Client.hits.Count; hits++) Console.WriteLine("[analytics] " + GoogleAnalytics.Client.hits[hits]);

            GlobalMessageUI message = global.globalMessageUI;
            // Grows only while the panel is active, unlocked and showing text; any other frame
            // resets it. A touch therefore needs about ten steady frames.
            messageShown = message != null && message.gameObject.activeSelf && !message.locked && message.messageText.text != string.Empty ? messageShown + FrameTime : 0;
            if (touch && messageShown >= 1.0f)
            {
                Console.WriteLine("[touch]");
                Input.SimulateTouch();
                // Reset so that a panel which stays up gets one touch per second.
                messageShown = 0;
            }

            // Twenty seconds of result screen give the totals time to count before clicks start.
            resultShown = GameObject.Find("GameResult") != null ? resultShown + FrameTime : 0;
            sinceClick += FrameTime;
            // Clicks are at least one second apart. resultShown is non-zero only when GameResult
            // was found this frame, so the Find in the last branch succeeds.
            if (resultShown >= 20.0f && sinceClick >= 1.0f && clicks.Count > 0)
            {
                string name = clicks.Dequeue();
                sinceClick = 0;
                Console.WriteLine("[click] " + name);
                if (name == "back")
                {
                    // Escape is the key GlobalScript.IsAndroidBackKey reads.
                    Input.SimulateKeyDown(KeyCode.Escape);
                }
                else if (globalObjects != null && globalObjects.CurrentMesage != GlobalObjects.MessageType.Non && (name == "OK Button" || name == "Cancel Button"))
                {
                    // While a box is open, OK and Cancel go to GlobalObjects, which closes the box
                    // and passes the name on to its target.
                    globalObjects.gameObject.SendMessage("OnButtonClicked", name);
                }
                else
                {
                    GameObject.Find("GameResult").SendMessage("OnButtonClicked", name);
                }
            }
        }
        // Running out of time also returns 0.
        return 0;
    }
}
