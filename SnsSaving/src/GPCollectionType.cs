/// <summary>
/// Collection scope with GLOBAL 0, the reverse of GK_CollectionType's numbering.
/// </summary>
public enum GPCollectionType {
	GLOBAL = 0,
	FRIENDS = 1
}
