/*
 * A bonus that, when applied, spawns the mine prefab at the ship's position and rotation and gives
 * the mine the ship's colour and team id. Removal only unlists the bonus and destroys its object.
 * BonusSpawner supplies the prefab through minePrefab when it adds this component.
 */
using UnityEngine;

public class Mine : BonusBase {

    [SerializeField]
    private GameObject _minePrefab;

    public GameObject minePrefab { set { _minePrefab = value; } }
    private ShipFunctions _owner;

    private void Start()
    {
        _type = BonusType.Mine;
        _time = 0;
    }

    public override void ApplyEffect(ShipFunctions sf)
    {
        _activated = true;
        // _minePrefab must be assigned before ApplyEffect runs, or there is nothing to
        // instantiate.
        GameObject go = Instantiate(_minePrefab, sf.transform.position, sf.transform.rotation) as GameObject;
        MineFunctions m = go.GetComponent<MineFunctions>();
        m.color = sf.color;
        m.teamId = sf.idTeam;
        _owner = sf;
    }

    public override void UnapplyEffect()
    {
        _owner.appliedBonuses.Remove(this);
        Destroy(this.gameObject);
    }

}
