/*
 * A pickup that a ship collects by touching it. The server, or a game with no network running,
 * detects the contact, tells the other peers through the Take RPC and hides the pickup. It then
 * either applies and removes the effect at once, or stores itself as the ship's held bonus. While
 * _activated is set, Update accumulates time until _time is reached and then calls UnapplyEffect.
 * Untaken pickups copy one shared rotation every frame.
 */
using UnityEngine;

public abstract class BonusBase : MonoBehaviour{

    /// <summary>
    /// Shared by every untaken pickup so they all turn in step; BonusManager.Update rewrites it
    /// each frame.
    /// </summary>
    public static Quaternion globalRotation = Quaternion.identity;


    [SerializeField]
    protected float _time = 5f;
    [SerializeField]
    protected bool 
        _instantEffect;

    protected float _timer ;
    protected bool  _taken,
                    _activated;
    protected BonusType _type;

    public BonusType type
    {
        get
        {
            return _type;
        }
    }

    private NetworkView _networkView;

    private void Awake()
    {
        _networkView = GetComponent<NetworkView>();
        // The view observes this component so network state for the pickup is routed here.
        _networkView.observed = this;
    }

    private void Update()
    {
        if (_activated)
        {
            _timer += Time.deltaTime;
            // _timer is not reset here, so with _time at 5 UnapplyEffect runs on the first frame
            // where the accumulated time reaches 5 seconds.
            if (_timer >= _time)
                UnapplyEffect();
        }
        else if(!_taken)
        {
            transform.rotation = globalRotation;

        }
    }

    public abstract void ApplyEffect(ShipFunctions sf);
    public abstract void UnapplyEffect();

    private void OnTriggerEnter(Collider col)
    {
        // Clients never decide a pickup; _taken stops a second ship from taking the same one.
        if(!(Network.isClient) && col.tag== "Ship" && !_taken)
        {
            // Only a server has peers to inform; a game with no network skips the RPC.
            if(Network.isServer)
                _networkView.RPC("Take", RPCMode.Others, col.GetComponent<NetworkView>().viewID);

            _taken = true;

            GetComponent<Collider>().enabled = false;
            GetComponent<Renderer>().enabled = false;
            // The first child is expected to carry the pickup's Light.
            transform.GetChild(0).GetComponent<Light>().enabled = false;

            if (_instantEffect)
            {
                ApplyEffect(col.GetComponent<ShipFunctions>());
                UnapplyEffect();
            }
            else
            {
                ShipFunctions sf = col.GetComponent<ShipFunctions>();
                // A ship holds at most one bonus, so a second non-instant pickup touched while
                // holding one is destroyed.
                if (sf.currentBonus == null)
                    sf.currentBonus = this;
                else
                    Destroy(this.gameObject);
            }

        }
    }

    /// <summary>
    /// Repeats the server's pickup on the other peers, finding the ship through its network view
    /// id.
    /// </summary>
    [RPC]
    private void Take(NetworkViewID id)
    {
        _taken = true;
        GetComponent<Collider>().enabled = false;
        GetComponent<Renderer>().enabled = false;
        transform.GetChild(0).GetComponent<Light>().enabled = false;
        if (_instantEffect)
        {
            ApplyEffect(NetworkView.Find(id).gameObject.GetComponent<ShipFunctions>());
            UnapplyEffect();
        }
        else
        {
            ShipFunctions sf = NetworkView.Find(id).gameObject.GetComponent<ShipFunctions>();
            if (sf.currentBonus == null)
                sf.currentBonus = this;
            else
                Destroy(this.gameObject);
        }
    }
}
