using UnityEngine;

/// <summary>
/// Clickable ship in local play that reports its index to the LocalPlay menu set through parent.
/// </summary>
public class ShipSelector : MonoBehaviour
{
	LocalPlay _parent;
	int _index;

	public LocalPlay parent
	{
		set
		{
			_parent = value;
		}
	}

	public int index
	{
		set
		{
			_index = value;
		}
	}

	void OnMouseDown()
	{
		// parent and index must be assigned before the first click.
		_parent.ShipClicked (_index);
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
