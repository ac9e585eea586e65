/*
 * Pairs a UI element with the selection group navigated while it is shown; the element starts
 * hidden.
 */
using UnityEngine.UIElements;

public class Panel
{
    public VisualElement ve;
    public SelectGroup group;

    public Panel(VisualElement ve, SelectGroup group)
    {
        this.ve = ve;
        this.group = group;
        ve.visible = false;
    }
}
