/// <summary>
/// Photo size choices, small being zero and normal one.
/// </summary>
public enum GK_PhotoSize {
	GKPhotoSizeSmall = 0,
	GKPhotoSizeNormal = 1
}
