/*
 * Animates a beam made of the Top, Middle and Bottom children. ExtendThenRelease grows the beam
 * upward while moving is true and freezes its length while moving is false. Once done is set and
 * moving is true, it hands motion to MissileMotion, waits GigaLaser.timeout seconds and destroys
 * the object. Start also makes a stripped copy of Middle that is slightly taller.
 * GigaLaserVisualTop toggles moving when the top meets an enemy laser.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GigaLaserVisual : MonoBehaviour
{
    [SerializeField] float _dynamicInterval = 0.1f;

    GameObject   _top;
    GameObject   _middle;
    GameObject   _bottom;
    Stack<GameObject> _dynamics = new Stack<GameObject>();
    MissileMotion _missileMotion;
    
    bool          _done = false;
    bool          _moving = true;
    GameObject    _middleDynamic;

    public bool moving
    {
        get { return _moving; }
        set { _moving = value; }
    }

    public Color color
    {
        set
        {
            _top.GetComponent<Renderer>().material.color = value;
            _bottom.GetComponent<Renderer>().material.color = value;
            _middle.GetComponent<Renderer>().material.color = value;
        }
    }

    public int idTeam
    {
        set { _missileMotion.idTeam = value; }
    }

    public bool done
    {
        get { return _done; }
        set { _done = value; }
    }

    public VectorGrid vectorGrid
    {
        set { _middle.GetComponent<VectorGridForce>().m_VectorGrid = value; }
    }

    private void Awake()
    {
        _top = transform.FindChild("Top").gameObject;
        _middle = transform.FindChild("Middle").gameObject;
        _bottom = transform.FindChild("Bottom").gameObject;
        _missileMotion = GetComponent<MissileMotion>();
        // MissileMotion is held still until ExtendThenRelease releases the beam.
        _missileMotion.moving = false;
    }

    private void Start()
    {
        // The copy keeps only the visual parts: its collider, grid force and first child are
        // destroyed, and it gets 0.2 extra y scale.
        _middleDynamic = Instantiate(_middle, _middle.transform.position, _middle.transform.rotation) as GameObject;
        Destroy(_middleDynamic.GetComponent<Collider>());
        Destroy(_middleDynamic.GetComponent<VectorGridForce>());
        Destroy(_middleDynamic.transform.GetChild(0).gameObject);
        _middleDynamic.transform.parent = transform;
        _middleDynamic.transform.localScale = _middle.transform.localScale + new Vector3(0, 0.2f);

        StartCoroutine(ExtendThenRelease());
    }

    IEnumerator ExtendThenRelease()
    {
        Vector3 topBasePosition = _top.transform.localPosition;
        Vector3 middleBasePos = _middle.transform.localPosition;
        
        float timer = 0;

        while (!_done)
        {
            // Top moves at full speed and Middle's center at half speed while Middle's y scale
            // equals the length, so Middle spans from its base to Top. Example: speed 10 at timer
            // 0.5 puts Top at +5, Middle's center at +2.5 and its y scale at 5.
            _top.transform.localPosition = topBasePosition + new Vector3(0, timer * GigaLaser.speed);
            _middle.transform.localPosition = middleBasePos + new Vector3(0, timer * GigaLaser.speed / 2);
            _middle.transform.localScale = new Vector3(1, timer * GigaLaser.speed, 1);
            yield return null;
            // Time counts only while moving, so a blocked beam keeps its length.
            if (_moving)
                timer += Time.deltaTime;
        }
        // Even after done is set, release waits until moving is true again.
        while (!_moving)
            yield return null;

        _missileMotion.moving = true;

        timer = 0;
        while (timer < GigaLaser.timeout)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        Destroy(gameObject);
    }
}
