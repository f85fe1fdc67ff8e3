/*
 * A GUIControl that shows one room entry as three child 3D texts and a border. Setting the player
 * count or maximum rewrites the "current / max" text and turns all three texts red when the room
 * is full, green otherwise. Focus swaps the border material: a red copy when full, a plain copy
 * otherwise, and a white copy with a raised _CutoffMin when unfocused. Hovering focuses the entry,
 * clicking validates it, and OnEnter sends "RoomChoose" to the parent panel.
 */
using UnityEngine;
using XInputDotNetPure;

public class RoomGUI : GUIControl {

	my3DText _gameName;
	my3DText _players;
	my3DText _password;

	GameObject _border;
	Material _focussed;
	Material _focussedFull;
	Material _unfocussed;

	/// <summary>
	/// Default shown until maxPlayers is set.
	/// </summary>
	int _maxPlayers = 10;
	int _currentPlayers;

	bool _passwordNeeded;

	public string gameName
	{
		set
		{
			_gameName.Text = value;
		}
		get
		{
			return _gameName.Text;
		}
	}

	public int currentPlayers
	{
		set
		{
			_currentPlayers = value;
			// For example, 3 of 10 shows "3 / 10"; only an exact match with the maximum counts as
			// full.
			_players.Text = "" + _currentPlayers + " / " + _maxPlayers;
			if(_currentPlayers == _maxPlayers)
				color = Color.red;
			else
				color = Color.green;
		}
		get
		{
			return _currentPlayers;
		}
	}

	public int maxPlayers
	{
		set
		{
			_maxPlayers = value;
			_players.Text = "" + _currentPlayers + " / " + _maxPlayers;
			if(_currentPlayers == _maxPlayers)
				color = Color.red;
			else
				color = Color.green;
		}
		get
		{
			return _maxPlayers;
		}
	}

	public bool password
	{
		set
		{
			_passwordNeeded = value;
			_password.Text = "pass : " + (value ? "yes" : "no");
		}
		get
		{
			return _passwordNeeded;
		}
	}

	public Color color
	{
		set
		{
			_gameName.TextColor = value;
			_players.TextColor = value;
			_password.TextColor = value;
		}
		get
		{
			// Returns only the name's color, since the setter gives all three texts the same one.
			return _gameName.TextColor;
		}
	}

	void Awake () {
		_gameName = transform.FindChild ("GameName").GetComponent<my3DText> ();
		_players = transform.FindChild ("Players").GetComponent<my3DText> ();
		_password = transform.FindChild ("Password").GetComponent<my3DText> ();
		_border = transform.FindChild ("Border").gameObject;
		// new Material makes copies, so changing color or cutoff here does not alter the shared
		// material asset.
		_focussed = new Material (_border.GetComponent<Renderer> ().sharedMaterial);
		_focussedFull = new Material (_focussed);
		_focussedFull.color = Color.red;
		_unfocussed = new Material (_focussed);
		_unfocussed.SetFloat ("_CutoffMin", 0.96f);
		_unfocussed.color = Color.white;
		// The base setup runs here, after the child lookups are done.
		base.Awake();
	}

	void OnMouseEnter()
	{
		Focus (false);
	}

	void OnMouseDown()
	{
		Validate ();
	}

	protected override void OnEnter()
	{
		_parent.SendMessage ("RoomChoose");
	}

	protected override void OnFocus()
	{
		// Shows the red border when the room is full.
		if(_currentPlayers == _maxPlayers)
		{
			_border.GetComponent<Renderer>().sharedMaterial = _focussedFull;
		}
		else
		{
			_border.GetComponent<Renderer>().sharedMaterial = _focussed;
		}
	}

	protected override void OnGUIDisable()
	{

	}
	
	protected override void OnGUIEnable()
	{

	}

	protected override void OnUnFocus()
	{
		_border.GetComponent<Renderer> ().sharedMaterial = _unfocussed;
	}
}
