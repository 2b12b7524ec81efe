/*
 * Keeps reusable prefab instances in static stacks keyed by prefab path, parked under two
 * persistent, inactive, far-off containers: one for world objects, one for UI. Instance rebuilds
 * the containers and dictionary whenever the pool is marked released, so every member reaches
 * initialized state through it. Objects come out by popping or fresh instantiation, can have a Lua
 * script bound on the way, go back into per-file-name group children, can be created ahead of
 * need, and are all destroyed by ReleaseAll.
 */
using UnityEngine;
using System.Collections.Generic;
using XLua;
using System;

public class ObjectPool
{
    /// <summary>
    /// Starts true so the first Instance access builds the pool. ReleaseAll sets it back to true.
    /// </summary>
    private static bool _isRelease = true;

    /// <summary>
    /// Keyed by the prefab path exactly as passed, so the same prefab requested with two different
    /// spellings gets two stacks.
    /// </summary>
    private static Dictionary<string, Stack<GameObject>> _pool;

    private static GameObject _poolContainer;
    private static GameObject _uiPoolContainer;

    private static ObjectPool _instance = null;

    public static ObjectPool Instance
    {
        get
        {
            if (_isRelease)
            {
                Init();
            }

            if (_instance == null)
            {
                _instance = new ObjectPool();
            }
            return _instance;
        }
    }

    private ObjectPool()
    {

    }

    private static void Init()
    {
        _pool = new Dictionary<string, Stack<GameObject>>();
        _poolContainer = new GameObject("PrefabPool");

        //这样子设不会导致lua脚本中的对象的active属性错误，导致内存泄漏
        _poolContainer.transform.position = new Vector3(10000, 10000, 10000);
        _poolContainer.SetActive(false);
        GameObject.DontDestroyOnLoad(_poolContainer);

        // The UI container and each UI group child get RectTransforms sized to the screen as
        // measured at creation time.
        _uiPoolContainer = new GameObject("UiPrefabPool");
        var rt = _uiPoolContainer.AddComponent<RectTransform>();
        _uiPoolContainer.SetActive(false);
        rt.anchoredPosition = new Vector3(10000, 10000, 0);
        rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        GameObject.DontDestroyOnLoad(_uiPoolContainer);

        _isRelease = false;
    }

    public void InitObjectPool()
    {
        if (_isRelease)
        {
            Init();
        }
    }

    /// <summary>
    /// A popped object stays under its inactive container, so it stays hidden until the caller
    /// reparents it. Unity's == treats a destroyed GameObject as null, so a pooled object destroyed
    /// elsewhere is skipped and a new instance is made.
    /// </summary>
    public GameObject OutPool(string prefabName)//原代码返回类型为object类型，现在返回类型改为了GameObject类型,便于lua中直接引用。
    {
        GameObject obj = null;
        if (_pool.ContainsKey(prefabName))
        {
            if (_pool[prefabName].Count > 0)
            {
                obj = _pool[prefabName].Pop();
            }
        }

        // Covers both a missing key and an empty stack. A prefab that fails to load gives null.
        if (obj == null)
        {
            var prefab = ResourceMgr.Instance.LoadPrefab(prefabName);
            obj = prefab == null ? null : GameObject.Instantiate(prefab);
        }

        return obj;
    }

    /// <summary>
    /// 取出物体,可传入lua文件名 加载对应的lua脚本到物体
    /// </summary>
    /// <param name="prefabName"></param>
    /// <param name="luaFile">Resources/：传入lua文件名</param>
    /// <returns></returns>
    public LuaTable OutPool(string prefabName, string luaFile, LuaTable initParam)
    {
        // The script is bound again on every call, including for pooled objects that already carry
        // a LuaBehaviour. Without luaFile the result is null even when an object was produced.
        GameObject obj = OutPool(prefabName);
        if (obj == null)
        {
            _l.w("预制体路径{0}加载为空", prefabName);
            return null;
        }
        LuaBehaviour luaBehaviour = null;
        if (!string.IsNullOrEmpty(luaFile))
        {
            luaBehaviour = obj.GetComponent<LuaBehaviour>();
            if (luaBehaviour == null)
            {
                luaBehaviour = obj.AddComponent<LuaBehaviour>();
            }
            luaBehaviour.BindScript(luaFile, initParam);
        }
        if (_v.isNotNull(luaBehaviour))
        {
            return luaBehaviour.Evn;
        }
        return null;
    }

