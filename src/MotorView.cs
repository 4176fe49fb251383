using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;

/// <summary>
/// Shows a motor in the view at the normalized movement (0..1) its driver expresses, from where the
/// motor stands when the view is made.
/// </summary>
public class MotorView : PartView
{
    public float movement { get; private set; }

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);
        UpdateModelMovement((part as Motor).GetAnimatableDriver().GetCurrentTarget());
    }

    public void UpdateModelMovement(IAnimatableDriverTarget target)
    {
        movement = (target as MovementDriverTarget).targetMovement;
    }
}
