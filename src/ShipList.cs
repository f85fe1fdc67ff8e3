/*
 * Holds the catalog of ship models as a persistent singleton. It records which entries start
 * unlocked and prebuilds a red and a blue team material for every model from MatchInfo's team
 * colors.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Ship
{
	/// <summary>
	/// Per-ship stats and visuals. SetModel reads acceleration, shotsBySecond, resistance,
	/// shotPower, speed, texture, rotation and sound.
	/// </summary>
	public delegate bool UnlockCondition();

	public string name;
	public Texture texture;
	public TextureRotation rotation;
	public bool isUnlocked;
	public string description;
	public UnlockCondition unlockCondition;
	public AudioClip sound;

	public enum TextureRotation{None = 0, Quarter = 90, Half = 180, ThreeQuarters = 270}

	public int shotsBySecond = 10; //se desben a 25
	public int shotPower = 10; //se desben a 30
	public float speed = 5f; //se desben a 7
	public int resistance = 30; //se desben a 50

	/// <summary>
	/// Shared maximum values, one for each stat field above; nothing here applies them to the
	/// fields.
	/// </summary>
	public static int shotbySecondMax = 25;
	public static int shotPowerMax = 30;
	public static int speedMax = 7;
	public static int resistanceMax = 50;

	public AnimationCurve acceleration = AnimationCurve.EaseInOut(0,0,1,1);
}

public class ShipList : MonoBehaviour
{
	public static ShipList self;

	[SerializeField]
	Ship[] _ships;

	[SerializeField]
	Material _shipMaterial;

	public Ship this[int index]
	{
		get
		{
			return _ships[index];
		}
	}

	public int Length
	{
		get
		{
			return _ships.Length;
		}
	}

	List<int> _unlocked = new List<int>();

	public List<int> unlocked
	{
		get
		{
			return _unlocked;
		}
	}

	List<Material> _redShips = new List<Material>();
	List<Material> _blueShips = new List<Material>();

	public List<Material> redShips
	{
		get
		{
			return _redShips;
		}
	}

	public List<Material> blueShips
	{
		get
		{
			return _blueShips;
		}
	}

	void Awake()
	{
		// A second copy removes itself, so self and the materials come only from the first
		// instance, which survives scene loads.
		if(FindObjectsOfType<ShipList>().Length > 1)
			Destroy(gameObject);
		else
		{
			self = this;
			DontDestroyOnLoad(gameObject);

			for(int i = 0; i < _ships.Length; i++)
			{
				if(_ships[i].isUnlocked)
					_unlocked.Add(i);
			}

			// Needs a MatchInfo in the scene, where color index 0 is used for red and 1 for blue.
			MatchInfo mi = FindObjectOfType<MatchInfo>();

			for(int i = 0; i < _ships.Length; i++)
			{
				Material red = new Material(_shipMaterial);
				red.color = mi.teamColors[0];
				red.SetColor("_Color2",mi.teamColorsInner[0]);
				red.mainTexture = _ships[i].texture;
				_redShips.Add(red);

				Material blue = new Material(_shipMaterial);
				blue.color = mi.teamColors[1];
				blue.SetColor("_Color2",mi.teamColorsInner[1]);
				blue.mainTexture = _ships[i].texture;
				_blueShips.Add(blue);
			}
		}
	}

	/// <summary>
	/// With no match, a default Ship is returned instead of null; GetShipByTextureName does the
	/// same.
	/// </summary>
	public Ship GetShipByName(string name)
	{
		foreach(Ship s in _ships)
			if(s.name == name)
				return s;
		return new Ship();
	}

	public Ship GetShipByTextureName(string name)
	{
		foreach(Ship s in _ships)
		   if(s.texture.name == name)
			   return s;
		return new Ship();
	}

	/// <summary>
	/// Re-evaluates only ships that have a condition; the _unlocked index list is not rebuilt here.
	/// </summary>
	public void TryUnlock()
	{
		for(int i = 0; i < _ships.Length; i++)
		{
			if(_ships[i].unlockCondition != null)
				_ships[i].isUnlocked = _ships[i].unlockCondition();
		}
	}

	bool UnlockGeneric()
	{
		return false;
	}
}
