// Stand-in for the Unity Logs Viewer plug-in's Reporter (the on-screen log window).
using UnityEngine;

public class Reporter : MonoBehaviour
{
    /// <summary>True while the log window is shown.</summary>
    public bool show;

    // The log window outlives the scene that made it.
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void doShow()
    {
        show = true;
        Debug.Log("Reporter: log window shown");
    }
}
