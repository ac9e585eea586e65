/*
 * Represents one plane row in a scenario creator: Init creates the task flags (all false) and the
 * parameter strings (all "0"), links each serialized child button to its handler by enum key, and
 * fills the aircraft, airline and time dropdowns. The first title of the aircraft dropdown sets
 * the airline list, which is rebuilt whenever the aircraft changes. The flight and airport text
 * buttons block the owner panel's input when opened and unlock it on submit. The gate button opens
 * an editor map whose callback writes the chosen gate back. Init must run before any getter,
 * because every dictionary is created there.
 */
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using JalroRen.UI;

public class ScenarioCreatorPlaneButton : MonoBehaviour {
    [SerializeField]
    private List<PlaneButtons> planeButtons;
    /// <summary>
    /// Built in Init from planeButtons, one entry per serialized pair; Add throws if two pairs
    /// share an enum, and lookups throw KeyNotFoundException for an enum no pair supplied.
    /// </summary>
    private Dictionary<Enums.ScenarioCreatorPlaneButtons, CustomButton> planeButtonsDictionary;

    private ScenarioCreatorPanel owner;

    private CustomButton planeSelector;

    /// <summary>
    /// Holds the logic name passed to GateChosen; it stays empty until a gate is picked on the map.
    /// </summary>
    private string currentGateName = "";

    /// <summary>
    /// Filled in Init with a false entry for every task enum value, so GetSelectedTask works for
    /// any task afterwards.
    /// </summary>
    private Dictionary<Enums.ScenarioCreatorTasks, bool> selectedTasks;
    private Dictionary<Enums.ScenarioCreatorTaskParameters, string> parameters;

    /// <summary>
    /// Init takes an Action&lt;object&gt; and stores it here as
    /// Action&lt;ScenarioCreatorPlaneButton&gt;; delegate contravariance allows the assignment, and
    /// DeleteButtonClicked passes this row as the argument.
    /// </summary>
    private System.Action<ScenarioCreatorPlaneButton> deleteAction;

    /// <summary>
    /// Return the button that corresponds to the button enum
    /// </summary>
    /// <param name="planeButton"></param>
    /// <returns></returns>
    public CustomButton GetPlaneButton(Enums.ScenarioCreatorPlaneButtons planeButton) {
        // Throws KeyNotFoundException if no serialized pair supplied this enum.
        return planeButtonsDictionary[planeButton];
    }
    
    /// <summary>
    /// Get the main button that is used to change the scenario plane
    /// </summary>
    /// <returns></returns>
    public CustomButton GetPlaneSelector() {
        return planeSelector;
    }

    /// <summary>
    /// Get the state (true if it performs the task, else false) of the task
    /// </summary>
    /// <param name="task"></param>
    /// <returns></returns>
    public bool GetSelectedTask(Enums.ScenarioCreatorTasks task) {
        return selectedTasks[task];
    }

    /// <summary>
    /// Set the state (true if it performs the task, else false) of the task
    /// </summary>
    /// <param name="task"></param>
    /// <param name="selected"></param>
    public void SetSelectedTask(Enums.ScenarioCreatorTasks task, bool selected) {
        selectedTasks[task] = selected;
    }

    #region Properties
    /// <summary>
    /// Return the parameter value that has been set for the plane
    /// </summary>
    /// <param name="parameter"></param>
    public string GetParameter(Enums.ScenarioCreatorTaskParameters parameter) {
        return parameters[parameter];
    }

    /// <summary>
    /// Set the value of a parameter used by one or more tasks
    /// </summary>
    /// <param name="parameter"></param>
    /// <param name="value"></param>
    public void SetParameter(Enums.ScenarioCreatorTaskParameters parameter, string value) {
        parameters[parameter] = value;
    }

    #endregion