    public void EnterPool(string prefabName, GameObject obj, bool isUiObject = false)
    {
        if (_pool.ContainsKey(prefabName))
        {
            _pool[prefabName].Push(obj);
        } else
        {
            Stack<GameObject> stack = new Stack<GameObject>();
            stack.Push(obj);
            _pool.Add(prefabName, stack);
        }
        var arr = prefabName.Split('/');
        var prefab_name = arr[arr.Length - 1].Split('.')[0];

        if (isUiObject)
        {
            var childTran = _uiPoolContainer.transform.Find(prefab_name);
            if (!childTran)
            {
                var go = new GameObject(prefab_name);
                var rt = go.AddComponent<RectTransform>();
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                go.transform.SetParent(_uiPoolContainer.transform, false);
                obj.transform.SetParent(go.transform, false);
            }
            else
            {
                obj.transform.SetParent(childTran, false);
            }
        }
        else
        {
            var childTran = _poolContainer.transform.Find(prefab_name);
            if (!childTran)
            {
                var go = new GameObject(prefab_name);
                go.transform.SetParent(_poolContainer.transform, false);
                obj.transform.SetParent(go.transform, false);
            }
            else
            {
                obj.transform.SetParent(childTran, false);
            }
        }

        // With worldPositionStays false above, zeroing the local position places each pooled
        // object at its group's origin, inside the container's far-off position.
        obj.transform.localPosition = Vector3.zero;
    }

    public void PreCreate(string prefabName, string luaFile ="", LuaTable initParam = null, int count=1, bool isUiObject = false )
    {
        // Tops the stack up to count rather than adding count more: with 2 pooled and count 5,
        // three are created. The first prefab that fails to load stops the loop, and the ones
        // already made stay pooled.
        if (count <= 0)
        {
            return;
        }
        if (_pool.ContainsKey(prefabName))
        {
            if (_pool[prefabName].Count >= count)
            {
                return;
            }
        }
        var createCount = count;
        if (_pool.ContainsKey(prefabName))
        {
            createCount = count - _pool[prefabName].Count;
        }
        for (int i = 0; i < createCount; i++)
        {
            var prefab = ResourceMgr.Instance.LoadPrefab(prefabName);
            if (prefab == null)
            {
                _l.w("预制体路径{0}加载为空", prefabName);
                return;
            }
            var gameObject = GameObject.Instantiate(prefab);
            if (!string.IsNullOrEmpty(luaFile))
            {
                var luaBehaviour = gameObject.GetComponent<LuaBehaviour>();
                if (luaBehaviour == null)
                {
                    luaBehaviour = gameObject.AddComponent<LuaBehaviour>();
                }
                luaBehaviour.BindScript(luaFile, initParam);
            }
            EnterPool(prefabName, gameObject, isUiObject);
        }
    }

    /// <summary>
    /// When the stack is not empty, returns the Lua table of the top object without popping it and
    /// without binding luaFile again. Otherwise one instance is created, bound to luaFile, and
    /// pooled as a UI object; a missing luaFile destroys the instance and returns null.
    /// </summary>
    public LuaTable PreCreatView(string prefabName, string luaFile, LuaTable initParam)
    {
        if (_pool.ContainsKey(prefabName) && _pool[prefabName].Count>0)
        {
            _l.l("已存在页面，跳过预创建。{0}", prefabName);
            var gameObject = _pool[prefabName].Peek();
            var luaBehaviour = gameObject.GetComponent<LuaBehaviour>();
            return luaBehaviour.Evn;
        }
        var prefab = ResourceMgr.Instance.LoadPrefab(prefabName);
        if (prefab == null)
        {
            _l.e("预制体路径{0}加载为空", prefabName);
            return null;
        }
        var instanceGameObject = GameObject.Instantiate(prefab);
        if (string.IsNullOrEmpty(luaFile))
        {
            _l.e("预创建{0}界面需要传入lua脚本参数", prefabName);
            GameObject.Destroy(instanceGameObject);
            return null;
        }
        var behaviour = instanceGameObject.GetComponent<LuaBehaviour>();
        if (behaviour == null)
        {
            behaviour = instanceGameObject.AddComponent<LuaBehaviour>();
        }
        behaviour.BindScript(luaFile, initParam);
        if (_v.isNotNull(behaviour))
        {
            EnterPool(prefabName, instanceGameObject, true);
            return behaviour.Evn;
        }
        return null;
        
    }

    /// <summary>
    /// Entries already destroyed elsewhere compare equal to null and are skipped. Unity defers
    /// Destroy to the end of the frame, but the dictionary is dropped at once, and _isRelease makes
    /// the next Instance access rebuild everything.
    /// </summary>
    public void ReleaseAll()
    {
        foreach (var entry in _pool)
        {
            var stack = entry.Value;
            while (stack.Count > 0)
            {
                var obj = stack.Pop();
                if (obj != null)
                {
                    GameObject.Destroy(obj);
                }
            }
            stack.Clear();
        }

        _pool.Clear();
        _pool = null;
        if (_poolContainer)
        {
            GameObject.Destroy(_poolContainer);
        }
        if (_uiPoolContainer)
        {
           GameObject.Destroy(_uiPoolContainer); 
        }
        _isRelease = true;
    }
}
