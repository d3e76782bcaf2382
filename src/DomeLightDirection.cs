/*
 * Drives a dome-light material on this object's renderer. Every frame it writes a normalized light
 * direction into _SkyDirectionX/Y/Z. Once at Init it copies sky and ground colors and brightness
 * from a DomeLightSkyAndGroundColors on the target. If no target is assigned, Start picks the
 * first active, enabled such component. Update calls Init lazily while the material or target is
 * missing, and disables this component when Init cannot set them.
 */
using UnityEngine;

public class DomeLightDirection : MonoBehaviour
{
    public Transform target;
    /// <summary>
    /// Multiplies both brightness values before they reach _Gb and _Sb; a scale of 2 turns a
    /// skyBrightness of 1 into 2.
    /// </summary>
    public float brightnessScale = 1;

    public bool setSkyColor = true;
    public bool setGroundColor = true;

	public bool setSkyBrightness = true;
	public bool setGroundBrightness = true;
	
    private Material mat;
    private DomeLightSkyAndGroundColors skyAndGroundColors;

    public void Start()
    {
        if (target == null)
        {
            // If several components qualify, the one picked depends on the order FindObjectsOfType
            // returns.
            DomeLightSkyAndGroundColors[] domeColors = FindObjectsOfType(typeof(DomeLightSkyAndGroundColors)) as DomeLightSkyAndGroundColors[];

            foreach (DomeLightSkyAndGroundColors domeColor in domeColors)
            {
                if (!domeColor.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (!domeColor.enabled)
                {
                    continue;
                }

                target = domeColor.transform;
                break;
            }
        }
    }

    public void Init()
    {
        if (target == null)
        {
            Debug.Log("No domeLight target found " + gameObject.name);
            enabled = false;
            return;
        }

        // Each missing renderer, material or direction property disables the component, so Update
        // stops calling Init.
        if (gameObject.renderer == null)
        {
            enabled = false;
            return;
        }
        if (gameObject.renderer.material == null)
        {
            enabled = false;
            return;
        }
        if (!gameObject.renderer.material.HasProperty("_SkyDirectionX"))
        {
            enabled = false;
            return;
        }
        if (!gameObject.renderer.material.HasProperty("_SkyDirectionY"))
        {
            enabled = false;
            return;
        }
        if (!gameObject.renderer.material.HasProperty("_SkyDirectionZ"))
        {
            enabled = false;
            return;
        }

        // Renderer.material gives this renderer its own material instance, so the values set below
        // affect only this object.
        mat = gameObject.renderer.material;
        enabled = true;


        // Colors and brightness are copied only here, so later edits on the target take effect
        // only if Init runs again.
        skyAndGroundColors = target.gameObject.GetComponent<DomeLightSkyAndGroundColors>();
        if (skyAndGroundColors != null)
        {
            if (setGroundColor)
            {
                mat.SetColor("_Gc", skyAndGroundColors.groundColor);
            }
            if (setSkyColor)
            {
                mat.SetColor("_Sc", skyAndGroundColors.skyColor);
            }

            if (setGroundBrightness)
            {
                mat.SetFloat("_Gb", skyAndGroundColors.groundBrightness * brightnessScale);
            }
            if (setSkyBrightness)
            {
                mat.SetFloat("_Sb", skyAndGroundColors.skyBrightness * brightnessScale);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (mat == null || target == null)
        {
            // Init is only called from here; Start has already run, so the target search is done.
            Init();
            if (mat == null || target == null)
            {
                enabled = false;
                return;
            }
        }

        Vector3 direction;
        
        // A target without DomeLightSkyAndGroundColors is taken as a point light.
        if (skyAndGroundColors != null && skyAndGroundColors.directionalOnly)
        {
            direction = target.forward;
            if (skyAndGroundColors.invertDirectional)
            {
                direction = -direction;
            }
        }
        else
        {
            // Point-light case: the unit vector from this object toward the target; it is zero if
            // both positions coincide.
            direction = (target.position - transform.position).normalized;
        }

        float valueX = direction.x;
        float valueY = direction.y;
        // Only z is negated before writing, e.g. a direction of (0, 0.6, 0.8) is written as (0,
        // 0.6, -0.8).
        float valueZ = -direction.z;


        mat.SetFloat("_SkyDirectionX", valueX);
        mat.SetFloat("_SkyDirectionY", valueY);
        mat.SetFloat("_SkyDirectionZ", valueZ);
    }
}
