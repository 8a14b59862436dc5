using UnityEngine;

/// <summary>
/// Plays the clip of the AudioSource on its object. With disableOnComplete the object
/// switches itself off once the clip has played out, which returns a pooled sound to its pool.
/// </summary>
public class JESoundClip : MonoBehaviour
{
    public bool disableOnComplete;
    bool playing;

    AudioSource source
    {
        get { return GetComponent<AudioSource>(); }
    }

    public void PlayClip()
    {
        playing = true;
        if (source != null)
            source.Play();
    }

    public void UpdateClip(float volume)
    {
        if (source != null)
            source.volume = volume;
    }

    public void StopClip()
    {
        playing = false;
        if (source != null)
            source.Stop();
    }

    void Update()
    {
        if (playing && disableOnComplete && (source == null || !source.isPlaying))
        {
            playing = false;
            gameObject.SetActive(false);
        }
    }
}
