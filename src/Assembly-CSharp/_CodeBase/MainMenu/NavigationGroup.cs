/*
 * Holds an ordered set of navigable items and which one is selected, and gives the navigator
 * wrapping next and previous neighbours to select.
 */
using System.Collections.Generic;

public class SelectGroup
{
    public bool Vertical { get; private set; }
    List<INavigation> elements;
    INavigation currentSelected;

    public void DeselectCurrent()
    {
        if (currentSelected != null)
        {
            currentSelected.NavigationDeselect();
            currentSelected = null;
        }
    }

    /// <summary>
    /// Only records the item; the caller deselects the old one first, as Select in the button does.
    /// </summary>
    public void SetSelected(INavigation el)
    {
        currentSelected = el;
    }

    public void Add(INavigation el)
    {
        elements.Add(el);
    }

    /// <summary>
    /// Returns the neighbour without selecting it. With nothing selected it yields the first item;
    /// from the last of six items, index 6 wraps to 0. Needs at least one element.
    /// </summary>
    public INavigation Next()
    {
        if (currentSelected == null)
            return elements[0];

        int currecntIndex = elements.IndexOf(currentSelected);
        currecntIndex++;
        if (currecntIndex > elements.Count - 1) currecntIndex = 0;
        return elements[currecntIndex];
    }

    public INavigation Prev()
    {
        if (currentSelected == null)
            return elements[0];

        int currecntIndex = elements.IndexOf(currentSelected);
        currecntIndex--;
        if (currecntIndex < 0) currecntIndex = elements.Count - 1;

        return elements[currecntIndex];
    }

    public void SelectFirst()
    {
        elements[0].NavigationSelect();
    }

    public void Click()
    {
        (currentSelected as UltraButton_ConstantSelect).Click();
    }

    public SelectGroup(bool vertival = true)
    {
        Vertical = vertival;
        elements = new List<INavigation>();
    }
}
