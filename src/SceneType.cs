/**
 * 启动场景的类型，ToString() 后传给 Lua
 */
public enum SceneType
{
    LOGIN,
    LOADING
}
