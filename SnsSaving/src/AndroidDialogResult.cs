/*
 * Dialog outcome codes; YES is zero, the default for unset values.
 */
using UnityEngine;


public enum AndroidDialogResult : int{
	YES = 0,
	NO = 1,
	RATED = 2,
	REMIND = 3,
	DECLINED = 4,
	CLOSED = 5
}
