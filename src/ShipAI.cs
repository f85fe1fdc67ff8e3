/*
 * Drives a ship on the peer that owns its network view, or when no network is running. Each frame
 * it picks the nearest foe within 20 units and, when its bonus cooldown has run out and it holds
 * none, the nearest free bonus spawner within 10 units. The branch then taken depends on the ball:
 * in reset, loose, held by a foe, or held by its own team. Each branch sets the path finder's
 * objective, then steers by blending _moveDir toward _objective and aims by blending _orientation
 * toward the chosen point. The ship shoots when aiming at a foe, and otherwise only rotates.
 */
using UnityEngine;
using System;

public class ShipAI : MonoBehaviour {
	private ShipFunctions _shipFunctions;
	private BallBehaviour _ball;

	/// <summary>
	/// Used as a Slerp factor times deltaTime; at 60 frames per second each blend moves about 0.13
	/// of the way.
	/// </summary>
	private float _smoothSpeed = 8f;
	/// <summary>
	/// Seconds after using a bonus before the ship seeks another.
	/// </summary>
	private float _bonusTimeout = 3.5f;

	private Transform _ennemyGoal;
	private Transform _myGoal;

	private Vector3 _objective;
	public Vector3 Objective{
		get {
			return _objective;
		}

		set {
			_objective = value;
		}
	}

	private SimpleAI2D _pathFind;
	private Vector3 _moveDir;

	private Vector3 _orientation;

	private ShipFunctions _target;
	private NetworkView _networkView;

	private float _bonusTimer;

	void Start() {
		_shipFunctions = GetComponent<ShipFunctions>();
		_ball = MatchManager.self.ball.GetComponent<BallBehaviour>();

		// Any goal of its own team becomes _myGoal and any other becomes _ennemyGoal; with several
		// of one kind the last one found wins.
		foreach(GameObject go in MatchManager.self.goals) {
			if(go.GetComponent<Goal>().idTeam == _shipFunctions.idTeam) {
				_myGoal = go.transform;
			}
			else {
				_ennemyGoal = go.transform;
			}
		}

		_pathFind = GetComponent<SimpleAI2D>();
		_pathFind.teamA = _shipFunctions.idTeam == 0;

		_pathFind.Objective = _ball.transform;

		// Starts by facing and heading toward the ball.
		_moveDir = (_ball.transform.position - this.transform.position).normalized;
		_orientation = _ball.transform.position - this.transform.position;

		_networkView = GetComponent<NetworkView>();
	}

