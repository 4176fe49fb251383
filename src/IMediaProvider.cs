/*
 * Lists media paths, validates them, and changes, removes or adds media; path changes and
 * additions report completion through a callback.
 */
using System.Collections.Generic;

public interface IMediaProvider
{
    List<MediaPath> GetAllMedia();
    MediaProviderValidMediaResult MediaIsValid(MediaPath mediaPath);

    void UpdateMediaPath(MediaPath originalPath, MediaPath newPath, bool registerCommand, System.Action onComplete);
    void RemoveMedia(MediaPath mediaPath, bool registerCommandState);
    void AddMediaFromPath(MediaPath mediaPath, System.Action onComplete);
}
