/*
 * Scales a sibling VectorGridForce's force by _waveMovement over _time seconds, then destroys this
 * object.
 */
using UnityEngine;

public class GridWaveEffect : MonoBehaviour {

	[SerializeField] AnimationCurve _waveMovement;

	private float _baseLvl;
	private float _baseRadius;

	[SerializeField] float  _time = 1f;
	[SerializeField]	float _diviseurDebug = 1;
	
	private VectorGridForce _gridForce;
	
	void Start()
	{
		_gridForce = GetComponent<VectorGridForce>();
		_baseLvl = _gridForce.m_ForceScale;
		_baseRadius = _gridForce.m_Radius;
	}
	
	
	void Update ()
	{
		if (_time >= 0)
		{	
			 _gridForce.m_ForceScale = _baseLvl * _waveMovement.Evaluate(1 - _time);
			// _diviseurDebug speeds the countdown: with _time 1 and a value of 2 it ends after
			// about half a second.
			_time -= Time.deltaTime * _diviseurDebug;
		}
		else
			Destroy(this.gameObject);
	}

}
