using UnityEngine;

/**
 * La class MatchInfo doit être placée sur un gameObject de telle sorte
 * qu'il se trouve au démarrage du jeu. Pendant son Awake, il va vérifier
 * qu'aucun autre objet du même type n'existe pour le détruire afin d'en
 * vérifier l'unicité.
 * 
 * Elle va conserver les informations nécessaires au bon déroulement de la 
 * partie (temps, score, couleurs et liste des joueurs)
 **/
public class MatchInfo : MonoBehaviour {
    /// <summary>
    /// Fixed at ten slots; spawn code walks every entry and indexes teamColors and spawn lists by
    /// its teamId, so each entry must be non-null with teamId 0 or 1.
    /// </summary>
    [SerializeField] private PlayerInfo[] _players = new PlayerInfo[10];
    [SerializeField] private int _matchTime = 180;
    /// <summary>
    /// Index 0 is team one and index 1 team two; MatchManager reads both entries, so each color
    /// array needs at least two.
    /// </summary>
    [SerializeField] private Color[] _teamColors = { Color.red, Color.blue };
    [SerializeField] private Color[] _alternateTeamColors = { Color.yellow, Color.green };
    [SerializeField] private Color[] _teamColorsInner = { Color.red, Color.blue };
    [SerializeField] private Color[] _alternateTeamColorsInner = { Color.yellow, Color.green };

    [SerializeField] private bool _networkMatch;
    /// <summary>
    /// Used modulo 5 by the client spawn to pick an attack spawn slot, so it should stay
    /// non-negative.
    /// </summary>
    [SerializeField] private int _networkPlayerIndex;
    [SerializeField] private bool _isSpectator;

    /** Liste des joueurs **/
    public PlayerInfo[] players { get { return _players; } set { _players = value; } }
    /** Durée d'une partie. Temps au bout de laquelle la partie s'arrête automatiquement **/
    public int matchTime { get { return _matchTime; } set { _matchTime = value; } }
    /** Couleur des équipes **/
    public Color[] teamColors { get { return _teamColors; } set { _teamColors = value; } }
    /** Couleur alternatives des équipes **/
    public Color[] alternateTeamColors { get { return _alternateTeamColors; } set { _alternateTeamColors = value; } }
    /** Couleur des particules de l'équipe **/
    public Color[] teamColorsInner { get { return _teamColorsInner; } set { _teamColorsInner = value; } }
    /** Couleur des particules de l'équipe alternatives **/
    public Color[] alternateTeamColorsInner { get { return _alternateTeamColorsInner; } set { _alternateTeamColorsInner = value; } }

    /** Définit si la partie en cours est sur réseau ou non **/
    public bool networkMatch { get { return _networkMatch; } set { _networkMatch = value; } }
    /** En cas de partie réseau, c'est le numéro du joueur actuel **/
    public int networkPlayerIndex { get { return _networkPlayerIndex; } set { _networkPlayerIndex = value; } }
    /** En cas de partie réseau, indique si le joueur actuel est spectateur **/
    public bool isSpectator { get { return _isSpectator; } set { _isSpectator = value; } }

    /// <summary>
    /// Runs in every scene that holds a MatchInfo, so a copy arriving with a reloaded scene finds
    /// the persistent one and destroys itself; only the first instance survives level loads and
    /// keeps the players, colors and flags chosen before.
    /// </summary>
    void Awake() {
        if (FindObjectsOfType<MatchInfo>().Length > 1) {
            Destroy(gameObject);
        } else {
            DontDestroyOnLoad(gameObject);
        }
    }
}
