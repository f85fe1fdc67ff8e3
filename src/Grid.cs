using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A spring grid over a rect: point masses at the given spacing (the edge ones pinned) joined to
/// their horizontal and vertical neighbours by springs, drawn as white lines on black.
/// </summary>
public class Grid
{
    const int PixelsPerUnit = 4;
    const float Stiffness = 0.28f;
    const float Damping = 0.06f;

    Rect _rect;
    int _columns;
    int _rows;
    PointMass[,] _points;
    List<Spring> _springs = new List<Spring>();
    Texture2D _texture;

    public Grid(Rect rect, Vector2 spacing)
    {
        _rect = rect;
        _columns = (int)(rect.width / spacing.x) + 1;
        _rows = (int)(rect.height / spacing.y) + 1;
        _points = new PointMass[_columns, _rows];
        for (int x = 0; x < _columns; x++)
        {
            for (int y = 0; y < _rows; y++)
            {
                bool edge = x == 0 || y == 0 || x == _columns - 1 || y == _rows - 1;
                Vector3 position = new Vector3(rect.x + x * spacing.x, rect.y + y * spacing.y, 0f);
                _points[x, y] = new PointMass(position, edge ? 0f : 1f);
                if (x > 0)
                    _springs.Add(new Spring(_points[x - 1, y], _points[x, y], Stiffness, Damping));
                if (y > 0)
                    _springs.Add(new Spring(_points[x, y - 1], _points[x, y], Stiffness, Damping));
            }
        }
        // One pixel more than the rect so the far edge lines fall inside the texture.
        _texture = new Texture2D((int)(rect.width * PixelsPerUnit) + 1, (int)(rect.height * PixelsPerUnit) + 1);
    }

    /// <summary>
    /// Steps the springs and point masses once and returns the grid drawn into its texture (the
    /// same texture every call).
    /// </summary>
    public Texture2D getTexture()
    {
        foreach (Spring spring in _springs)
            spring.update();
        foreach (PointMass point in _points)
            point.update();

        for (int x = 0; x < _texture.width; x++)
            for (int y = 0; y < _texture.height; y++)
                _texture.SetPixel(x, y, Color.black);
        for (int x = 0; x < _columns; x++)
        {
            for (int y = 0; y < _rows; y++)
            {
                if (x > 0)
                    DrawLine(_points[x - 1, y].mPosition, _points[x, y].mPosition);
                if (y > 0)
                    DrawLine(_points[x, y - 1].mPosition, _points[x, y].mPosition);
            }
        }
        _texture.Apply();
        return _texture;
    }

    void DrawLine(Vector3 from, Vector3 to)
    {
        Vector2 a = new Vector2(from.x - _rect.x, from.y - _rect.y) * PixelsPerUnit;
        Vector2 b = new Vector2(to.x - _rect.x, to.y - _rect.y) * PixelsPerUnit;
        int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Max(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y))));
        for (int i = 0; i <= steps; i++)
        {
            Vector2 p = Vector2.Lerp(a, b, (float)i / steps);
            int px = Mathf.RoundToInt(p.x), py = Mathf.RoundToInt(p.y);
            if (px >= 0 && py >= 0 && px < _texture.width && py < _texture.height)
                _texture.SetPixel(px, py, Color.white);
        }
    }
}
