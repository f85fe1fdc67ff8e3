using UnityEngine;

public class Shield : MonoBehaviour {
	[SerializeField] Transform _shield;
	[SerializeField] float speed;

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
		// At speed 1 the shield turns 180 degrees per second.
		_shield.transform.Rotate(Vector3.up, 180 * Time.deltaTime * speed);
	}
}
