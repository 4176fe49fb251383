// Stand-in for the game engine's UI.ScrollRect: a view scrolled over its content. normalizedPosition
// is where the view stands over the content, (0, 0) at the bottom left and (0, 1) at the top; a new
// view stands at the top, and a user's scroll sets it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public Vector2 normalizedPosition { get; set; } = new Vector2(0, 1);
    }
}
