/*
 * Only in the macOS editor, looks up each child renderer's material shaders again by name and
 * assigns the result back. Renderers are gathered in Awake and the shaders are swapped in Start.
 */
using UnityEngine;

/**
 * 类作用说明：     在没有使用AssetBundle资源时，如果场景中的Shader是RunTime动态创建的，而非目标平台中直接Apply。那么就需要重新创建材质
 */
public class ReApplyShaders : MonoBehaviour
{
    // Reacquire all Shaders.
    Renderer[] renderers;
    Material[] materials;
    string[] shaders;
    void Awake()
    {
        renderers = this.GetComponentsInChildren<Renderer>();
    }

    void Start()
    {
        // All other platforms keep their materials unchanged.
        if (Application.platform != RuntimePlatform.OSXEditor) {
            return;
        }
        foreach (Renderer target in renderers) {
            // cash
            materials = target.materials;
            // The names are read first and the shaders assigned in a second pass over the same
            // material array.
            shaders = new string[materials.Length];
            for (int i = 0; i < materials.Length; i++) {
                // cash
                shaders[i] = materials[i].shader.name;
            }

            // Reapply.
            for (int i = 0; i < materials.Length; i++) {
                materials[i].shader = Shader.Find(shaders[i]);
            }
        }
    }
}
