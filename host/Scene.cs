// The program's scene, as loading it in the engine would build it: the managers' objects and
// their serialized fields.
using UnityEngine;

public static class Scene
{
    public static void Load()
    {
    }
}
