/*
 * Makes a pressed-state copy of each active target image of a MultiImageTargetGraphics, tinted
 * with pressedColor and placed under the same parent, and lets Toggle swap between copies and
 * originals.
 */
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.UI
{
  public class CopiesForMultiTarget : MonoBehaviour
  {
    List<GameObject> copies = new List<GameObject>();
    List<GameObject> targets = new List<GameObject>();

    [SerializeField]
    Color pressedColor;

    void Start()
    {
      MultiImageTargetGraphics mitg = GetComponent<MultiImageTargetGraphics>();

      for (int i = 0; i < mitg.GetTargetImages.Length; i++)
      {
        if (mitg.GetTargetImages[i].gameObject.activeSelf)
        {
          targets.Add(mitg.GetTargetImages[i].gameObject);
          GameObject go = Instantiate(mitg.GetTargetImages[i].gameObject, mitg.GetTargetImages[i].transform.parent);
          copies.Add(go);
          go.SetActive(false);
          go.GetComponent<UnityEngine.UI.Graphic>().color = pressedColor;
        }
      }
    }

    /// <summary>
    /// true shows the copies and hides the originals, and false does the reverse; images inactive
    /// at Start have no copy and are never touched.
    /// </summary>
    public void Toggle(bool value)
    {
      for (int i = 0; i < copies.Count; i++)
      {
        copies[i].gameObject.SetActive(value);
      }

      for (int i = 0; i < targets.Count; i++)
      {
        targets[i].gameObject.SetActive(!value);
      }
    }
  }
}
