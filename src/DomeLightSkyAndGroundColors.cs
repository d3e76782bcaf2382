/*
 * Settings DomeLightDirection reads from its target: sky and ground colors, brightness, and
 * directional-mode flags.
 */
using UnityEngine;

public class DomeLightSkyAndGroundColors : MonoBehaviour
{
    public bool directionalOnly;
    public bool invertDirectional;

    public Color groundColor = Color.black;
    public Color skyColor = Color.white;

    public float groundBrightness = 1;
    public float skyBrightness = 1;
}
