/*
 * Reads menu input, moves the selection within the current panel's group, and keeps a stack of
 * shown panels so Cancel can step back. ShowPanel hides the previous panel, pushes the new one and
 * makes its group current, which selects its first item.
 */
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine;
public class ToolkitNavigation : MonoBehaviour {
    MainMenuControls mainMenuControls;

    private Stack<Panel> panelsQue = new Stack<Panel>();

    SelectGroup currentGroup;

    Vector2 input;


    /// <summary>
    /// Seconds between moves while a direction is held; Update counts it down every frame and moves
    /// only once it drops below zero.
    /// </summary>
    const float NavigationCooldown = 0.2f;
    float currentNavigationCooldown;


    private void Awake()
    {
        mainMenuControls = new MainMenuControls();
        mainMenuControls.UI.Submit.performed += context => Submit();
        mainMenuControls.UI.Cancel.performed += context => Cancel();
        mainMenuControls.Enable();
    }

    private void Update()
    {
        
        currentNavigationCooldown -= Time.deltaTime;
        input = mainMenuControls.UI.Navigate.ReadValue<Vector2>();
        if (currentGroup != null && currentNavigationCooldown < 0)
        {
            if (currentGroup.Vertical && input.y != 0)
            {
                // Down goes to the next item and up to the previous one.
                if (input.y < 0) MoveNext();
                else MovePrevious();

                currentNavigationCooldown = NavigationCooldown;
            }
            else if(!currentGroup.Vertical && input.x != 0)
            {
                // Left goes back and right goes forward.
                if (input.x < 0) MovePrevious();
                else MoveNext();
                currentNavigationCooldown = NavigationCooldown;
            }
        }
    }

    private void OnDestroy()
    {
        mainMenuControls.Disable();
        mainMenuControls.Dispose();
    }

    void MoveNext()
    {
        currentGroup.Next().NavigationSelect();
    }

    void MovePrevious()
    {
        currentGroup.Prev().NavigationSelect();
    }

    public void SetCurrentGroup(SelectGroup g)
    {
        currentGroup = g;
        currentGroup.SelectFirst();
    }

    public void Submit()
    {
        if(currentGroup != null)
            currentGroup.Click();
    }
    public void Cancel()
    {
        // Pops the visible panel, then pops the one under it, because ShowPanel pushes that one
        // again: the stack [main, modes] becomes [main], with main shown. With one panel left,
        // nothing happens.
        if (panelsQue.Count > 1)
        {
            panelsQue.Pop();
            ShowPanel(panelsQue.Pop());
        }
    }

    Panel currentPanel;
    public void ShowPanel(Panel panel)
    {
        if(currentPanel != null) currentPanel.ve.visible = false;
        currentPanel = panel;
        currentPanel.ve.visible = true;
        panelsQue.Push(panel);
        if(panel.group!= null)
            SetCurrentGroup(panel.group);
    }

}
