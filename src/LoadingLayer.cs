/*
 * Animates a loading bar: progress() raises a target fraction, and each frame Update() fills the
 * bar toward it at a speed set by rate, moving a marker node along and hiding the layer once full.
 * resetProgress() restores the 3% starting state so the layer can be reused.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingLayer : MonoBehaviour
{

    public Text txtPro;

    public Image proBar;

    public Text txtTip;
    public GameObject node;
    float nodeStartPos;
    void Start()
    {
        // Stored so the marker's offsets are measured from where it was placed in the scene.
        nodeStartPos = node.transform.localPosition.x;
        _l.l("LoadingLayer start==============================="+nodeStartPos);
        progress(3);
    }

    // Update is called once per frame
    void Update()
    {
            if (proBar.fillAmount < currentVal)
            {
                // At the default rate of 0.5 this adds 0.005 per frame, so the bar can step
                // slightly past currentVal.
                proBar.fillAmount += 0.01f*rate;
                txtPro.text = (int)(proBar.fillAmount*100) + "%";
                if(node)
                {
                    // For a fill of 0.5: 713 × 0.48 + 20 × 0.5 = 352.24 units right of the start.
                    var width = 713 * (proBar.fillAmount - 0.02f) + 20 * proBar.fillAmount;
                    node.transform.localPosition =new Vector3(nodeStartPos + width,0,0);
                }
               
                
            }
            if (proBar.fillAmount >= 1)
            {
                var width = 713f;
                node.transform.localPosition = new Vector3(nodeStartPos + width, 0, 0);
                // Disabling the object stops Update until the layer is enabled again.
                this.gameObject.SetActive(false);
                return;
            }
        
    }

    public void resetProgress()
    {
        rate = 0.5f;
        txtTip.text = "";
        this.currentVal = 0.03f;
        txtPro.text = "0%";
        this.proBar.fillAmount = 0.03f;
        node.transform.localPosition = new Vector3(nodeStartPos, 0, 0);
    }

    public void setMsg(string msg)
    {
        // An empty message leaves the current tip unchanged.
        if ("" != msg)
        {
            this.txtTip.text = msg;
        }
    }

    //恒定进度
    float rate=0.5f;
    public void SetRate(float rate)
    {
        this.rate = rate;
    }

    float currentVal = 0.03f;
    public void progress(int pro)
    {
        _l.l("loading progress {0}", pro);
        // Only raises the target: 50 sets 0.5, while zero, negative or lower values are ignored.
        if (pro > 0 && currentVal < pro/100f)
        {
            currentVal = pro/100f;
        }
        if (currentVal > 1)
        {
            currentVal = 1f;
        }

    }
}
