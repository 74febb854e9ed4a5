namespace fenvivik_common
{
    internal static class FenvivikCommon
    {
        /// <summary>
        /// Version of the game-server packets this client speaks.
        /// </summary>
        internal const int ProtocolVersion = 19;

        internal static string PlayModeString(PlayModes mode) => fenvivik_common.Helpers.GeneralHelper.FormatEnum(mode.ToString());
    }
}
