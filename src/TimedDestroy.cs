/*
 * Destroys its game object once the set lifetime has passed, dimming an optional light as time
 * runs out.
 */
using UnityEngine;

public class TimedDestroy : MonoBehaviour
{
    [SerializeField]
	private float _timeBeforeDeath = 2.0f;

	private float _timer = 0.0f;

	[SerializeField]
	private Light _light;

	void Start() 
	{
	}

	// Update is called once per frame
	void Update() 
	{
		_timer += Time.deltaTime;

		if(_light != null)
		{
			// Intensity falls by 4 per second, so a 2 second lifetime starts near 8 and ends near
			// 0.
			_light.intensity = 4 * (_timeBeforeDeath - _timer);
		}

		if(_timer > _timeBeforeDeath)
		{
			Destroy(gameObject);
		}
	}
}
