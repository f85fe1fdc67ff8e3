/*
 * Destroys this object's renderer material at once when the component is destroyed, so the
 * material does not outlive its object.
 */
using UnityEngine;

public class AutoDestroyMaterial : MonoBehaviour
{
    private void OnDestroy()
    {
        DestroyImmediate(GetComponent<Renderer>().material);
    }
}
