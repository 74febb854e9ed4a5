using System.IO;

internal sealed partial class VideoEntry : TimelineItem
{
    internal VideoSprite Video;

    /// <summary>
    /// Videos are ready and enabled at once, and the video doubles as the item's sprite.
    /// </summary>
    internal VideoEntry(VideoSprite video, string file, int time)
    {
        Video = video;
        IsReady = true;
        MediaType = StoryboardLayerType.Video;
        FileName = Path.GetFileName(file);
        Sprite = video;
        Time = time;
        IsEnabled = true;
    }

    /// <summary>
    /// Moves the whole animation so it starts at time.
    /// </summary>
    internal override void SetStartTime(int time)
    {
        int delta = time - Time;
        foreach (Transformation t in Sprite.Transformations)
        {
            t.StartTime += delta;
            t.EndTime += delta;
        }
        Time = time;
    }

    /// <summary>
    /// The transformations that end last are made to end at time.
    /// </summary>
    internal override void SetEndTime(int time)
    {
        int end = int.MinValue;
        foreach (Transformation t in Sprite.Transformations)
            end = System.Math.Max(end, t.EndTime);
        foreach (Transformation t in Sprite.Transformations)
            if (t.EndTime == end)
                t.EndTime = System.Math.Max(t.StartTime, time);
    }
}
