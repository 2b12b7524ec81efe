using System;
using UnityEngine;

/// <summary>
/// The Lua side assigns these delegates. Each callback runs once per matching Unity event while it
/// is non-null.
/// </summary>
public class UpdateListener : MonoBehaviour
{
    public Action luaUpdate = null;
    public Action luaFixedUpdate = null;
    public Action luaLateUpdate = null;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // A null delegate means no Lua handler, so nothing runs.
        if (luaUpdate != null)
            luaUpdate();
    }

    void FixedUpdate()
    {
        if (luaFixedUpdate != null)
            luaFixedUpdate();
    }

    void LateUpdate()
    {
        if (luaLateUpdate != null)
            luaLateUpdate();
    }
}
