/*
 * Clickable arrow beside a selector; a mouse press sends Left or Right to its parent, and with no
 * parent set the press does nothing.
 */
using UnityEngine;
using XInputDotNetPure;

public class GUILeftRightSelectorArrow : MonoBehaviour
{
	private enum Arrow
	{
		Left,
		Right
	}
	// Innards
	[SerializeField]
	private Arrow _type;
	private GameObject _parent;

	public GameObject parent
	{
		get { return _parent; }
		set { _parent = value; }
	}

	private void OnMouseDown()
	{
		if (_parent != null)
		{
			if (_type == Arrow.Left)
				_parent.SendMessage("Left");
			else
				_parent.SendMessage("Right");
		}
	}
}
