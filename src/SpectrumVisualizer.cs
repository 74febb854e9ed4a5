/// <summary>
/// Stores and updates a 1024 float array of heights for audio.
/// </summary>
internal class SpectrumVisualizer : fenvivik.Framework.DrawableGameComponent
{
    internal float gainFactor = 1f;

    /// <summary>
    /// FFT magnitudes, one per bin; a 2048-sample FFT from BASS yields 1024 values.
    /// </summary>
    internal float[] spectrumData = new float[1024];

    internal BeatmapBoundComponent audioSource;

    protected bool isEnabled;

    public SpectrumVisualizer() : base(fenvivik.GameBase.Instance)
    {
        Initialize();
    }

    public override void Draw()
    {
        base.Draw();
    }

    public override void Update()
    {
        // While disabled nothing is updated, and the bars keep their last values.
        if (!isEnabled)
        {
            return;
        }
        // Data are read when a preview source is set, or when the main track is playing unpaused
        // and unmuted; the preview source takes precedence over the track.
        if (audioSource != null || TimingHelper.AudioTrack != null && !TimingHelper.IsPaused() && !TimingHelper.IsMuted)
        {
            try
            {
                // A failed read is ignored, so the previous values remain and the gain is still
                // applied to them.
                Un4seen.Bass.Bass.BASS_ChannelGetData(audioSource != null ? audioSource.GetChannel() : TimingHelper.AudioTrack.GetChannel(), spectrumData, (int)Un4seen.Bass.BASSData.BASS_DATA_FFT2048);
            }
            catch
            {
            }
            if (gainFactor != 1f)
            {
                for (int i = 0; i < 1024; i++)
                {
                    spectrumData[i] *= gainFactor;
                }
            }
        }
        else
        {
            // Otherwise each bar decays by 0.95 raised to the frame ratio and snaps to zero below
            // 0.01. Example: at FrameRatio 2 the factor is 0.9025, so 0.5 becomes about 0.451.
            float decay = (float)System.Math.Pow(0.95f, fenvivik.GameBase.FrameRatio);
            for (int i = 0; i < 1024; i++)
            {
                if (spectrumData[i] < 0.01f)
                {
                    spectrumData[i] = 0f;
                }
                else
                {
                    spectrumData[i] *= decay;
                }
            }
        }
        base.Update();
    }
}
