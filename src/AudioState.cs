/// <summary>
/// Static audio state: volume, mute flag, master level, its previous value and an offset.
/// </summary>
internal sealed class AudioState
{
    public static float Volume = 0f;
    private static bool isMuted = false;
    public static float masterLevel = 0f;
    private static float previousMasterLevel = masterLevel;
    public static float offset = 0f;
}
