/*
 * Unity animation events call onAnimEvent by name, and it forwards the string to animEventFun when
 * one is set.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class AnimEventListener : MonoBehaviour
{
    public Action<string> animEventFun;

    void onAnimEvent(string aniStr) {
        if (animEventFun != null) {
            animEventFun(aniStr);
        }
    }
}
