/*
 * Drives the camera in one of two modes, picked in Start from the match's spectator flag. For a
 * player the camera follows with a dead zone, moving only when the target leaves a box of
 * half-size deltaX by deltaY. The grid is parented to the camera and scrolls by the camera's
 * movement, or stays put past the horizontal limits. A spectator pans with the axes, zooms with
 * the scroll wheel, and can lock onto the ball or cycle through targets. SetTargetList fills those
 * targets once all ships exist. GraphicManager adjusts distanceCamera and delta at start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] float deltaX;
    [SerializeField] float deltaY;
    [SerializeField] float _gridLeftMax = -10f;
    [SerializeField] float _gridRightMax = 9.6f;
    [SerializeField] float _distanceCamera;
    [SerializeField] Transform _target;
    [SerializeField] VectorGrid _grid;
    /// <summary>
    /// Start overwrites this serialized value with the inverse of the spectator flag.
    /// </summary>
    [SerializeField] bool      _gridScroll;

    bool      _spectator;
    int       _targetIndex;
    GameObject _hud;
    GameObject _instructions;

    float _translationSpeed = 2.5f;
    float _speed = 15f;
    float _zoomSpeed = 100f;
    
    /// <summary>
    /// Index 0 holds the ball; ships follow, alternating between team entries 0 and 1.
    /// </summary>
    List<Transform> _targetList = new List<Transform>();

    public Transform target
    {
        get { return _target; }
        set { _target = value; }
    }
    
    public VectorGrid grid
    {
        get { return _grid; }
        set { _grid = value; }
    }

    /// <summary>
    /// Puts the camera at z = -value and the grid at the camera's z plus value, which is always z
    /// 0.
    /// </summary>
    public float distanceCamera
    {
        set
        {
            _distanceCamera = value;
            transform.position = new Vector3(transform.position.x, transform.position.y, value * -1);
            _grid.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + _distanceCamera);
        }
    }
    public Vector2 delta
    {
        get { return new Vector2(deltaX, deltaY); }
        set { deltaX = value.x; deltaY = value.y; }
    }
    private void Start()
    {
        _spectator = MatchManager.self.infos.isSpectator;
        _gridScroll = !_spectator;
        // Requires a child named "HUD" that itself has a child named "Spectator Instructions".
        _hud = transform.FindChild("HUD").gameObject;
        _instructions = _hud.transform.FindChild("Spectator Instructions").gameObject;

        if (_gridScroll)
        {
            _grid.transform.parent = transform;
        }
        else
        {
            _grid.transform.parent = null;
        }
        if (_spectator)
        {
            // Spectators get a fixed grid width of 131.
            _grid.m_GridWidth = 131;
            StartCoroutine(SetTargetList());
        }
        else
        {
            _instructions.SetActive(false);
        }
    }

    private void Update()
    {
        if (!_spectator)
        {
            // oldPos is captured before the moves so that the grid scroll equals the camera's
            // displacement.
            Vector3 oldPos = transform.position;

            if (_target == null)
                return;
            // Example: with deltaX 2, camera x 0 and target x 3.5, the camera moves to x 1.5,
            // leaving the target on the dead-zone edge.
            if (_target.position.x < transform.position.x - deltaX)
                transform.position = new Vector3(_target.position.x + deltaX, transform.position.y, -_distanceCamera);
            else if (_target.position.x > transform.position.x + deltaX)
                transform.position = new Vector3(_target.position.x - deltaX, transform.position.y, -_distanceCamera);

            if (_target.position.y < transform.position.y - deltaY)
                transform.position = new Vector3(transform.position.x, _target.position.y + deltaY, -_distanceCamera);
            else if (_target.position.y > transform.position.y + deltaY)
                transform.position = new Vector3(transform.position.x, _target.position.y - deltaY, -_distanceCamera);

            if (_gridScroll)
            {
                // Past a limit the grid's local x cancels the camera's move. Example: at camera x
                // 12 with right max 9.6, local x is -2.4, so the grid stays at world x 9.6. Inside
                // the limits the grid scrolls and its local x returns to 0.
                if (transform.position.x <= _gridLeftMax || transform.position.x >= _gridRightMax)
                    _grid.transform.localPosition = new Vector3(transform.position.x > 0 ? -transform.position.x + _gridRightMax : -transform.position.x + _gridLeftMax, _grid.transform.localPosition.y, _grid.transform.localPosition.z);
                else
                {
                    _grid.Scroll(new Vector2(oldPos.x - transform.position.x, oldPos.y - transform.position.y));
                    _grid.transform.localPosition = new Vector3(0, _grid.transform.localPosition.y, _grid.transform.localPosition.z);
                }
            }
        }
        else
        {
            if (_target == null)
            {
                // With no target, the axes pan the camera at _speed units per second.
                transform.position = new Vector3(transform.position.x + (Input.GetAxis("Horizontal") * (_speed * Time.deltaTime)),
                                                   transform.position.y + (Input.GetAxis("Vertical") * (_speed * Time.deltaTime)),
                                                   -_distanceCamera);
                if (Input.GetKeyDown(KeyCode.F))
                    _target = MatchManager.self.ball.transform;
            }   else
            {
                Vector3 TmpPos = _target.transform.position;
                TmpPos.z = -_distanceCamera;
                // Eases toward the target. At 60 fps the factor is about 0.04, so the camera
                // covers about 4% of the remaining gap each frame.
                transform.position = Vector3.Lerp(transform.position, TmpPos, Time.deltaTime * _translationSpeed);
                if (Input.GetKeyDown(KeyCode.F))
                    _target = null;
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    _targetIndex--;
                    // Wraps negative indices. With 11 entries, -1 becomes (-1 % 11 + 11) % 11 =
                    // 10. The list must not be empty.
                    _targetIndex = (_targetIndex % _targetList.Count + _targetList.Count) % _targetList.Count;
                    _target = _targetList[_targetIndex];
                }
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    // The stored index keeps growing and is wrapped only when the list is read.
                    _targetIndex ++;
                    _target = _targetList[_targetIndex % _targetList.Count];
                }
            }
            if (Input.GetKeyDown(KeyCode.H))
                _hud.SetActive(!_hud.activeSelf);
            if (Input.GetKeyDown(KeyCode.I))
                _instructions.SetActive(!_instructions.activeSelf);
            // Only the field changes here; the next frame applies it as z = -_distanceCamera.
            _distanceCamera -= Input.GetAxis("Mouse ScrollWheel") * _zoomSpeed * Time.deltaTime;
        }
    }

    /// <summary>
    /// Adds the ball at once, then waits until MatchManager reports a ship count of 10. It then
    /// adds five ships from each of the two team entries, alternating between them.
    /// </summary>
    IEnumerator SetTargetList()
    {
        _targetList.Add(MatchManager.self.ball.transform);
        while (MatchManager.self.ships.Count != 10)
            yield return null;
        for (int i = 0 ; i < 5 ; i++)
        {
            _targetList.Add(MatchManager.self.ships[0][i].transform);
            _targetList.Add(MatchManager.self.ships[1][i].transform);
        }
    }
}
