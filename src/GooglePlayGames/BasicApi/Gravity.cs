namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Possible Android gravity values. Copied from: http://developer.android.com/reference/android/view/Gravity.html
    /// </summary>
    public enum Gravity
    {
        /// <summary>
        /// Values match Android's Gravity constants and can be OR-combined; for example, TOP |
        /// CENTER_HORIZONTAL is 0x31.
        /// </summary>
        TOP = 0x30,
        BOTTOM = 0x50,
        LEFT = 0x03,
        RIGHT = 0x05,
        CENTER_HORIZONTAL = 0x01,
    }
}
