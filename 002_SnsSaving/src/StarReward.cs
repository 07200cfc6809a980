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
        // Room for every Reward and for index 16, where GameResult keeps the coin total.
        public int[] count = new int[17];
        public bool[] flag = new bool[17];
    }

    public Counter counter = new Counter();
    private static readonly Dictionary<string, int> goals = GlobalScript.LoadResource<Dictionary<string, int>>("StarRewards.json");

    public void Check()
    {
        foreach (Reward reward in Enum.GetValues(typeof(Reward)))
        {
            int goal;
            if (goals.TryGetValue(reward.ToString(), out goal) && counter.count[(int)reward] >= goal)
            {
                counter.flag[(int)reward] = true;
            }
        }
    }
}
