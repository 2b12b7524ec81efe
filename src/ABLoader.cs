using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// AB 加载状态事件
/// </summary>
public enum ABLoaderState : int
{
    Ready = 1,
    Loading = 2,
    Complete = 4,
    Fail = 8,
}

/// <summary>
/// AB 加载器
/// <para>负责 AB 资源加载与卸载，不包括资源转换</para>
/// </summary>
public class ABLoader
{
    /// <summary>
    /// AB 名称
    /// </summary>
    string name;
    /// <summary>
    /// AB 存放目录
    /// </summary>
    string resPath;
    /// <summary>
    /// 资源加载完成回调
    /// </summary>
    Action<bool> complete;
    /// <summary>
    /// 资源加载进度回调
    /// </summary>
    Action<float> progress;
    /// <summary>
    /// AB 加载器任务状态
    /// </summary>
    ABLoaderState state;
    /// <summary>
    /// 保存 AB
    /// </summary>
    AssetBundle ab;
    /// <summary>
    /// AB 加载异步请求
    /// </summary>
    AssetBundleCreateRequest request;

    /// <summary>
    /// AB 名
    /// </summary>
    public string Name
    {
        get { return name; }
    }

    /// <summary>
    /// AB
    /// </summary>
    public AssetBundle Bundle
    {
        get { return ab; }
    }

    public ABLoader(string name, string resPath, Action<bool> callback, Action<float> progress = null)
    {
        this.name = name;
        this.resPath = resPath;
        this.complete = callback;
        this.progress = progress;
        this.state = ABLoaderState.Ready;
    }

    /// <summary>
    /// 同一 AB 再次请求时追加回调
    /// </summary>
    public void AddCallback(Action<bool> callback, Action<float> progress)
    {
        this.complete += callback;
        this.progress += progress;
    }

    public ABLoader(string name, string resPath)
    {
        this.name = name;
        this.resPath = resPath;
        this.state = ABLoaderState.Ready;
    }

    /// <summary>
    /// 异步加载
    /// </summary>
    public void StartLoadAsync()
    {
        _l.l("加载ab，name:{0}, path:{1}", name, resPath);
        this.request = AssetBundle.LoadFromFileAsync(resPath, 0, 32);
    }

    /// <summary>
    /// 同步加载
    /// </summary>
    public IEnumerator StartLoadSync()
    {
        _l.l("加载ab，name:{0}, path:{1}", name, resPath);
        this.request = AssetBundle.LoadFromFileAsync(resPath, 0, 32);
        yield return request;
        ab = request.assetBundle;
    }

    /// <summary>
    /// 更新 AB 加载器状态
    /// </summary>
    public ABLoaderState UpdateState()
    {
        if (this.request != null)
        {
            /// 加载完成
            if (this.request.isDone)
            {
                this.ab = this.request.assetBundle;
                if (this.ab != null)
                {
                    this.request = null;
                    this.state = ABLoaderState.Complete;
                    _l.l("AssetBundle = {0} 加载成功", name);
                }
                else
                {
                    this.request = null;
                    this.complete?.Invoke(false);
                    this.state = ABLoaderState.Fail;
                    _l.e("AssetBundle = {0} 加载失败", name);
                }
            }
            /// 加载中
            else
            {
                this.progress?.Invoke(request.progress);
                this.state = ABLoaderState.Loading;
            }
        }
        return this.state;
    }

    public void CallFinish()
    {
        this.progress?.Invoke(1);
        this.complete?.Invoke(true);
    }

    /// <summary>
    /// 获取 AB 中所有资源名列表
    /// </summary>
    public string[] GetAllAssetNames()
    {
        return this.ab.GetAllAssetNames();
    }

    /// <summary>
    /// 卸载 AB
    /// </summary>
    public void Unload()
    {
        this.ab.Unload(false);
    }

    public override string ToString()
    {
        return name;
    }
}
