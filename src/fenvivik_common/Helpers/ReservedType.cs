namespace fenvivik_common.Helpers
{
    /// <summary>
    /// The file types the game registers as their opener.
    /// </summary>
    public static class ReservedType
    {
        private static readonly string[] extensions = { ".osz", ".osk", ".osu", ".osr" };

        /// <summary>
        /// Removes the game's file type registrations for the current user.
        /// </summary>
        public static void Delete()
        {
            foreach (string extension in extensions)
                GeneralHelper.RegistryDelete(@"HKEY_CURRENT_USER\Software\Classes\" + extension);
        }
    }
}
