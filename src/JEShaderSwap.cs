using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows an object in a preview material: AddAndSet chooses the material for the renderers under
/// an object, SetNewShader puts it on them and SetOldShader gives them their own materials back.
/// </summary>
public class JEShaderSwap : MonoBehaviour
{
    readonly Dictionary<Renderer, Material> own = new Dictionary<Renderer, Material>();
    Material preview;

    /// <summary>Takes the renderers under obj (or this object); with inactive, those switched off too; with setNow, shows the material at once.</summary>
    public void AddAndSet(Material material, bool keepCurrent, bool inactive, bool setNow, GameObject obj)
    {
        if (!keepCurrent)
            SetOldShader();
        preview = material;
        foreach (Renderer r in (obj != null ? obj : gameObject).GetComponentsInChildren<Renderer>(inactive))
            if (!own.ContainsKey(r))
                own[r] = r.material;
        if (setNow)
            SetNewShader();
    }

    public void SetNewShader()
    {
        foreach (Renderer r in own.Keys)
            if (r != null)
                r.material = preview;
    }

    public void SetOldShader()
    {
        foreach (KeyValuePair<Renderer, Material> pair in own)
            if (pair.Key != null)
                pair.Key.material = pair.Value;
        own.Clear();
    }
}
