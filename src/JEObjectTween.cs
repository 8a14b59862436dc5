using UnityEngine;

/// <summary>
/// Fades the renderers under its object: a sample at a factor sets their materials' alpha to the
/// factor when fading in, or to one less the factor when fading out.
/// </summary>
public class JEObjectTween : MonoBehaviour
{
    public enum FadeDirection
    {
        FadeIn,
        FadeOut,
    }

    public float amountPerDelta = 1f;
    public float Factor;
    public FadeDirection fadeDirection;

    public void Sample(float factor, bool isFinished)
    {
        Factor = factor;
        float alpha = fadeDirection == FadeDirection.FadeIn ? factor : 1f - factor;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            if (r.material == null) continue;
            Color c = r.material.color;
            c.a = alpha;
            r.material.color = c;
        }
    }
}
