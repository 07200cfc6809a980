/*
 * Describes one goods item; GetResource appends every entry of Goods.json, in file order, to a
 * caller's list.
 */
using System.Collections;
using System.Collections.Generic;

public class GoodsInfo
{
    public int id;
    public string name;

    //グッズ一覧をデータファイル(Resources/Goods.json)から読み込んでリストに追加する
    public static void GetResource(ArrayList list)
    {
        foreach (GoodsInfo goods in GlobalScript.LoadResource<List<GoodsInfo>>("Goods.json"))
        {
            list.Add(goods);
        }
    }
}
