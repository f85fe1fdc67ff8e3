/*
 * Persists one graphics settings record to a binary file under Application.persistentDataPath and
 * reloads it on Awake. Only slot 4 of the five-entry _graphicConfig array is written and read; the
 * other slots keep whatever the inspector serialized. SaveConfig writes a presence flag followed,
 * when set, by the quality string and three enums as Int32, and LoadConfig reads them back in
 * exactly that order. IO errors are logged and rethrown, and the stream is closed either way.
 */
using UnityEngine;
using System.IO;

public class GameSaveInterface : MonoBehaviour
{
	[SerializeField] private string _configFileName;

	[SerializeField] private GameSave[] _graphicConfig = new GameSave[5];

	public GameSave[] graphicConfig
	{
		get{ return _graphicConfig; }
	}

	// Use this for initialization
	void Awake ()
	{
		LoadConfig ();
	}

	public void LoadConfig()
	{
		// A missing file leaves slot 4 as serialized, so a first run keeps the inspector values.
		if (File.Exists (Application.persistentDataPath + "/" + _configFileName)) {
			FileStream stream = File.Open (Application.persistentDataPath + "/" + _configFileName, FileMode.Open);
			BinaryReader reader = new BinaryReader (stream);
			try
			{
				// A truncated file raises EndOfStreamException, an IOException, which is logged
				// and rethrown.
				if (reader.ReadBoolean())
					_graphicConfig[4] = new GameSave(reader.ReadString(),
						(GraphicManager.VSync)reader.ReadInt32(),
						(GraphicManager.GridResolution)reader.ReadInt32(),
						(GraphicManager.Antialiasing)reader.ReadInt32());
				else
					_graphicConfig[4] = null;
			}
			catch (IOException e)
			{
				Debug.Log ("Failed to serialize. Reason: " + e.Message);
				throw;
			}
			finally
			{
				stream.Close();
			}
		}
	}

	public void SaveConfig()
	{
		// FileMode.Create replaces any previous file.
		FileStream stream = File.Open (Application.persistentDataPath + "/" + _configFileName, FileMode.Create);
		BinaryWriter writer = new BinaryWriter (stream);
		try
		{
			GameSave save = _graphicConfig[4];
			// ReferenceEquals avoids the overloaded ==, which reads fields of both operands and
			// would throw on null.
			bool hasSave = !ReferenceEquals(save, null);
			writer.Write(hasSave);
			if (hasSave)
			{
				// A null quality is stored as an empty string, so it loads back as "" rather than
				// null.
				writer.Write(save.quality ?? string.Empty);
				writer.Write((int)save.vsync);
				writer.Write((int)save.grid);
				writer.Write((int)save.antiAliasing);
			}
			writer.Flush();
		}
		catch (IOException e)
		{
			Debug.Log ("Failed to serialize. Reason: " + e.Message);
			throw;
		}
		finally
		{
			stream.Close();
		}
	}

	[System.Serializable]
	public class GameSave
	{
		public string quality;
		public GraphicManager.VSync vsync;
		public GraphicManager.GridResolution grid;
		public GraphicManager.Antialiasing antiAliasing;

		public GameSave(string quality, GraphicManager.VSync vsync, GraphicManager.GridResolution grid, GraphicManager.Antialiasing antiAliasing)
		{
			this.quality = quality;
			this.vsync = vsync;
			this.grid = grid;
			this.antiAliasing = antiAliasing;
		}

		public static bool operator ==(GameSave a, GameSave b)
		{
			// quality is ignored, so two saves differing only in quality compare equal; neither
			// operand may be null.
			return a.vsync == b.vsync &&
				a.grid == b.grid &&
				a.antiAliasing == b.antiAliasing;
		}

		public static bool operator !=(GameSave a, GameSave b)
		{
			return !(a == b);
		}


	}
}
