/*
 * Maps the player's state held on the GlobalScript.Instance singleton to and from a flat snapshot
 * that can be stored on the server. ConvertLocalToServer builds a fresh snapshot from the
 * singleton's personal info, settings, selections, gears, characters and star reward counters.
 * ReflectToLocal does the reverse: it rebuilds the local gear and character collections and
 * resolves each gear id against the goods catalog. Both methods read and write the singleton
 * directly, so it must be set up before either runs.
 */
using System;
using UnityEngine;

#region SnsSaveDataオブジェクト
namespace SnsSaving
{
	public class SnsSaveData
   	{
	    //! コンストラクタ
		public SnsSaveData()
		{
			//----------------------------------------
			//! 保存データ
			//----------------------------------------
			id						= string.Empty;
			// Neither method copies Migrated, so it stays true on every snapshot built by
			// ConvertLocalToServer.
			Migrated				= true;
			// ConvertLocalToServer sets 19 again after construction, so changing only this default
			// does not change the snapshots it builds.
			VersionCode				= 19;
			
			Coin					= 0;
			Ticket					= 0;
			Score					= 0;
			Hiscore					= 0;
			ClearedMissions			= string.Empty;
			Rewards					= string.Empty;
			IsSound					= true;
			IsMusic					= true;
			IsReplay				= true;
			Language				= 0;
			
			SelectionCharactorIndex	= 0;
			SelectionHomeIndex		= 0;
			
			// A new snapshot starts with three characters and three gears, with every slot filled
			// with defaults rather than null.
			CharactorsInfo = new SnsCharactorInfo[3];
			for(var cnt=0;cnt<CharactorsInfo.Length;cnt++)CharactorsInfo[cnt] = new SnsCharactorInfo();
			
			GearsList = new SnsGearsInfo[3];
			for(var cnt=0;cnt<GearsList.Length;cnt++)GearsList[cnt] = new SnsGearsInfo();

			// Ten zeroed counters by default; ConvertLocalToServer replaces this array with one
			// sized to the StarReward.Reward count.
			StarRewardCounter = new Int32[10];
			for(var cnt=0;cnt<StarRewardCounter.Length;cnt++)StarRewardCounter[cnt] = 0;
		}
		
		//! id
	    public string id { get; set; }
		//! Migrated
		public bool Migrated { get; set; }
		//! VersionCode
		public int VersionCode { get; set; }
		
		//! Coin
		public int Coin { get; set; }
		//! Ticket
		public int Ticket { get; set; }
		//! Score
		public int Score { get; set; }
		//! Hiscore
		public int Hiscore { get; set; }
		//! ClearedMissions
		public string ClearedMissions { get; set; }
		//! Rewards
		public string Rewards { get; set; }
		//! IsSound
		public bool IsSound { get; set; }
		//! IsMusic
		public bool IsMusic { get; set; }
		//! IsReplay
		public bool IsReplay { get; set; }
		//! Language
		public int Language { get; set; }

		//! SelectionCharactorIndex
		public int SelectionCharactorIndex { get; set; }
		//! SelectionHomeIndex
		public int SelectionHomeIndex { get; set; }
		
		/// <summary>
		/// ReflectToLocal reads CharactorsInfo.Length without a null check, so this array must be
		/// non-null when it runs; GearsList may be null.
		/// </summary>
		public SnsCharactorInfo[] CharactorsInfo { get; set; }
		public SnsGearsInfo[] GearsList { get; set; }

		/// <summary>
		/// Slot i holds the counter for the StarReward.Reward value whose integer is i.
		/// </summary>
		public Int32[] StarRewardCounter { get; set; }

