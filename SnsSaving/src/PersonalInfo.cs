/*
 * Holds the player's coins, pink-pin tickets, scores, missions, gear and characters. SetDefault
 * resets the gear from the goods data.
 */
using System.Collections;

//****************************************************************************
//プレイヤーの記録
//****************************************************************************
public class PersonalInfo
{
    public int coin;
    public int ticket;                                  //ピンクピンチケット
    public int score;
    public int hiscore;
    public string clearedMissions = string.Empty;
    public string reward = string.Empty;
    public ArrayList gearsList = new ArrayList();       //GearsInfo
    /// <summary>
    /// Starts as an empty array, not null.
    /// </summary>
    public CharactorInfo2[] charactorsInfo = new CharactorInfo2[0];

    /// <summary>
    /// Gives the default gear: the first goods of the goods data, in use.
    /// </summary>
    public void SetDefault()
    {
        ArrayList goods = new ArrayList();
        GoodsInfo.GetResource(goods);
        // Any gear already held is dropped. With an empty Goods.json the list stays empty.
        gearsList = new ArrayList();
        if (goods.Count > 0)
        {
            // The first entry in file order becomes the only piece of gear, marked in use with a
            // count of 1.
            gearsList.Add(new GearsInfo { itemInfo = (GoodsInfo)goods[0], inUse = true, number = 1 });
        }
    }
}

public class GearsInfo
{
    public GoodsInfo itemInfo;
    public bool inUse;
    public int number;
}

public class CharactorInfo2
{
    public string prefabName;
    public int power;
    public int spin;
    public int technique;
    public int love;
    public string name;
    public string profileText;
    public int bestScore;
    public bool unlock;
    public string costumesName;
    public string ballName;
    public float ballMass;
}
