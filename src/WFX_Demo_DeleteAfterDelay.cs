/*
 * Counts delay down each frame and destroys its game object once below zero.
 */
using UnityEngine;

public class WFX_Demo_DeleteAfterDelay : MonoBehaviour
{
    public float delay = 1.0f;

    void Update()
    {
        delay -= Time.deltaTime;
        if (delay < 0)
        {
            Destroy(this.gameObject);
        }
    }
}
