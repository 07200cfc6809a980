/*
 * Describes a gift as an item type, either money or ticket, and a count; a new gift is zero money.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

#region SnsGiftInfoオブジェクト
namespace SnsSaving
{
	public class SnsGiftInfo
   	{
		//! アイテム種別
		public enum ItemTypes
		{
			Money,
			Ticket,
		}

	    //! コンストラクタ
		public SnsGiftInfo()
		{
			ItemType		= ItemTypes.Money;
			Number			= 0;
		}
		
	    //! アイテム種別
	    public ItemTypes ItemType { get; set; }
		//! 数
		public Int32 Number { get; set; }
   	}
}
#endregion
