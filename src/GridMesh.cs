/*
 * Builds a flat grid mesh in the XZ plane at Start and binds a displacement texture to the shared
 * material as _DispTex. Other code writes texels through setPixel, and LateUpdate uploads them
 * once per frame with Apply.
 */
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
[ExecuteInEditMode]
public class GridMesh : MonoBehaviour
{
    [SerializeField]
    private int gridHeight;
    [SerializeField]
    private int gridWidth;
    [SerializeField]
    private float scale;
    private Mesh m_Mesh;
    private Vector2[] m_UVs;
    private int[] m_Triangles;
    private Vector3[] m_Vertices;
    private Texture2D _displacement;

    void Start()
    {
        List<Vector3> Vert = new List<Vector3>();
        List<Vector2> UV = new List<Vector2>();
        List<int> Tri = new List<int>();
        for (int x = 0; x < gridHeight; x++)
        {
            for (int y = 0; y < gridWidth; y++)
            {
                Vert.Add(new Vector3(x * scale, 0, y * scale));
                // U runs from 0 below 1: with gridHeight 4, x gives 0, 0.25, 0.5 and 0.75.
                UV.Add(new Vector2(x * 1.0f / (gridHeight * 1.0f), y * 1.0f / (gridWidth * 1.0f)));

                // Vertex (x, y) has index gridWidth * x + y, and each vertex past the first row
                // and column closes a cell with its three earlier neighbours; with gridWidth 3 and
                // x = y = 1 this gives triangles 0,1,4 and 4,3,0.
                if (x > 0 && y > 0)
                {
                    Tri.Add(gridWidth * (x - 1) + (y - 1));
                    Tri.Add(gridWidth * (x - 1) + y);
                    Tri.Add(gridWidth * x + y);

                    Tri.Add(gridWidth * x + y);
                    Tri.Add(gridWidth * x + (y - 1));
                    Tri.Add(gridWidth * (x - 1) + (y - 1));
                }
            }
        }
        m_Vertices = Vert.ToArray();
        m_Triangles = Tri.ToArray();
        m_UVs = UV.ToArray();
        m_Mesh = new Mesh();
        m_Mesh.Clear();
        m_Mesh.vertices = m_Vertices;
        m_Mesh.uv = m_UVs;
        m_Mesh.triangles = m_Triangles;
        m_Mesh.RecalculateBounds();
        m_Mesh.RecalculateNormals();
        GetComponent<MeshFilter>().mesh = m_Mesh;

        _displacement = new Texture2D(gridWidth, gridHeight);
        GetComponent<Renderer>().sharedMaterial.SetTexture("_DispTex", _displacement);
    }

    void Update()
    {
        GetComponent<Renderer>().sharedMaterial.SetTexture("_DispTex", _displacement);
    }

    public void setPixel(int x, int y, Color col)
    {
        _displacement.SetPixel(x, y, col);
    }

    void LateUpdate()
    {
        _displacement.Apply();
    }

}
