/*
 * Acts as the trigger on the beam's top. Entering a "Laser" with a different MissileMotion team
 * halts the parent beam, and leaving any "Laser" resumes it.
 */
using UnityEngine;

public class GigaLaserVisualTop : MonoBehaviour {
    GigaLaserVisual _parent;

	// Use this for initialization
	void Start () {
		_parent = transform.parent.GetComponent<GigaLaserVisual>();
	}
	
	void OnTriggerEnter (Collider col) {
        if (col.tag == "Laser" && col.GetComponent<MissileMotion>().idTeam != transform.parent.GetComponent<MissileMotion>().idTeam)
        {
            _parent.moving = false;
        }
	}

	void OnTriggerExit (Collider col) {
        if (col.tag == "Laser")
        {
            _parent.moving = true;
        }
	}
}
