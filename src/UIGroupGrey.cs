/*
 * Lets Lua switch a UI hierarchy to greyscale and back. Text, Outline and Shadow colors are
 * snapshotted once alongside a grey copy, while Images are not recorded but greyed by swapping in
 * a material built from the "Frame/UI/Grey" shader. Each setter re-queries the children and only
 * recolors text and effect components found in the snapshot maps.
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
public class UIGroupGrey : MonoBehaviour
{
    Dictionary<Component, Color[]> textColorMap = new Dictionary<Component, Color[]>();
    Dictionary<Component, Color[]> outlineColorMap = new Dictionary<Component, Color[]>();
    Dictionary<Component, Color[]> shadowColorMap = new Dictionary<Component, Color[]>();
    bool isInited = false;
    /// <summary>
    /// Created lazily in SetGroupGrey and shared by every Image it is assigned to.
    /// </summary>
    Material greyMaterial;

    private void Start()
    {
        if (!isInited)
            InitGroupGrey();
    }

    private void Awake()
    {
        if (!isInited)
            InitGroupGrey();
    }
    /// <summary>
    /// Runs once, guarded by isInited, from whichever of Awake, Start or SetGroupGrey comes first.
    /// </summary>
    void InitGroupGrey()
    {
        var textList = gameObject.GetComponentsInChildren<Text>();
        for (int i = 0; i < textList.Length; i++)
        {
            var color = textList[i].color;
            // Weighted luminance with the 0.299/0.587/0.114 weights; pure red (1, 0, 0) gives grey
            // 0.299 in all three channels, alpha unchanged.
            var grey = color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
            Color colorGrey = new Color(grey, grey, grey, color.a);
            textColorMap.Add(textList[i], new Color[2] { color, colorGrey });
        }
        var outlineList = gameObject.GetComponentsInChildren<Outline>();
        for (int i = 0; i < outlineList.Length; i++)
        {
            var color = outlineList[i].effectColor;
            var grey = color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
            Color colorGrey = new Color(grey, grey, grey, color.a);
            outlineColorMap.Add(outlineList[i], new Color[2] { color, colorGrey });
        }
        // Outline derives from Shadow, so outlines are also stored here with the same pair.
        var shadowList = gameObject.GetComponentsInChildren<Shadow>();
        for (int i = 0; i < shadowList.Length; i++)
        {
            var color = shadowList[i].effectColor;
            var grey = color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
            Color colorGrey = new Color(grey, grey, grey, color.a);
            shadowColorMap.Add(shadowList[i], new Color[2] { color, colorGrey });
        }
        isInited = true;
    }

    public void SetGroupGrey()
    {
        if (!isInited)
            InitGroupGrey();
        // Images are fetched fresh on each call, so ones added after init still get the grey
        // material.
        var imageList = gameObject.GetComponentsInChildren<Image>();
        if (greyMaterial == null)
            greyMaterial = new Material(Shader.Find("Frame/UI/Grey"));
        for (int i = 0; i < imageList.Length; i++)
        {
            imageList[i].material = greyMaterial;
        }
        var textList = gameObject.GetComponentsInChildren<Text>();
        for (int i = 0; i < textList.Length; i++)
        {
            // Components created after init are missing from the map and keep their current color.
            if (textColorMap.ContainsKey(textList[i]))
                textList[i].color = textColorMap[textList[i]][1];
        }
        var outlineList = gameObject.GetComponentsInChildren<Outline>();
        for (int i = 0; i < outlineList.Length; i++)
        {
            if (outlineColorMap.ContainsKey(outlineList[i]))
                outlineList[i].effectColor = outlineColorMap[outlineList[i]][1];
        }
        var shadowList = gameObject.GetComponentsInChildren<Shadow>();
        for (int i = 0; i < shadowList.Length; i++)
        {
            if (shadowColorMap.ContainsKey(shadowList[i]))
                shadowList[i].effectColor = shadowColorMap[shadowList[i]][1];
        }
    }

    /// <summary>
    /// Unlike SetGroupGrey this does not initialize first; if called before init the maps are
    /// empty, so only the Image materials are reset.
    /// </summary>
    public void SetGroupNormal()
    {
        var imageList = gameObject.GetComponentsInChildren<Image>();
        for (int i = 0; i < imageList.Length; i++)
        {
            // Null makes each Image fall back to its default material, so a custom material it had
            // before greying is not brought back.
            imageList[i].material = null;
        }
        var textList = gameObject.GetComponentsInChildren<Text>();
        for (int i = 0; i < textList.Length; i++)
        {
            if (textColorMap.ContainsKey(textList[i]))
                textList[i].color = textColorMap[textList[i]][0];
        }
        var outlineList = gameObject.GetComponentsInChildren<Outline>();
        for (int i = 0; i < outlineList.Length; i++)
        {
            if (outlineColorMap.ContainsKey(outlineList[i]))
                outlineList[i].effectColor = outlineColorMap[outlineList[i]][0];
        }
        var shadowList = gameObject.GetComponentsInChildren<Shadow>();
        for (int i = 0; i < shadowList.Length; i++)
        {
            if (shadowColorMap.ContainsKey(shadowList[i]))
                shadowList[i].effectColor = shadowColorMap[shadowList[i]][0];
        }
    }
}
