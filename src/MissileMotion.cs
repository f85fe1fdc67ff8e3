using System;
using UnityEngine;

/**
 * Le MissileMotion est le script de contrôle d'un missile
 * sur le terrain.
 **/
public class MissileMotion : MonoBehaviour {
    [SerializeField] private float _speed = 10f;
    [SerializeField] private int _power = 1;
    [SerializeField] private bool _isLaser;

    private bool _moving = true;
    private float _timer;
    private int _idTeam;
    private bool _bouncing;
    private Rigidbody _rigidbody;

    /** Id de l'équipe du missile **/
    public int idTeam { get { return _idTeam; } set { _idTeam = value; } }
    /** Puissance du missile; utilisée pour calculer si le missile brise ou non les
        blocs sur lesquels il rentre en collision **/
    public int power { get { return _power; } set { _power = value; } }
    /** Le missile rebondit-il sur les murs ? **/
    public bool bouncing { get { return _bouncing; } set { _bouncing = value; } }
    /** Vitesse du missile **/
    public float speed { get { return _speed; } set { _speed = value; } }
    /** Le missile est-il en mouvement ? Si non, il s'arrête de manière instantannée **/
    public bool moving { get { return _moving; } set { _moving = value; if (value) { _rigidbody.velocity = transform.rotation*Vector3.up*_speed; } else { _rigidbody.velocity = Vector3.zero; } } }
    /** Le missile est-il un laser ? **/
    public bool isLaser { get { return _isLaser; } }

    void Awake() {
        _rigidbody = GetComponent<Rigidbody>();
    }

    void Start() {
        foreach (var curr in GetComponentsInChildren<DynamicTDGridObject2D>()) {
            curr.idTeam = _idTeam;
        }

        if (_moving) {
            _rigidbody.velocity = transform.rotation*Vector3.up*_speed;
        }
    }

    void Update() {
    }

    void OnTriggerEnter(Collider col) {
        switch (col.tag) {
            case "Ship":
                // Lasers pass through ships; other missiles are destroyed only by ships of the
                // opposing team.
                if (!_isLaser && col.GetComponent<ShipFunctions>().idTeam != _idTeam) {
                    Destroy(gameObject);
                }
            break;

            case "Missile":
                // A normal missile touching a laser is destroyed; the laser itself is not.
                if (col.attachedRigidbody.GetComponent<MissileMotion>()._isLaser && !_isLaser) {
                    Destroy(gameObject);
                }
            break;

            case "Mine":

            break;

            case "Bonus":

            break;

            default:
                if (_bouncing) {
                    //La cuisine pour trouver le cadran de la collision entre le missile et le bloqueur
                    //Décide de la nouvelle trajectoire du missile en fonction de ce cadran et de l'angle
                    //de la box
                    _bouncing = false;

                    Type type = col.GetType();

                    if (type == typeof(BoxCollider)) {
                        BoxCollider block = (BoxCollider)col;
                        Vector2 relPos = transform.position - (block.transform.position + block.center);
                        // Scaling by the half sizes makes the test fit non-square boxes: a point
                        // at x 1, y 0.5 in a 4 by 1 box gives 0.5 and 1, so the top face is hit.
                        relPos.x /= block.size.x / 2;
                        relPos.y /= block.size.y / 2;
                        Vector2 normal;
                        
                        if (Mathf.Abs(relPos.x) > Mathf.Abs(relPos.y)) {
                            if (relPos.x > 0) {
                                normal = Vector2.right;
                            } else {
                                normal = -Vector2.right;
                            }
                        } else if (relPos.y > 0) {
                            normal = Vector2.up;
                        } else {
                            normal = -Vector2.up;
                        }

                        Vector2 direction = Vector3.Reflect(transform.rotation * Vector3.up, normal);

                        // Turns the sprite so its local up follows the new direction; the sign
                        // handles Angle returning only 0 to 180 degrees.
                        transform.rotation = Quaternion.Euler(0, 0, Vector2.Angle(Vector2.up, direction) * (direction.x > 0 ? -1 : 1));

                        _rigidbody.velocity = direction * _speed;
                    } else if (type == typeof(SphereCollider)) {
                        SphereCollider block = (SphereCollider)col;
                        Vector2 relPos = transform.position - (block.transform.position + block.center);

                        // For spheres the normal is the offset from the center, made unit length
                        // for Reflect.
                        Vector2 direction = Vector3.Reflect(transform.rotation * Vector3.up, relPos.normalized);

                        transform.rotation = Quaternion.Euler(0, 0, Vector2.Angle(Vector2.up, direction) * (direction.x > 0 ? -1 : 1));

                        _rigidbody.velocity = direction * _speed;
                    }
                } else if (!_isLaser) {
                    Destroy(gameObject);
                }
            break;
        }
    }
}