		/// <summary>
		/// ローカルのデータをサーバーの形にする
		/// </summary>
		/// <returns>The local server.</returns>
		public static SnsSaveData ConvertLocalToServer()
		{
			// Starting from the constructor means any field not copied below, such as Migrated,
			// keeps its default.
			SnsSaveData data = new SnsSaveData();
			data.id = string.Empty;
			data.VersionCode = 19;
			
			data.Coin = GlobalScript.Instance.personalInfo.coin;
			data.Ticket = GlobalScript.Instance.personalInfo.ticket;
			data.Score = GlobalScript.Instance.personalInfo.score;
			data.Hiscore = GlobalScript.Instance.personalInfo.hiscore;
			data.ClearedMissions = GlobalScript.Instance.personalInfo.clearedMissions;
			data.Rewards = GlobalScript.Instance.personalInfo.reward;
			data.IsSound = GlobalScript.Instance.IsSound;
			data.IsMusic = GlobalScript.Instance.IsMusic;
			data.IsReplay = GlobalScript.Instance.IsReplay;
			// The language enum is stored as its integer, and ReflectToLocal casts it back to
			// SystemLanguage.
			data.Language = (int)GlobalScript.Instance.Language;
			
			data.SelectionCharactorIndex = GlobalScript.Instance.SelectionCharactorIndex;
			data.SelectionHomeIndex = GlobalScript.Instance.SelectionHomeIndex;
			
			// With no local gears, GearsList stays null rather than empty; ReflectToLocal checks
			// for null and then falls back to SetDefault.
			data.GearsList = null;
			if(GlobalScript.Instance.personalInfo.gearsList.Count > 0)
			{
				data.GearsList = new SnsGearsInfo[GlobalScript.Instance.personalInfo.gearsList.Count];
			}
			for(var cnt=0;cnt<GlobalScript.Instance.personalInfo.gearsList.Count;cnt++)
			{
				// An entry that is not a GearsInfo is skipped and its slot is left null, so three
				// entries with a middle one of another type give [gear, null, gear].
				var gear = GlobalScript.Instance.personalInfo.gearsList[cnt] as GearsInfo;
				if(gear == null)continue;
				data.GearsList[cnt] = new SnsGearsInfo();
				data.GearsList[cnt].Id = gear.itemInfo.id;
				data.GearsList[cnt].InUse = gear.inUse;
				data.GearsList[cnt].Number = gear.number;
			}
			
			// When the local array is empty, CharactorsInfo keeps the constructor's three default
			// characters instead of becoming empty.
			if(GlobalScript.Instance.personalInfo.charactorsInfo.Length > 0)
			{
				data.CharactorsInfo = new SnsCharactorInfo[GlobalScript.Instance.personalInfo.charactorsInfo.Length];
			}
			for(int cnt=0;cnt<GlobalScript.Instance.personalInfo.charactorsInfo.Length;cnt++)
			{
				data.CharactorsInfo[cnt] = new SnsCharactorInfo();
				data.CharactorsInfo[cnt].PrefabName = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].prefabName;
				data.CharactorsInfo[cnt].Power = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].power;
				data.CharactorsInfo[cnt].Spin = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].spin;
				data.CharactorsInfo[cnt].Technique = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].technique;
				data.CharactorsInfo[cnt].Love = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].love;
				data.CharactorsInfo[cnt].Name = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].name;
				data.CharactorsInfo[cnt].ProfileText = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].profileText;
				data.CharactorsInfo[cnt].BestScore = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].bestScore;
				data.CharactorsInfo[cnt].Unlock = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].unlock;
				data.CharactorsInfo[cnt].CostumesName = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].costumesName;
				data.CharactorsInfo[cnt].BallName = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].ballName;
				data.CharactorsInfo[cnt].BallMass = GlobalScript.Instance.personalInfo.charactorsInfo[cnt].ballMass;
			}
			
			// The array is sized by the number of Reward values and indexed by each value's
			// integer, so the values must run from 0 without gaps; four values 0 to 3 give a
			// four-slot array.
			var enumArray = Enum.GetValues(typeof(StarReward.Reward));
			data.StarRewardCounter = new int[enumArray.Length];
			foreach (StarReward.Reward obj in enumArray)
			{
				data.StarRewardCounter[(int)obj] = GlobalScript.Instance.starReward.counter.count[(int)obj];
			}

			return data;
		}
		
		/// <summary>
		/// id is cleared on every call.
		/// </summary>
		public void ReflectToLocal()
		{
			this.id = string.Empty;
			
			GlobalScript.Instance.personalInfo.coin = this.Coin;
			GlobalScript.Instance.personalInfo.ticket = this.Ticket;
			GlobalScript.Instance.personalInfo.score = this.Score;
			GlobalScript.Instance.personalInfo.hiscore = this.Hiscore;
			GlobalScript.Instance.personalInfo.clearedMissions = this.ClearedMissions;
			GlobalScript.Instance.personalInfo.reward = this.Rewards;
			GlobalScript.Instance.IsSound = this.IsSound;
			GlobalScript.Instance.IsMusic = this.IsMusic;
			GlobalScript.Instance.IsReplay = this.IsReplay;
			GlobalScript.Instance.Language = (SystemLanguage)this.Language;
			
			GlobalScript.Instance.SelectionCharactorIndex = this.SelectionCharactorIndex;
			GlobalScript.Instance.SelectionHomeIndex = this.SelectionHomeIndex;
			
			// Any gears held locally before this call are discarded, not merged.
			GlobalScript.Instance.personalInfo.gearsList = new System.Collections.ArrayList();
			for(var cnt=0;this.GearsList != null && cnt<this.GearsList.Length;cnt++)
			{
				var gears = new GearsInfo();
				if(gears == null)continue;
				// This placeholder carries only the saved id; the catalog pass below swaps it for
				// the full goods entry.
				gears.itemInfo = new GoodsInfo();
				gears.itemInfo.id = this.GearsList[cnt].Id;
				gears.inUse = this.GearsList[cnt].InUse;
				gears.number = this.GearsList[cnt].Number;
				GlobalScript.Instance.personalInfo.gearsList.Add( gears );
			}
			// Loads the goods catalog and replaces each restored gear's placeholder with the first
			// catalog entry that has the same id; a gear with no match keeps its id-only
			// placeholder.
			System.Collections.ArrayList goods = new System.Collections.ArrayList();
			GoodsInfo.GetResource( goods );
			foreach(GearsInfo gearsInfo in GlobalScript.Instance.personalInfo.gearsList)
			{
				foreach(GoodsInfo goodsInfo in goods)
				{
					if(gearsInfo.itemInfo.id == goodsInfo.id)
					{
						gearsInfo.itemInfo = goodsInfo;
						break;
					}
				}
			}
			// This runs after the catalog pass, so SetDefault takes over only when the snapshot
			// held no gears at all, for example when GearsList is null or has length zero.
			if(GlobalScript.Instance.personalInfo.gearsList.Count <= 0)
			{
				GlobalScript.Instance.personalInfo.SetDefault();
			}
			
			// The local array is rebuilt from scratch; a zero-length CharactorsInfo leaves it
			// null.
			GlobalScript.Instance.personalInfo.charactorsInfo = null;
			if(this.CharactorsInfo.Length > 0)
			{
				GlobalScript.Instance.personalInfo.charactorsInfo = new CharactorInfo2[this.CharactorsInfo.Length];
			}
			for(var cnt=0;cnt<this.CharactorsInfo.Length;cnt++)
			{
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt] = new CharactorInfo2();
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].prefabName = this.CharactorsInfo[cnt].PrefabName;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].power = this.CharactorsInfo[cnt].Power;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].spin = this.CharactorsInfo[cnt].Spin;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].technique = this.CharactorsInfo[cnt].Technique;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].love = this.CharactorsInfo[cnt].Love;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].name = this.CharactorsInfo[cnt].Name;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].profileText = this.CharactorsInfo[cnt].ProfileText;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].bestScore = this.CharactorsInfo[cnt].BestScore;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].unlock = this.CharactorsInfo[cnt].Unlock;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].costumesName = this.CharactorsInfo[cnt].CostumesName;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].ballName = this.CharactorsInfo[cnt].BallName;
				GlobalScript.Instance.personalInfo.charactorsInfo[cnt].ballMass = this.CharactorsInfo[cnt].BallMass;
			}

			// Counters are restored only when both arrays exist; the loop copies the lesser of the
			// two lengths and clears each matching flag, so ten saved counters with four Reward
			// values restore indices 0 to 3 and ignore the rest.
			if(GlobalScript.Instance.starReward.counter != null && this.StarRewardCounter != null)
			{
				var enumArray = Enum.GetValues(typeof(StarReward.Reward));
				for(int cnt=0;cnt<this.StarRewardCounter.Length;cnt++)
				{
					if(cnt >= enumArray.Length)break;
					GlobalScript.Instance.starReward.counter.flag[cnt] = false;
					GlobalScript.Instance.starReward.counter.count[cnt] = this.StarRewardCounter[cnt];
				}
			}
		}
    }
}
#endregion
