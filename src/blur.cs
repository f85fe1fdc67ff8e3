/*
 * Pixelates and blurs the scene. Start shrinks the listed cameras' viewports by pixelSize. After
 * this camera renders, it sets alpha to one, copies the frame into a texture, and replaces each
 * pixel with a 5x5 average. OnGUI then stretches that texture over the whole screen on repaint.
 */
using UnityEngine;

public class blur : MonoBehaviour 
{
	public FilterMode filterMode;
	public int pixelSize = 4;
	public Camera[] otherCameras;
	Material mat;
	Texture2D tex;

	// Use this for initialization
	void Start () 
	{
		foreach (Camera cam in otherCameras)
		{
			// For example, a 1920x1080 screen with pixelSize 4 gives a 480x270 viewport.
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
			// A full-screen quad drawn with ColorMask A and white colour sets the alpha of every
			// pixel to one.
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
		Object.DestroyImmediate(tex);
		tex = new Texture2D (Mathf.FloorToInt (GetComponent<Camera>().pixelWidth), Mathf.FloorToInt (GetComponent<Camera>().pixelHeight));
		tex.filterMode = filterMode;
		tex.ReadPixels (new Rect (0, 0, GetComponent<Camera>().pixelWidth, GetComponent<Camera>().pixelHeight), 0, 0);
		tex.Apply ();

		int size = 5;
		int s = size / 2;
		Color[,] data = new Color[size, size];


		for(int c = 0; c < tex.width; c++)
		{
			for (int r = 0; r < tex.height; r++)
			{
				resetData(ref data, size);

				for (int i = -s; i <= s; i++)
				{
					for (int j = -s; j <= s; j++)
					{
						// Neighbours outside the texture are skipped and keep the black that
						// resetData gave them.
						if (c+i < 0 || c+i >= tex.width || r+j < 0 || r+j >= tex.height) continue;
						data[i+s,j+s] = tex.GetPixel(c+i, r+j);
					}
				}

				tex.SetPixel(c, r, getRes(ref data, size));
			}
		}
		tex.Apply ();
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
		// The sum is always divided by 25, so a corner pixel, which has 9 real samples, averages
		// them together with 16 blacks.
		size = size*size;
		return new Color(r/size, g/size, b/size);
	}
}
