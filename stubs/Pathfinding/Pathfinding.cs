// Replacement for the pathfinding asset: a small 8-neighbour A* over 1-unit cells that avoids walls and dynamic obstacles.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Path finding in the XZ plane (3D scenes).</summary>
public class Pathfinding : MonoBehaviour
{
    public List<Vector3> Path = new List<Vector3>();
    public float speed = 5f;

    protected void FindPath(Vector3 start, Vector3 end) { Path = GridSearch.Find(start, end, true, DynamicObstacles()); }
    protected void Move() { GridSearch.Follow(transform, Path, speed); }
    /// <summary>World points whose cells are blocked besides the walls.</summary>
    protected virtual IEnumerable<Vector3> DynamicObstacles() { return new Vector3[0]; }
}

/// <summary>Path finding in the XY plane (the arena lies in x, y with z as depth).</summary>
public class Pathfinding2D : MonoBehaviour
{
    public List<Vector3> Path = new List<Vector3>();
    public float speed = 5f;

    protected void FindPath(Vector3 start, Vector3 end) { Path = GridSearch.Find(start, end, false, DynamicObstacles()); }
    protected void Move() { GridSearch.Follow(transform, Path, speed); }
    /// <summary>World points whose cells are blocked besides the walls.</summary>
    protected virtual IEnumerable<Vector3> DynamicObstacles() { return new Vector3[0]; }
}

/// <summary>Marks an object (a shot, a mine) as an obstacle for the ships of the other team.</summary>
public class DynamicTDGridObject2D : MonoBehaviour
{
    public int idTeam;
}

internal static class GridSearch
{
    const int Padding = 10, MaxCells = 256;
    static readonly int[] DX = { 1, -1, 0, 0, 1, 1, -1, -1 }, DY = { 0, 0, 1, -1, 1, -1, 1, -1 };

    // Cell centres from start to end (the end point itself last), or empty when there is no way.
    internal static List<Vector3> Find(Vector3 start, Vector3 end, bool xz, IEnumerable<Vector3> dynamicObstacles)
    {
        var path = new List<Vector3>();
        int sx = Cell(start.x), sy = Cell(xz ? start.z : start.y), ex = Cell(end.x), ey = Cell(xz ? end.z : end.y);
        if (sx == ex && sy == ey) { path.Add(Flat(end, start, xz)); return path; }
        int x0 = Mathf.Min(sx, ex) - Padding, y0 = Mathf.Min(sy, ey) - Padding;
        int w = Mathf.Max(sx, ex) + Padding + 1 - x0, h = Mathf.Max(sy, ey) + Padding + 1 - y0;
        if (w > MaxCells || h > MaxCells) return path;

        var blocked = new bool[w * h];
        // A wall is every enabled non-trigger collider on an active object, with no rigidbody (ships and the ball have one), whose bounds
        // span the start's depth; it blocks every cell whose square overlaps its bounds in the plane (thin walls still block).
        float depth = xz ? start.y : start.z;
        foreach (Collider c in Object.FindObjectsOfType<Collider>())
        {
            if (!c.enabled || c.isTrigger || c.attachedRigidbody != null) continue;
            Bounds b = c.bounds;
            if ((xz ? b.min.y : b.min.z) > depth || (xz ? b.max.y : b.max.z) < depth) continue;
            int i0 = Mathf.Max(0, Cell(b.min.x) - x0), i1 = Mathf.Min(w - 1, Mathf.CeilToInt(b.max.x) - 1 - x0);
            int j0 = Mathf.Max(0, Cell(xz ? b.min.z : b.min.y) - y0), j1 = Mathf.Min(h - 1, Mathf.CeilToInt(xz ? b.max.z : b.max.y) - 1 - y0);
            for (int j = j0; j <= j1; j++)
                for (int i = i0; i <= i1; i++) blocked[j * w + i] = true;
        }
        foreach (Vector3 p in dynamicObstacles)
        {
            int i = Cell(p.x) - x0, j = Cell(xz ? p.z : p.y) - y0;
            if (i >= 0 && j >= 0 && i < w && j < h) blocked[j * w + i] = true;
        }
        int startIndex = (sy - y0) * w + sx - x0, endIndex = (ey - y0) * w + ex - x0;
        blocked[startIndex] = blocked[endIndex] = false;

        var cost = new float[w * h];
        var from = new int[w * h];
        for (int k = 0; k < cost.Length; k++) { cost[k] = float.MaxValue; from[k] = -1; }
        var open = new PriorityQueue<int, float>();
        cost[startIndex] = 0f;
        open.Enqueue(startIndex, Heuristic(sx - x0, sy - y0, ex - x0, ey - y0));
        while (open.Count > 0)
        {
            int cur = open.Dequeue();
            if (cur == endIndex) break;
            int cx = cur % w, cy = cur / w;
            for (int d = 0; d < 8; d++)
            {
                int nx = cx + DX[d], ny = cy + DY[d];
                if (nx < 0 || ny < 0 || nx >= w || ny >= h || blocked[ny * w + nx]) continue;
                // No corner cutting: a diagonal step needs both side cells free.
                if (d >= 4 && (blocked[cy * w + nx] || blocked[ny * w + cx])) continue;
                float c = cost[cur] + (d >= 4 ? 1.41421356f : 1f);
                int n = ny * w + nx;
                if (c >= cost[n]) continue;
                cost[n] = c;
                from[n] = cur;
                open.Enqueue(n, c + Heuristic(nx, ny, ex - x0, ey - y0));
            }
        }
        if (from[endIndex] < 0) return path;
        for (int k = from[endIndex]; k != startIndex; k = from[k])
        {
            float px = x0 + k % w + 0.5f, py = y0 + k / w + 0.5f;
            path.Add(xz ? new Vector3(px, start.y, py) : new Vector3(px, py, start.z));
        }
        path.Reverse();
        path.Add(Flat(end, start, xz));
        return path;
    }

    // Moves the transform towards the first point at the given speed, dropping the points it reaches.
    internal static void Follow(Transform t, List<Vector3> path, float speed)
    {
        float step = speed * Time.deltaTime;
        while (path.Count > 0)
        {
            Vector3 to = path[0] - t.position;
            if (to.magnitude > step)
            {
                t.position += to.normalized * step;
                return;
            }
            t.position = path[0];
            step -= to.magnitude;
            path.RemoveAt(0);
        }
    }

    static int Cell(float v) { return Mathf.FloorToInt(v); }
    static Vector3 Flat(Vector3 p, Vector3 start, bool xz) { return xz ? new Vector3(p.x, start.y, p.z) : new Vector3(p.x, p.y, start.z); }
    static float Heuristic(int x, int y, int ex, int ey)
    {
        int dx = Mathf.Abs(ex - x), dy = Mathf.Abs(ey - y);
        return Mathf.Max(dx, dy) + 0.41421356f * Mathf.Min(dx, dy);
    }
}
