namespace CashRPG.Rendering
{
    /// <summary>
    /// Runtime control of the pixelation render effect.
    /// </summary>
    public static class PixelationRuntime
    {
        /// <summary>
        /// Drops any runtime override of the effect's vertical pixel count, so the effect goes back
        /// to its configured value. No code sets such an override at runtime, so there is nothing
        /// to drop today.
        /// </summary>
        public static void ClearVerticalPixelsOverride()
        {
        }
    }
}
