/*
 * Builds the main menu from a UIDocument when the object is enabled. It wraps two named panels,
 * each with its own selection group, and creates the main and game-mode buttons so that each one
 * registers in its group. The first panel is then handed to the scene's ToolkitNavigation. Play
 * opens the game-mode panel through that navigator, which keeps the panel history for Cancel, and
 * Quit exits the application.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class MainMenuToolkit : MonoBehaviour
{
    List<UltraButton_ConstantSelect> mainButtons;
    List<UltraButton_ConstantSelect> selectModeButtons;
    SelectGroup mainButtonsGroup;
    SelectGroup selectGameModeGroup;

    /// <summary>
    /// USS class names that a button carries while selected; each list of buttons uses its own, so
    /// the two panels can style selection differently.
    /// </summary>
    const string MainButtonSelectedState = "MainButtonSelectedState";
    const string SelectModeBtnSelectedState = "SelectModeBtn_SelectedState";

    ToolkitNavigation toolkitNavigation;

    Panel mainButtonsPanel;
    Panel selectGameModePanel;

    private void OnEnable()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        toolkitNavigation = FindObjectOfType<ToolkitNavigation>();

        mainButtons = new List<UltraButton_ConstantSelect>();
        selectModeButtons = new List<UltraButton_ConstantSelect>();

        // The main list moves with vertical input, and the game-mode row moves with horizontal
        // input.
        mainButtonsGroup = new SelectGroup(true);
        selectGameModeGroup = new SelectGroup(false);

        // Main buttons
        mainButtonsPanel = new Panel(root.Q("MainButtonsPanel"), mainButtonsGroup);
        mainButtonsPanel.ve.visible = true;
        selectGameModePanel = new Panel(root.Q("SelectGameModePanel"), selectGameModeGroup);


        // The order of adding sets the navigation order: each constructor appends itself to its
        // group, so Next and Prev walk Play, Multi, Workshop, Settings, Credits and Quit, then
        // wrap around.
        mainButtons.Add(new UltraButton_ConstantSelect(root.Q("MainButton_Play"), MainButtonSelectedState, mainButtonsGroup, () => 
        {
            toolkitNavigation.ShowPanel(selectGameModePanel);
        })
        );
        mainButtons.Add(new UltraButton_ConstantSelect(root.Q("MainButton_Multi"), MainButtonSelectedState, mainButtonsGroup, () =>
        {
        })
        );
        mainButtons.Add(new UltraButton_ConstantSelect(root.Q("MainButton_Workshop"), MainButtonSelectedState, mainButtonsGroup, () =>
        {
        })
        );
        mainButtons.Add(new UltraButton_ConstantSelect(root.Q("MainButton_Settings"), MainButtonSelectedState, mainButtonsGroup, () =>
        {
        })
        );
        mainButtons.Add(new UltraButton_ConstantSelect(root.Q("MainButton_Credits"), MainButtonSelectedState, mainButtonsGroup, () =>
        {
        })
        );
        mainButtons.Add(new UltraButton_ConstantSelect(root.Q("MainButton_Quit"), MainButtonSelectedState, mainButtonsGroup, () =>
        {
            Application.Quit();
        })
        );

        // Game mode buttons
        selectModeButtons.Add(new UltraButton_ConstantSelect(root.Q("SelectModeBtn_Campaign"), SelectModeBtnSelectedState, selectGameModeGroup, () =>
        {
        })
        );
        selectModeButtons.Add(new UltraButton_ConstantSelect(root.Q("SelectModeBtn_Scenario"), SelectModeBtnSelectedState, selectGameModeGroup, () =>
        {
        })
        );
        selectModeButtons.Add(new UltraButton_ConstantSelect(root.Q("SelectModeBtn_Freeplay"), SelectModeBtnSelectedState, selectGameModeGroup, () =>
        {
        })
        );



        // Initialize UI
        toolkitNavigation.ShowPanel(mainButtonsPanel);

    }
}
