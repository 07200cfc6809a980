/*
 * Builds and runs the bowling result screen. Start reads the finished match or mission from
 * GlobalScript.Instance.matchInfo and fills the Values struct with the earned points, pink pins
 * and coins, plus a copy in originalValues. It then creates one row per ResultItems entry under
 * panelObject, keeps each row's child labels in arrays indexed by that enum, sets the outcome
 * text, poses the players, and sends an analytics event. Each frame, Update writes Values into
 * those labels and counts the totals down into the player's running balances once the last row has
 * finished sliding in. It also plays the win or lose reactions and switches scene after a fade
 * started by OnButtonClicked. A finished rewarded video adds the earned rewards to personalInfo a
 * second time, plus a ticket bonus, and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Scene component for the result screen. Start must run before Update reads values and the label
/// arrays, which Unity ensures for a MonoBehaviour.
/// </summary>
public class GameResult : MonoBehaviour
{

    /// <summary>
    /// Animation controllers of the two player models found under "/Transfer Objects/Players".
    /// Either stays null if its object is missing.
    /// </summary>
    private PlayerScript player0Script;
    private PlayerScript player1Script;
    /// <summary>
    /// These three arrays are indexed by ResultItems. An entry stays null when its row was skipped
    /// or has no child with the matching name, and every write in Update is guarded for that.
    /// </summary>
    private UILabel[] itemsAddLabel = new UILabel[(int)ResultItems.Max];
    private UILabel[] itemsPointLabel = new UILabel[(int)ResultItems.Max];
    private UILabel[] itemsRewardLabel = new UILabel[(int)ResultItems.Max];
    /// <summary>
    /// Set once the players' reaction animations have started, so they are triggered a single time.
    /// </summary>
    private bool reactionFlag;
    private bool cameraAnimationFlag;
    /// <summary>
    /// Seconds since the screen started, accumulated in Update. Reactions start once it reaches
    /// 0.7.
    /// </summary>
    private float reactionWait = 0.0f;
    private EffectUI effectUI;
    /// <summary>
    /// Set when a retry was chosen. Once effectUI reports the fade finished, Update loads the match
    /// scene. Together with gotoHomeFlag it also blocks further button handling.
    /// </summary>
    private bool gotoMatchFlag;
    private bool gotoHomeFlag;
    /// <summary>
    /// Set only while the "use pink pins" OK/Cancel box for a mission retry is open, so that "OK
    /// Button" knows it confirms a retry.
    /// </summary>
    private bool retryFlag = false;
    /// <summary>
    /// Working copy of the result. Update lowers its totalPoints, totalPinkPins and totalCoin
    /// toward zero to animate the transfer into the balances.
    /// </summary>
    private Values values;
    /// <summary>
    /// Snapshot of values taken at the end of the reward calculation in Start. It stays unchanged,
    /// so Update can size each count-down step and show the mission coin total.
    /// </summary>
    private Values originalValues;
    /// <summary>
    /// Tween of the last non-separator row built, which is the TotalCoin row when it exists. The
    /// count-down waits until this tween is no longer enabled.
    /// </summary>
    private TweenPosition itemsLastTween;
    /// <summary>
    /// Store address appended to the share texts, except the text used when no result scores exist.
    /// </summary>
    private string appUri = "https://play.google.com/store/apps/details?id=com.example.bowlinggame";
    /// <summary>
    /// Extra tickets granted for watching the rewarded video: 4 after a normal match and 1 after a
    /// mission, as set in Start.
    /// </summary>
    private int adRewardTicket;
    /// <summary>
    /// Guards the ad reward so that HandleShowResult grants it at most once per visit to this
    /// screen. Update also uses it to reveal the reward labels.
    /// </summary>
    private bool adRewardRecieved = false;

    /// <summary>
    /// Row order of the result panel. Each value indexes the label arrays and the twelve-entry
    /// text, color and showAddItem tables in Start, so all of these must stay in step.
    /// </summary>
    enum ResultItems
    {
        ScorePoint = 0,
        StrikePoint,
        SparePoint,
        SplitPoint,
        PinkPin,
        BonusPinkPin,
        GoldPin,
        BonusGoldPin,
        /// <summary>
        /// Row drawn with separatorPrefab. Layout pins it to index 8 whatever rows were skipped
        /// before it.
        /// </summary>
        Separator,

        TotalPoint,
        TotalPinkPin,
        TotalCoin,

        /// <summary>
        /// Count of rows (12), used as the array size and loop bound. It is not a row itself.
        /// </summary>
        Max
    }

    /// <summary>
    /// Result amounts of one match or mission, as computed in Start.
    /// </summary>
    public struct Values
    {
        public bool missionFlag;
        public bool failedFlag;
        public bool loseFlag;
        public int scorePoints;
        public int strikePoints;
        public int sparePoints;
        public int splitPoints;
        public int pinkPins;
        public int bonusPinkPins;
        public int goldPins;
        public int bonusGoldPins;
        public int totalPoints;
        public int totalPinkPins;
        public int totalCoin;
        /// <summary>
        /// The player's current balances read from personalInfo. Update shows each balance minus
        /// the amount still left to count down, so the display climbs up to these numbers.
        /// </summary>
        public int newPoints;
        public int newPinkPins;
        public int newCoin;
        /// <summary>
        /// Amounts granted again when the rewarded video finishes. They equal the totals for a
        /// match. For a mission only rewardCoin can be non-zero.
        /// </summary>
        public int rewardPoints;
        public int rewardPinkPins;
        public int rewardCoin;
    }


    /// <summary>
    /// Row template. Its children are matched by name: "Label", "AddLabel", "PointLabel" and
    /// "RewardLabel".
    /// </summary>
    public GameObject pointItemPrefab;
    public GameObject separatorPrefab;
    public GameObject panelObject;
    public UILabel totalScoreLabel;
    public UILabel missionLabel;
    /// <summary>
    /// Slide-in of the screen's buttons. Missions push its delay to 5 seconds.
    /// </summary>
    public TweenPosition buttonsTween;
    /// <summary>
    /// Celebration effects, enabled in Start only for a good outcome.
    /// </summary>
    public GameObject effectGroup;
    public UILabel adMessageLabel;
    public GameObject adButton;

    /// <summary>
    /// Computes the result, builds the rows and sets up the scene. Everything Update reads is
    /// prepared here.
    /// </summary>
    void Start()
    {
        GlobalScript.Instance.sceneFlow.CheckGlobalScript(true, true, false);

        if (SceneFlow.GetGlobalObjects())
        {
            effectUI = SceneFlow.GetGlobalObjects().GetEffectUI();
        }

        // Background music follows the global music setting. It is muted rather than left stopped,
        // so the AudioSource state is consistent either way.
        if (GetComponent<AudioSource>())
        {
            GetComponent<AudioSource>().mute = !GlobalScript.Instance.IsMusic;
            if (GlobalScript.Instance.IsMusic)
            {
                GetComponent<AudioSource>().Play();
            }
        }

        // Button sound effects play at full volume or are silenced, following the sound setting.
        ButtonSuport.SetSEVolume(GlobalScript.Instance.IsSound ? 1 : 0);

        if (effectUI != null)
        {
            effectUI.ClearFade();
        }

        // With no match result present, fills a one-player result with random values so the rest
        // of Start has data to show.
        if (GlobalScript.Instance.matchInfo.resultScores == null)
        {
            GlobalScript.Instance.matchInfo.playerNumber = 1;
            GlobalScript.Instance.matchInfo.resultScores = new Score[1];
            GlobalScript.Instance.matchInfo.resultScores[0] = new Score();
            // Random.Range with int arguments excludes the upper bound, so spare pins become 20 ×
            // 0..9, which is 0 to 180.
            GlobalScript.Instance.matchInfo.resultScores[0].totalSparePins = 20 * UnityEngine.Random.Range(0, 10);
            GlobalScript.Instance.matchInfo.resultScores[0].totalStrikePins = 50 * UnityEngine.Random.Range(0, 10);
            GlobalScript.Instance.matchInfo.resultScores[0].totalSplitPins = 100 * UnityEngine.Random.Range(0, 10);
            GlobalScript.Instance.matchInfo.resultScores[0].totalPoint = UnityEngine.Random.Range(0, 300);
            GlobalScript.Instance.matchInfo.resultScores[0].totalPinkPins = UnityEngine.Random.Range(0, 50);
            GlobalScript.Instance.matchInfo.resultScores[0].totalGoldPins = UnityEngine.Random.Range(0, 2);
        }

        MissionInfo missionInfo = GlobalScript.Instance.matchInfo.missionInfo;

        // Plain match (single or versus). Scores and bonuses come from player 0's Score and, for
        // versus, from player 1's.
        if (missionInfo == null)
        {
            values.missionFlag = false;
            values.failedFlag = false;
            values.loseFlag = false;

            // loseFlag is set only in versus and only when player 0 scored strictly less. A draw
            // is not a loss.
            if (GlobalScript.Instance.matchInfo.playerNumber == 2 &&
                GlobalScript.Instance.matchInfo.resultScores[0].totalPoint < GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
            {
                values.loseFlag = true;
            }
            values.scorePoints = GlobalScript.Instance.matchInfo.resultScores[0].totalPoint;
            values.strikePoints = GlobalScript.Instance.matchInfo.resultScores[0].totalStrikePins;
            values.sparePoints = GlobalScript.Instance.matchInfo.resultScores[0].totalSparePins;
            values.splitPoints = GlobalScript.Instance.matchInfo.resultScores[0].totalSplitPins;
            values.pinkPins = GlobalScript.Instance.matchInfo.resultScores[0].totalPinkPins;
            values.bonusPinkPins = 0;
            // Versus pink-pin bonus: a win adds the opponent's pink pins, a loss cancels the
            // player's own, and a draw adds nothing. For example, losing with 12 pink pins gives a
            // bonus of −12 and a total of 0.
            if (GlobalScript.Instance.matchInfo.playerNumber == 2)
            {
                if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint > GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                {
                    values.bonusPinkPins = GlobalScript.Instance.matchInfo.resultScores[1].totalPinkPins;
                }
                else if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint < GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                {
                    values.bonusPinkPins = -values.pinkPins;
                }
            }
            values.goldPins = GlobalScript.Instance.matchInfo.resultScores[0].totalGoldPins;
            values.bonusGoldPins = 0;
            if (GlobalScript.Instance.matchInfo.playerNumber == 2)
            {
                if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint > GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                {
                    values.bonusGoldPins = GlobalScript.Instance.matchInfo.resultScores[1].totalGoldPins;
                }
                else if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint < GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                {
                    values.bonusGoldPins = -values.goldPins;
                }
            }
            // Gold pins are converted to coins at 1000 each. For example, 1 gold pin won plus an
            // opponent's 1 gold pin gives goldPins 1000, bonusGoldPins 1000 and totalCoin 2000.
            values.goldPins            *= 1000;
            values.bonusGoldPins       *= 1000;
            // For example, score 180 plus strike 100, spare 40 and split 0 gives totalPoints 320.
            values.totalPoints          = values.scorePoints + values.strikePoints + values.sparePoints + values.splitPoints;
            values.totalPinkPins        = values.pinkPins + values.bonusPinkPins;
            values.totalCoin            = values.goldPins + values.bonusGoldPins;
            values.newPoints            = GlobalScript.Instance.personalInfo.score;
            values.newPinkPins          = GlobalScript.Instance.personalInfo.ticket;
            values.newCoin              = GlobalScript.Instance.personalInfo.coin;
            // The ad reward repeats exactly what the match earned.
            values.rewardPoints         = values.totalPoints;
            values.rewardPinkPins       = values.totalPinkPins;
            values.rewardCoin           = values.totalCoin;

            adRewardTicket = 4;
        }
        else
        {
            // Mission branch. It starts as failed with no reward, and a cleared mission replaces
            // that with the mission's coin amount. Points and pins stay at zero.
            values.missionFlag = true;
            values.failedFlag = true;
            values.totalCoin = 0;
            values.newCoin = GlobalScript.Instance.personalInfo.coin;
            values.rewardPoints = 0;
            values.rewardPinkPins = 0;
            values.rewardCoin = 0;

            if (missionInfo.cleared)
            {
                values.failedFlag = false;
                values.totalCoin = missionInfo.coin;
                values.rewardCoin = values.totalCoin;
            }

            adRewardTicket = 1;
        }

        // Values is a struct, so this assignment copies it. Later changes to values leave the
        // snapshot intact.
        originalValues = values;


        // Effects show for a cleared mission, a single-player score of 100 or more, or a versus
        // result that is not a loss (draws included).
        if (values.missionFlag)
        {
            if (missionInfo.cleared)
            {
                effectGroup.SetActive(true);
            }
        }
        else
        {
            if (GlobalScript.Instance.matchInfo.playerNumber == 1)
            {
                if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint >= 100)
                {
                    effectGroup.SetActive(true);
                }
            }
            else if (GlobalScript.Instance.matchInfo.playerNumber == 2)
            {
                if (!values.loseFlag)
                {
                    effectGroup.SetActive(true);
                }
            }
        }

        if (values.missionFlag)
        {
            // The tween is disabled and re-enabled around the delay change, so that it starts
            // again with the new 5-second delay.
            if (buttonsTween != null)
            {
                buttonsTween.enabled = false;
                buttonsTween.delay = 5.0f;
                buttonsTween.enabled = true;
            }
        }

        string[] messageStr = null;
        string[] messageMissionStr = null;
        string[] messageFailedStr = null;
        // Row captions in Japanese or, for any other language, English. Each array has one entry
        // per ResultItems value, and "-" marks the separator row.
        if (GlobalScript.Instance.Language == SystemLanguage.Japanese)
        {
            messageStr = new string[]{
                "スコアポイント",
                "ストライクポイント",
                "スペアポイント",
                "スピリットポイント",
                "獲得ピンクピン",
                "勝利ボーナスピンクピン",
                "獲得ゴールドピン",
                "勝利ボーナスゴールドピン",
                "-",
                "トータルポイント",
                "チケット",
                "コイン"
            };
            // Mission captions. Only the first entry, the separator and the last entry are used,
            // because the mission layout loop destroys the other rows.
            messageMissionStr = new string[]{
                "獲得コイン",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "-",
                "",
                "",
                "コイン"
            };
            // Captions used when loseFlag is set. They differ from messageStr only in the two
            // bonus rows, which are labelled as penalties.
            messageFailedStr = new string[]{
                "スコアポイント",
                "ストライクポイント",
                "スペアポイント",
                "スピリットポイント",
                "獲得ピンクピン",
                "敗北ペナルティーピンクピン",
                "獲得ゴールドピン",
                "敗北ペナルティーゴールドピン",
                "-",
                "トータルポイント",
                "チケット",
                "コイン"
            };
        }
        else
        {
            messageStr = new string[]{
                "Score point",
                "Strike point",
                "Spare point",
                "Split point",
                "Pink pin",
                "Bonus pink pin",
                "Gold pin",
                "Bonus gold pin",
                "-",
                "Total point",
                "Ticket",
                "Coin"
            };
            messageMissionStr = new string[]{
                "Coin",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "-",
                "",
                "",
                "Coin"
            };
            messageFailedStr = new string[]{
                "Score point",
                "Strike point",
                "Spare point",
                "Split point",
                "Pink pin",
                "Penalty pink pin",
                "Gold pin",
                "Penalty gold pin",
                "-",
                "Total point",
                "Ticket",
                "Coin"
            };
        }

        // Three caption colors, chosen per row through colorIndex.
        Color[] color = new Color[]{
            new Color(1, 159.0f / 255, 84.0f / 255),
            new Color(1, 84.0f / 255, 217.0f / 255),
            new Color(1, 227.0f / 255, 57.0f / 255)
        };

        // Color per row: 0 for the point rows and the separator, 1 for the pink-pin rows and
        // tickets, 2 for the gold-pin rows and coins.
        int[] colorIndex = new int[]{
            0, 0, 0, 0, 1, 1, 2, 2, 0, 0, 1, 2, 
        };

        // Only the three total rows show an "AddLabel" with the amount still to be added. On all
        // other rows that child is hidden.
        bool[] showAddItem = new bool[]{
            false, false, false, false, false, false, false, false, false, true, true, true
        };

        // Mission layout: only ScorePoint (captioned as coins), the separator and TotalCoin
        // survive, at indices 0, 8 and 9.
        if (values.missionFlag)
        {
            // index is the visual slot of the next row. It advances only for rows that are kept,
            // so skipped rows leave no gap.
            int index = 0;
            GameObject obj;
            float separatorOffset = 0.0f;

            for (int i = 0; i < (int)ResultItems.Max; i++)
            {
                // The caption "-" selects the separator prefab, so the text tables also drive
                // which prefab is used.
                if (messageMissionStr[i] == "-")
                {
                    obj = Instantiate(separatorPrefab);
                }
                else
                {
                    obj = Instantiate(pointItemPrefab);
                }

                if (obj == null || panelObject == null)
                {
                    continue;
                }

                // Rows not used by a mission are destroyed straight after being created and
                // consume no index.
                switch (i)
                {
                    case (int)ResultItems.SparePoint:
                    case (int)ResultItems.StrikePoint:
                    case (int)ResultItems.SplitPoint:
                    case (int)ResultItems.PinkPin:
                    case (int)ResultItems.BonusPinkPin:
                    case (int)ResultItems.GoldPin:
                    case (int)ResultItems.BonusGoldPin:
                    case (int)ResultItems.TotalPoint:
                    case (int)ResultItems.TotalPinkPin:
                        Destroy(obj);
                        continue;
                }
                obj.transform.parent = panelObject.transform;
                // Rows start 800 units to the right in the panel. Their TweenPosition slides them
                // in after the delay set below.
                obj.transform.localPosition = new Vector3(800.0f, 0, 0);
                obj.transform.localRotation = Quaternion.identity;
                obj.transform.localScale = Vector3.one;
                if (messageMissionStr[i] == "-")
                {
                    // The separator always takes slot 8. The rows after it take slots 9, 10 and
                    // 11, even when earlier rows were skipped.
                    index = (int)ResultItems.Separator;
                    obj.name = "Point Item " + index;
                    foreach (Transform tr in obj.transform)
                    {
                        // Children are shifted 55 units per slot, and the separator adds 27 more.
                        // At slot 8 this gives −440 + 0 + 27 = −413.
                        tr.localPosition = new Vector3(
                            tr.localPosition.x,
                            tr.localPosition.y + -55.0f * index + separatorOffset + 27.0f,
                            tr.localPosition.z);
                    }
                    TweenPosition tweenPosition = obj.GetComponent<TweenPosition>();
                    if (tweenPosition != null)
                    {
                        // Rows appear one after another: slot 0 after 5.2 s and slot 11 after 7.4
                        // s.
                        tweenPosition.delay = 5.2f + index * 0.2f;
                    }
                    // Rows after the separator sit 29 units lower than the plain 55-per-slot
                    // spacing gives. For slot 9 the shift is −495 + 29 = −466.
                    separatorOffset += 29;
                }
                else
                {
                    obj.name = "Point Item " + index;
                    foreach (Transform tr in obj.transform)
                    {
                        tr.localPosition = new Vector3(
                            tr.localPosition.x,
                            tr.localPosition.y + -55.0f * index + separatorOffset,
                            tr.localPosition.z);

                        // Child roles by name: "Label" holds the caption, and the other three are
                        // kept in the arrays for Update to fill.
                        if (tr.gameObject.name == "Label")
                        {
                            UILabel label = tr.gameObject.GetComponent<UILabel>();
                            if (label != null)
                            {
                                if (!values.loseFlag)
                                {
                                    label.text = messageMissionStr[i];
                                }
                                else
                                {
                                    label.text = messageFailedStr[i];
                                }
                                label.color = color[colorIndex[i]];
                            }
                        }
                        else if (tr.gameObject.name == "AddLabel")
                        {
                            // The label reference is kept only for total rows. On other rows the
                            // child is deactivated and its array entry stays null.
                            if (showAddItem[i])
                            {
                                itemsAddLabel[i] = tr.gameObject.GetComponent<UILabel>();
                            }
                            tr.gameObject.SetActive(showAddItem[i]);
                        }
                        else if (tr.gameObject.name == "PointLabel")
                        {
                            if (itemsPointLabel != null)
                            {
                                itemsPointLabel[i] = tr.gameObject.GetComponent<UILabel>();
                            }
                        }
                        else if (tr.gameObject.name == "RewardLabel")
                        {
                            itemsRewardLabel[i] = tr.gameObject.GetComponent<UILabel>();
                        }
                    }
                    TweenPosition tweenPosition = obj.GetComponent<TweenPosition>();
                    if (tweenPosition != null)
                    {
                        tweenPosition.delay = 5.2f + index * 0.2f;
                        // Overwritten for each kept non-separator row, so it ends as the tween of
                        // the lowest row.
                        itemsLastTween = tweenPosition;
                    }
                }
                // The slot advances after the separator as well, which places the next row at slot
                // 9.
                index++;
            }
        }
        else if (pointItemPrefab != null)
        {
            // Match layout. It follows the same layout rules as the mission loop but keeps every
            // row except those with nothing to show.
            int index = 0;
            GameObject obj;
            float separatorOffset = 0.0f;

            for (int i = 0; i < (int)ResultItems.Max; i++)
            {
                if (messageStr[i] == "-")
                {
                    obj = Instantiate(separatorPrefab);
                }
                else
                {
                    obj = Instantiate(pointItemPrefab);
                }
                if (obj == null || panelObject == null)
                {
                    continue;
                }

                // Strike, spare, split, pink-pin and gold-pin rows are dropped when their value is
                // zero or less. Score and the total rows are always kept.
                switch (i)
                {
                    case (int)ResultItems.StrikePoint:
                        if (values.strikePoints <= 0)
                        {
                            Destroy(obj);
                            continue;
                        }
                        break;
                    case (int)ResultItems.SparePoint:
                        if (values.sparePoints <= 0)
                        {
                            Destroy(obj);
                            continue;
                        }
                        break;
                    case (int)ResultItems.SplitPoint:
                        if (values.splitPoints <= 0)
                        {
                            Destroy(obj);
                            continue;
                        }
                        break;
                    case (int)ResultItems.PinkPin:
                        if (values.pinkPins <= 0)
                        {
                            Destroy(obj);
                            continue;
                        }
                        break;
                    case (int)ResultItems.BonusPinkPin:
                        // Bonus rows appear only in versus and only when non-zero. A negative
                        // bonus, which is a loss penalty, is shown.
                        if (values.bonusPinkPins == 0 || GlobalScript.Instance.matchInfo.playerNumber == 1)
                        {
                            Destroy(obj);
                            continue;
                        }
                        break;
                    case (int)ResultItems.GoldPin:
                        if (values.goldPins <= 0)
                        {
                            Destroy(obj);
                            continue;
                        }
                        break;
                    case (int)ResultItems.BonusGoldPin:
                        if (values.bonusGoldPins == 0 || GlobalScript.Instance.matchInfo.playerNumber == 1)
                        {
                            Destroy(obj);
                            continue;
                        }
                        break;
                }
                obj.transform.parent = panelObject.transform;
                obj.transform.localPosition = new Vector3(800.0f, 0, 0);
                obj.transform.localRotation = Quaternion.identity;
                obj.transform.localScale = Vector3.one;
                if (messageStr[i] == "-")
                {
                    index = (int)ResultItems.Separator;
                    obj.name = "Point Item " + index;
                    foreach (Transform tr in obj.transform)
                    {
                        tr.localPosition = new Vector3(
                            tr.localPosition.x,
                            tr.localPosition.y + -55.0f * index + separatorOffset + 27.0f,
                            tr.localPosition.z);
                    }
                    TweenPosition tweenPosition = obj.GetComponent<TweenPosition>();
                    if (tweenPosition != null)
                    {
                        tweenPosition.delay = 5.2f + index * 0.2f;
                    }
                    separatorOffset += 29;
                }
                else
                {
                    obj.name = "Point Item " + index;
                    foreach (Transform tr in obj.transform)
                    {
                        tr.localPosition = new Vector3(
                            tr.localPosition.x,
                            tr.localPosition.y + -55.0f * index + separatorOffset,
                            tr.localPosition.z);

                        if (tr.gameObject.name == "Label")
                        {
                            UILabel label = tr.gameObject.GetComponent<UILabel>();
                            if (label != null)
                            {
                                // After a versus loss the penalty captions replace the bonus
                                // captions.
                                if (!values.loseFlag)
                                {
                                    label.text = messageStr[i];
                                }
                                else
                                {
                                    label.text = messageFailedStr[i];
                                }
                                label.color = color[colorIndex[i]];
                            }
                        }
                        else if (tr.gameObject.name == "AddLabel")
                        {
                            if (showAddItem[i])
                            {
                                itemsAddLabel[i] = tr.gameObject.GetComponent<UILabel>();
                            }
                            tr.gameObject.SetActive(showAddItem[i]);
                        }
                        else if (tr.gameObject.name == "PointLabel")
                        {
                            if (itemsPointLabel != null)
                            {
                                itemsPointLabel[i] = tr.gameObject.GetComponent<UILabel>();
                            }
                        }
                        else if (tr.gameObject.name == "RewardLabel")
                        {
                            itemsRewardLabel[i] = tr.gameObject.GetComponent<UILabel>();
                        }

                    }
                    TweenPosition tweenPosition = obj.GetComponent<TweenPosition>();
                    if (tweenPosition != null)
                    {
                        tweenPosition.delay = 5.2f + index * 0.2f;
                        itemsLastTween = tweenPosition;
                    }
                }
                index++;
            }
        }

        // Headline text: the mission outcome, a versus win, draw or loss, or nothing for a
        // single-player game.
        if (missionLabel != null)
        {
            if (values.missionFlag)
            {
                if (!values.failedFlag)
                {
                    missionLabel.text = GlobalScript.Instance.GetMessage("Mission success");
                }
                else
                {
                    missionLabel.text = GlobalScript.Instance.GetMessage("Mission failed");
                }
            }
            else
            {
                // These comparisons match the bonus rules: strictly higher wins, equal is a draw,
                // and lower loses.
                if (GlobalScript.Instance.matchInfo.playerNumber == 2)
                {
                    if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint >
                        GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                    {
                        missionLabel.text = GlobalScript.Instance.GetMessage("You win");
                    }
                    else if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint ==
                        GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                    {
                        missionLabel.text = GlobalScript.Instance.GetMessage("Draw");
                    }
                    else
                    {
                        missionLabel.text = GlobalScript.Instance.GetMessage("You lose");
                    }
                }
                else
                {
                    missionLabel.text = string.Empty;
                }
            }
        }

        // The player models come through from the match scene. All of them are activated and then
        // posed facing the camera.
        GameObject gameObjects = GameObject.Find("/Transfer Objects/Players");
        if (gameObjects != null)
        {
            foreach (Transform t in gameObjects.transform)
            {
                t.gameObject.SetActive(true);
            }
        }
        GameObject player0 = GameObject.Find("/Transfer Objects/Players/Player0");
        GameObject player1 = GameObject.Find("/Transfer Objects/Players/Player1");
        if (player0 != null)
        {
            player0.transform.position = new Vector3(0.0f, 0, 5.0f);
            player0.transform.rotation = Quaternion.Euler(0, 180, 0);
            player0Script = player0.GetComponent<PlayerScript>();
        }
        if (player1 != null)
        {
            // Player 1 is hidden on this screen. Its script is still fetched and given animations
            // below.
            player1.SetActive(false);
            player1.transform.position = new Vector3(-0.5f, 0, 6.0f);
            player1.transform.rotation = Quaternion.Euler(0, 180, 0);
            player1Script = player1.GetComponent<PlayerScript>();
        }
        if (player0Script != null)
        {
            // Players hold an idle pose until Update starts their reactions after 0.7 s.
            player0Script.ChangeAnimation(PlayerScript.AnimationState.ThrowedIdle);
        }
        if (player1Script != null)
        {
            player1Script.ChangeAnimation(PlayerScript.AnimationState.ThrowedIdle);
        }



        // Apply
        GlobalScript.Instance.starReward.counter.count[StarReward.CoinCounter] = GlobalScript.Instance.personalInfo.coin;
        // The star-reward coin counter is synced to the current coin balance before its check
        // runs.
        GlobalScript.Instance.starReward.Check();

        // Analytics fields: the mode, an outcome word, and player 0's score or the mission's
        // coins. They stay "unknown", empty and −1 only if neither branch assigns them.
        string ga_gamemode = "unknown";
        string ga_op_1 = string.Empty;
        int ga_op_2 = -1;
        if (missionInfo == null)
        {
            if (GlobalScript.Instance.matchInfo.playerNumber == 2)
            {
                if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint < GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                {
                    ga_op_1 = "lose";
                }
                else
                {
                    // In versus only a strictly lower score is reported as "lose", so a draw is
                    // sent as "won".
                    ga_op_1 = "won";
                }
                ga_gamemode = "vs";
            }
            else
            {
                ga_gamemode = "single";
            }

            ga_op_2 = GlobalScript.Instance.matchInfo.resultScores[0].totalPoint;
        }
        else
        {
            ga_gamemode = "mission";
            if (missionInfo.cleared)
            {
                ga_op_1 = "cleared";
            }
            else
            {
                ga_op_1 = "missed";
            }

            ga_op_2 = missionInfo.coin;
        }
        GoogleAnalytics.Client.SendEventHit("result", ga_gamemode, ga_op_1, ga_op_2);

        // Message 2 is chosen when there is nothing to double (all rewards ≤ 0), and message 1
        // otherwise. The ticket bonus is granted in both cases.
        if (adMessageLabel != null)
        {
            if (missionInfo == null)
            {
                if(values.rewardPoints <= 0 && values.rewardPinkPins <= 0 && values.rewardCoin <= 0)
                {
                    adMessageLabel.text = GlobalScript.Instance.GetMessage("ResultAdReward2");
                }
                else
                {
                    adMessageLabel.text = GlobalScript.Instance.GetMessage("ResultAdReward1");
                }
            }
            else
            {
                if (values.rewardCoin <= 0)
                {
                    adMessageLabel.text = GlobalScript.Instance.GetMessage("ResultAdReward2");
                }
                else
                {
                    adMessageLabel.text = GlobalScript.Instance.GetMessage("ResultAdReward1");
                }
            }
        }

        // The banner ad is hidden while this screen is up.
        if (SceneFlow.GetGlobalObjects() != null)
        {
            SceneFlow.GetGlobalObjects().HideAdBanner();
        }
    }

    /// <summary>
    /// Runs every frame. It handles scene changes after a fade, refreshes every row label from
    /// values, runs the count-down once the rows are in place, and starts the reactions.
    /// </summary>
    void Update()
    {
        // The back key acts like the "Select Charactor Button", so it returns home.
        if (GlobalScript.IsAndroidBackKey())
        {
            OnButtonClicked("Select Charactor Button");
        }

        // Scene changes wait until the fade started in OnButtonClicked has finished.
        if (effectUI != null && effectUI.finishFlag)
        {
            if (gotoMatchFlag)
            {
                if ( GlobalScript.Instance.matchInfo.missionInfo != null )
                {
                    // The mission is marked not cleared before reloading, so the retry starts from
                    // a fresh state.
                    GlobalScript.Instance.matchInfo.missionInfo.cleared = false;
                }
                GlobalScript.Instance.sceneFlow.GoTo(SceneFlow.State.GameMatchLoader);
            }
            else if (gotoHomeFlag)
            {
                // The carried-over player objects are removed and the match info is reset, so the
                // home menu starts without the previous match.
                GameObject transferObjects = GameObject.Find("/Transfer Objects");
                if (transferObjects != null)
                {
                    Destroy(transferObjects);
                }
                GlobalScript.Instance.matchInfo.Reset(true);
                GlobalScript.Instance.sceneFlow.GoTo(SceneFlow.State.HomeMenu);
            }
        }

        // Guards frames in which no result score exists. Everything below indexes resultScores[0].
        if (GlobalScript.Instance.matchInfo.resultScores == null ||
            GlobalScript.Instance.matchInfo.resultScores[0] == null)
        {
            return;
        }

        MissionInfo missionInfo = GlobalScript.Instance.matchInfo.missionInfo;

        // Non-mission games show the raw score. Missions show "Success" or "Failed", and the
        // sibling named "Label" shows the mission description.
        if (totalScoreLabel != null)
        {
            if (!values.missionFlag)
            {
                totalScoreLabel.text = values.scorePoints.ToString();
            }
            else
            {
                if (!values.failedFlag)
                {
                    totalScoreLabel.text = GlobalScript.Instance.GetMessage("Success");
                }
                else
                {
                    totalScoreLabel.text = GlobalScript.Instance.GetMessage("Failed");
                }
                foreach (Transform tr in totalScoreLabel.transform.parent)
                {
                    if (tr.name == "Label")
                    {
                        UILabel label = tr.gameObject.GetComponent<UILabel>();
                        if (label != null)
                        {
                            if (missionInfo != null)
                            {
                                label.text = missionInfo.description;
                            }
                            else
                            {
                                label.text = GlobalScript.Instance.GetMessage("Mission");
                            }
                        }
                        break;
                    }
                }
            }
        }

        // On a mission the ScorePoint row is the coin row. It shows the unchanging coin total from
        // originalValues, because values.totalCoin is being counted down.
        if (values.missionFlag)
        {
            if (itemsPointLabel[(int)ResultItems.ScorePoint] != null)
            {
                itemsPointLabel[(int)ResultItems.ScorePoint].text = originalValues.totalCoin.ToString();
            }
        }
        else
        {
            if (itemsPointLabel[(int)ResultItems.ScorePoint] != null)
            {
                itemsPointLabel[(int)ResultItems.ScorePoint].text = values.scorePoints.ToString();
            }
        }
        if (itemsPointLabel[(int)ResultItems.StrikePoint] != null)
        {
            itemsPointLabel[(int)ResultItems.StrikePoint].text = values.strikePoints.ToString();
        }
        if (itemsPointLabel[(int)ResultItems.SparePoint] != null)
        {
            itemsPointLabel[(int)ResultItems.SparePoint].text = values.sparePoints.ToString();
        }
        if (itemsPointLabel[(int)ResultItems.SplitPoint] != null)
        {
            itemsPointLabel[(int)ResultItems.SplitPoint].text = values.splitPoints.ToString();
        }
        if (itemsPointLabel[(int)ResultItems.PinkPin] != null)
        {
            itemsPointLabel[(int)ResultItems.PinkPin].text = values.pinkPins.ToString();
        }
        if (itemsPointLabel[(int)ResultItems.BonusPinkPin] != null)
        {
            itemsPointLabel[(int)ResultItems.BonusPinkPin].text = values.bonusPinkPins.ToString();
        }
        if (itemsPointLabel[(int)ResultItems.GoldPin] != null)
        {
            itemsPointLabel[(int)ResultItems.GoldPin].text = values.goldPins.ToString();
        }
        if (itemsPointLabel[(int)ResultItems.BonusGoldPin] != null)
        {
            itemsPointLabel[(int)ResultItems.BonusGoldPin].text = values.bonusGoldPins.ToString();
        }
        // Each total shows the balance minus what is still left to count. For example, with
        // newPoints 1000 and totalPoints 320, it shows 680 at first and rises to 1000 as
        // totalPoints drops to 0.
        if (itemsPointLabel[(int)ResultItems.TotalPoint] != null)
        {
            itemsPointLabel[(int)ResultItems.TotalPoint].text =
                (values.newPoints - values.totalPoints).ToString();
        }
        if (itemsPointLabel[(int)ResultItems.TotalPinkPin] != null)
        {
            itemsPointLabel[(int)ResultItems.TotalPinkPin].text =
                (values.newPinkPins - values.totalPinkPins).ToString();
        }
        if (itemsPointLabel[(int)ResultItems.TotalCoin] != null)
        {
            itemsPointLabel[(int)ResultItems.TotalCoin].text =
                (values.newCoin - values.totalCoin).ToString();
        }

        // The add labels show what is still left to transfer, falling from "+320" to "+0" in the
        // example above.
        if (itemsAddLabel[(int)ResultItems.TotalPoint] != null)
        {
            itemsAddLabel[(int)ResultItems.TotalPoint].text =
                "+" + (values.totalPoints).ToString();
        }
        if (itemsAddLabel[(int)ResultItems.TotalPinkPin] != null)
        {
            itemsAddLabel[(int)ResultItems.TotalPinkPin].text =
                "+" + (values.totalPinkPins).ToString();
        }
        if (itemsAddLabel[(int)ResultItems.TotalCoin] != null)
        {
            itemsAddLabel[(int)ResultItems.TotalCoin].text =
                "+" + (values.totalCoin).ToString();
        }

        // Reward labels are refreshed every frame but only switched on after the video reward and
        // only when positive. Nothing here switches them off.
        if (itemsRewardLabel[(int)ResultItems.TotalPoint] != null)
        {
            itemsRewardLabel[(int)ResultItems.TotalPoint].text =
                "+" + (values.rewardPoints).ToString();
            if(adRewardRecieved && values.rewardPoints > 0)
            {
                itemsRewardLabel[(int)ResultItems.TotalPoint].gameObject.SetActive(true);
            }
        }
        if (itemsRewardLabel[(int)ResultItems.TotalPinkPin] != null)
        {
            // The ticket reward label includes the ad ticket bonus. On a mission this shows "+1".
            itemsRewardLabel[(int)ResultItems.TotalPinkPin].text =
                "+" + (values.rewardPinkPins + adRewardTicket).ToString();
            if (adRewardRecieved && values.rewardPinkPins + adRewardTicket > 0)
            {
                itemsRewardLabel[(int)ResultItems.TotalPinkPin].gameObject.SetActive(true);
            }

        }
        if (itemsRewardLabel[(int)ResultItems.TotalCoin] != null)
        {
            itemsRewardLabel[(int)ResultItems.TotalCoin].text =
                "+" + (values.rewardCoin).ToString();
            if (adRewardRecieved && values.rewardCoin > 0)
            {
                itemsRewardLabel[(int)ResultItems.TotalCoin].gameObject.SetActive(true);
            }
        }

        // The count-down starts only after the last row's tween stops being enabled. It moves one
        // total at a time: points first, then pink pins, then coins.
        if (itemsLastTween != null && !itemsLastTween.enabled)
        {
            int addPoints;

            // The step is about one third of the original total per second, with a minimum of 1
            // per frame. With 320 points at 60 fps: 320/3 × 0.0167 ≈ 1.78, truncated to 1, so the
            // count takes about 320 frames.
            addPoints = (int)(originalValues.totalPoints / 3.0f * Time.deltaTime);
            addPoints = Mathf.Max(1, addPoints);
            values.totalPoints -= addPoints;
            values.totalPoints = Mathf.Max(0, values.totalPoints);

            // Pink pins start only once points reach 0, and coins only once pink pins reach 0. A
            // total that is already 0 just passes control to the next one.
            if (values.totalPoints <= 0)
            {
                addPoints = (int)(originalValues.totalPinkPins / 3.0f * Time.deltaTime);
                addPoints = Mathf.Max(1, addPoints);
                values.totalPinkPins -= addPoints;
                values.totalPinkPins = Mathf.Max(0, values.totalPinkPins);
                if (values.totalPinkPins <= 0)
                {
                    addPoints = (int)(originalValues.totalCoin / 3.0f * Time.deltaTime);
                    addPoints = Mathf.Max(1, addPoints);
                    values.totalCoin -= addPoints;
                    values.totalCoin = Mathf.Max(0, values.totalCoin);
                }
            }
        }

        // The camera is looked up by name every frame. The flag records the first frame on which
        // its Animation has stopped playing.
        GameObject cameraObject = GameObject.Find("Main Camera");
        if (!cameraAnimationFlag &&
            cameraObject != null &&
            cameraObject.GetComponent<Animation>() != null &&
            !cameraObject.GetComponent<Animation>().isPlaying)
        {
            cameraAnimationFlag = true;
        }

        // Reactions start once, 0.7 s after the screen opens.
        reactionWait += Time.deltaTime;
        if (!reactionFlag && reactionWait >= 0.7f)
        {
            bool player0WinFlag = false;
            bool player1WinFlag = false;
            if (GlobalScript.Instance.matchInfo.playerNumber == 1 &&
                GlobalScript.Instance.matchInfo.resultScores[0].totalPoint >= 100)
            {
                player0WinFlag = true;
            }
            if (GlobalScript.Instance.matchInfo.playerNumber == 2)
            {
                // On a versus draw both comparisons hold, so both players get the win reaction.
                if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint >= GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                {
                    player0WinFlag = true;
                }
                if (GlobalScript.Instance.matchInfo.resultScores[0].totalPoint <= GlobalScript.Instance.matchInfo.resultScores[1].totalPoint)
                {
                    player1WinFlag = true;
                }
            }

            if (player0Script != null)
            {
                // On missions, clearing decides player 0's reaction instead of the score. The win
                // reaction also plays the camera's sound when sound is enabled.
                if (missionInfo == null)
                {
                    if (player0WinFlag)
                    {
                        player0Script.ChangeAnimation(PlayerScript.AnimationState.Reaction);
                        if (cameraObject != null && cameraObject.GetComponent<AudioSource>() && GlobalScript.Instance.IsSound)
                        {
                            cameraObject.GetComponent<AudioSource>().Play();
                        }
                    }
                    else
                    {
                        player0Script.ChangeAnimation(PlayerScript.AnimationState.Reaction2);
                    }
                }
                else
                {
                    if (missionInfo.cleared)
                    {
                        player0Script.ChangeAnimation(PlayerScript.AnimationState.Reaction);
                        if (cameraObject != null && cameraObject.GetComponent<AudioSource>() && GlobalScript.Instance.IsSound)
                        {
                            cameraObject.GetComponent<AudioSource>().Play();
                        }
                    }
                    else
                    {
                        player0Script.ChangeAnimation(PlayerScript.AnimationState.Reaction2);
                    }
                }
            }

            // Player 1 reacts even though its object was deactivated in Start.
            if (player1Script != null)
            {
                if (player1WinFlag)
                {
                    player1Script.ChangeAnimation(PlayerScript.AnimationState.Reaction);
                }
                else
                {
                    player1Script.ChangeAnimation(PlayerScript.AnimationState.Reaction2);
                }
            }

            reactionFlag = true;
        }
    }

    /// <summary>
    /// Handles button presses by object name, including the names sent by the message box that uses
    /// this gameObject as its receiver.
    /// </summary>
    void OnButtonClicked(string buttonName)
    {
        if (buttonName == null)
        {
            return;
        }

        // Once a scene change is pending, further presses are ignored, so the fade and the
        // transition are not started twice.
        if (gotoMatchFlag || gotoHomeFlag)
        {
            // もう抜けたあとだった場合は無視
            return;
        }

        GlobalObjects globalObjects = SceneFlow.GetGlobalObjects();

        switch (buttonName)
        {
            case "Restart Button":

                // A match restarts straight away. A mission first needs enough pink pins (tickets)
                // and a confirmation.
                if (GlobalScript.Instance.matchInfo.missionInfo == null)
                {
                    gotoMatchFlag = true;
                    if (effectUI != null)
                    {
                        effectUI.StartFade(false, 0.0f);
                        effectUI.SetNowLoading(true);
                    }
                }
                else
                {
                    // The ticket check runs here, but no tickets are deducted in this method.
                    if (GlobalScript.Instance.personalInfo.ticket < GlobalScript.Instance.matchInfo.missionInfo.ticket)
                    {
                        // 不足
                        if (globalObjects && globalObjects.CurrentMesage == GlobalObjects.MessageType.Non)
                        {
                            globalObjects.ShowMessageBox(GlobalObjects.MessageType.ConfirmOKMessage, GlobalScript.Instance.GetMessage("NotEnoughPinkPin"), false, null);
                        }
                    }
                    else
                    {
                        // ok cancel
                        if (globalObjects && globalObjects.CurrentMesage == GlobalObjects.MessageType.Non)
                        {
                            // This gameObject receives the box's "OK Button" or "Cancel Button"
                            // press back into this method, and retryFlag records which dialog the
                            // press belongs to.
                            globalObjects.ShowMessageBox(GlobalObjects.MessageType.ConfirmOKCancelMessage, GlobalScript.Instance.GetMessage("UsePinkPin"), false, gameObject);
                            retryFlag = true;
                        }
                    }
                }
                break;
            case "Select Charactor Button":

                // Going home starts the fade. Update performs the scene change once the fade has
                // finished.
                gotoHomeFlag = true;
                if (effectUI != null)
                {
                    effectUI.StartFade(false, 0.0f);
                    effectUI.SetNowLoading(true);
                }

                break;
            case "Twitter Button":

                // Each share button runs a coroutine, because capturing the screen must wait for
                // the frame to finish rendering.
                StartCoroutine(PostTwitterScreenshot());

                break;
            case "FB Button":

                StartCoroutine(PostFBScreenshot());

                break;
            case "SNN Button":

                StartCoroutine(PostScreenshot());

                break;
            case "Ad Button":

                // Video ready?
                if (!UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo"))
                {
                    // "rewardedVideo" is the placement id. When no video is ready, only a notice
                    // is shown.
                    globalObjects.ShowMessageBox(GlobalObjects.MessageType.ConfirmOKMessage, GlobalScript.Instance.GetMessage("AdNotReady"), false, gameObject);

                }
                else
                {
                    // 動画再生
                    UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions();
                    // The reward is handled in HandleShowResult once the video closes.
                    options.resultCallback = HandleShowResult;
                    UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", options);
                }


                break;
            case "Cancel Button":

                retryFlag = false;
                break;
            case "OK Button":
                // OK on other dialogs, such as the not-enough-tickets notice, does nothing because
                // retryFlag is false.
                if (retryFlag == false)
                {
                    // 戻り
                }
                else
                {
                    gotoMatchFlag = true;
                    if (effectUI != null)
                    {
                        effectUI.StartFade(false, 0.0f);
                        effectUI.SetNowLoading(true);
                    }

                    retryFlag = false;
                }
                break;
        }
    }

    /// <summary>
    /// Captures the screen and passes it to the generic share sheet with a title and a result text.
    /// </summary>
    IEnumerator PostScreenshot()
    {
        // ReadPixels reads the current render target, so waiting for the end of the frame makes it
        // capture the finished image of the whole screen.
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        // Full-screen RGB texture without mipmaps. Apply uploads the read pixels to it.
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        try
        {
            // Share text: the mission description with a cleared or failed suffix, or player 0's
            // score and the lifetime score for a match, and a fixed text when there are no scores.
            if (GlobalScript.Instance.matchInfo.missionInfo != null)
            {
                if (GlobalScript.Instance.matchInfo.missionInfo.cleared)
                {
                    UM_ShareUtility.ShareMedia(
                        GlobalScript.Instance.GetMessage("Bourin"),
                        GlobalScript.Instance.matchInfo.missionInfo.description +
                        GlobalScript.Instance.GetMessage("Ssn Clear Bourin") +
                        appUri, tex);
                }
                else
                {
                    UM_ShareUtility.ShareMedia(
                        GlobalScript.Instance.GetMessage("Bourin"),
                        GlobalScript.Instance.matchInfo.missionInfo.description +
                        GlobalScript.Instance.GetMessage("Ssn Failed Bourin") +
                        appUri, tex);
                }
            }
            else
            {
                if (GlobalScript.Instance.matchInfo.resultScores == null ||
                    GlobalScript.Instance.matchInfo.resultScores.Length <= 0)
                {
                    UM_ShareUtility.ShareMedia(
                        GlobalScript.Instance.GetMessage("Bourin"),
                        GlobalScript.Instance.GetMessage("Ssn Playing Bourin"), tex);
                }
                else
                {
                    UM_ShareUtility.ShareMedia(
                        GlobalScript.Instance.GetMessage("Bourin"),
                        GlobalScript.Instance.GetMessage("Ssn Score") + 
                        GlobalScript.Instance.matchInfo.resultScores[0].totalPoint +
                        GlobalScript.Instance.GetMessage("Ssn Total") +
                        GlobalScript.Instance.personalInfo.score +
                        GlobalScript.Instance.GetMessage("Ssn Point") +
                        GlobalScript.Instance.GetMessage("Ssn Tag Bourin") +
                        appUri, tex);
                }
            }
        }
        catch
        {
            // If sharing throws, a message box reports the failure and the texture is freed.
            // Setting tex to null keeps the final Destroy from running a second time.
            GlobalObjects globalObjects = SceneFlow.GetGlobalObjects();
            if (globalObjects && globalObjects.CurrentMesage == GlobalObjects.MessageType.Non)
            {
                globalObjects.ShowMessageBox(GlobalObjects.MessageType.ConfirmOKCancelMessage, 
                    GlobalScript.Instance.GetMessage("SsnFailed"), false, this.gameObject);
            }
            if (tex)
            {
                Destroy(tex);
            }
            tex = null;
        }

        // The texture is destroyed right after the share call returns.
        if (tex) Destroy(tex);
        tex = null;
    }

    /// <summary>
    /// Same capture and text rules as PostScreenshot, but sends through TwitterShare without a
    /// title.
    /// </summary>
    IEnumerator PostTwitterScreenshot()
    {
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        try
        {
            if (GlobalScript.Instance.matchInfo.missionInfo != null)
            {
                if (GlobalScript.Instance.matchInfo.missionInfo.cleared)
                {
                    UM_ShareUtility.TwitterShare(
                        GlobalScript.Instance.matchInfo.missionInfo.description +
                        GlobalScript.Instance.GetMessage("Ssn Clear Bourin") +
                        appUri, tex);
                }
                else
                {
                    UM_ShareUtility.TwitterShare(
                        GlobalScript.Instance.matchInfo.missionInfo.description +
                        GlobalScript.Instance.GetMessage("Ssn Failed Bourin") +
                        appUri, tex);
                }
            }
            else
            {
                if (GlobalScript.Instance.matchInfo.resultScores == null ||
                    GlobalScript.Instance.matchInfo.resultScores.Length <= 0)
                {
                    UM_ShareUtility.TwitterShare(
                        GlobalScript.Instance.GetMessage("Ssn Playing Bourin"), tex);
                }
                else
                {
                    UM_ShareUtility.TwitterShare(
                        GlobalScript.Instance.GetMessage("Ssn Score") +
                        GlobalScript.Instance.matchInfo.resultScores[0].totalPoint +
                        GlobalScript.Instance.GetMessage("Ssn Total") +
                        GlobalScript.Instance.personalInfo.score +
                        GlobalScript.Instance.GetMessage("Ssn Point") +
                        GlobalScript.Instance.GetMessage("Ssn Tag Bourin") +
                        appUri, tex);
                }
            }
        }
        catch
        {
            GlobalObjects globalObjects = SceneFlow.GetGlobalObjects();
            if (globalObjects && globalObjects.CurrentMesage == GlobalObjects.MessageType.Non)
            {
                globalObjects.ShowMessageBox(GlobalObjects.MessageType.ConfirmOKCancelMessage,
                    GlobalScript.Instance.GetMessage("SsnFailed"), false, this.gameObject);
            }
            if (tex)
            {
                Destroy(tex);
            }
            tex = null;
        }

        if (tex) Destroy(tex);
        tex = null;
    }

    /// <summary>
    /// Same capture and text rules as PostScreenshot, but sends through FacebookShare without a
    /// title.
    /// </summary>
    IEnumerator PostFBScreenshot()
    {
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        try
        {
            if (GlobalScript.Instance.matchInfo.missionInfo != null)
            {
                if (GlobalScript.Instance.matchInfo.missionInfo.cleared)
                {
                    UM_ShareUtility.FacebookShare(
                        GlobalScript.Instance.matchInfo.missionInfo.description +
                        GlobalScript.Instance.GetMessage("Ssn Clear Bourin") +
                        appUri, tex);
                }
                else
                {
                    UM_ShareUtility.FacebookShare(
                        GlobalScript.Instance.matchInfo.missionInfo.description +
                        GlobalScript.Instance.GetMessage("Ssn Failed Bourin") +
                        appUri, tex);
                }
            }
            else
            {
                if (GlobalScript.Instance.matchInfo.resultScores == null ||
                    GlobalScript.Instance.matchInfo.resultScores.Length <= 0)
                {
                    UM_ShareUtility.FacebookShare(
                        GlobalScript.Instance.GetMessage("Ssn Playing Bourin"), tex);
                }
                else
                {
                    UM_ShareUtility.FacebookShare(
                        GlobalScript.Instance.GetMessage("Ssn Score") +
                        GlobalScript.Instance.matchInfo.resultScores[0].totalPoint +
                        GlobalScript.Instance.GetMessage("Ssn Total") +
                        GlobalScript.Instance.personalInfo.score +
                        GlobalScript.Instance.GetMessage("Ssn Point") +
                        GlobalScript.Instance.GetMessage("Ssn Tag Bourin") +
                        appUri, tex);
                }
            }
        }
        catch
        {
            GlobalObjects globalObjects = SceneFlow.GetGlobalObjects();
            if (globalObjects && globalObjects.CurrentMesage == GlobalObjects.MessageType.Non)
            {
                globalObjects.ShowMessageBox(GlobalObjects.MessageType.ConfirmOKCancelMessage,
                    GlobalScript.Instance.GetMessage("SsnFailed"), false, this.gameObject);
            }
            if (tex)
            {
                Destroy(tex);
            }
            tex = null;
        }

        if (tex) Destroy(tex);
        tex = null;
    }

    //Callback for your code after player sees ad (optional).
    void HandleShowResult(UnityEngine.Advertisements.ShowResult result)
    {
        // An empty infoText means no message box. Results outside the three handled cases leave it
        // empty.
        string infoText = string.Empty;
        switch (result)
        {
            case UnityEngine.Advertisements.ShowResult.Finished:

                // A finished video grants the ticket bonus plus every reward once. For example,
                // after a match worth 320 points, 15 pink pins and 0 coins, score rises by 320 and
                // tickets by 15 + 4.
                if (!adRewardRecieved)
                {
                    if (values.rewardPoints <= 0 && values.rewardPinkPins <= 0 && values.rewardCoin <= 0)
                    {
                        // The message variant depends on whether anything beyond the ticket bonus
                        // was earned. Both variants are formatted with the ticket count.
                        infoText = string.Format(GlobalScript.Instance.GetMessage("AdFinished3"), adRewardTicket);
                    }
                    else
                    {
                        infoText = string.Format(GlobalScript.Instance.GetMessage("AdFinished2"), adRewardTicket);
                    }
                    GlobalScript.Instance.personalInfo.ticket += adRewardTicket;
                    GlobalScript.Instance.personalInfo.score += values.rewardPoints;
                    GlobalScript.Instance.personalInfo.ticket += values.rewardPinkPins;
                    GlobalScript.Instance.personalInfo.coin += values.rewardCoin;
                    adRewardRecieved = true;

                    // The new balances are saved, and the high-score update is requested right
                    // after the grant.
                    GlobalScript.Instance.Save();

                    SceneFlow.GetGlobalObjects().RequestSocialUpdate("highscore");
                }
                else
                {
                    infoText = GlobalScript.Instance.GetMessage("AdAlreadyReward");
                }

                // The ad button is hidden after any finished video, so it cannot be pressed again.
                if(adButton != null)
                {
                    adButton.SetActive(false);
                }

                break;
            case UnityEngine.Advertisements.ShowResult.Skipped:
                // A skipped or failed video grants nothing and leaves the button available.
                infoText = GlobalScript.Instance.GetMessage("AdSkipped");
                break;
            case UnityEngine.Advertisements.ShowResult.Failed:
                infoText = GlobalScript.Instance.GetMessage("AdFailed");
                break;
        }

        if (string.IsNullOrEmpty(infoText))
        {
            return;
        }

        GlobalObjects globalObject = SceneFlow.GetGlobalObjects();
        if (globalObject)
        {
            // Result notices use this gameObject as their receiver, so their OK press returns to
            // OnButtonClicked, where it does nothing unless a retry is pending.
            globalObject.ShowMessageBox(GlobalObjects.MessageType.ConfirmOKMessage, infoText, false, gameObject);
        }
    }
}
