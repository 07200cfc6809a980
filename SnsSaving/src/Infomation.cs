public static class Infomation
{
    /// <summary>
    /// GM (staff) mode: maintenance is shown but can be passed with a touch.
    /// </summary>
    public static bool IsGMMode = false;
}
