/*
 * Gathers every BonusSpawner in the scene once, at Start; until then the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonusList : MonoBehaviour {
    private List<BonusSpawner> _bonus = new List<BonusSpawner>();
    public List<BonusSpawner> bonus {
        get {
            return _bonus;
        }

    }

    // Use this for initialization
    void Start() {
        List<BonusSpawner> bonusList = new List<BonusSpawner>(GameObject.FindObjectsOfType<BonusSpawner>());
        _bonus = bonusList;
    }
}
