/*
 * Tiles this renderer's own material texture X by Y times at start.
 */
using UnityEngine;

public class SetGrid : MonoBehaviour {

	public 	int X = 1;
	public 	int Y = 1;

	// Use this for initialization
	void Start () 
	{
	
		GetComponent<Renderer>().material.mainTextureScale = new Vector2(X, Y);
	}
	
}
