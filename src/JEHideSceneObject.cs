/// <summary>
/// Whether the scene's hideable objects are shown; the builder switches it while it places.
/// </summary>
public static class JEHideSceneObject
{
    public static bool ActiveState;
}
