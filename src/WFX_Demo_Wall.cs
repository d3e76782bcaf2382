using UnityEngine;

public class WFX_Demo_Wall : MonoBehaviour
{
    public WFX_Demo demo;

    //spawn particle from camera ray when wall is clicked
    void OnMouseDown()
    {
        RaycastHit hit = new RaycastHit();
        // Raycasts only against this wall's own collider, up to 9999 units away.
        if (collider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 9999f))
        {
            //spawn particle
            GameObject part = demo.spawnParticle();
            part.transform.position = hit.point;
            // Turns the particle's forward axis to match the surface normal at the hit point.
            part.transform.rotation = Quaternion.FromToRotation(Vector3.forward, hit.normal);
        }
    }
}
