/*
 * Carries one character's save record in server form. SnsSaveData.ConvertLocalToServer fills it
 * field by field from the local character data, and ReflectToLocal copies it back the same way. A
 * new instance starts with all four stats at 100, an empty name and profile, a best score of zero
 * and locked, with a preset costume, ball name and ball mass.
 */
#region SnsCharactorInfoオブジェクト
namespace SnsSaving
{
	public class SnsCharactorInfo
   	{
	    //! コンストラクタ
		public SnsCharactorInfo()
		{
			PrefabName			= string.Empty;
			Power				= 100;
			Spin				= 100;
			Technique			= 100;
			Love				= 100;
			Name				= string.Empty;
			ProfileText			= string.Empty;
			BestScore			= 0;
			Unlock				= false;
			CostumesName		= "wear:pl000_000,ball:ball001";	// test
			BallName			= "ball001";		// test
			BallMass			= 5.44f;	// test
		}

	    //! Prefab名
	    public string PrefabName { get; set; }
		//! 威力
		public int Power { get; set; }
		//! 回転
		public int Spin { get; set; }
		//! 技術
		public int Technique { get; set; }
		//! 愛
		public int Love { get; set; }
		//! 名前
		public string Name { get; set; }
		//! プロフィール
		public string ProfileText { get; set; }
		//! ベストスコア
		public int BestScore { get; set; }
		//! アンロック
		public bool Unlock { get; set; }
		//! 衣装
		public string CostumesName { get; set; }
		//! ボール
		public string BallName { get; set; }
		//! ボール重さ
		public float BallMass { get; set; }
   	}
}
#endregion
