using UnityEngine;

public class Lines : MonoBehaviour
{
    LineRenderer lineRenderer;
    GridPlayer2D playerScript;
    
    void Start()
    {
        lineRenderer = gameObject.GetComponent<LineRenderer>();
        // Start requires an object tagged Player that has a GridPlayer2D. Without one this throws,
        // and DrawPath fails every frame.
        playerScript = GameObject.FindGameObjectWithTag("Player").GetComponent<GridPlayer2D>();
    }

    void Update()
    {
        DrawPath();
    }

    void DrawPath()
    {
        //S'il y a un chemin
        if (playerScript.Path.Count > 0)
        {
            //Affiche de la ligne
            lineRenderer.SetVertexCount(playerScript.Path.Count);
            for (int i = 0; i < playerScript.Path.Count; i++)
            {
                // Points are raised one unit so the line draws above the surface.
                lineRenderer.SetPosition(i, playerScript.Path[i] + Vector3.up);
            }
        }
        //Fin du chemin
        else
        {
            // Setting zero vertices hides the line once the path is empty.
            lineRenderer.SetVertexCount(0);
        }
    }
}
