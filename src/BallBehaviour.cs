/*
 * Runs the server's ball logic. Update damps free motion and puts the ball back at its start when
 * it leaves the wall rectangle. A ship collision attaches the ball through Take, which other peers
 * repeat through TakeRPC. Release detaches and launches the ball, and ResetPosition glides it home
 * through MoveToStart. Both Release and MoveToStart arm the _timer cooldown, which blocks pickup
 * and keeps layers 8 and 10 ignoring each other until it runs out. On clients the component
 * disables itself and gets velocity only through OnSerializeNetworkView.
 */
using UnityEngine;
using System.Collections;

public class BallBehaviour : MonoBehaviour
{
    /// <summary>
    /// Seconds MoveToCenter takes to glide the carried ball onto the ship's position.
    /// </summary>
    [SerializeField] float _centerTimer = 0.25f;
    /// <summary>
    /// Launch speed at strength 1: Release multiplies it by strength, and MoveToStart uses a tenth
    /// of it for its small push.
    /// </summary>
    [SerializeField] float _releaseForce = 7f;
    [SerializeField] float _restTime = 0.5f;
    [SerializeField] float _resetTime = 0.5f;

	[SerializeField] Transform _leftWall;
    [SerializeField] Transform _bottomWall;
	[SerializeField] Transform _rightWall;
	[SerializeField] Transform _topWall;
	
    /// <summary>
    /// Pickup cooldown. A positive value means the ball was just released or reset. The starting
    /// value of -1 lets the ball be taken at once.
    /// </summary>
    float             _timer = -1f;

    bool              _taken;
    /// <summary>
    /// -1 whenever no team holds the ball.
    /// </summary>
    int               _teamId = -1;
    bool              _inReset;
    Vector3           _startPosition;
    Transform         _pos;
    float             _minX;
    float             _minY;
    float             _maxX;
    float             _maxY;
    NetworkView _networkView;
    Rigidbody         _rigidbody;
    ShipFunctions     _owner;

	public bool isTaken 	                    { get { return _taken;             } }
	public int takenByTeam                      { get { return _teamId;            } }
    public ShipFunctions takenBy                    { get { return _owner;             } }
	public bool inReset 	                    { get { return _inReset;           } }
	public Vector3 startPosition 				{ get { return _startPosition;     } }

    private void Awake ()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

	void Start ()
    {
        if (Network.isClient)
        {
            enabled = false;
        }

        _networkView = GetComponent<NetworkView>();
		_startPosition = transform.position;
        _pos = transform;
		// The bounds are read once, so walls moved later do not change them.
		_minX = _leftWall.position.x;
		_maxX = _rightWall.position.x;
		_minY = _bottomWall.position.y;
		_maxY = _topWall.position.y;
	}

	void Update ()
    {
        if (Network.isClient) return;

		// The else branch restores layer 8/10 collision only when the ball is free and the
		// collision is still ignored, so it runs once after each cooldown and not every frame.
		if (_timer > 0) {
			_timer -= Time.deltaTime;
		}
        else if (!_taken && Physics.GetIgnoreLayerCollision(8, 10)) {
			Physics.IgnoreLayerCollision(8, 10, false);
		}
        
        if (!_taken) {
            // A force opposite to velocity acts as drag that grows with speed, and the torque
            // damps spin at half that rate. Both apply only while the ball is free.
            _rigidbody.AddForce(-_rigidbody.velocity);
            _rigidbody.AddTorque(-_rigidbody.angularVelocity * 0.5f);
            // Leaving the wall rectangle teleports the ball to its start position; velocity is
            // left unchanged.
            if (_pos.position.x < _minX || _pos.position.x > _maxX
                || _pos.position.y < _minY || _pos.position.y > _maxY) {
                transform.position = _startPosition;
            }
        }
	}

	void OnCollisionEnter (Collision col) {
        if (Network.isClient) return;

		// A pickup needs a "Ship" tag, a free ball, no reset in progress and an expired cooldown.
		// Ships that are respawning are ignored.
		if (col.gameObject.tag == "Ship" && !_taken && !_inReset && _timer <= 0) {
			ShipFunctions sf = col.gameObject.GetComponent<ShipFunctions>();
			if (sf.inRespawn) return ;

			Take(col.gameObject);
            // Other peers repeat Take with the ship's view ID, so on every peer the ball is
            // parented to the same ship.
            if (Network.isServer)
                _networkView.RPC("TakeRPC", RPCMode.Others, sf.GetComponent<NetworkView>().viewID);
		}
	}

