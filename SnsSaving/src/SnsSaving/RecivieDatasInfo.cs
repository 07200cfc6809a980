/*
 * Holds a server reply as the resource id, read from the JSON key "_rid", plus the list of save
 * documents.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using SnsUtilities;

#region RecivieDatasInfoオブジェクト
namespace SnsSaving
{
	public class RecivieDatasInfo
   	{
	    //! コンストラクタ
		public RecivieDatasInfo()
		{
		}
		
	    //! リソースID
		[JsonProperty("_rid")]
        public string rid{ get; set; }
		//! データ
		public List<SnsSaveData> Documents { get; set; }
   	}
}
#endregion
