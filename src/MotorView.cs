using JalveVio.Bottango.ArticulationView;

/// <summary>
/// Shows a motor in the view at the normalized movement (0..1) its driver expresses.
/// </summary>
public class MotorView : PartView
{
    public float movement { get; private set; }

    public void UpdateModelMovement(IAnimatableDriverTarget target)
    {
        movement = (target as MovementDriverTarget).targetMovement;
    }
}
