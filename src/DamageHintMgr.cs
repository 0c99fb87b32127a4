/*
 * Draws short coloured text hints under one manager object and removes each one half a second
 * later. Instance reuses a manager already in the scene. If there is none, it makes one and
 * parents it to the first canvas found, so the positions given to AddDamageInfo are local to that
 * manager. Each hint is its own game object with a Text component, and a coroutine on the manager
 * destroys it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DamageInfo
{
    public enum DamageType
    {
        Normal,
        Crit,
        Buff
    }
}

/// <summary>
/// Shows a hit word ("PERFECT", "GREAT", "MISS") at a lane for half a second. It lives in the
/// scene's canvas and goes with the scene.
/// </summary>
public class DamageHintMgr : MonoBehaviour
{
    static DamageHintMgr s_instance;
    public static DamageHintMgr Instance
    {
        get
        {
            // Unity's null check also catches a destroyed manager, so after the scene goes away
            // the getter looks up or makes a new one.
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<DamageHintMgr>();
                // With no canvas in the scene, the new manager stays at the root, outside any
                // canvas.
                if (s_instance == null)
                {
                    GameObject gObj = new GameObject("DamageHintMgr");
                    Canvas canvas = FindObjectOfType<Canvas>();
                    if (canvas != null)
                    {
                        gObj.transform.SetParent(canvas.transform, false);
                    }
                    s_instance = gObj.AddComponent<DamageHintMgr>();
                }
            }
            return s_instance;
        }
    }

    public void AddDamageInfo(string text, Vector2 pos, DamageInfo.DamageType type)
    {
        GameObject hintGO = new GameObject("Hint");
        hintGO.transform.SetParent(transform, false);
        hintGO.transform.localPosition = pos;

        Text hintText = hintGO.AddComponent<Text>();
        hintText.text = text;
        // Crit shows yellow, Buff red, and Normal or any other value white.
        if (type == DamageInfo.DamageType.Crit)
            hintText.color = Color.yellow;
        else if (type == DamageInfo.DamageType.Buff)
            hintText.color = Color.red;
        else
            hintText.color = Color.white;

        StartCoroutine(HideLater(hintGO));
    }

    IEnumerator HideLater(GameObject hintGO)
    {
        yield return new WaitForSeconds(0.5f);
        Destroy(hintGO);
    }
}
