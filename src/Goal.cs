/*
 * Acts as the trigger for one team's goal. When the ball enters, team (_idTeam + 1) % 2 scores, so
 * team 0's goal scores for team 1 and the reverse. The ball is then sent back to its start.
 */
using UnityEngine;

public class Goal : MonoBehaviour
{
    [SerializeField] int _idTeam;
    BallBehaviour _cachedBall;

    public int idTeam
    {
        get { return _idTeam; }
        set { _idTeam = value; }
    }

	void Start ()
    {
        _cachedBall = MatchManager.self.ball.GetComponent<BallBehaviour>();
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.tag == "Ball")
        {
            MatchManager.self.Score((_idTeam + 1) % 2);
            _cachedBall.ResetPosition();
        }
    }
}
