/*
 * Each frame, turns new particles to match the parent's z rotation; for example a parent at 90
 * degrees gives a start rotation of -π/2 radians.
 */
using UnityEngine;

public class TailUpdate : MonoBehaviour
{
    private Transform _parentTransform;
    private ParticleSystem _particleSystem;
    
    void Start()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        _parentTransform = transform.parent;
    }
    
    void LateUpdate()
    {
        _particleSystem.startRotation = -_parentTransform.eulerAngles.z * Mathf.Deg2Rad;
    }
}
