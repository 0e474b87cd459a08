using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HideChildGameObjects : MonoBehaviour
{
    public List<Transform> objectsToHide = new List<Transform>();
    public bool hidden = true;
    void Start()
    {
        hidden = true;
        HideYoKids();
    }
    void OnValidate()
    {
        HideYoKids();
    }

    /// <summary>
    /// Runs on Start and on every inspector change. While hidden, direct children are hidden in the
    /// hierarchy outside the launcher scenes; otherwise their hideFlags are set to None.
    /// </summary>
    void HideYoKids()
    {
        // Only direct children are touched, not deeper descendants.
        transform.gameObject.hideFlags = HideFlags.None;

        if (hidden)
        {
            if (SceneManager.GetActiveScene().name != "Launcher")
            {
                if (SceneManager.GetActiveScene().name != "GameIsland")
                { 
                    if(SceneManager.GetActiveScene().name != "Esports Launcher")
                    {
                        for (int i = 0; i < transform.childCount; i++)
                        {
                            transform.GetChild(i).hideFlags = HideFlags.HideInHierarchy;
                        }
                        return;
                    }
                }
            }
        }

        //load it back anyway
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).hideFlags = HideFlags.None;
        }
    }
}
