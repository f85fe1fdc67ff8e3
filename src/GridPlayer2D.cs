using UnityEngine;
using XInputDotNetPure;

public class GridPlayer2D : Pathfinding2D
{
    void Update()
    {
        FindPath();

        //Si un chemin est trouve
        if (Path.Count > 0)
        {
            //On le suit
            Move();
        }
    }

    void FindPath()
    {
        // A new path is only requested on the frame Fire1 is pressed. Between clicks, the stored
        // Path is followed.
        if (Input.GetButtonDown("Fire1"))
        {
            //Raycast
            Ray mouseRay = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f));
            RaycastHit info;
            // A click that hits no collider leaves the current Path as it is.
            if (Physics.Raycast(mouseRay, out info, Mathf.Infinity))
            {
                //On met les points du chemin dans un List
                FindPath(transform.position, info.point);
            }
        }
    }
}
