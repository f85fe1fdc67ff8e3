// Replacement for the VectorGrid asset's force: while enabled it pushes its grid's points around it every frame.
using UnityEngine;

public class VectorGridForce : MonoBehaviour
{
    public VectorGrid m_VectorGrid;
    public float m_ForceScale = 0.1f;
    public float m_Radius = 1f;
    // Tint of the pushed lines; nothing is drawn headless.
    public Color m_Color = Color.white;
    public bool m_HasColor;

    void Update()
    {
        if (m_VectorGrid != null) m_VectorGrid.AddForce(transform.position, m_ForceScale, m_Radius);
    }
}
