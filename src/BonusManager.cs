/*
 * Shows each real player's held bonus as an icon parented to the main camera. Start builds one
 * material per bonus type for each team, tinted with that team's alternate color, plus a
 * transparent material for no bonus. It then starts a coroutine that waits for spawning to finish
 * and creates one display per real player. Once those lists are filled, Update walks the players
 * in the same order, showing the icon and playing the type's sound when a bonus appears and
 * clearing it when none is held. Update also drives the shared pickup rotation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BonusManager : MonoBehaviour {

    [SerializeField]
    private GameObject _bonusDisplayPrefab;
    [SerializeField]
    private Texture[] _bonusTextures = new Texture[6];
    [SerializeField]
    private AudioClip[] _bonusSound = new AudioClip[6];
    [SerializeField]
    private AudioSource _bonusSource;
    [SerializeField]
    private Material _bonusMat;

    private List<GameObject> _bonusDisplay = new List<GameObject>();
    private List<GameObject> _bonusDisplayRect = new List<GameObject>();
    private List<Material> _teamOneBonus = new List<Material>();
    private List<Material> _teamTwoBonus = new List<Material>();

    private float _timer;
    private bool _listSet;
    private Material _noBonus;


    void Start()
    {
        // Lists are indexed by (int)BonusType, so the texture and sound arrays must follow the
        // same type order.
        for (int i = 0; i < 6; i++)
        {
            var mat = new Material(_bonusMat);
            mat.color = MatchManager.self.infos.alternateTeamColors[0];
            mat.mainTexture = _bonusTextures[i];
            _teamOneBonus.Add(mat);
            mat = new Material(_bonusMat);
            mat.color = MatchManager.self.infos.alternateTeamColors[1];
            mat.mainTexture = _bonusTextures[i];
            _teamTwoBonus.Add(mat);
        }
        _noBonus = new Material(_bonusMat);
        // A 1x1 fully transparent texture, so the no-bonus icon draws nothing.
        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, new Color(0, 0, 0, 0f));
        tex.Apply();
        _noBonus.mainTexture = tex;
        StartCoroutine(SetList());
    }

    void Update(){
        if(_listSet){
            // i indexes the displays by player position, so realPlayers must keep the order and
            // count it had when SetList ran.
            int i = 0;
            foreach(ShipController sc in MatchManager.self.ships.realPlayers){
                if(sc.functions.currentBonus != null){
                    // Bonus rect is not visible
                    if(!_bonusDisplayRect[i].activeSelf) {
                        _bonusDisplayRect[i].SetActive(true);
                        if(sc.functions.idTeam == 0)
                            _bonusDisplay[i].GetComponent<Renderer>().sharedMaterial = _teamOneBonus[(int)sc.functions.currentBonus.type];
                        else
                            _bonusDisplay[i].GetComponent<Renderer>().sharedMaterial = _teamTwoBonus[(int)sc.functions.currentBonus.type];

                        _bonusSource.PlayOneShot(_bonusSound[(int)sc.functions.currentBonus.type]);
                    }
                        
                }
                else{
                    // Bonus rect is visible
                    if (_bonusDisplayRect[i].activeSelf)
                    {
                        _bonusDisplayRect[i].SetActive(false);
                    }
                    _bonusDisplay[i].GetComponent<Renderer>().sharedMaterial = _noBonus;
                }
                i++;
            }
        }

        // 15 degrees per second about z; at Time.time 6 the pickups sit at 90 degrees.
        BonusBase.globalRotation = Quaternion.Euler(0, 0, Time.time * 15f);
    }

    private IEnumerator SetList(){
        // Polls once per frame until spawning ends, so the player list is complete.
        while(!MatchManager.self.spawnEnd)
            yield return null;

        int length = MatchManager.self.ships.realPlayers.Count;
        for (int i = 0; i < length; i++)
        {
            // Instanciate the ui prefab
            GameObject go = Instantiate(_bonusDisplayPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            // Set the parent
            go.transform.parent = Camera.main.transform;
            // Set the position


            if (length == 1)
            {
                // A single display is centered.
                go.transform.localPosition = new Vector3(0f, -2.9f, 6f);
            }
            else
            {
                // Displays spread evenly from -5.5 to 5.5 in camera space; with three players x is
                // -5.5, 0 and 5.5.
                go.transform.localPosition = new Vector3(i * (11f / (length-1)) - 5.5f, -2.9f, 6f);
            }
                

            // Get the bonus display
            GameObject child = go.transform.FindChild("Bonus").gameObject;
            // Change bonus color
            Color col = MatchManager.self.ships.realPlayers[i].functions.color;
            go.GetComponent<Renderer>().material.color = col;
            // Set player text
            my3DText t = go.transform.FindChild("Player").GetComponent<my3DText>();
            // Labels are shown only when several players share the screen.
            if(length>1){
                t.TextColor = col;
                // Keyboard gets "kb"; other control types print their enum value plus one, so
                // value 0 gives "p1".
                if (MatchManager.self.ships.realPlayers[i].controlType == PlayerControl.Keyboard)
                    t.Text = "kb";
                else
                    t.Text = "p" + Convert.ToInt32(MatchManager.self.ships.realPlayers[i].controlType + 1);
            }
            else{
                t.Text = string.Empty;
            }

            _bonusDisplay.Add(child);
            _bonusDisplayRect.Add(go);
        }

        // Set last so Update never indexes the lists before they are filled.
        _listSet = true;
    }
}
