/*
 * Generates QR code textures with ZXing, pastes one onto a background image and writes the result
 * to a PNG file. On start the component fills two preview images. One is a plain code. The other
 * is a composite made by reading the background back into an RGBA32 texture and copying the code's
 * pixels onto a duplicate of it. The composite is then saved under the persistent data path and
 * the success flag is logged.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;

public class QRCodeMaker : MonoBehaviour
{

    public RawImage Raw_QRCode;//用于测试的
    public RawImage Raw_Bg;//用于测试的背景图
    public RawImage Raw_Result;//用于测试的结果

    void Start()
    {
        //二维码
        Raw_QRCode.texture = GenerateQRImageConstantSize("https://blog.example/qrcode", 256, 256);
        //二维码和图片
        Raw_Result.texture = MixImagAndQRCode(TextureToTexture2D(Raw_Bg.texture), GenerateQRImageConstantSize("http://www.baidu.com", 256, 256));

        //保存为PNG文件
        Debug.Log(saveMainTextureToPng(Application.persistentDataPath + "/ShotShare.png", Raw_Result.texture));
    }
    /// <summary>
    ///  生成二维码
    /// </summary>
    /// <param name="content">文本</param>
    /// <param name="width">宽</param>
    /// <param name="height">高</param>
    /// <returns></returns>
    public static Texture2D GenerateQRImageConstantSize(string content, int width, int height)
    {
        EncodingOptions options = null;
        //创建二维码参数
        //使用 "ZXing.Net.Mobile"类库生成二维码
        BarcodeWriter writer = new BarcodeWriter();
        // Margin is the quiet zone around the code, in modules; 1 keeps the pattern close to the
        // texture edge.
        options = new EncodingOptions
        {
            Width = width,
            Height = height,
            Margin = 1
        };
        // The UTF-8 hint lets content outside ASCII be encoded.
        options.Hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
        writer.Format = BarcodeFormat.QR_CODE;
        //设置参数
        writer.Options = options;
        //获取颜色数组
        Color32[] cols = writer.Write(content);

        // The writer returns width × height colors, matching this texture so SetPixels32 fills it
        // exactly; Apply uploads them.
        Texture2D tex = new Texture2D(width, height);
        tex.SetPixels32(cols);
        tex.Apply();

        return tex;
    }
    /// <summary>
    ///  合成图+二维码
    /// </summary>
    /// <param name="tex_base">底板(图)</param>
    /// <param name="tex_code">在底图中显示的内容</param>
    /// <returns></returns>
    public static Texture2D MixImagAndQRCode(Texture2D tex_base, Texture2D tex_code)
    {
        //tex_base 底图  tex_code 要合并得图
        Texture2D old_tex = UnityEngine.Object.Instantiate(tex_base);//拷贝一份防止底图丢失
        // Each component equals (base - code) / base, so multiplying back by the base size gives
        // base - code again.
        Vector2 tex_Percentage = new Vector2((float)(tex_base.width - tex_code.width) / tex_base.width, (float)(tex_base.height - tex_code.height) / tex_base.height);//根据得图算出合并位置的百分比
        for (int x = 0; x < tex_code.width; x++)
        {
            for (int y = 0; y < tex_code.height; y++)
            {
                // The offset works out to base size minus twice the code size. A 512 base with a
                // 256 code gives 512 - 256 - 256 = 0, so the code starts at the left edge; a 1024
                // base puts it at 512.
                float x1 = tex_Percentage.x * tex_base.width - tex_code.width + x;//计算合并的具体位置
                float y1 = tex_Percentage.y * tex_base.height - tex_code.height + y;
                // GetPixel and SetPixel need both textures to be readable on the CPU.
                Color color = tex_code.GetPixel(x, y);//获取得图中某点的颜色
                old_tex.SetPixel((int)x1, (int)y1, color);//将获取得图的颜色附给底图
            }
        }
        // One Apply after the loop uploads all changed pixels together.
        old_tex.Apply();
        return old_tex;//返回结果图(原尺寸返回)
    }

    /// <summary>
    /// 将Texture转换为Texture2D
    /// </summary>
    /// <param name="texture"></param>
    /// <returns></returns>
    private Texture2D TextureToTexture2D(Texture texture)
    {
        // Blitting through a temporary render texture lets any texture, including one not readable
        // on the CPU, be read back into an RGBA32 Texture2D.
        Texture2D texture2D = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
        // ReadPixels reads from whichever render texture is active, so the current one is saved
        // here and restored afterwards, and the temporary is released.
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width, texture.height, 32);
        Graphics.Blit(texture, renderTexture);

        RenderTexture.active = renderTexture;
        texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture2D.Apply();

        RenderTexture.active = currentRT;
        RenderTexture.ReleaseTemporary(renderTexture);
        return texture2D;
    }

    /// <summary>
    /// 保存ShotShare到PNG图片文件
    /// </summary>
    /// <param name="filePath">PNG图片路径</param>
    /// <returns></returns>
    public static bool saveMainTextureToPng(string filePath, Texture teture)
    {

        // Only an exact Texture2D is accepted; any other texture type returns false without
        // writing.
        if (teture.GetType() != typeof(Texture2D))
        {
            return false;
        }
        Texture2D tex = (Texture2D)teture;
        try
        {
            // Copying into a new RGBA32 texture gives EncodeToPNG an uncompressed format whatever
            // the source format is.
            Texture2D tex2d = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
            tex2d.SetPixels(0, 0, tex.width, tex.height, tex.GetPixels());
            tex2d.Apply();
            byte[] bytes = tex2d.EncodeToPNG();
            if (bytes != null && bytes.Length > 0)
            {
                // An existing file is deleted first, then replaced by the new bytes.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                File.WriteAllBytes(filePath, bytes);
            }
        }
        catch (IOException)
        {
            // Only IOException becomes false; other exceptions propagate to the caller.
            return false;
        }
        // True is also returned when encoding yields no bytes and nothing is written.
        return true;
    }
}
