/// <summary>
/// Plays a sound that may be unset.
/// </summary>
public static class ExtensionJESoundClip
{
    public static void PlayClip(JESoundClip clip)
    {
        if (clip != null)
            clip.PlayClip();
    }
}
