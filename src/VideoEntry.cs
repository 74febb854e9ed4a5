/*
 * Timeline entry for a storyboard video, enabled and ready from creation and keyed by the bare
 * file name, whose start and end edits move the video sprite's transformations.
 */
using System.IO;

internal sealed partial class VideoEntry : TimelineItem
{
    internal VideoSprite Video;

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

    internal override void SetStartTime(int time) => MoveSpriteStart(time);

    internal override void SetEndTime(int time) => MoveSpriteEnd(time);
}
