// Replacement for the VectorGrid asset: a plain spring-point grid that the game's forces displace.
using UnityEngine;

public class VectorGrid : MonoBehaviour
{
    // Points across and down, world units between points; the grid is centred on its transform in the XY plane.
    public int m_GridWidth = 64;
    public int m_GridHeight = 36;
    public float m_GridScale = 1f;
    // Render settings the game applies; nothing is drawn headless.
    public float m_ThickLineWidth = 1f;
    public float m_ThinLineWidth = 0.5f;
    public int m_GridSmoothingFactor = 1;

    const float Stiffness = 0.1f, Damping = 0.1f;
    Vector2 _offset;
    Vector3[] _displacement = new Vector3[0], _velocity = new Vector3[0];
    int _width, _height;

    /// <summary>Shifts the grid's points by the given amount (wrapped to one cell), so the lines stay put while the transform follows the camera.</summary>
    public void Scroll(Vector2 delta)
    {
        float s = Spacing;
        _offset = new Vector2(Mathf.Repeat(_offset.x + delta.x, s), Mathf.Repeat(_offset.y + delta.y, s));
    }

    // Pushes the points within radius into the screen (+z), strongest at the centre.
    internal void AddForce(Vector3 worldPoint, float scale, float radius)
    {
        Ensure();
        if (radius <= 0f) return;
        float s = Spacing;
        Vector3 o = Origin;
        int i0 = Mathf.Max(0, Mathf.FloorToInt((worldPoint.x - radius - o.x) / s)), i1 = Mathf.Min(_width - 1, Mathf.CeilToInt((worldPoint.x + radius - o.x) / s));
        int j0 = Mathf.Max(0, Mathf.FloorToInt((worldPoint.y - radius - o.y) / s)), j1 = Mathf.Min(_height - 1, Mathf.CeilToInt((worldPoint.y + radius - o.y) / s));
        for (int j = j0; j <= j1; j++)
            for (int i = i0; i <= i1; i++)
            {
                float d = new Vector2(o.x + i * s - worldPoint.x, o.y + j * s - worldPoint.y).magnitude;
                if (d < radius) _velocity[j * _width + i].z += scale * (1f - d / radius) * Time.deltaTime;
            }
    }

    float Spacing { get { return Mathf.Max(m_GridScale, 0.0001f); } }

    // World position of point (0, 0).
    Vector3 Origin
    {
        get
        {
            float s = Spacing;
            return transform.position + new Vector3(-(_width - 1) * s / 2f + _offset.x, -(_height - 1) * s / 2f + _offset.y, 0f);
        }
    }

    void Ensure()
    {
        int w = Mathf.Max(1, m_GridWidth), h = Mathf.Max(1, m_GridHeight);
        if (w == _width && h == _height) return;
        _width = w;
        _height = h;
        _displacement = new Vector3[w * h];
        _velocity = new Vector3[w * h];
    }

    // Every point springs back towards rest once a frame, after the forces of the frame.
    void LateUpdate()
    {
        Ensure();
        for (int k = 0; k < _displacement.Length; k++)
        {
            _velocity[k] = _velocity[k] * (1f - Damping) - _displacement[k] * Stiffness;
            _displacement[k] += _velocity[k];
        }
    }
}
