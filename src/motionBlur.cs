/*
 * Low-resolution motion blur. Start shrinks the listed cameras' viewports by pixelSize. After this
 * camera renders, it sets alpha to one, reads the frame, and blends it half and half with the
 * previous blended result. OnGUI then stretches that result over the whole screen on repaint.
 */
using UnityEngine;

public class motionBlur : MonoBehaviour 
{
	public FilterMode filterMode;
	public int pixelSize = 4;
	public Camera[] otherCameras;
	Material mat;
	Texture2D tex, oldTex;

	// Use this for initialization
	void Start () 
	{
		foreach (Camera cam in otherCameras)
		{
			cam.pixelRect = new Rect (0, 0, Screen.width / pixelSize, Screen.height/pixelSize);
		}
	}
	
	void OnGUI()
	{
		if (Event.current.type.Equals(EventType.Repaint))
		{
			Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), tex);
		}
	}
	
	void OnPostRender () 
	{
		if (!mat)
		{
			// A full-screen quad limited to the alpha channel sets every pixel's alpha to one
			// before the read.
			mat = new Material("Shader \"Hidden/SetAlpha\" {SubShader {\tPass {\t\tZTest Always Cull Off ZWrite Off\t\tColorMask A\t\tColor (1,1,1,1)\t}}}");
		}
		GL.PushMatrix ();
		GL.LoadOrtho ();
		
		for (var i = 0; i < mat.passCount; ++i)
		{
			mat.SetPass (i);
			GL.Begin (GL.QUADS);
			GL.Vertex3 (0, 0, 0.1f); 
			GL.Vertex3 (1, 0, 0.1f); 
			GL.Vertex3 (1, 1, 0.1f); 
			GL.Vertex3 (0, 1, 0.1f); 
			GL.End ();
		}
		GL.PopMatrix ();
		// Reads the new frame into a texture sized to this camera; the previous one is kept for the blend.
		tex = new Texture2D (Mathf.FloorToInt (GetComponent<Camera>().pixelWidth), Mathf.FloorToInt (GetComponent<Camera>().pixelHeight));
		tex.filterMode = filterMode;
		tex.ReadPixels (new Rect (0, 0, GetComponent<Camera>().pixelWidth, GetComponent<Camera>().pixelHeight), 0, 0);
		tex.Apply ();

		if(oldTex==null) oldTex = tex;

		for(int c = 0; c < tex.width; c++)
		{
			for (int r = 0; r < tex.height; r++)
			{
				// Because oldTex holds the previous blended output, older frames fade by half each
				// frame; a pixel that goes 1, 0, 0 shows 1, 0.5, 0.25.
				tex.SetPixel(c, r, Color.Lerp(oldTex.GetPixel(c, r), tex.GetPixel(c, r), 0.5f));
			}
		}
		tex.Apply ();
		// The previous frame is freed once blended in (on the first frame it is this one).
		if (oldTex != tex) Object.DestroyImmediate(oldTex);
		// Kept so the next frame can blend with this result.
		oldTex = tex;
	}
	
	void resetData(ref Color[,] data, int size)
	{
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				data[i,j] = Color.black;
			}
		}
	}
	
	/// <summary>
	/// Averages all size×size entries, dividing by the full count even when some entries are black.
	/// </summary>
	private Color getRes(ref Color[,] data, int size)
	{
		float r = 0f, g = 0f, b = 0f;
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				r += data[i,j].r;
				g += data[i,j].g;
				b += data[i,j].b;
			}
		}
		size = size*size;
		return new Color(r/size, g/size, b/size);
	}
}
