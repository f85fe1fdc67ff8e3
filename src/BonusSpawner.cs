/*
 * While this peer is not a network client, it counts time whenever no bonus is waiting. After
 * _spawnDelta seconds it spawns a bonus object at the spawner, picks one of six bonus types at
 * random and adds the matching component. On a server the object is network-instantiated, and an
 * RPC tells other peers which component to add to their copy. A ship entering the trigger marks
 * the bonus taken, which starts the timer again.
 */
using UnityEngine;

public class BonusSpawner : MonoBehaviour {

    [SerializeField]
    private float _spawnDelta = 15;

    [SerializeField]
    private GameObject _bonusBase;

    [SerializeField]
    private GameObject _minePrefab;

    private float _timer;
    private NetworkView _networkView;
    /// <summary>
    /// Starts true so the timer runs from the start and the first bonus appears after _spawnDelta
    /// seconds (15 by default).
    /// </summary>
    private bool _bonusTaken = true;

    public bool bonusTaken { get { return _bonusTaken; } }

    void Start() {
        _networkView = GetComponent<NetworkView>();
    }

    void Update()
    {
        if (!Network.isClient)
        {
            if (_bonusTaken)
                _timer += Time.deltaTime;
            // The timer is reset on spawn and stays at 0 until the bonus is taken, so the delay
            // counts from pickup, not from the previous spawn.
            if (_timer >= _spawnDelta)
            {
                _bonusTaken = false;
                _timer = 0;
                GameObject go;
                if (Network.isServer)
                    go = Network.Instantiate(_bonusBase, transform.position, BonusBase.globalRotation, 0) as GameObject;
                else
                    go = Instantiate(_bonusBase, transform.position, BonusBase.globalRotation) as GameObject;
                // Integer Random.Range excludes the maximum, so this gives 0 to 5; a value
                // matching no switch case adds no component.
                BonusType bType = (BonusType)Random.Range(0, 6);
                AddComponentToBonus(bType, go);
                if (Network.isServer)
                    _networkView.RPC("AddComponentToBonusRPC", RPCMode.Others, go.GetComponent<NetworkView>().viewID, (int)bType);
            }
        }
    }

    [RPC]
    void OnTriggerEnter(Collider col) {
        if (!Network.isClient && col.tag == "Ship" && !bonusTaken)
            this._bonusTaken = true;
    }

    private void AddComponentToBonus(BonusType bonus, GameObject go)
    {
        switch (bonus)
        {
            case BonusType.BouncingFire:
                go.AddComponent<BouncingFire>();
                break;
            case BonusType.DoubleFire:
                go.AddComponent<DoubleFire>();
                break;
            case BonusType.GigaLaser:
                go.AddComponent<GigaLaser>();
                break;
            case BonusType.Mine:
                Mine m = go.AddComponent<Mine>();
                m.minePrefab = _minePrefab;
                break;
            case BonusType.SuperSpeed:
                go.AddComponent<SuperSpeed>();
                break;
            case BonusType.TripleFire:
                go.AddComponent<TripleFire>();
                break;
            default:
                break;
        }
    }

    [RPC]
    void AddComponentToBonusRPC(NetworkViewID id, int com)
    {
        // The id must already resolve on this peer, meaning the network-instantiated object has to
        // exist before this call arrives.
        AddComponentToBonus((BonusType)com, NetworkView.Find(id).gameObject);
    }

}
