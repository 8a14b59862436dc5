/*
 * Makes a light flicker softly by sampling Perlin noise over time.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class SoftFlicker : MonoBehaviour
{
	float random;
	public float minIntensity = 0.25f;
	public float maxIntensity = 0.5f;
	
    void Start()
    {
        // A random offset gives each light its own noise row, so lights flicker out of step.
        random = Random.Range(0.0f, 65535.0f);
    }

    void Update()
    {
       
        float noise = Mathf.PerlinNoise(random, Time.time);
        // Noise near 0.5 with the defaults gives about 0.375.
        GetComponent<Light>().intensity = Mathf.Lerp(minIntensity, maxIntensity, noise);
    }
}
