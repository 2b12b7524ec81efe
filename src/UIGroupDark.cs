/*
 * Lets Lua switch a UI hierarchy between its normal colors and a darkened version. On first use it
 * snapshots the color of every Image, Text, Outline, Shadow, ParticleSystem start color and Spine
 * SkeletonGraphic under the object, storing each original next to a copy with red, green and blue
 * halved. SetGroupDark and SetGroupNormal then write one side of those pairs back. Initialization
 * runs once, from Awake, Start or either setter, whichever comes first.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// UI组件可调用的接口库
/// 组件命名方式为: UI+功能描述 
/// 注意: 1.组件功能与组件类名字保持一致
///       2.组件成员命名要规范，以便为代码开发人员理解代码带来便利
///       3.组件不允许是静态成员
/// </summary>
[LuaCallCSharp]
public class UIGroupDark : MonoBehaviour
{
    /// <summary>
    /// Each array holds the original color at index 0 and the darkened one at index 1.
    /// </summary>
    Dictionary<Image, Color[]> imageColorMap = new Dictionary<Image, Color[]>();
    Dictionary<Text, Color[]> textColorMap = new Dictionary<Text, Color[]>();
    Dictionary<Outline, Color[]> outlineColorMap = new Dictionary<Outline, Color[]>();
    Dictionary<Shadow, Color[]> shadowColorMap = new Dictionary<Shadow, Color[]>();
    Dictionary<ParticleSystem, ParticleSystem.MinMaxGradient[]> particleColorMap = new Dictionary<ParticleSystem, ParticleSystem.MinMaxGradient[]>();
    Dictionary<Spine.Unity.SkeletonGraphic, Color[]> spineColorMap = new Dictionary<Spine.Unity.SkeletonGraphic, Color[]>();
    /// <summary>
    /// Guards InitGroupDark, since Dictionary.Add would throw on a second pass over the same
    /// components.
    /// </summary>
    bool isInited = false;

    private void Start()
    {
        if (!isInited)
            InitGroupDark();
    }

    private void Awake()
    {
        if (!isInited)
            InitGroupDark();
    }

    /// <summary>
    /// Only components present at this moment are captured, and GetComponentsInChildren skips
    /// inactive children by default, so anything added or activated later is never darkened.
    /// Because Outline derives from Shadow, outlines land in both the outline and shadow maps with
    /// the same pair. Example: (0.8, 0.6, 0.4, 1) becomes (0.4, 0.3, 0.2, 1); alpha is kept.
    /// </summary>
    void InitGroupDark() 
    {
        var imageList = gameObject.GetComponentsInChildren<Image>();
        for (int i = 0; i < imageList.Length; i++)
        {
            var color = imageList[i].color;
            Color colorDark = new Color(color.r / 2, color.g / 2, color.b / 2, color.a);
            imageColorMap.Add(imageList[i], new Color[2] { color, colorDark });
        }
        var textList = gameObject.GetComponentsInChildren<Text>();
        for (int i = 0; i < textList.Length; i++)
        {
            var color = textList[i].color;
            Color colorDark = new Color(color.r / 2, color.g / 2, color.b / 2, color.a);
            textColorMap.Add(textList[i], new Color[2] { color, colorDark });
        }
        var outlineList = gameObject.GetComponentsInChildren<Outline>();
        for (int i = 0; i < outlineList.Length; i++)
        {
            var color = outlineList[i].effectColor;
            Color colorDark = new Color(color.r / 2, color.g / 2, color.b / 2, color.a);
            outlineColorMap.Add(outlineList[i], new Color[2] { color, colorDark });
        }
        var shadowList = gameObject.GetComponentsInChildren<Shadow>();
        for (int i = 0; i < shadowList.Length; i++)
        {
            var color = shadowList[i].effectColor;
            Color colorDark = new Color(color.r / 2, color.g / 2, color.b / 2, color.a);
            shadowColorMap.Add(shadowList[i], new Color[2] { color, colorDark });
        }
        var particleList = gameObject.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particleList.Length; i++)
        {
            var color = particleList[i].main.startColor;
            // Only the gradient's single color value is darkened, so the dark version is always a
            // constant color whatever start-color mode the system used.
            ParticleSystem.MinMaxGradient colorDark = new ParticleSystem.MinMaxGradient(new Color(color.color.r / 2, color.color.g / 2, color.color.b / 2, color.color.a));
            particleColorMap.Add(particleList[i], new ParticleSystem.MinMaxGradient[2] { color, colorDark });
        }
        var spineList = gameObject.GetComponentsInChildren<Spine.Unity.SkeletonGraphic>();
        for (int i = 0; i < spineList.Length; i++)
        {
            var color = spineList[i].color;
            Color colorDark = new Color(color.r / 2, color.g / 2, color.b / 2, color.a);
            spineColorMap.Add(spineList[i], new Color[2] { color, colorDark });
        }
        isInited = true;
    }

    public void SetGroupDark()
    {
        if (!isInited)
            InitGroupDark();
        foreach (var item in imageColorMap)
        {
            item.Key.color = item.Value[1];
        }
        foreach (var item in textColorMap)
        {
            item.Key.color = item.Value[1];
        }
        foreach (var item in outlineColorMap)
        {
            item.Key.effectColor = item.Value[1];
        }
        foreach (var item in shadowColorMap)
        {
            item.Key.effectColor = item.Value[1];
        }
        foreach (var item in particleColorMap)
        {
            // main is a struct wrapper, but setting startColor through the copy still writes to
            // the particle system.
            var main = item.Key.main;
            main.startColor = item.Value[1];
        }
        foreach (var item in spineColorMap)
        {
            item.Key.color = item.Value[1];
        }
    }

    /// <summary>
    /// Restores the colors captured at init, so any color changes made after init are overwritten.
    /// </summary>
    public void SetGroupNormal()
    {
        if (!isInited)
            InitGroupDark();
        foreach (var item in imageColorMap)
        {
            item.Key.color = item.Value[0];
        }
        foreach (var item in textColorMap)
        {
            item.Key.color = item.Value[0];
        }
        foreach (var item in outlineColorMap)
        {
            item.Key.effectColor = item.Value[0];
        }
        foreach (var item in shadowColorMap)
        {
            item.Key.effectColor = item.Value[0];
        }
        foreach (var item in particleColorMap)
        {
            var main = item.Key.main;
            main.startColor = item.Value[0];
        }
        foreach (var item in spineColorMap)
        {
            item.Key.color = item.Value[0];
        }
    }
}
