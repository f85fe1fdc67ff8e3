/*
 * Renders text as textured quads. generateString destroys the child objects and makes one quad per
 * character of Text found in characterList, giving it that character's material and a position set
 * by alignment and fontSize. Materials are built once per (font material, character list, color)
 * and kept in a static cache shared by every instance. Setting Text or TextColor to a new value
 * rebuilds the text; alignment only moves the existing quads.
 */
using UnityEngine;
using System.Collections.Generic;

public enum TextAlign{ Left = 0, Center, Right };
[AddComponentMenu("3DText/Custom3DText")]
public class my3DText : MonoBehaviour {
	
	/// <summary>
	/// characterList[j] names the character drawn by _alphabet[j], so it must be at least as long
	/// as _alphabet.
	/// </summary>
	[SerializeField] private string characterList;
	[SerializeField] private Material _fontMaterial;
	private Material[] _myMatData;
	[SerializeField] private float _fontSize;
	[SerializeField] private string _Text;
	private string _currentText;
	[SerializeField] private Color _textColor;
	private GameObject[] _3dString;
	[SerializeField] private bool _clickEnable;
	[SerializeField] private string _componantToCallOnClick;
	[SerializeField] private TextAlign _alignment;
	private float timer;
	[SerializeField] private predefineMessages mess;
	
	[System.Serializable] private class myLetter 
	{
		public Texture2D	texture;
		public bool			forcedColor;
		public Color		Color = Color.white;
		public float		leftPercentMargin = 1f;
	}
	
	[System.Serializable] private class	predefineMessages {
		public string message;
		public float delay;
	}
	
	[SerializeField] private myLetter[]	_alphabet = new myLetter[1];
	
	/// <summary>
	/// Shared by every instance, keyed by font material, character list and text color, so texts of
	/// one font and color reuse a single material set.
	/// </summary>
	static Dictionary<System.Tuple<Material, string, Color>, Material[]> _materialLib = new Dictionary<System.Tuple<Material, string, Color>, Material[]>();
	
	public Color TextColor {
		get {
			return (_textColor);
		}
		
		set {
			if (value != _textColor) {
				_textColor = value;
				generateString();
			}
		}
	}
	
	public string Text {
		get {
			return (_Text);
		}
		
		set {
			if (value != _Text) {
				_Text = value;
				generateString();
			}
		}
	}
	
	public float fontSize {
		get {
			return (_fontSize);
		}
		
		set {
			_fontSize = value;
		}
	}
	
	public TextAlign alignment {
		get {
			return (_alignment);
		}
		
		set {
			// Example for Center with 5 characters: index 0 sits at -2 × size and index 4 at +2 ×
			// size, so the middle character is at the origin. With Right alignment the last
			// character is at 0.
			for(int i = 0; i < _3dString.Length; i++) {
				if (_3dString[i] == null)
					continue;
				switch(value) {
					case TextAlign.Left:
						_3dString[i].transform.localPosition = new Vector3(i * _fontSize, 0);
						break;
					case TextAlign.Center:
						_3dString[i].transform.localPosition = new Vector3((i-((_Text.Length-1)/2f)) * _fontSize, 0);
						break;
					case TextAlign.Right:
						_3dString[i].transform.localPosition = new Vector3((i - _Text.Length + 1) * _fontSize, 0);
						break;
				}
			}
			_alignment = value;
		}
	}
	
	void generateMaterials(Color color) {
		
		Material[] matLib = new Material[_alphabet.Length];
		for (int i = 0; i < _alphabet.Length;i++) {
			matLib[i] = new Material(_fontMaterial);
			matLib[i].SetColor("_Color", ((_alphabet[i].forcedColor) ? (_alphabet[i].Color) : (_textColor)));
			matLib[i].SetTexture("_MainTex", _alphabet[i].texture);
		}
		// generateString checks the key before calling this method, so Add never meets a duplicate
		// key.
		_materialLib.Add(System.Tuple.Create(_fontMaterial, characterList, color), matLib);
	}
	
	void generateString() {
		
		if (_alphabet.Length > characterList.Length) {
			Debug.LogError("Invalid char list");
			return;
		}
		
		// Destroy takes effect at the end of the frame, so the old quads linger until then.
		foreach (Transform child in transform) { //Destruction du texte précédent
			Destroy(child.gameObject);
		}
		
		Vector3 TmpPos = transform.position;
		Quaternion TmpQuaternion = transform.rotation;
		Vector3 TmpScale = transform.localScale;
		
		// The transform is reset to identity so each new quad, created at the world origin, gets
		// identity local rotation when parented. Restoring the pose afterwards carries the whole
		// text with the object.
		transform.position = new Vector3(0, 0, 0);
		transform.rotation = Quaternion.identity;
		transform.localScale = new Vector3(1, 1, 1);
		_3dString = new GameObject[_Text.Length];
		
		System.Tuple<Material, string, Color> key = System.Tuple.Create(_fontMaterial, characterList, _textColor);
		if (!_materialLib.ContainsKey(key)) {
			generateMaterials(_textColor);
		}
		
		_myMatData = _materialLib[key];
		for (int i = 0; i < _Text.Length; i++) {
			// Characters missing from characterList leave a null entry and a gap, because
			// positions come from the index.
			_3dString[i] = null;
			for(int j = 0; j < _alphabet.Length; j++) {
				if (_Text[i] == characterList[j]) {
					
					_3dString[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
					_3dString[i].GetComponent<Collider>().enabled = false;
					_3dString[i].transform.parent = transform;
					switch(_alignment) {
						case TextAlign.Left:
							_3dString[i].transform.localPosition = new Vector3(i * _fontSize, 0);
							break;
						case TextAlign.Center:
							_3dString[i].transform.localPosition = new Vector3((i-((_Text.Length-1)/2f)) * _fontSize, 0);
							break;
						case TextAlign.Right:
							_3dString[i].transform.localPosition = new Vector3((i - _Text.Length + 1) * _fontSize, 0);
							break;
					}
					_3dString[i].transform.localScale = new Vector3(_fontSize, _fontSize);
					// Quads with the same character and key share one cached material.
					_3dString[i].GetComponent<Renderer>().material = _myMatData[j];
					break ;
				}
			}
		}
		
		transform.position = TmpPos;
		transform.rotation = TmpQuaternion;
		transform.localScale = TmpScale;
	}
	
	// Use this for initialization
	void Start () {
		generateString();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
