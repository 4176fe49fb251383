using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The timeline's rows as the start builds them, for a 30 fps clip of 90 frames on 900 wide rows
/// (10 per frame) whose mesh origin is their centre.
/// </summary>
[Collection("Engine")]
public class TimelineTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();
    private readonly BotAnimationClip clip = new BotAnimationClip(30, 90);

    public void Dispose()
    {
        studio.Dispose();
    }

    private T Track<T>(IAnimatable animatable) where T : BotAnimationTrack
    {
        T track = (T)animatable.CreateNewTrack(clip);
        clip.AddTrack(track);
        return track;
    }

    /// <summary>
    /// Runs frames until a graphic of the given kind (and, if given, which) has a mesh; gives it
    /// as triangles.
    /// </summary>
    private static List<UIVertex> Mesh<T>(Func<T, bool> which = null) where T : Graphic
    {
        List<UIVertex> vertices = new List<UIVertex>();
        RunningStudio.Until(() =>
        {
            T graphic = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(g => g.mesh.currentVertCount > 0 && (which == null || which(g)));
            graphic?.mesh.GetUIVertexStream(vertices);
            return graphic != null;
        });
        return vertices;
    }

    private static List<UIVertex> Quads(Graphic graphic)
    {
        List<UIVertex> triangles = new List<UIVertex>();
        graphic.mesh.GetUIVertexStream(triangles);
        return triangles;
    }

    [Fact]
    public void GraphLinesFollowTheBezierBetweenKeysAndFlagWhatIsTooFast()
    {
        MovementAnimationTrack track = Track<MovementAnimationTrack>(new Motor("Jaw", 9, 1000, 2000, 1000, 1500));
        track.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(track, 0, 0f, true), new MovementKeyframe(track, 30, 1f, true) });
        AnimationManager.Instance.SelectAnimationClip(clip);
        List<UIVertex> triangles = Mesh<TrackLineImageBuilder>();
        // One curve from frame 0 (x -450) to 30 (x -150), movement 0 to 1 between y -15 and 15, in
        // 98 segments of two triangles 2 thick; its steep middle is faster than the motor moves.
        Assert.Equal(98 * 6, triangles.Count);
        Assert.Equal((-450.0, -14.0), (Math.Round(triangles[1].position.x, 1), Math.Round(triangles[1].position.y, 1)));
        Assert.Equal((-150.0, 16.0), (Math.Round(triangles[^3].position.x, 1), Math.Round(triangles[^3].position.y, 1)));
        Assert.Equal(new Color32(51, 153, 255, 255), triangles[0].color);
        Assert.Equal(new Color32(255, 0, 0, 255), triangles[triangles.Count / 2].color);
    }

    [Fact]
    public void OnOffRowDrawsEachKeyInItsOnOrOffLook()
    {
        OnOffAnimationTrack track = Track<OnOffAnimationTrack>(new OnOffEvent("Lamp", "lamp"));
        OnOffKeyframe on = new OnOffKeyframe(track, 45, true);
        track.AddKeyframes(new List<BotKeyframe> { new OnOffKeyframe(track, 0, false), on });
        AnimationManager.Instance.SelectAnimationClip(clip);
        List<UIVertex> triangles = Mesh<ConsolidatedOnOffTrackKeyframesImageBuilder>();
        // An 18 wide quad centred on each key's x at the row's bottom: frame 0 from the off
        // sprite (third square of the atlas), frame 45 from the on (unselected) one.
        Assert.Equal(12, triangles.Count);
        Assert.Equal(new[] { (-459f, -20f, 0.5f), (-441f, -2f, 0.75f), (-9f, -20f, 0f), (9f, -2f, 0.25f) },
            new[] { 0, 1, 6, 7 }.Select(i => (triangles[i].position.x, triangles[i].position.y, triangles[i].uv0.x)));

        // A position-only refresh after the key moves to frame 60 redraws it there.
        track.MoveKeyframe(on, 60);
        UnityEngine.Object.FindObjectsOfType<ConsolidatedTrackKeyframesView>().Single(r => r.imageBuilder is ConsolidatedOnOffTrackKeyframesImageBuilder).SetPositionOnlyDirty();
        Mesh<ConsolidatedOnOffTrackKeyframesImageBuilder>(g => g.mesh.currentVertCount == 8 && Quads(g)[6].position.x == 141f);
    }

    [Fact]
    public void MediaAndColorKeysShowBarsToTheirEnd()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "voice.wav");
        using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
        {
            int rate = 8000;
            writer.Write("RIFF"u8); writer.Write(36 + rate * 2); writer.Write("WAVEfmt "u8); writer.Write(16);
            writer.Write((short)1); writer.Write((short)1); writer.Write(rate); writer.Write(rate * 2); writer.Write((short)2); writer.Write((short)16);
            writer.Write("data"u8); writer.Write(rate * 2);
            for (int i = 0; i < rate; i++) writer.Write((short)(i < rate / 2 ? 16384 : 0));
        }
        AudioSource source = new GameObject("voice").AddComponent<AudioSource>();
        source.clip = AudioClip.FromWavFile(path);
        BotAudioEffector effector = new BotAudioEffector(source, new MediaPath(path));
        MediaAnimationTrack media = Track<MediaAnimationTrack>(effector);
        media.AddKeyframes(new List<BotKeyframe> { new MediaKeyframe(media, 0, 1f), new MediaKeyframe(media, 60, 1f) });
        DimensionalAnimationTrack eye = Track<DimensionalAnimationTrack>(new ColorLight("Eye", "eye", Color.black));
        MovementAnimationTrack red = eye.GetInternalTrackFromIndex(0);
        red.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(red, 0, 0f, true), new MovementKeyframe(red, 30, 1f, true) });
        AnimationManager.Instance.SelectAnimationClip(clip);
        List<UIVertex> gradient = Mesh<Image>();
        // The colour bar runs from frame 0 to the next key (30), black to red.
        Assert.Equal(new[] { (0f, 0), (300f, 255) }, new[] { 0, 2 }.Select(i => (gradient[i].position.x, (int)gradient[i].color.r)));

        // Each 1 s media bar is 300 wide; its waveform has a 2 wide column every 2, half high
        // (4 of 8) while the sound is at half volume.
        RunningStudio.Until(() => UnityEngine.Object.FindObjectsOfType<MediaKeyframeAccessoryObject>().Length == 2);
        Assert.Equal(new[] { (0f, 300f), (600f, 300f) }, UnityEngine.Object.FindObjectsOfType<MediaKeyframeAccessoryObject>()
            .Select(b => ((b.transform as RectTransform).anchoredPosition.x, (b.transform as RectTransform).sizeDelta.x)));
        List<UIVertex> wave = Mesh<WaveformImageView>();
        Assert.Equal(150 * 6, wave.Count);
        Assert.Equal((2f, 2f), (wave[2].position.x, wave[2].position.y));
        Assert.Equal(-0f, wave[^4].position.y);
    }
}
