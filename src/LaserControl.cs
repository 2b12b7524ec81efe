/*
 * Only holds a laser's active flag and its blast effect prefab name.
 */
using UnityEngine;

public class LaserControl : MonoBehaviour
{
    public bool isActive = false;
    public string blastPfbName;
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
