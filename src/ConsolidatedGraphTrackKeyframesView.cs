using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// A track's row in the graph view: its keys placed by value between yMinMax, with the lines of
/// its curves redrawn whenever its keys are.
/// </summary>
public class ConsolidatedGraphTrackKeyframesView : ConsolidatedTrackKeyframesView
{
    [SerializeField]
    public GraphTrackLinesView linesView;

    [HideInInspector]
    public BotAnimationTrack track;

    public override void SetDataProvider(IConsolodatedTrackKeyframesViewDataProvider dataProvider)
    {
        linesView.Configure(this);
        base.SetDataProvider(dataProvider);
    }

    public void UpdateYMinMax(Vector2 yMinMax)
    {
        imageBuilder.UpdateYMinMax(yMinMax);
        linesView.UpdateYMinMax(yMinMax);
        SetPositionOnlyDirty();
    }

    public override void Dispose()
    {
        base.Dispose();
        linesView.Dispose();
    }

    protected override void RebuildOthers()
    {
        linesView.Draw();
    }
}
