using UnityEngine;

public class TailUpdate : MonoBehaviour
{
    private Transform _parentTransform;
    private ParticleSystem _this;
    
    void Start()
    {
        _this = GetComponent<ParticleSystem>();
        _parentTransform = transform.parent;
    }
    
    void LateUpdate()
    {
        // startRotation is in radians, so the parent's negated z angle is converted from degrees.
        _this.startRotation = -_parentTransform.eulerAngles.z * Mathf.Deg2Rad;
    }
}
