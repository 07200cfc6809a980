/*
 * Builds a GameResult.Values summary from the finished match in GlobalScript's match info, adds
 * the gains to the player's stored score, pink-pin tickets and coins, then saves and opens the
 * GameResult scene on top. Start does all the arithmetic at once and then starts LoadStage.
 * LoadStage shows the loading UI, runs MaintenanceCheck, which runs ToServer to save. It loads the
 * result scene only after ToServer sets toServerResultFlag, then destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using SnsUtilities;

public class GameResultLoader : MonoBehaviour {
  /// <summary>
  /// Only ToServer sets this to true, after saving; LoadStage clears it first and checks it before
  /// loading the result scene.
  /// </summary>
  private bool toServerResultFlag;

  void Start()
  {
    GlobalScript.Instance.sceneFlow.CheckGlobalScript();

    // エラーとアプリ落ちを防ぐためのダミーデータ挿入
    if(GlobalScript.Instance.matchInfo.resultScores == null){
      GlobalScript.Instance.matchInfo.playerNumber = 1;
      // The one-player placeholder gives the index 0 reads below something to use; e.g.
      // Random.Range(0, 10) returning 3 gives 60 spare pins.
      GlobalScript.Instance.matchInfo.resultScores = new Score[1];
      GlobalScript.Instance.matchInfo.resultScores[0] = new Score();
      GlobalScript.Instance.matchInfo.resultScores[0].totalSparePins = 20 * Random.Range(0, 10);
      GlobalScript.Instance.matchInfo.resultScores[0].totalStrikePins = 50 * Random.Range(0, 10);
      GlobalScript.Instance.matchInfo.resultScores[0].totalSplitPins = 100 * Random.Range(0, 10);
      GlobalScript.Instance.matchInfo.resultScores[0].totalPoint = Random.Range(0, 300);
      GlobalScript.Instance.matchInfo.resultScores[0].totalPinkPins = Random.Range(0, 50);
      GlobalScript.Instance.matchInfo.resultScores[0].totalGoldPins = Random.Range(0, 2);
    }

    GameResult.Values results = new GameResult.Values();

    //misionかどうか
    MissionInfo missionInfo = GlobalScript.Instance.matchInfo.missionInfo;
    if ( missionInfo == null )
    {
      results.missionFlag = false;
      results.failedFlag = false;
      results.loseFlag = false;
      // When playerNumber is 2, index 1 is read. A lower total for player 0 is a loss, and a tie
      // leaves loseFlag false.
      if ( GlobalScript.Instance.matchInfo.playerNumber == 2 &&
           GlobalScript.Instance.matchInfo.resultScores[0].totalPoint < GlobalScript.Instance.matchInfo.resultScores[1].totalPoint )
      {
        results.loseFlag = true;
      }

      // スコア
      results.scorePoints = GlobalScript.Instance.matchInfo.resultScores[0].totalPoint;
      results.strikePoints = GlobalScript.Instance.matchInfo.resultScores[0].totalStrikePins;
      results.sparePoints = GlobalScript.Instance.matchInfo.resultScores[0].totalSparePins;
      results.splitPoints = GlobalScript.Instance.matchInfo.resultScores[0].totalSplitPins;
      results.pinkPins = GlobalScript.Instance.matchInfo.resultScores[0].totalPinkPins;
      results.bonusPinkPins = 0;
      // The winner gets the opponent's pink pins as a bonus, a loser's bonus cancels their own,
      // and a tie gives zero; e.g. with 12 vs 7 pink pins, leading gives a total of 19 and
      // trailing gives 0.
      if ( GlobalScript.Instance.matchInfo.playerNumber == 2 )
      {
        if ( GlobalScript.Instance.matchInfo.resultScores[0].totalPoint > GlobalScript.Instance.matchInfo.resultScores[1].totalPoint )
        {
          results.bonusPinkPins = GlobalScript.Instance.matchInfo.resultScores[1].totalPinkPins;
        } else if ( GlobalScript.Instance.matchInfo.resultScores[0].totalPoint < GlobalScript.Instance.matchInfo.resultScores[1].totalPoint )
        {
          results.bonusPinkPins = -results.pinkPins;
        }
      }

      results.goldPins = GlobalScript.Instance.matchInfo.resultScores[0].totalGoldPins;
      results.bonusGoldPins = 0;
      if ( GlobalScript.Instance.matchInfo.playerNumber == 2 )
      {
        if ( GlobalScript.Instance.matchInfo.resultScores[0].totalPoint > GlobalScript.Instance.matchInfo.resultScores[1].totalPoint )
        {
          results.bonusGoldPins = GlobalScript.Instance.matchInfo.resultScores[1].totalGoldPins;
        } else if ( GlobalScript.Instance.matchInfo.resultScores[0].totalPoint < GlobalScript.Instance.matchInfo.resultScores[1].totalPoint )
        {
          results.bonusGoldPins = -results.goldPins;
        }
      }

      // Scaling comes after the bonus is decided, so 2 gold pins and a -2 bonus become 2000 and
      // -2000, netting totalCoin 0.
      results.goldPins *= 1000;
      results.bonusGoldPins *= 1000;

      //合計値の算出
      results.totalPoints = results.scorePoints + results.strikePoints + results.sparePoints + results.splitPoints;
      results.totalPinkPins = results.pinkPins + results.bonusPinkPins;
      results.totalCoin = results.goldPins + results.bonusGoldPins;

      // The sums just below overwrite these three values.
      results.newPoints = GlobalScript.Instance.personalInfo.score;
      results.newPinkPins = GlobalScript.Instance.personalInfo.ticket;
      results.newCoin = GlobalScript.Instance.personalInfo.coin;
      results.newPoints = GlobalScript.Instance.personalInfo.score + results.totalPoints;
      results.newPinkPins = GlobalScript.Instance.personalInfo.ticket + results.totalPinkPins;
      results.newCoin = GlobalScript.Instance.personalInfo.coin + results.totalCoin;
    } else
    {
      // Missions give no points or pink pins; coins are added only when the mission is cleared.
      results.missionFlag = true;
      results.failedFlag = true;
      results.newPoints = 0;
      results.scorePoints = 0;
      results.newPinkPins = 0;
      results.totalCoin = 0;
      results.newCoin = GlobalScript.Instance.personalInfo.coin;

      if ( missionInfo.cleared == true )
      {
        results.failedFlag = false;
        results.totalCoin = missionInfo.coin;
        results.newCoin = GlobalScript.Instance.personalInfo.coin + results.totalCoin;
      }
    }

    if ( results.missionFlag == false )
    {
      //ハイスコアもしくは高いPtが記録されていた場合を判定
      if ( GlobalScript.Instance.personalInfo.score < results.newPoints )
      {
        GlobalScript.Instance.personalInfo.score = results.newPoints;
      }

      if( GlobalScript.Instance.personalInfo.hiscore < results.scorePoints )
      {
        GlobalScript.Instance.personalInfo.hiscore = results.scorePoints;
      }

      //ピンクピンチケットの所得,追加
      if ( GlobalScript.Instance.personalInfo.ticket < results.newPinkPins )
      {
        GlobalScript.Instance.personalInfo.ticket = results.newPinkPins;
      }

      //コインの取得,追加
      if ( GlobalScript.Instance.personalInfo.coin < results.newCoin )
      {
        GlobalScript.Instance.personalInfo.coin = results.newCoin;
      }

      //Gamecenterに送るリクエストを作る
      GlobalObjects global = SceneFlow.GetGlobalObjects();
      if( global != null )
      {
        global.RequestSocialUpdate( "highscore" );
      }
    } else
    {
      GlobalScript.Instance.personalInfo.coin = results.newCoin;
    }

    //ローディング画面
    StartCoroutine("LoadStage");
  }

  /// <summary>
  /// If toServerResultFlag is still false after the save chain, this stops with the loading UI
  /// still showing and no scene loaded.
  /// </summary>
  IEnumerator LoadStage() {
    yield return 0;
    yield return 0;
    GlobalCommon.ShowLoading();
    yield return 0;

    toServerResultFlag = false;

    // Starting by name nests MaintenanceCheck, which waits on ToServer, so the flag is set before
    // this resumes.
    yield return StartCoroutine("MaintenanceCheck");

    if(!toServerResultFlag)
      yield break;

    yield return SceneManager.LoadSceneAsync("GameResult", LoadSceneMode.Additive);

    GlobalCommon.HideLoading();
    yield return 0;
    Destroy(gameObject);
  }

  IEnumerator MaintenanceCheck(){
    yield return 0;
    yield return StartCoroutine("ToServer");
  }

  IEnumerator ToServer(){
    yield return 0;
    // Save runs before the flag is set, so the result scene opens only after Save returns.
    GlobalScript.Instance.Save();
    toServerResultFlag = true;
  }
}
