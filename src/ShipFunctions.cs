/*
 * Runs one ship in a networked Unity match: curved acceleration, firing, carrying and charging the
 * ball, damage, death and respawn, bonuses and a charged laser. Callers drive it through Move,
 * Shot, Charge, ReleaseBall and UseBonus. LateUpdate then handles whatever was not called that
 * frame: it lets velocity coast down, re-arms the fire timer, runs the respawn countdown and
 * clears charge. Hits are detected only on the server or offline in OnTriggerEnter and are passed
 * on by RPC. Setters and input actions apply locally first and then broadcast when a network
 * session is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipFunctions : MonoBehaviour
{
	/// <summary>
	/// Raised with this ship as argument: onDeath at the end of Destroy, onRespawn when the
	/// LateUpdate respawn countdown finishes.
	/// </summary>
	public delegate void ShipEventCallback(ShipFunctions ship);
	public event ShipEventCallback onDeath;
	public event ShipEventCallback onRespawn;

	/// <summary>
	/// Minimum seconds between shots. SetModel sets it to 1 / shotsBySecond, so 10 shots per second
	/// gives 0.1.
	/// </summary>
	float fireDelta = 0.1f;
	
	[SerializeField]
	float _chargeTime = 1f;
	[SerializeField]
	float _respawnTime = 3f;
	[SerializeField]
	float _invincibleTime = 1.5f;

	[SerializeField]
	GameObject _firePrefab;

	[SerializeField]
	GameObject _laserPrefab;

	[SerializeField]
	AudioClip _laserSound;

	[SerializeField]
	GameObject _explosionPrefab;

	AnimationCurve speedCurve = AnimationCurve.EaseInOut(0,0,1,1);
	/// <summary>
	/// Set by Move and cleared by LateUpdate, which coasts the ship only on frames where Move was
	/// not called.
	/// </summary>
	bool _moveCalled = false;

	/// <summary>
	/// Setting true zeroes _invincibleTimer, so picking up the ball ends any post-respawn
	/// invincibility at once.
	/// </summary>
	public bool haveBall
	{
		get
		{
			return _haveBall;
		}
		set
		{
			_haveBall = value;
			if(value)
				_invincibleTimer = 0;
		}
	}

	/// <summary>
	/// _acceleration counts seconds of held movement, capped at _curveLength. Start fills
	/// _curveLength and _lastValue from the time and value of speedCurve's last key, using
	/// whichever curve is assigned at that moment.
	/// </summary>
	float _acceleration = 0;
	float _curveLength;
	float _lastValue;

	[SerializeField]
	int _idTeam;
	[SerializeField]
	float _explodeForceScale;
	[SerializeField]
	float _explodeRadius;
	[SerializeField]
	Material _blastMaterial;

	[SerializeField]
	Material _laserMaterial;
	[SerializeField]
	Material _laserUpMaterial;
	[SerializeField]
	Material _laserDownMaterial;
	[SerializeField]
	Material _explodeMaterial;

	/// <summary>
	/// Applies the value locally, then sends the same RPC to the other peers when networked; color,
	/// innerColor and model follow this pattern.
	/// </summary>
	public int idTeam
	{
		get
		{
			return _idTeam;
		}
		set
		{
			SetIdTeam(value);
			if(Network.isServer || Network.isClient)
				_networkView.RPC("SetIdTeam", RPCMode.Others, value);
		}
	}


	[SerializeField]
	AnimationCurve _respawnCurve;

	/// <summary>
	/// Reset to 0 when a shot fires and grown by Time.deltaTime on calls to Shot that do not fire.
	/// </summary>
	float _fireTimer = 0;

	AudioSource _audioSource;
	VectorGrid _vectorGrid;
	VectorGridForce _vectorGridForce;

	bool _haveBall = false;
	float _charge = 0f;
	public float charge
	{
		get
		{
			return _charge;
		}
	}

	/// <summary>
	/// _firstPosition is where the ship respawns; Destroy replaces it with the next team spawn.
	/// _deathPosition is where the respawn glide starts.
	/// </summary>
	Vector3 _firstPosition;
	Vector2 _deathPosition;
	bool _inRespawn = false;

	public bool inRespawn
	{
		get
		{
			return _inRespawn;
		}
	}

	Renderer _myRenderer;

	public Color color
	{
		get
		{
			return _color;
		}
		set
		{
			SetColor(value.r,value.g,value.b);
			if(Network.isServer || Network.isClient)
				_networkView.RPC("SetColor",RPCMode.Others,value.r,value.g,value.b);
		}
	}

	public Color innerColor
	{
		get
		{
			return _innerColor;
		}
		set
		{
			SetInnerColor(value.r,value.g,value.b);
			if(Network.isServer || Network.isClient)
				_networkView.RPC("SetInnerColor",RPCMode.Others,value.r,value.g,value.b);
		}
	}

	GameObject _chargeBar;
	BallBehaviour _cachedBall;

	Renderer _shield;
	Color _cachedShieldColor;

	/// <summary>
	/// Starts at _lifeMax, is lowered by Hit, and is restored when a respawn completes.
	/// </summary>
	int _life;

	/// <summary>
	/// A value of zero or below means inactive. While _invincibleTimer is positive, OnTriggerEnter
	/// ignores missiles and mines.
	/// </summary>
	float _respawnTimer = -1f;
	float _invincibleTimer = -1f;
	
	Color _color = Color.white;
	Color _innerColor = Color.white;

	float _maxSpeed = 5f;
	public float maxSpeed
	{
		get
		{
			return _maxSpeed;
		}
		set
		{
			_maxSpeed = value;
		}
	}

	Vector2 _lastDirection = Vector2.zero;

	ShipController _controller;

	bool _isPlayer = false;

	/// <summary>
	/// Bonuses currently in effect. UseBonus and Destroy clear entries through UnapplyEffect.
	/// </summary>
	List<BonusBase> _appliedBonuses = new List<BonusBase>();
	BonusBase _currentBonus = null;

	int _lifeMax = 3;
	int _firePower = 1;
	
	public int model
	{
		set
		{
			SetModel(value);
			if(Network.isServer || Network.isClient)
				_networkView.RPC("SetModel",RPCMode.Others,value);
		}
	}

	public BonusBase currentBonus
	{
		get
		{
			return _currentBonus;
		}
		set
		{
			_currentBonus = value;
		}
	}

	public List<BonusBase> appliedBonuses
	{
		get
		{
			return _appliedBonuses;
		}
		set
		{
			_appliedBonuses = value;
		}
	}

	FireMode _fireMode;

	public FireMode fireMode
	{
		get
		{
			return _fireMode;
		}
		set
		{
			// Each assignment of Laser starts a new ShootLaser coroutine, which runs until
			// fireMode holds something else.
			_fireMode = value;
			if(value == FireMode.Laser)
				StartCoroutine(ShootLaser());
		}
	}

	bool _bouncingFire = false;

	public bool bouncingFire
	{
		get
		{
			return _bouncingFire;
		}
		set
		{
			_bouncingFire = value;
		}
	}

	ParticleSystem _tailParticles;
	public ParticleSystem tailParticles
	{
		get
		{
			return _tailParticles;
		}
	}

	float _baseRotation;
	Light _shipLight;

	NetworkView _networkView;

	Rigidbody _rigidbody;

	bool _canMove = true;
	bool _canShoot = true;

	/// <summary>
	/// Needs a child named "Graphic", a Light in the children, and a VectorGrid in the scene; the
	/// ship's own grid force is linked to that grid here.
	/// </summary>
	void Awake () 
	{
		_networkView = GetComponent<NetworkView>();
		_myRenderer = transform.FindChild("Graphic").GetComponent<Renderer>();
		_tailParticles = GetComponent<ParticleSystem>();
		_vectorGrid  = FindObjectOfType<VectorGrid>();
		_vectorGridForce = GetComponent<VectorGridForce>();
		_vectorGridForce.m_VectorGrid = _vectorGrid;
		_rigidbody = GetComponent<Rigidbody>();
		_shipLight = GetComponentInChildren<Light>();
	}
	
	void Start () 
	{
		// Clients turn off their collider so that trigger hits are only resolved on the server or
		// offline.
		if(Network.isClient)
			GetComponent<Collider>().enabled = false;

		// Each material is cloned so that tinting it with this ship's _color, as it stands now,
		// leaves the shared asset unchanged.
		_blastMaterial = new Material(_blastMaterial);
		_blastMaterial.color = _color;

		_laserMaterial = new Material(_laserMaterial);
		_laserMaterial.color = _color;

		_laserUpMaterial = new Material(_laserUpMaterial);
		_laserUpMaterial.color = _color;

		_laserDownMaterial = new Material(_laserDownMaterial);
		_laserDownMaterial.color = _color;

		_laserSphere = transform.FindChild("LaserSphere").gameObject;
		_laserSphere.GetComponent<Renderer>().material.color = _color;

		_explodeMaterial = new Material(_explodeMaterial);
		_explodeMaterial.color = _color;

		// Requires MatchManager.self and its ball to exist before this Start runs.
		_cachedBall = MatchManager.self.ball.GetComponent<BallBehaviour>();

		_chargeBar = transform.FindChild("ChargeBar").gameObject;

		_shield = transform.FindChild("Shield").GetComponent<Renderer>();
		// The shield color is cached before cloning. Hit tints the clone, and respawn restores
		// this cached value.
		_cachedShieldColor = _shield.sharedMaterial.color;
		_shield.sharedMaterial = new Material(_shield.sharedMaterial);

		_life = _lifeMax;

		_firstPosition = transform.position;

		_curveLength = speedCurve[speedCurve.length-1].time;
		_lastValue = speedCurve[speedCurve.length-1].value;

		_audioSource = GetComponent<AudioSource>();

		_controller = GetComponent<ShipController>();
		// A ship counts as a player only if a ShipController sits on the same object. This enables
		// the gliding respawn, and the laser coroutine calls the controller's vibration only for
		// players.
		_isPlayer = _controller != null;

		_vectorGridForce.m_Color = _color;

		if(_tailParticles.enableEmission)
			_tailParticles.startRotation = -_baseRotation * Mathf.Deg2Rad;
	}

	bool _shotCalled = false;

	Vector3 _lastVelocity = Vector3.zero;
	void LateUpdate () 
	{
		// Coasting runs only on the owning peer or in an offline game; other peers take velocity
		// from OnSerializeNetworkView.
		if(_networkView.viewID.isMine || (!Network.isClient && ! Network.isServer))
		{
			if(!_moveCalled)
			{
				_acceleration -= Time.deltaTime;

				if(_acceleration < 0)
					_acceleration = 0;

				// Speed falls linearly as _acceleration drops by one per second. Starting from 1,
				// velocity is half of lastDirection times _lastValue after 0.5 s and zero after 1
				// s.
				_rigidbody.velocity = _lastDirection * _acceleration * _lastValue;
			}
			else
				_moveCalled = false;
		}
		// A frame without Shot re-arms the timer to fireDelta, so the first shot of a new press
		// fires immediately.
		if(!_shotCalled)
			_fireTimer = fireDelta;
		_shotCalled = false;

		if(_inRespawn)
		{
			if(_respawnTimer > 0f)
			{
				// The glide fraction is 1 - timer / respawnTime. With a respawn time of 3 and 1.5
				// s left, it evaluates _respawnCurve at 0.5, between the death point and the
				// spawn.
				if(_isPlayer)
					transform.position = Vector3.Lerp(_deathPosition,_firstPosition,_respawnCurve.Evaluate(1f - _respawnTimer / _respawnTime));
				else
					transform.position = _firstPosition;
				_respawnTimer -= Time.deltaTime;
			}
			else
			{
				_myRenderer.enabled = true;
				_vectorGridForce.enabled = true;
				_shield.sharedMaterial.color = _cachedShieldColor;
				_shield.enabled = true;
				GetComponent<Collider>().enabled = true;

				_life = _lifeMax;

				// A freshly respawned ship gets _invincibleTime seconds of immunity, unless it
				// picks up the ball first.
				_invincibleTimer = _invincibleTime;
				_inRespawn = false;
				_tailParticles.enableEmission = true;
				_shipLight.enabled = true;

				if(onRespawn != null)
					onRespawn(this);
			}
		}

		if(_invincibleTimer > 0f)
			_invincibleTimer -= Time.deltaTime;

		if(!_haveBall)
			_charge = 0f;

		// The shader property is written only when it differs from _charge.
		if(_chargeBar.GetComponent<Renderer>().material.GetFloat("_Power") != _charge)
		{
			_chargeBar.GetComponent<Renderer>().material.SetFloat("_Power",_charge);
		}
	}

	void OnTriggerEnter(Collider col)
	{
		if(!Network.isClient && _invincibleTimer <= 0f)
		{
			if(col.tag == "Missile")
			{
				MissileMotion missile;
				// Missiles from the ship's own team pass through; the enemy missile's power
				// becomes the damage.
				if((missile = col.attachedRigidbody.GetComponent<MissileMotion>()).idTeam != _idTeam)
				{
					Hit(missile.power);
					if(Network.isServer)
						_networkView.RPC("Hit",RPCMode.Others,missile.power);
				}
			}
			else if(col.tag == "Mine")
			{
				MineFunctions mine;
				if((mine = col.GetComponent<MineFunctions>()).teamId != _idTeam)
				{
					// A mine destroys the ship outright with radius 2 and force 5. A carried ball
					// is pushed away from the mine with strength 0.1.
					Destroy(2f,5f);
					if(Network.isServer)
						_networkView.RPC("Destroy",RPCMode.Others,2f,5f);
					if(haveBall)
					{
						DropBall(transform.position-col.transform.position,0.1f);
						if(Network.isServer)
							_networkView.RPC("DropBall",RPCMode.Others,transform.position-col.transform.position,0.1f);
					}
					if(_controller != null)
					{
						_controller.Vibrate(1f,1f);
					}
					mine.Explode();
				}
			}
		}
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		// Reads must match writes in order. Charge always travels, and velocity goes only from the
		// owner, so the owner writes it and only non-owners read and apply it.
		if(stream.isWriting)
		{
			float chargeS = _charge;
			Vector3 velocityS = _rigidbody.velocity; 
			stream.Serialize(ref chargeS);
			if(_networkView.viewID.isMine)
				stream.Serialize(ref velocityS);
		}
		else
		{
			float chargeS = _charge;
			Vector3 velocityS = _rigidbody.velocity; 
			stream.Serialize(ref chargeS);
			if(!_networkView.viewID.isMine)
			{
				stream.Serialize(ref velocityS);
				_rigidbody.velocity = velocityS;
			}
			_charge = chargeS;
		}
	}

	/// <summary>
	/// Holding input grows _acceleration by frame time up to the curve's length. With the default
	/// 0-to-1 ease curve and maxSpeed 5, speed reaches 5 after one second.
	/// </summary>
	public void Move(Vector2 direction)
	{
		if(_inRespawn || !_canMove || MatchManager.self.gamePaused)
			return;
		_lastDirection = direction;
		_acceleration += Time.deltaTime;
		if(_acceleration > _curveLength)
			_acceleration = _curveLength;
		_rigidbody.velocity = direction * (speedCurve.Evaluate(_acceleration) * _maxSpeed);
		_moveCalled = true;
	}

	/// <summary>
	/// Takes acceleration as a fraction of the curve length. With the default curve, 0.5 evaluates
	/// the curve at 0.5, giving 2.5 at maxSpeed 5.
	/// </summary>
	public void Move(Vector2 direction, float acceleration)
	{
		if(_inRespawn || !_canMove || MatchManager.self.gamePaused)
			return;
		_lastDirection = direction;
		_acceleration = _curveLength * acceleration;
		_rigidbody.velocity = direction * speedCurve.Evaluate(_acceleration) * _maxSpeed;
		_moveCalled = true;
	}

	/// <summary>
	/// Returns true only on frames where a volley is actually spawned. The ship turns toward
	/// direction even when the cooldown blocks the shot.
	/// </summary>
	public bool Shot(Vector2 direction)
	{
		if(_haveBall || _inRespawn || !_canShoot || MatchManager.self.gamePaused)
			return false;

		Rotate(direction);

		bool fired = false;
		// After a shot the timer restarts at 0 and must climb back to fireDelta. At 0.1 and 50
		// frames per second, that takes several non-firing frames.
		if(_fireTimer >= fireDelta)
		{
			if(Network.isClient || Network.isServer)
				_networkView.RPC("ShotRPC",RPCMode.Others,(Vector3)direction);
			_fireTimer = 0;

			// Double fires two shots 7 degrees either side of the heading. Triple adds a straight
			// shot plus two at 15 degrees. Laser spawns nothing here, since ShootLaser handles it.
			switch(_fireMode)
			{
				case FireMode.Simple:
					CreateShot(transform.rotation);
				break;

				case FireMode.Double:
					CreateShot(transform.rotation * Quaternion.AngleAxis(7,Vector3.forward));
					CreateShot(transform.rotation * Quaternion.AngleAxis(-7,Vector3.forward));
				break;

				case FireMode.Triple:
					CreateShot(transform.rotation);
					CreateShot(transform.rotation * Quaternion.AngleAxis(15,Vector3.forward));
					CreateShot(transform.rotation * Quaternion.AngleAxis(-15,Vector3.forward));
				break;
			}
			_audioSource.PlayOneShot(_blastSound);
			fired = true;
		}
		else
			_fireTimer += Time.deltaTime;

		_shotCalled = true;
		return fired;
	}

	public void Rotate(Vector2 direction)
	{
		if(_inRespawn || !_canMove || MatchManager.self.gamePaused)
			return;
		// Converts direction to a z angle measured from up, negated when x is positive. For (1,0)
		// the angle is 90 and becomes -90, which turns the ship to face right.
		float angle = Vector2.Angle(Vector2.up,direction) * (direction.x>0? -1f : 1f);
		if(_tailParticles.enableEmission)
			_tailParticles.startRotation = -(angle + _baseRotation) *  Mathf.Deg2Rad;
		transform.rotation = Quaternion.Euler(0,0,angle);
	}

	[RPC]
	public void ReleaseBall(Vector2 direction)
	{
		if(Network.isClient || Network.isServer)
			_networkView.RPC("ReleaseBallRPC",RPCMode.Server,(Vector3)direction);
		Rotate(direction);
		_cachedBall.Release(direction.normalized,_charge);
		_haveBall = false;
		_charge = 0;
	}
	
	/// <summary>
	/// Charge grows by deltaTime / _chargeTime. With _chargeTime 1 it reaches 1 after about one
	/// second. A step can overshoot past 1, and the next call clamps it back to 1.
	/// </summary>
	public void Charge()
	{
		if(_inRespawn || !_haveBall)
		   return;
		if(_charge < 1f)
		{
			_charge += (Time.deltaTime / _chargeTime);
			_chargeBar.SetActive(true);
		}
		else if(_charge > 1f)
		{
			_charge = 1f;
		}
	}

	[RPC]
	public void Destroy(float explodeRadius, float explodeForceScale)
	{
		GameObject explosion = Instantiate(_explosionPrefab,transform.position,transform.rotation) as GameObject;
		_shipLight.enabled = false;
		explosion.GetComponentInChildren<Light>().color = _color;
		explosion.GetComponent<Renderer>().sharedMaterial = _explodeMaterial;
		VectorGridForce vgf = explosion.GetComponent<VectorGridForce>();
		vgf.m_VectorGrid = _vectorGrid;
		vgf.m_Color = _color;
		vgf.m_HasColor = true;
		vgf.m_Radius = explodeRadius;
		vgf.m_ForceScale = explodeForceScale;
		_inRespawn = true;

		_myRenderer.enabled = false;
		_vectorGridForce.enabled = false;
		_shield.enabled = false;
		GetComponent<Collider>().enabled = false;

		_respawnTimer = _respawnTime;
		_deathPosition = transform.position;

		_tailParticles.enableEmission = false;

		_firstPosition = MatchManager.self.GetNextSpawn(idTeam);

		if(_currentBonus != null)
		{
			Destroy(_currentBonus.gameObject);
			_currentBonus = null;
		}
		// Repeats until the list is empty, so it relies on each UnapplyEffect call removing that
		// bonus from _appliedBonuses.
		while(_appliedBonuses.Count != 0)
		{
			_appliedBonuses[0].UnapplyEffect();
		}

		if(onDeath != null)
			onDeath(this);
	}

	/// <summary>
	/// Before the new bonus applies, active bonuses that are not compatible with it are unapplied.
	/// On a removal, count drops and index stays put, which relies on UnapplyEffect removing the
	/// entry at index. Peers repeat this through UseBonusRPC with their own _currentBonus.
	/// </summary>
	public void UseBonus()
	{
		if(_currentBonus != null)
		{
			if(Network.isClient || Network.isServer)
				_networkView.RPC("UseBonusRPC",RPCMode.Others);
			int index = 0;
			int count = _appliedBonuses.Count;
			while(index < count)
			{
				if(!MatchManager.self.bonusCombination.IsCompatible(_currentBonus.type,_appliedBonuses[index].type))
				{
					_appliedBonuses[index].UnapplyEffect();
					count--;
				}
				else
					index++;
			}
			_currentBonus.ApplyEffect(this);
			_appliedBonuses.Add(_currentBonus);
			_currentBonus = null;
		}
	}

	[RPC]
	void SetModel(int model)
	{
		Ship s = ShipList.self[model];

		speedCurve = s.acceleration;
		fireDelta = 1f / s.shotsBySecond;
		_lifeMax = s.resistance;
		_firePower = s.shotPower;
		_maxSpeed = s.speed;

		_myRenderer.material.mainTexture = s.texture;
		_myRenderer.transform.localRotation = Quaternion.Euler(0,0,(int)s.rotation);

		_tailParticles.GetComponent<Renderer>().material.mainTexture = s.texture;

		_baseRotation = (int)s.rotation;
		_blastSound = s.sound;
	}

	[RPC]
	void SetColor(float r, float g, float b)
	{
		_color = new Color(r,g,b);
		_myRenderer.material.color = _color;
		_shipLight.color = _color;
		Color c = _color;
		c.a = 0.94f;
		_tailParticles.GetComponent<Renderer>().material.color = c;
	}

	[RPC]
	void SetInnerColor(float r, float g, float b)
	{
		_innerColor = new Color(r,g,b);
		_myRenderer.material.SetColor("_Color2",_innerColor);
	}

	[RPC]
	void SetIdTeam(int idTeam)
	{
		_idTeam = idTeam;
	}

	[RPC]
	void Hit(int minus = 10)
	{
		_life -= minus; 
		if(_life > 10)
		{
			_shield.sharedMaterial.color = Color.Lerp(new Color(1,0,0.5f,_cachedShieldColor.a),_cachedShieldColor,(float)(_life-10)/(_lifeMax - 10));
			if(_controller != null)
				_controller.Vibrate(0.5f,0.25f);
		}
		else if(_life > 0)
		{
			if(_shield.enabled)
				_shield.enabled = false;
			if(_controller != null)
				_controller.Vibrate(0.5f,0.25f);
		}
		else
		{
			Destroy(_explodeRadius,_explodeForceScale);
			if(haveBall)
				DropBall(transform.rotation * Vector2.up, 0.1f);
			if(_controller != null)
				_controller.Vibrate(1f,1f);
		}
	}

	[RPC]
	void ShotRPC(Vector3 direction)
	{
		if(_haveBall || _inRespawn || !_canShoot || MatchManager.self.gamePaused)
			return;
		
		Rotate(direction);
		_fireTimer = 0;
		
		switch(_fireMode)
		{
			case FireMode.Simple:
				CreateShot(transform.rotation);
				break;
				
			case FireMode.Double:
				CreateShot(transform.rotation * Quaternion.AngleAxis(7,Vector3.forward));
				CreateShot(transform.rotation * Quaternion.AngleAxis(-7,Vector3.forward));
				break;
				
			case FireMode.Triple:
				CreateShot(transform.rotation);
				CreateShot(transform.rotation * Quaternion.AngleAxis(15,Vector3.forward));
				CreateShot(transform.rotation * Quaternion.AngleAxis(-15,Vector3.forward));
				break;
		}
		
		_audioSource.PlayOneShot(_blastSound);
		_shotCalled = true;
	}

	[RPC]
	void UseBonusRPC()
	{
		int index = 0;
		int count = _appliedBonuses.Count;
		while(index < count)
		{
			if(!MatchManager.self.bonusCombination.IsCompatible(_currentBonus.type,_appliedBonuses[index].type))
			{
				_appliedBonuses[index].UnapplyEffect();
				count--;
			}
			else
				index++;
		}
		_currentBonus.ApplyEffect(this);
		_appliedBonuses.Add(_currentBonus);
		_currentBonus = null;
	}

	[RPC]
	void DropBall(Vector3 direction, float strength)
	{
		_cachedBall.Release(((Vector2)direction).normalized,strength);
		_haveBall = false;
		_charge = 0;
	}

	[RPC]
	void ReleaseBallRPC(Vector3 direction)
	{
		Rotate(direction);
		_cachedBall.Release(((Vector2)direction).normalized,_charge);
		_haveBall = false;
		_charge = 0;
	}

	AudioClip _blastSound;

	/// <summary>
	/// Scales the shot's x axis by power / 10. Power 10 keeps the prefab width and power 30 triples
	/// it. The shot carries team, power and bouncing to MissileMotion.
	/// </summary>
	void CreateShot(Quaternion rotation)
	{
		GameObject fire = Instantiate(_firePrefab,transform.position,rotation) as GameObject;
		fire.transform.localScale = new Vector3(_firePower / 10f * fire.transform.localScale.x,1f,1f);
		fire.GetComponent<VectorGridForce>().m_VectorGrid = _vectorGrid;
		MissileMotion mm = fire.GetComponent<MissileMotion>();
		mm.idTeam = _idTeam;
		mm.power = _firePower;
		mm.bouncing = _bouncingFire;
		fire.GetComponent<Renderer>().sharedMaterial = _blastMaterial;
	}

	GameObject _laserSphere;

	/// <summary>
	/// First a charge-up phase lasts up to GigaLaser.shiverTime while fireMode stays Laser: a
	/// sphere grows to timer × 8 and the ship shakes by up to timer / 4. Paused frames skip these
	/// visuals but still count time. The ship is then locked, and a laser, if still wanted, stays
	/// held 2.1 units ahead until fireMode changes. After that the laser is detached, marked done,
	/// and movement is unlocked.
	/// </summary>
	IEnumerator ShootLaser()
	{
		_audioSource.PlayOneShot(_laserSound);
		float timer = 0f;
		Vector3 savePos = _myRenderer.transform.localPosition;
		Vector3 sphereSavePos = _laserSphere.transform.localPosition;
		_laserSphere.transform.localScale = Vector3.one;

		_laserSphere.GetComponent<Renderer>().enabled = true;
		while(timer < GigaLaser.shiverTime && _fireMode == FireMode.Laser)
		{
			yield return null;
			if(!MatchManager.self.gamePaused)
			{
				_laserSphere.transform.localScale = new Vector3(timer*8f,timer*8f,timer*8f);
				Vector3 pos = new Vector3(Random.Range(-timer/4f,timer/4f),Random.Range(-timer/4f,timer/4f),0);
				_myRenderer.transform.localPosition = savePos + pos;
				_shield.transform.localPosition = _myRenderer.transform.localPosition;
				_laserSphere.transform.localPosition = sphereSavePos + pos;
			}
			timer += Time.deltaTime;
			if(_isPlayer)
				_controller.Vibrate(timer / GigaLaser.shiverTime,0.5f);
		}

		_myRenderer.transform.localPosition = savePos;
		_shield.transform.localPosition = _myRenderer.transform.localPosition;
		_laserSphere.transform.localPosition = sphereSavePos;
		_laserSphere.GetComponent<Renderer>().enabled = false;
		_canMove = false;
		_canShoot = false;

		GameObject laser = null;
		GigaLaserVisual laserVisual = null;

		if(_fireMode == FireMode.Laser)
		{
			laser = Instantiate(_laserPrefab,transform.position,transform.rotation) as GameObject;
			laser.transform.parent = transform;
			laser.transform.localPosition = Vector3.up * 2.1f;
			laserVisual = laser.GetComponent<GigaLaserVisual>();
			laserVisual.color = _color;
			laserVisual.idTeam = _idTeam;
			laserVisual.vectorGrid = _vectorGrid;
		}

		while(_fireMode == FireMode.Laser)
		{
			laser.transform.localPosition = Vector3.up * 2.1f;
			yield return null;
		}

		if(laser != null)
			laser.transform.parent = null;
		if(laserVisual != null)
			laserVisual.done = true;

		_audioSource.Stop();

		_canMove = true;
		_canShoot = true;

		yield return null;
	}
}
