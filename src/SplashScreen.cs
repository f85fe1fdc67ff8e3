/*
 * Plays a sequence of splash images, fading each in and out behind a full-screen GUITexture
 * overlay, then loads "guiTemp". Start, Enter or Escape skips straight to that scene. Each image's
 * duration includes both fades, so the hold time is duration minus fade in minus fade out: for 4 s
 * with 1 s fades, the image is held for 2 s.
 */
using UnityEngine;
using System.Collections;
using XInputDotNetPure;

public class SplashScreen : MonoBehaviour {
	[System.Serializable]
	struct ImageAndTime
	{
		public GameObject image;
		public float duration;
	}

	GUITexture _guiTexture;

	[SerializeField]
	ImageAndTime [] _images = new ImageAndTime [3];

	[SerializeField]
	float _fadeInDuration = 1.0f;

	[SerializeField]
	float _fadeOutDuration = 1.0f;

	// Use this for initialization
	void Start () {
		// The fades use Time.deltaTime and WaitForSeconds, both of which scale with timeScale, so
		// it is reset to 1.
		Time.timeScale = 1;
		_guiTexture = GetComponent<GUITexture> ();
		// Started by name so StopCoroutine can stop it by the same string.
		StartCoroutine ("DoAnimation");
	}

	void Update()
	{
		GamePadState state = GamePadManager.self.GetState(0);
		if(state.buttons.start == ButtonState.Pushed ||
		   Input.GetKeyDown (KeyCode.Return) ||
		   Input.GetKeyDown (KeyCode.Escape))
		{
			StopCoroutine("DoAnimation");
			Application.LoadLevel("guiTemp");
		}
	}

	IEnumerator DoAnimation()
	{
		// Sizes the overlay to the whole screen before fading.
		_guiTexture.pixelInset = new Rect (0.0f, 0.0f, Screen.width, Screen.height);
		_guiTexture.color = Color.black;
		foreach (ImageAndTime iat in _images)
		{
			float timer = 0.0f;
			iat.image.SetActive(true);
			while(timer < _fadeInDuration)
			{
				// Lerps the overlay from black to clear; halfway through, alpha is 0.5.
				_guiTexture.color = Color.Lerp(Color.black, Color.clear, timer / _fadeInDuration);
				yield return null;
				timer += Time.deltaTime;
			}
			yield return new WaitForSeconds(iat.duration - _fadeInDuration - _fadeOutDuration);
			timer = 0.0f;
			while(timer < _fadeOutDuration)
			{
				_guiTexture.color = Color.Lerp(Color.clear, Color.black, timer / _fadeOutDuration);
				yield return null;
				timer += Time.deltaTime;
			}
			iat.image.SetActive(false);
			// Waits one frame after hiding an image before the next one starts.
			yield return null;
		}
		Application.LoadLevel ("guiTemp");
	}
}
