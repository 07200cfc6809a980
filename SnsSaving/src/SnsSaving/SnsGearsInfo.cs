/*
 * Holds one saved gear entry: its item id, its count and whether it is in use, all starting at
 * zero or false.
 */
using System;

#region SnsGearsInfoオブジェクト
namespace SnsSaving
{
	public class SnsGearsInfo
   	{
	    //! コンストラクタ
		public SnsGearsInfo()
		{
			Id				= 0;
			Number			= 0;
			InUse			= false;
		}

	    //! Id
	    public int Id { get; set; }
		//! Number
		public Int32 Number { get; set; }
		//! InUse
		public bool InUse { get; set; }
   	}
}
#endregion