	// Update is called once per frame
	void Update () {
		if(_networkView.viewID.isMine || (!Network.isClient && !Network.isServer)) {
			ShipFunctions possibleTarget = GetClosestTarget();
			// In every case _target ends equal to possibleTarget, which is null when no foe is
			// near.
			if(_target == null || _target.inRespawn || !object.ReferenceEquals(possibleTarget, _target)) {
				_target = possibleTarget;
			}

			// Dropping z: this vector points from this ship to the ball.
			Vector2 ballToAI = _ball.transform.position - transform.position;
			Vector2 aiToObjective = _objective - transform.position;

			// While the ball resets, the ship waits at the ball's start point unless a bonus
			// detour is allowed.
			if(_ball.inReset) {
				if(_bonusTimer < 0f && _shipFunctions.currentBonus == null) {
					BonusSpawner bonusSpawner;
					if((bonusSpawner = GetClosestBonus()) != null) {
						_pathFind.Objective = bonusSpawner.transform;
					}
					else {
						_pathFind.StaticObjective = _ball.startPosition;
					}
				}
				else{
					_pathFind.StaticObjective = _ball.startPosition;
				}

				// _moveDir itself stays unnormalized, so Move receives the normalized copy.
				_moveDir = Vector3.Slerp(_moveDir, aiToObjective, _smoothSpeed * Time.deltaTime);

				if(_target == null) {
					_orientation = Vector3.Slerp(_orientation, _ball.startPosition - transform.position, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Rotate(_orientation);
				}
				else {
					_orientation = Vector3.Slerp(_orientation, _target.transform.position - transform.position, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Shot(_orientation);
				}
				_shipFunctions.Move(_moveDir.normalized);
			}
			else if(!_ball.isTaken) {
				if(_bonusTimer < 0f && _shipFunctions.currentBonus == null) {
					BonusSpawner bonusSpawner;
					if((bonusSpawner = GetClosestBonus()) != null) {
						_pathFind.Objective = bonusSpawner.transform;
					}
					else {
						_pathFind.Objective = _ball.transform;
					}
				}
				else{
					_pathFind.Objective = _ball.transform;
				}

				_moveDir = Vector3.Slerp(_moveDir, aiToObjective, _smoothSpeed * Time.deltaTime);

				if(_target == null) {
					_orientation = Vector3.Slerp(_orientation, ballToAI, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Rotate(_orientation);
				}
				else {
					_orientation = Vector3.Slerp(_orientation, _target.transform.position - transform.position, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Shot(_orientation);
				}
				_shipFunctions.Move(_moveDir.normalized);
			}
			else if(_ball.takenByTeam != _shipFunctions.idTeam) {
				if(_bonusTimer < 0f && _shipFunctions.currentBonus == null) {
					BonusSpawner bonusSpawner;
					if((bonusSpawner = GetClosestBonus()) != null) {
						_pathFind.Objective = bonusSpawner.transform;
					}
					else {
						_pathFind.Objective = _ball.transform;
					}
				}
				else{
					_pathFind.Objective = _ball.transform;
				}

				if(_shipFunctions.currentBonus != null) {
					UseBonusBehaviour();
				}

				_moveDir = Vector3.Slerp(_moveDir, aiToObjective, _smoothSpeed * Time.deltaTime);
				_orientation = Vector3.Slerp(_orientation, ballToAI, _smoothSpeed * Time.deltaTime);
				_shipFunctions.Move(_moveDir.normalized);
				_shipFunctions.Shot(_orientation);
			}
			else {
				// This ship carries the ball and heads for the enemy goal.
				if(_shipFunctions.haveBall) {
					_pathFind.Objective = _ennemyGoal;

					_moveDir = Vector3.Slerp(_moveDir, aiToObjective, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Move(_moveDir.normalized);

					_orientation = Vector3.Slerp(_orientation, _ennemyGoal.position - transform.position, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Rotate(_orientation);

					float ennemyGoalDist = (transform.position - _ennemyGoal.position).sqrMagnitude;

					// Within 12 units (squared 144) with charge above 0.5 it releases the ball;
					// between 12 and 18 units it keeps charging.
					if(ennemyGoalDist < 12f * 12f && _shipFunctions.charge > 0.5f) {
						// Adds a random vertical offset in [-2.6, 2.6) to the release direction.
						_shipFunctions.ReleaseBall((Vector2)_orientation + Vector2.up * ((UnityEngine.Random.value - 0.5f) * 5.2f));
					}
					else if(ennemyGoalDist < 18f * 18f) {
						_shipFunctions.Charge();
					}
				}
				else if(_target != null) {
					if(_bonusTimer < 0f && _shipFunctions.currentBonus == null) {
						BonusSpawner bonusSpawner;
						if((bonusSpawner = GetClosestBonus()) != null) {
							_pathFind.Objective = bonusSpawner.transform;
						}
						else {
							_pathFind.Objective = _target.transform;
						}
					}
					else{
						_pathFind.Objective = _target.transform;
					}

					_moveDir = Vector3.Slerp(_moveDir, aiToObjective, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Move(_moveDir.normalized);

					_orientation = Vector3.Slerp(_orientation, _target.transform.position - transform.position, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Shot(_orientation);
				}
				else {
					if(_bonusTimer < 0f && _shipFunctions.currentBonus == null) {
						BonusSpawner bonusSpawner;
						if((bonusSpawner = GetClosestBonus()) != null) {
							_pathFind.Objective = bonusSpawner.transform;
						}
						else {
							_pathFind.Objective = _ennemyGoal;
						}
					}
					else{
						_pathFind.Objective = _ennemyGoal;
					}


					_moveDir = Vector3.Slerp(_moveDir, aiToObjective, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Move(_moveDir.normalized);

					_orientation = Vector3.Slerp(_orientation, _ennemyGoal.position - transform.position, _smoothSpeed * Time.deltaTime);
					_shipFunctions.Rotate(_orientation);
				}
			}
		}

		// The cooldown runs only while no bonus is held and stops at the first value below zero, so
		// it also runs out from its start value of zero.
		if(_bonusTimer >= 0f && _shipFunctions.currentBonus == null) {
			_bonusTimer -= Time.deltaTime;
		}
	}

	private ShipFunctions GetClosestTarget() {
		ShipFunctions target = null;
		// (idTeam+1)%2 maps team 0 to 1 and 1 to 0; respawning foes are skipped.
		var foeList = MatchManager.self.ships.GetShipFunctions((_shipFunctions.idTeam+1)%2).FindAll(x => !x.inRespawn);
		if(foeList.Count != 0) {
			// Only foes strictly closer than 20 units count; otherwise null is returned.
			float minDist = 20f*20f;
			foreach(ShipFunctions sf in foeList) {
				float dist;
				if((dist = (sf.transform.position - transform.position).sqrMagnitude) < minDist) {
					minDist = dist;
					target = sf;
				}
			}
		}

		return target;
	}

	private BonusSpawner GetClosestBonus() {
		BonusSpawner closestBonus = null;

		// Only spawners whose bonus is still untaken, searched within 10 units.
		var finallyAvailableBonusList = MatchManager.self.bonusList.bonus.FindAll(x => !x.bonusTaken);
		if(finallyAvailableBonusList.Count != 0) {
			float minDist = 10*10;
			foreach(BonusSpawner bs in finallyAvailableBonusList) {
				float dist;
				if((dist = (bs.transform.position - transform.position).sqrMagnitude) < minDist) {
					minDist = dist;
					closestBonus = bs;
				}
			}
		}

		return closestBonus;
	}

	private void UseBonusBehaviour() {
		switch(_shipFunctions.currentBonus.type) {
		case BonusType.Mine:
			// Keeps the ship's x and z and takes the ball start's y.
			Vector3 minePos = new Vector3(transform.position.x, _ball.startPosition.y, transform.position.z);
			// A mine is dropped only within 2 units (squared 4) of that point; until then the ship
			// walks there. Every other type is used at once, and both cases restart the cooldown.
			if((transform.position - minePos).sqrMagnitude < 4f) {
				_bonusTimer = _bonusTimeout;
				_shipFunctions.UseBonus();
			}
			else {
				_pathFind.StaticObjective = minePos;
			}
			break;
		default:
			_bonusTimer = _bonusTimeout;
			_shipFunctions.UseBonus();
			break;
		}
	}
}
