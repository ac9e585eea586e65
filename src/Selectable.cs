/*
 * Base UI component that recolours a set of Graphics between neutral and selected colours and
 * keeps the EventSystem selection in step, optionally playing a highlight sound. Subclasses toggle
 * withoutSound and override Select and Deselect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Selectable : MonoBehaviour
{
    [SerializeField] protected selectableGraphic[] selectableGraphics;
    [System.Serializable]
    public class selectableGraphic
    {
        [SerializeField] public Graphic graphic;
        [SerializeField] public Color neutralColor = Color.white;
        [SerializeField] public Color selectedColor = Color.black;
        [SerializeField] public Color highlightColor = Color.red;
    }

    /// <summary>
    /// When true, Select skips the highlight sound.
    /// </summary>
    protected bool withoutSound;

    public virtual void Select()
    {
        if (!withoutSound)
        {
            UIAudio.Instance.Highlight();
        }
        SetGraphicsStateColor(true);

        // The selection is set only when it differs, so repeated Select calls don't re-select the
        // object.
        if (EventSystem.current.currentSelectedGameObject != gameObject)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public virtual void Deselect()
    {
        SetGraphicsStateColor(false);
    }

    protected void SetGraphicsStateColor(bool selected)
    {
        foreach (selectableGraphic g in selectableGraphics)
        {
            g.graphic.color = selected ? g.selectedColor : g.neutralColor;
        }
    }
}
