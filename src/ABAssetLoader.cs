/*
 * Wraps one asset path inside an already-loaded AssetBundle and loads it either synchronously,
 * returning the object, or by storing an AssetBundleRequest that the caller then polls through
 * UpdateState. For sub-asset loads, the wanted name and a flag are saved so that UpdateState knows
 * to search request.allAssets by name rather than take request.asset. The complete callback is
 * invoked only from UpdateState, once the request is done.
 */
using UnityEngine;
using System;

/// <summary>
/// AB 资源加载器
/// 通过 AssetBundle.LoadAsset 加载资源，如果加载不到则通过 AssetBundle.LoadAssetWithSubAssets 加载。
/// </summary>
public class ABAssetLoader
{
    /// <summary>
    /// 资源路径
    /// </summary>
    string assetPath;
    /// <summary>
    /// AB
    /// </summary>
    AssetBundle ab;
    /// <summary>
    /// 资源加载完成回调
    /// </summary>
    Action<UnityEngine.Object> complete;
    /// <summary>
    /// 资源加载状态
    /// </summary>
    AssetLoaderState state;
    /// <summary>
    /// 是否加载子资源
    /// </summary>
    bool isLoadSubAsset;
    /// <summary>
    /// 异步加载请求
    /// </summary>
    AssetBundleRequest request;
    /// <summary>
    /// 子资源名
    /// </summary>
    string subAssetName = string.Empty;

    /// <summary>
    /// Starts in Ready with no pending request; with a null ab every load method does nothing, so
    /// the sync loads return null and state stays Ready.
    /// </summary>
    public ABAssetLoader(string assetPath, AssetBundle ab, Action<UnityEngine.Object> complete = null)
    {
        this.assetPath = assetPath;
        this.ab = ab;
        this.complete = complete;
        this.state = AssetLoaderState.Ready;
        this.isLoadSubAsset = false;
        this.request = null;
    }

    /// <summary>
    /// 加载资源 
    /// </summary>
    public T LoadAsset<T>() where T : UnityEngine.Object
	{
        T asset = default(T);
        Type type = typeof(T);
        if (this.ab != null)
        {
            try
            {
                // The as T cast yields null instead of throwing on a type mismatch; state becomes
                // Complete whenever the call does not throw.
                asset = this.ab.LoadAsset(this.assetPath, type) as T;
				this.state = AssetLoaderState.Complete;

			}
            catch (Exception e)
            {
                this.state = AssetLoaderState.Fail;
                _l.e("loadAssets Fail. msg:{0},path:{1},type:{2}", e.Message, this.assetPath, type.FullName);
            }
        }
        return asset;
    }

    /// <summary>
    /// 加载资源
    /// </summary>
    public void LoadAssetAsync<T>() where T : UnityEngine.Object
	{
		if (this.ab != null)
		{
            // Only stores the request; results arrive when UpdateState sees isDone.
            this.request = this.ab.LoadAssetAsync<T>(this.assetPath);
		}
	}

	/// <summary>
	/// 加载子资源（合图集里面的子图）
	/// </summary>
	public T LoadSubAsset<T>(string assetName) where T : UnityEngine.Object
	{
        T asset = default(T);
        if (this.ab != null)
		{
            try
			{
                this.state = AssetLoaderState.Loading;
                // Returns the main asset plus its sub-objects, such as the sprites of an atlas;
                // the loop keeps the first whose name equals assetName with a case-sensitive
                // match.
                UnityEngine.Object[] assets = this.ab.LoadAssetWithSubAssets(this.assetPath, typeof(T));
                foreach (var item in assets)
				{
					if (item.name.Equals(assetName))
					{
                        asset = item as T;
						break;
					}
				}
				// An unmatched name leaves asset null, recorded as Fail.
				if (asset != null)
				{
	                this.state = AssetLoaderState.Complete;
				}
				else
				{
                    this.state = AssetLoaderState.Fail;
					_l.e("没加载到", assetName);
				}
			}
			catch (Exception e)
			{
                this.state = AssetLoaderState.Fail;
				_l.e("加载失败:{0},assetPath:{1},assetName:{2}", e.Message, this.assetPath, assetName);

			}
		}
		return asset;
	}

	/// <summary>
	/// 加载子资源（合图集里面的子图）
	/// </summary>
	public void LoadSubAssetAsync<T>(string assetName) where T : UnityEngine.Object
	{
		if (this.ab != null)
		{
            this.request = this.ab.LoadAssetWithSubAssetsAsync<T>(this.assetPath);
            this.subAssetName = assetName;
            this.isLoadSubAsset = true;
		}
	}

    /// <summary>
    /// 更新资源加载器状态
    /// </summary>
    public AssetLoaderState UpdateState()
	{
        // Returns the stored state unchanged until the request finishes. Clearing request before
        // invoking complete makes the callback fire once per load.
        if (this.request != null && this.request.isDone)
		{
            UnityEngine.Object asset = null;
            if (this.isLoadSubAsset)
            {
                UnityEngine.Object[] objs = request.allAssets;
	            foreach (var item in objs)
	            {
	                if (item.name.Equals(subAssetName))
	                {
	                    asset = item;
	                    break;
	                }
	            }	
            }
            else
            {
                asset = request.asset;
            }
            if(asset != null)
            {
		        this.request = null;
	            this.complete?.Invoke(asset);
	            this.state = AssetLoaderState.Complete;
            }
            else
            {
            	this.request = null;
                this.complete?.Invoke(null);
                this.state = AssetLoaderState.Fail;
                _l.e("Asset = {0} 加载失败", this.assetPath);
            }
		}
        return this.state;
	}
}
