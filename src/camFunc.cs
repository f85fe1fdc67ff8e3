/*
 * Each time this camera finishes rendering, copies its frame into a new texture, frees the
 * previous texture, and shows the copy on the assigned object's material.
 */
using UnityEngine;

public class camFunc : MonoBehaviour 
{
	[SerializeField]
	private GameObject objToApplyTexture;
	private Texture2D camTexture;
	
	private void OnPostRender () 
	{
		Object.DestroyImmediate (camTexture);
		camTexture = new Texture2D (Mathf.FloorToInt (GetComponent<Camera>().pixelWidth), Mathf.FloorToInt (GetComponent<Camera>().pixelHeight));
		camTexture.ReadPixels (new Rect (0, 0, GetComponent<Camera>().pixelWidth, GetComponent<Camera>().pixelHeight), 0, 0);
		camTexture.Apply ();

		objToApplyTexture.GetComponent<Renderer>().material.mainTexture = camTexture;
	}
}