    private void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        // Velocity is streamed only while the ball is free and not resetting. The server writes it
        // and clients apply what they read.
        if (stream.isWriting)
        {
            Vector3 velocity = _rigidbody.velocity;
			if (Network.isServer && !_taken && !_inReset) {
				stream.Serialize(ref velocity);
			}
        }
        else
        {
            Vector3 velocity = _rigidbody.velocity;
			if (Network.isClient && !_taken && !_inReset) {
				stream.Serialize(ref velocity);
				_rigidbody.velocity = velocity;
			}
        }
    }

    /// <summary>
    /// Stopping MoveToCenter first keeps the ball from snapping back to the ship. Example:
    /// direction (3,4) and strength 0.5 normalize to (0.6,0.8), times 7 times 0.5, giving a
    /// velocity of (2.1,2.8).
    /// </summary>
    public void Release (Vector2 direction, float strength)
    {
		StopCoroutine("MoveToCenter");
		_rigidbody.isKinematic = false;
        _owner = null;
		_teamId = -1;
		Physics.IgnoreLayerCollision(8, 10, true);
		GetComponent<Collider>().enabled = true;

		_rigidbody.velocity = direction.normalized * _releaseForce * strength;
        transform.parent = null;
		_taken = false;
		_timer = _restTime;
	}
	
	/// <summary>
	/// _inReset blocks pickups and velocity sync until MoveToStart clears it.
	/// </summary>
	public void ResetPosition ()
    {
		_inReset = true;
		StartCoroutine(MoveToStart());
	}

	[RPC]
	private void TakeRPC (NetworkViewID id)
	{
		// Resolves the ship from the view ID the server sent and attaches the ball to it locally.
		Take(NetworkView.Find(id).gameObject);
	}
	
	/// <summary>
	/// The ball is parented to the ship, made kinematic and has its collider disabled so it rides
	/// along. MoveToCenter is started by name so that the StopCoroutine("MoveToCenter") calls can
	/// stop it.
	/// </summary>
	private void Take(GameObject newOwner)
	{
        _taken = true;
        _owner = newOwner.GetComponent<ShipFunctions>();
        _owner.haveBall = true;
		StopCoroutine("MoveToCenter");
		transform.parent = newOwner.transform;
		_rigidbody.velocity = Vector3.zero;
		_teamId = _owner.idTeam;
		GetComponent<Collider>().enabled = false;
		_rigidbody.isKinematic = true;
		StartCoroutine("MoveToCenter", newOwner.transform);
    }

	/// <summary>
	/// Each frame this lerps in 2D toward the parent's current position, so it follows a moving
	/// ship. Converting from Vector2 sets z to 0. Example: with _centerTimer 0.25, after 0.1 s the
	/// ball is 40% of the way there.
	/// </summary>
	IEnumerator MoveToCenter(Transform newParent)
	{
		Vector2 position = transform.position;
		float timer = 0;
		while (timer < _centerTimer)
		{
			transform.position = Vector2.Lerp(position, newParent.position, timer / _centerTimer);
			timer += Time.deltaTime;
			yield return null;
		}
		transform.position = newParent.position;
	}
	
	/// <summary>
	/// The ball is frozen, slid to its start, then given physics back with a cooldown and a push
	/// along its path. With _releaseForce 7 the push speed is 0.7. If the ball is already at its
	/// start, the direction is zero and there is no push.
	/// </summary>
	IEnumerator MoveToStart ()
	{
		Vector2 position = transform.position;
		Vector2 direction = ((Vector2)_startPosition - position).normalized;
		float timer = 0;
		_rigidbody.velocity = Vector2.zero;
		GetComponent<Collider>().enabled = false;
		_rigidbody.isKinematic = true;
		while (timer < _resetTime)
		{
			transform.position = Vector2.Lerp(position, _startPosition, timer / _resetTime);
			timer += Time.deltaTime;
			yield return null;
		}

		transform.position = _startPosition;
		_timer = _restTime;
		_rigidbody.isKinematic = false;
		GetComponent<Collider>().enabled = true;
        Physics.IgnoreLayerCollision(8, 10, true);
		_rigidbody.velocity = direction * _releaseForce * 0.1f;
		_inReset = false;
	}
}
