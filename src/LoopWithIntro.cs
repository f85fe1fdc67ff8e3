/*
 * Plays the intro clip on the first AudioSource and schedules the loop clip on the second to start
 * once the intro's length has elapsed, so the object needs at least two AudioSources. Three frames
 * after Start, the loop source's volume is set to 1.
 */
using UnityEngine;
using System.Collections;

public class LoopWithIntro : MonoBehaviour
{
    [SerializeField] AudioClip _intro;
    [SerializeField] AudioClip _loop;

    AudioSource[] _audioSource;

    private void Awake()
    {
        _audioSource = GetComponents<AudioSource>();
        _audioSource[0].clip = _intro;
        _audioSource[0].Play();
        _audioSource[1].clip = _loop;
        _audioSource[1].PlayDelayed(_intro.length);
    }

    private void Start()
    {
        StartCoroutine(SetVolume());
    }

    IEnumerator SetVolume()
    {
        yield return null;
        yield return null;
        yield return null;

        _audioSource[1].volume = 1;
    }
}
