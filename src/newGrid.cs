using UnityEngine;
public class newGrid : MonoBehaviour
{
	Grid myGrid;

	// Use this for initialization
	void Start ()
	{
		myGrid = new Grid(new Rect(0,0,50,50),new Vector2(1f,1f));
	}
	
	// Update is called once per frame
	void Update () {
		// The texture is reassigned every frame on the shared material, so it affects every
		// renderer that uses it.
		GetComponent<Renderer>().sharedMaterial.mainTexture = myGrid.getTexture();
	}
}
