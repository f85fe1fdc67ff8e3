/*
 * Shows on a GUIText either the frame rate or three memory figures from the profiler, refreshed
 * every frame. The fps flag picks which one.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    [SerializeField]
    private GUIText myText;
    public bool fps;
    void Start()
    {
        if (myText == null)
            myText = GetComponent<GUIText>();
    }

    void Update()
    {
        if (fps)
            myText.text = ((int)(1 / Time.deltaTime)).ToString();
        else
            myText.text = "Allocated : " + ((UnityEngine.Profiler.GetTotalAllocatedMemory() / 1048576u).ToString() + "MB\r\nReserved : " + (UnityEngine.Profiler.GetTotalReservedMemory() / 1048576u).ToString() + "MB\r\nUnused : " + (UnityEngine.Profiler.GetTotalUnusedReservedMemory() / 1048576u).ToString() + "MB");
    }
}
