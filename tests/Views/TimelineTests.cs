using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.EventSystems;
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

    /// <summary>
    /// The row (not a graph row) that shows the key.
    /// </summary>
    private static ConsolidatedTrackKeyframesView RowOf(BotKeyframe key)
    {
        ConsolidatedTrackKeyframesView row = null;
        RunningStudio.Until(() => (row = UnityEngine.Object.FindObjectsOfType<ConsolidatedTrackKeyframesView>().FirstOrDefault(r => r.GetType() == typeof(ConsolidatedTrackKeyframesView) && r.keyframes != null && r.keyframes.Contains(key) && r.imageBuilder.mesh.currentVertCount > 0)) != null);
        return row;
    }

    /// <summary>
    /// Each quad's left edge, bottom, colour and left UV.
    /// </summary>
    private static List<(float, float, Color32, float)> Keys(Graphic graphic)
    {
        return Quads(graphic).Where((v, i) => i % 6 == 0).Select(v => (v.position.x, v.position.y, v.color, v.uv0.x)).ToList();
    }

    [Fact]
    public void EachTrackHasARowOfOneMeshRedrawnOnlyWhenItsKeysSelectionOrSizeChange()
    {
        Motor jaw = new Motor("Jaw", 9, 1000, 2000, 1000, 1500);
        MovementAnimationTrack moves = Track<MovementAnimationTrack>(jaw);
        MovementKeyframe closed = new MovementKeyframe(moves, 0, 0f, true), open = new MovementKeyframe(moves, 30, 1f, true);
        moves.AddKeyframes(new List<BotKeyframe> { closed, open });
        OnOffAnimationTrack lamp = Track<OnOffAnimationTrack>(new OnOffEvent("Lamp", "lamp"));
        OnOffKeyframe lit = new OnOffKeyframe(lamp, 10, true);
        lamp.AddKeyframes(new List<BotKeyframe> { lit });
        BotAnimationTrack pop = Track<BotAnimationTrack>(new TriggerEvent("Pop", "pop"));
        TriggerKeyframe popped = new TriggerKeyframe(pop, 45);
        pop.AddKeyframes(new List<BotKeyframe> { popped });
        DimensionalAnimationTrack eye = Track<DimensionalAnimationTrack>(new ColorLight("Eye", "eye", Color.black));
        MovementKeyframe red = new MovementKeyframe(eye.GetInternalTrackFromIndex(0), 60, 1f, true);
        eye.GetInternalTrackFromIndex(0).AddKeyframes(new List<BotKeyframe> { red });
        AudioSource source = new GameObject("voice").AddComponent<AudioSource>();
        source.clip = AudioClip.Create("voice", 8000, 1, 8000, false);
        BotAudioEffector voice = new BotAudioEffector(source, new MediaPath("voice.wav"));
        MediaAnimationTrack media = Track<MediaAnimationTrack>(voice);
        MediaKeyframe spoken = new MediaKeyframe(media, 75, voice.length);
        media.AddKeyframes(new List<BotKeyframe> { spoken });
        AnimationManager.Instance.SelectAnimationClip(clip);

        // A row for each track, each one mesh: an 18 wide quad centred on each key's frame, white.
        ConsolidatedTrackKeyframesView jawRow = RowOf(open), lampRow = RowOf(lit), popRow = RowOf(popped), eyeRow = RowOf(red), voiceRow = RowOf(spoken);
        Assert.Equal(5, new[] { jawRow, lampRow, popRow, eyeRow, voiceRow }.Distinct().Count());
        Color32 white = new Color32(255, 255, 255, 255), yellow = new Color32(255, 230, 51, 255);
        Assert.Equal(new[] { (-459f, -20f, white, 0f), (-159f, -20f, white, 0f) }, Keys(jawRow.imageBuilder));
        Assert.Equal((-9f, -20f, white, 0f), Keys(popRow.imageBuilder).Single());

        // Pressed, a key takes the selected look (yellow, from the atlas's second square); rows
        // with no key joining or leaving the selection are not redrawn.
        lampRow.imageBuilder.mesh.Clear();
        EventSystem.Press(new Vector2(jawRow.transform.position.x - 150f, jawRow.transform.position.y));
        EventSystem.Release(new Vector2(jawRow.transform.position.x - 150f, jawRow.transform.position.y));
        RunningStudio.Until(() => Keys(jawRow.imageBuilder)[1].Equals((-159f, -20f, yellow, 0.25f)));
        Assert.Equal(0, lampRow.imageBuilder.mesh.currentVertCount);

        // A key added to the trigger track redraws its row and no other.
        pop.AddKeyframes(new List<BotKeyframe> { new TriggerKeyframe(pop, 50) });
        RunningStudio.Until(() => popRow.imageBuilder.mesh.currentVertCount == 8);
        Assert.Equal(0, lampRow.imageBuilder.mesh.currentVertCount);

        // Twice as wide, the jaw's row spaces its keys twice as far.
        (jawRow.transform as RectTransform).sizeDelta = new Vector2(1800f, 40f);
        RunningStudio.Until(() => Keys(jawRow.imageBuilder)[1].Item1 == -309f);
        Assert.Equal(0, lampRow.imageBuilder.mesh.currentVertCount);

        // In the graph a key stands at its value's height, between 5 and 35 of the row's 40.
        RunningStudio.ShowGraph();
        Assert.Equal(new[] { -24f, 6f }, Mesh<ConsolidatedTrackKeyframesImageBuilder>(g => g.GetComponent<ConsolidatedGraphTrackKeyframesView>() != null).Select(v => v.position.y).Where((y, i) => i % 6 == 0).ToList());

        // A key selected in the graph is drawn selected in the track area once that is shown again.
        Vector3 graphRow = UnityEngine.Object.FindObjectOfType<ConsolidatedGraphTrackKeyframesView>().transform.position;
        EventSystem.Press(new Vector2(graphRow.x - 450f, graphRow.y - 15f));
        EventSystem.Release(new Vector2(graphRow.x - 450f, graphRow.y - 15f));
        UnityEngine.Object.FindObjectOfType<TimeStampView>().GetComponentInChildren<AnimationKeyframesView>().gameObject.SetActive(true);
        RunningStudio.Until(() => Keys(jawRow.imageBuilder).Select(k => k.Item3).SequenceEqual(new[] { yellow, white }));
    }

    [Fact]
    public void GraphLinesFollowTheBezierBetweenKeysAndFlagWhatIsTooFast()
    {
        MovementAnimationTrack track = Track<MovementAnimationTrack>(new Motor("Jaw", 9, 1000, 2000, 1000, 1500));
        track.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(track, 0, 0f, true), new MovementKeyframe(track, 30, 1f, true) });
        AnimationManager.Instance.SelectAnimationClip(clip);
        RunningStudio.ShowGraph();
        List<UIVertex> triangles = Mesh<TrackLineImageBuilder>();
        // One curve from frame 0 (x -450) to 30 (x -150), movement 0 to 1 between y -15 and 15, in
        // 98 segments of two triangles 2 thick; its steep middle is faster than the motor moves.
        Assert.Equal(98 * 6, triangles.Count);
        Assert.Equal((-450.0, -14.0), (Math.Round(triangles[1].position.x, 1), Math.Round(triangles[1].position.y, 1)));
        Assert.Equal((-150.0, 16.0), (Math.Round(triangles[^3].position.x, 1), Math.Round(triangles[^3].position.y, 1)));
        Assert.Equal(new Color32(51, 153, 255, 255), triangles[0].color);
        Assert.Equal(new Color32(255, 0, 0, 255), triangles[triangles.Count / 2].color);

        // A line with no sprite set is drawn from the white texture.
        Assert.NotNull(new GameObject("Line", typeof(RectTransform)).AddComponent<TrackLineImageBuilder>().mainTexture);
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
        MovementAnimationTrack green = eye.GetInternalTrackFromIndex(1);
        green.AddKeyframes(new List<BotKeyframe> { new MovementKeyframe(green, 30, 0f, true) });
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

        // A press on the colour key at 30 takes its red and green keys, so a drag moves them
        // together; the row is redrawn, and the bar, its colours as they were, to the new frame.
        Image bar = UnityEngine.Object.FindObjectOfType<ColorKeyframeAccessoryObject>().GetComponent<Image>();
        ConsolidatedTrackKeyframesView row = RowOf(red.GetKeyframeFromFrame(30));
        Vector2 key = new Vector2(row.transform.position.x - 150f, row.transform.position.y - 11f);
        EventSystem.Press(key);
        // Two frames: the row draws the selection, then places its bars.
        EngineLoop.Step(0.02f);
        EngineLoop.Step(0.02f);
        EventSystem.MoveTo(key + new Vector2(150f, 0f));
        EventSystem.Release(key + new Vector2(150f, 0f));
        Assert.Equal((45, 45), (red.GetAllKeyframes()[1].Frame, green.GetAllKeyframes()[0].Frame));
        RunningStudio.Until(() => Quads(bar)[2].position.x == 450f);

        // A bar row whose builder runs before its view has read any keys places no bars yet.
        GameObject early = new GameObject("EarlyRow", typeof(RectTransform));
        early.AddComponent<ConsolidatedTrackKeyframesImageBuilderWithAccessoryObjects>().Configure(early.AddComponent<ConsolidatedTrackKeyframesView>());
        EngineLoop.Step(0.02f);
    }
}
