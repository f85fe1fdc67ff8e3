/*
 * Exposes a per-object team id, which stays -1 unless set.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour 
{
    [SerializeField]
    private int _idTeam = -1;

    public int idTeam
    {
        get
        {
            return _idTeam;
        }
    }
}
