/*
 * A node of a directory tree of beatmaps: each holds its beatmaps, its subdirectories and a link
 * up to its parent.
 */
using System;
using System.Collections.Generic;
using fenvivik.GameplayElements.Beatmaps;
internal sealed class BeatmapDirectory
{
    internal List<Beatmap> Beatmaps;
    internal List<BeatmapDirectory> SubDirectories;
    internal int Depth;
    internal string Name;
    internal string FullPath;
    internal BeatmapDirectory Parent;
    internal BeatmapDirectory(string path, BeatmapDirectory parent)
    {
        string[] temp = path.Split(System.IO.Path.DirectorySeparatorChar);
        Name = temp[temp.Length - 1];
        FullPath = path;
        SubDirectories = new List<BeatmapDirectory>();
        Beatmaps = new List<Beatmap>();
        Parent = parent;
        // Depth counts the links up to the root, so a root has depth 0 and its child depth 1.
        for (BeatmapDirectory temp2 = this; temp2.Parent != null; temp2 = temp2.Parent)
        {
            Depth++;
        }
    }
}
