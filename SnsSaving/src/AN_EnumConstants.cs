/*
 * Integer enums for camera capture, license check results and plus button annotation and size,
 * numbered from zero.
 */
using UnityEngine;

public enum AN_CameraCaptureType : int {
	Thumbnail = 0,
	FullSizePhoto = 1
};

public enum AN_LicenseRequestResult : int {
	/// <summary>
	/// Zero is RESULT_LICENSED, so an unassigned field of this type reads as licensed.
	/// </summary>
	RESULT_LICENSED = 0,
	RESULT_RETRY = 1,
	RESULT_NOT_LICENSED = 2,
	ERROR_CHECK_IN_PROGRESS = 3,
	ERROR_INVALID_PACKAGE_NAME = 4,
	ERROR_INVALID_PUBLIC_KEY = 5,
	ERROR_MISSING_PERMISSION = 6,
	ERROR_NON_MATCHING_UID = 7,
	ERROR_NOT_MARKET_MANAGED = 8,
	ERROR_UNKNOWN = 9
};

public enum AN_PlusBtnAnnotation : int {
	ANNOTATION_NONE = 0,
	ANNOTATION_BUBBLE = 1,
	ANNOTATION_INLINE = 2
};

public enum AN_PlusBtnSize : int {
	SIZE_SMALL = 0,
	SIZE_MEDIUM = 1,
	SIZE_TALL = 2,
	SIZE_STANDARD = 3
};
