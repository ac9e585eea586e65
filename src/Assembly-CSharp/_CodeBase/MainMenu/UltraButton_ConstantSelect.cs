/*
 * Wraps a UI Toolkit button so that hover, mouse click and navigator input share one selection per
 * group. Selecting deselects the group's previous item, records this one and adds the selected
 * class.
 */
using System;
using UnityEngine.UIElements;

public class UltraButton_ConstantSelect : INavigation
{
    Button button;
    string selectedClass;
    SelectGroup group;

    System.Action onClick;


    public UltraButton_ConstantSelect(VisualElement button, string selectedClass, SelectGroup group, System.Action onClick)
    {
        this.button = button as Button;
        this.onClick += onClick;
        this.selectedClass = selectedClass;
        this.group = group;
        if (group != null)
            group.Add(this);

        // Hovering selects the button, and a mouse click runs the same callback that Submit
        // reaches through SelectGroup.Click.
        this.button.RegisterCallback<PointerEnterEvent>(e => OnPointerEnter());
        this.button.RegisterCallback<ClickEvent>(e => Click());
    }


    public void Select()
    {
        if (group != null)
        {
            group.DeselectCurrent();
            group.SetSelected(this);
        }
        button.AddToClassList(selectedClass);
    }

    /// <summary>
    /// Only drops the class; the group's record is cleared by DeselectCurrent.
    /// </summary>
    public void Deselect()
    {
        button.RemoveFromClassList(selectedClass);
    }

    void OnPointerEnter()
    {
        Select();
    }
    public void Click()
    {
        onClick();
    }
    #region Navigation
    void INavigation.NavigationSelect()
    {
        Select();
    }

    void INavigation.NavigationDeselect()
    {
        Deselect();
    }
    #endregion
}
