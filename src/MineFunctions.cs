using System.Collections;
using UnityEngine;

/**
 * La class MineFunctions est un behaviour permettant de contrôler
 * une mine en cours dans la partie.
 **/
public class MineFunctions : MonoBehaviour {
    [SerializeField] private GameObject _explosionPrefab;
    [SerializeField] private float _distortionDelay;

    private Color _color;
    private VectorGrid _vectorGrid;
    private VectorGridForce _vectorGridForce;
    private int _teamId;

    /** En affectant une couleur à une mine, son matériel sera mis à jour pour avoir cette
        même couleur. **/
    public Color color {
        get { return _color; }
        set {
            _color = value;
            GetComponent<Renderer>().material.color = value;
        }
    }
    /** En affectant un id d'équipe a une mine, c'est la façon dont elle peut afficher une déformation
        de la grille en fonction de son équipe (si elle est ennemie) **/
    public int teamId { get { return _teamId; } set { _teamId = value; } }

    void Awake() {
        _vectorGrid = FindObjectOfType<VectorGrid>();
        _vectorGridForce = GetComponent<VectorGridForce>();

        _vectorGridForce.m_VectorGrid = _vectorGrid;
    }

    void Start() {
        _vectorGridForce.m_Color = _color;
        foreach (DynamicTDGridObject2D curr in GetComponentsInChildren<DynamicTDGridObject2D>()) {
            curr.idTeam = _teamId;
        }
    }
    
    /// <summary>
    /// Reading material created a per-instance copy that Unity does not free with the object, so it
    /// is destroyed here.
    /// </summary>
    void OnDestroy() {
        Destroy(GetComponent<Renderer>().material);
    }

    /**
         Fonction Coroutine pour réaliser un effet de DOPPLER sur le son de la mine
         jusqu'à sa destruction
    **/
    private IEnumerator soundDistortionAndDestroy() {
        float timer = 0f;

        while (timer < _distortionDelay) {
            timer += Time.deltaTime;
            GetComponent<AudioSource>().pitch = 1f - timer / _distortionDelay;
            GetComponent<AudioSource>().volume = 1f - timer / _distortionDelay;
            yield return null;
        }

        GetComponent<AudioSource>().pitch = 0f;
        GetComponent<AudioSource>().volume = 0f;

        timer = 0f;
        while (timer < _distortionDelay) {
            timer += Time.deltaTime;
            GetComponent<AudioSource>().pitch = timer / _distortionDelay;
            GetComponent<AudioSource>().volume = timer / _distortionDelay;
            yield return null;
        }

        GetComponent<AudioSource>().pitch = 1f;
        GetComponent<AudioSource>().volume = 1f;

        Destroy(gameObject);
    }

    /** Fait exploser la mine **/
    public void Explode() {
        GameObject explosion = Instantiate(_explosionPrefab, transform.position, transform.rotation) as GameObject;
        explosion.GetComponent<Renderer>().material.color = _color;
        VectorGridForce force = explosion.GetComponent<VectorGridForce>();
        force.m_VectorGrid = _vectorGrid;
        force.m_Color = _color;
        force.m_HasColor = true;
        force.m_Radius = 2f;
        force.m_ForceScale = 5f;
        // Hidden and made non-colliding at once, but the object lives on until the sound coroutine
        // destroys it.
        GetComponent<Renderer>().enabled = false;
        GetComponent<Collider>().enabled = false;
        StartCoroutine(soundDistortionAndDestroy());
    }
}
