-- Entry script that LuaMgr requires: the globals the C# side calls, each only logging that it ran.

-- LuaMgr.Init, once main is loaded.
function appInit(arg)
    CS.LuaCall.Log("main.lua appInit")
end

-- StartScene, for a scene other than LOADING; sceneType is the SceneType name.
function main(sceneType)
    CS.LuaCall.Log("main.lua main " .. tostring(sceneType))
end

-- StartScene, for the LOADING scene.
function loadingScene(sceneType)
    CS.LuaCall.Log("main.lua loadingScene " .. tostring(sceneType))
end

-- LuaMgr.Call2Lua: data.funName names the event (backKey, screenTouch, appFocus, platformCallback, ...).
function CSCallLuaFun(data)
    CS.LuaCall.Log("main.lua CSCallLuaFun " .. tostring(data.funName))
end

-- NotifyCenter: a message from the game server (moduleId, actionId, msgId and the message's fields).
function netReceiveHandle(data)
    CS.LuaCall.Log(string.format("main.lua netReceiveHandle module %s action %s msg %s",
        tostring(data.moduleId), tostring(data.actionId), tostring(data.msgId)))
end
