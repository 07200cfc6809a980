//****************************************************************************
//試合の情報と結果
//****************************************************************************
public class MatchInfo
{
    /// <summary>
    /// 1 means a single player. The host program sets it to the number of --player totals given.
    /// </summary>
    public int playerNumber = 1;
    /// <summary>
    /// One Score per player, null until a result is set.
    /// </summary>
    public Score[] resultScores;
    public MissionInfo missionInfo;     //ミッションでなければnull

    //試合の結果を消す。allならミッションも外す
    public void Reset(bool all)
    {
        playerNumber = 1;
        resultScores = null;
        // Without all, missionInfo survives the reset.
        if (all)
        {
            missionInfo = null;
        }
    }
}

public class Score
{
    public int totalPoint;
    public int totalStrikePins;
    public int totalSparePins;
    public int totalSplitPins;
    public int totalPinkPins;
    public int totalGoldPins;
}

public class MissionInfo
{
    public bool cleared;
    public int coin;                    //クリア報酬
    public int ticket;                  //挑戦に必要なピンクピン
    public string description;
}
