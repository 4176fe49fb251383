using System;
using System.IO;
using System.Linq;

/// <summary>
/// Where a media file of the project is.
/// </summary>
public class MediaPath
{
    public enum MediaType
    {
        Audio,
        Video
    }

    /// <summary>
    /// The extensions of the audio files the program takes; every other media file is a video.
    /// </summary>
    private static readonly string[] audioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff", ".flac" };

    public string path;

    public MediaPath(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// The file's name, with or without its extension.
    /// </summary>
    public string GetName(bool includeExtension)
    {
        return includeExtension ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>
    /// Audio or video, told by the file's extension.
    /// </summary>
    public MediaType GetMediaType()
    {
        return audioExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase) ? MediaType.Audio : MediaType.Video;
    }
}
