/*
 * Tracks reward counters and marks each one whose count has reached its goal from
 * StarRewards.json.
 */
using System;
using System.Collections.Generic;

//****************************************************************************
//スター報酬。カウンターが目標(Resources/StarRewards.json)に届いた報酬に印を付ける
//****************************************************************************
public class StarReward
{
    public enum Reward
    {
        Play,
        Win,
        Strike,
        Spare,
        Split,
        PinkPin,
        GoldPin,
        Mission,
        Share,
        Ad,
    }

    public class Counter
    {
        // Room for every Reward and for CoinCounter.
        public int[] count = new int[CoinCounter + 1];
        /// <summary>
        /// Both arrays have 17 slots, indices 0 to 16, with CoinCounter last.
        /// </summary>
        public bool[] flag = new bool[CoinCounter + 1];
    }

    // GameResult keeps the coin total at this counter; its goal is "Coin" in StarRewards.json.
    public const int CoinCounter = 16;

    public Counter counter = new Counter();
    /// <summary>
    /// Loaded once when the type is first used. A missing file makes that first use fail.
    /// </summary>
    private static readonly Dictionary<string, int> goals = GlobalScript.LoadResource<Dictionary<string, int>>("StarRewards.json");

    public void Check()
    {
        foreach (Reward reward in Enum.GetValues(typeof(Reward)))
        {
            // Each Reward's number is its counter index, and its name is its goal key; for
            // example, Strike is 2.
            Reach(reward.ToString(), (int)reward);
        }
        Reach("Coin", CoinCounter);
    }

    private void Reach(string name, int index)
    {
        int goal;
        // Example: goal "Strike" 5 with count[2] at 5 sets flag[2]. A name with no goal leaves its
        // flag as is, and no flag is cleared here.
        if (goals.TryGetValue(name, out goal) && counter.count[index] >= goal)
        {
            counter.flag[index] = true;
        }
    }
}
