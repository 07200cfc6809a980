/// <summary>
/// Held by SnsSuport; nothing in the game calls it yet.
/// </summary>
public class AssetBundleHelper
{
}