    #region Initiation
    /// <summary>
    /// Returns the map-chosen logic name if there is one; otherwise it returns the Gate button's
    /// visible label.
    /// </summary>
    public string GetCurrentGateName() {
        if (!string.IsNullOrEmpty(currentGateName))
            return currentGateName;

        // Before any map choice, this is the first parking spot's designation, set as the label in
        // Init.
        return GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Gate).GetButtonText().text;
    }
    
    /// <summary>
    /// Initialize the plane button with the buttonAction, deleteAction and the owner
    /// </summary>
    /// <param name="buttonAction"></param>
    /// <param name="deleteAction"></param>
    /// <param name="owner"></param>
    public void Init(System.Action<CustomButton, object> buttonAction, System.Action<object> deleteAction, ScenarioCreatorPanel owner) {
        this.deleteAction = deleteAction;
        this.owner = owner;

        // The task and parameter tables are recreated on every Init call, so a second call resets
        // all flags to false and all parameters to "0".
        selectedTasks = new Dictionary<Enums.ScenarioCreatorTasks, bool>();
        foreach (var task in Utility.GetEnumTable<Enums.ScenarioCreatorTasks>()) {
            selectedTasks.Add(task, false);
        }

        parameters = new Dictionary<Enums.ScenarioCreatorTaskParameters, string>();
        foreach (var parameter in Utility.GetEnumTable<Enums.ScenarioCreatorTaskParameters>()) {
            parameters.Add(parameter, "0");
        }

        //Plane button that listens for clicks.
        planeSelector = transform.Find("PlaneButton").GetComponent<CustomButton>();
        // This row is passed as the object action, so the owner's buttonAction receives the row
        // that was clicked.
        planeSelector.Init(buttonAction, this);

        planeButtonsDictionary = new Dictionary<Enums.ScenarioCreatorPlaneButtons, CustomButton>();
        for(int i = 0; i < planeButtons.Count; i++) {
            planeButtonsDictionary.Add(planeButtons[i].GetButtonEnum(), planeButtons[i].GetPlaneButton());
        }

        // The aircraft options come from the task planes list. The airline options are the airline
        // names of the skins for the aircraft dropdown's first title, after that title goes
        // through PlaneNameConvert.
        CustomDropdowns aircraftNameDropdown = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Aircraft] as CustomDropdowns;
        aircraftNameDropdown.InitDropdown(AircraftDropdownChanged, MainMenu.GetInstance().GetPlanesList().GetTaskPlanesList(), owner);
        CustomDropdowns airlineDropdown = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Airline] as CustomDropdowns;
        List<string> airlineNames = new List<string>();
        foreach(var skin in SkinManager.instance.GetPlaneSkins(PlaneNameConvert(aircraftNameDropdown.GetDropdownTitle(0))))
            airlineNames.Add(skin.airlineName);
        airlineDropdown.InitDropdown(AirlineButtonClicked, airlineNames, owner);

        CustomButton flightNumberButton = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Flight];
        // Each handler name has two overloads; the method group conversion picks the one matching
        // each delegate. Clicking shows the input and blocks the owner, and the string overload
        // unlocks the owner when input ends.
        flightNumberButton.Init(FlightButtonClicked, null);
        flightNumberButton.InitInput(FlightButtonClicked);

        CustomDropdowns arrivalButton = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Arrival] as CustomDropdowns;
        // Two columns, hours 0 to 23 and minutes 0 to 59. The same list object is handed to both
        // the arrival and departure dropdowns.
        List<List<string>> times = new List<List<string>>
        {
            Utility.GetIntList(start: 0, end: 23, roundingNumber: 2), // Hours
            Utility.GetIntList(start: 0, end: 59, roundingNumber: 2)  // Minutes
        };
        arrivalButton.InitDropdown(ArrivalButtonClicked, times, owner);

        CustomDropdowns departureButton = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Departure] as CustomDropdowns;
        departureButton.InitDropdown(DepartureButtonClicked, times, owner);

        CustomButton gateNameButton = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Gate];
        gateNameButton.Init(GateButtonClicked, null);
        // Uses the first parking spot of the owner's airport as the default gate label; an airport
        // with no parking spots makes the [0] index throw.
        gateNameButton.SetButtonText(owner.GetAirport().airportSceneReferences.GetParkingSpotInfos()[0].GetDesignation());

        CustomButton arrivalAPButton = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.ArrivalAP];
        arrivalAPButton.Init(ArrivalApButtonClicked, null);
        arrivalAPButton.InitInput(ArrivalApButtonClicked);

        CustomButton departureAPButton = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.DepartureAP];
        departureAPButton.Init(DepartureAPButtonClicked, null);
        departureAPButton.InitInput(DepartureAPButtonClicked);

        CustomButton deleteButton = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Delete];
        deleteButton.Init(DeleteButtonClicked, null);

        
        // Links each button to the next with Right and back with Left, in the dictionary's
        // enumeration order. For buttons A, B, C: i=0 sets A.Right=B and B.Left=A; i=1 sets
        // B.Right=C and C.Left=B; i=2 sets C.Left=B again. The ends do not wrap.
        for (int i = 0; i < planeButtonsDictionary.Count; i++) {
            if (i + 1 != planeButtonsDictionary.Count) {
                planeButtonsDictionary.ElementAt(i).Value.SetNavigation(Enums.Direction.Right, planeButtonsDictionary.ElementAt(i + 1).Value);
                planeButtonsDictionary.ElementAt(i + 1).Value.SetNavigation(Enums.Direction.Left, planeButtonsDictionary.ElementAt(i).Value);
            } else {
                planeButtonsDictionary.ElementAt(i).Value.SetNavigation(Enums.Direction.Left, planeButtonsDictionary.ElementAt(i - 1).Value);
            }
        }

        // Every button starts deactivated until EnableButtons(true) is called.
        EnableButtons(false);
    }

    public Enums.Plane GetPlane() {
        // Maps the aircraft dropdown's first title back to a plane type through the same planes
        // list that filled the dropdown.
        return MainMenu.GetInstance().GetPlanesList().GetPlaneType((planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Aircraft] as CustomDropdowns).GetDropdownTitle(0));
    }

    public string GetPlaneString() {
        return (planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Aircraft] as CustomDropdowns).GetDropdownTitle(0);
    }

    private string PlaneNameConvert(string planeName) {
        // Converts a display name to the plane type's enum name, which is the key SkinManager
        // expects for skin lookup.
        return MainMenu.GetInstance().GetPlanesList().GetPlaneType(planeName).ToString();
    }

    #endregion

    #region Open/Close

    public void EnableButtons(bool active) {
        foreach (var button in planeButtonsDictionary.Values) {
            button.Activate(active);
        }
    }

    #endregion

    #region Manipulations

    /// <summary>
    /// Points each of this row's buttons at the button with the same key in the other row; the
    /// other row must hold every key this row has, or the lookup throws.
    /// </summary>
    public void SetNavigation(ScenarioCreatorPlaneButton planeButton, Enums.Direction direction) {
        foreach (var button in planeButtonsDictionary) {
            button.Value.SetNavigation(direction, planeButton.GetPlaneButton(button.Key));
        }
    }

    /// <summary>
    /// Sends every button in this row to the same single target in the given direction.
    /// </summary>
    public void SetNavigation(CustomButton button, Enums.Direction direction) {
        foreach (var planeButton in planeButtonsDictionary) {
            planeButton.Value.SetNavigation(direction, button);
        }
    }

    #endregion

    #region Input

    public bool ContainsButton(CustomButton customButton) {
        return planeButtonsDictionary.ContainsValue(customButton);
    }

    /// <summary>
    /// Rebuilds the airline options for the newly chosen aircraft in column 0 and resets the
    /// airline title. Then it asks the owner to recompute fuel and baggage, which depend on the
    /// plane.
    /// </summary>
    public void AircraftDropdownChanged(CustomButton customButton, string objectAction) {
        CustomDropdowns airlineDropdown = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Airline] as CustomDropdowns;
        CustomDropdowns aircraftNameDropdown = planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Aircraft] as CustomDropdowns;
        airlineDropdown.ClearOptions(0);
        List<string> airlineNames = new List<string>();        
        foreach (var skin in SkinManager.instance.GetPlaneSkins(PlaneNameConvert(aircraftNameDropdown.GetDropdownTitle(0))))
            airlineNames.Add(skin.airlineName);

        airlineDropdown.AddOptions(airlineNames, 0);
        airlineDropdown.ResetTitle(0);

        owner.UpdateFuel();
        owner.UpdateBaggageAmount();
    }

    public void AirlineButtonClicked(CustomButton customButton, object objectAction) {
        Debug.Log(objectAction);
    }

    public void FlightButtonClicked(CustomButton customButton, object objectAction) {
        customButton.ShowInput();
        owner.BlockInput();
    }

    /// <summary>
    /// The string overload is the input callback; it only releases the owner input that was blocked
    /// on click.
    /// </summary>
    public void FlightButtonClicked(CustomButton customButton, string objectAction) {
        owner.UnlockInput();
    }

    public void ArrivalButtonClicked(CustomButton customButton, string objectAction) {
        Debug.Log(objectAction);
    }

    public void DepartureButtonClicked(CustomButton customButton, string objectAction) {
        Debug.Log(objectAction);
    }

    /// <summary>
    /// Picks the editor map prefab that matches the owner's airport. An airport type not listed
    /// keeps the Keflavik default.
    /// </summary>
    public void GateButtonClicked(CustomButton customButton, object objectAction) {
        Enums.Prefab editorMapPrefab = Enums.Prefab.EditorKeflavik;

        switch (owner.GetAirport().AirportType) {
            case EAirportType.Keflavik:
                editorMapPrefab = Enums.Prefab.EditorKeflavik;
                break;
            case EAirportType.Vagar:
                editorMapPrefab = Enums.Prefab.EditorVagar;
                break;
            case EAirportType.Warsaw:
                editorMapPrefab = Enums.Prefab.EditorWarsaw;
                break;
            case EAirportType.KeyWest:
                editorMapPrefab = Enums.Prefab.EditorKeyWest;
                break;
        }

        // The owner is passed as the previous panel that the map blocks and unlocks. GateChosen
        // receives the chosen button's label and object name.
        EntityManager.GetInstance().CreateObject(editorMapPrefab).GetComponent<ScenarioEditorMap>().Init(owner, GateChosen);
    }

    /// <summary>
    /// objectAction is the label text shown on the Gate button, and logicName is the map button's
    /// object name, which GetCurrentGateName returns from now on.
    /// </summary>
    private void GateChosen(object objectAction, string logicName) {
        planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.Gate].SetButtonText(objectAction as string);
        currentGateName = logicName;
    }

    public void ArrivalApButtonClicked(CustomButton customButton, object objectAction) {
        customButton.ShowInput();
        owner.BlockInput();
    }

    /// <summary>
    /// After the arrival airport text is entered, the owner recomputes the plane task, because
    /// IsArrival reads this text.
    /// </summary>
    public void ArrivalApButtonClicked(CustomButton customButton, string objectAction) {
        owner.UnlockInput();
        owner.UpdatePlaneTask();
    }

    public void DepartureAPButtonClicked(CustomButton customButton, object objectAction) {
        customButton.ShowInput();
        owner.BlockInput();
    }

    public void DepartureAPButtonClicked(CustomButton customButton, string objectAction) {
        owner.UnlockInput();
        owner.UpdatePlaneTask();
    }

    public void DeleteButtonClicked(CustomButton customButton, object objectAction) {
        deleteAction.Invoke(this);
    }

    /// <summary>
    /// A row counts as an arrival when its arrival airport text is non-empty. IsArrival and
    /// IsDeparture are independent, so both can be true at once.
    /// </summary>
    public bool IsArrival() {
        return planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.ArrivalAP].GetButtonString().Length > 0;
    }

    public bool IsDeparture() {
        return planeButtonsDictionary[Enums.ScenarioCreatorPlaneButtons.DepartureAP].GetButtonString().Length > 0;
    }

    #endregion

    #region Scenario System

    /// <summary>
    /// Collects the tasks whose flag is true, in the selectedTasks dictionary's enumeration order;
    /// the result is empty if none are set.
    /// </summary>
    public List<Enums.ScenarioCreatorTasks> GetSelectedTaskList() {
        List<Enums.ScenarioCreatorTasks> tasks = new List<Enums.ScenarioCreatorTasks>();
        foreach (var task in selectedTasks) {
            if (task.Value) {
                tasks.Add(task.Key);
            }
        }

        return tasks;
    }

    #endregion

    /// <summary>
    /// A serializable inspector pair that ties a button enum to its CustomButton; Init turns the
    /// list of pairs into planeButtonsDictionary.
    /// </summary>
    [System.Serializable]
    private class PlaneButtons {
        [SerializeField]
        private Enums.ScenarioCreatorPlaneButtons buttonEnum;
        [SerializeField]
        private CustomButton planeButton;

        public CustomButton GetPlaneButton() {
            return planeButton;
        }

        public Enums.ScenarioCreatorPlaneButtons GetButtonEnum() {
            return buttonEnum;
        }
    }
}
