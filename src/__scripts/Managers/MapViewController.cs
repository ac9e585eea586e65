/*
 * Drives the tablet map view: it spawns a 2D or 3D map camera according to the saved GPS style,
 * routes drag, zoom and rotate input to it, and can draw a path line from the player or their
 * vehicle to the current flight's plane or to a registered target. The path is recomputed on a
 * throttled tick through the onUpdate delegate, while dragging runs every LateUpdate through
 * onEveryUpdate. It also builds a sorted, navigable list of teleport buttons from
 * TeleportManager's points and turns clicks on the map image into raycasts against teleport
 * points. It shows timed pop-up messages, and keeps filter choices in a static dictionary that
 * other code can read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalroRen.Graphics.Simulation;
using JalroRen.Player;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Grid = JalroRen.Graphics.Simulation.Grid;

public class MapViewController : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Asks Utility to measure the map image's rect against the screen.
    /// </summary>
    public Vector2 CalcMapScreenProportion()
    {
        return Utility.CalcRectScreenProportion(mapImage.rectTransform);
    }

    [SerializeField]
    private UIPanel panel;

    [SerializeField] private MapViewCameraController mapViewCameraPrefab;
    [SerializeField] private MapViewCameraController mapViewCamera2DPrefab;
    [SerializeField]
    private LineRenderer pathVisualisationPrefab;
    [SerializeField]
    private float scrollSpeed = 0.1f;

    [Header("Teleport:")]
    [SerializeField] private LayerMask teleportLayerMask;
    [SerializeField] private MapButton vehicleBtnPrefab;
    [SerializeField] private Transform vehicleButtonsContainer;
    [SerializeField] private UIPanel messagePanel;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Toggle sortByDistanceToggle;

    /// <summary>
    /// teleportPoints and teleportButttons are parallel lists: the button created for
    /// teleportPoints[i] is given index i, and every lookup by GetIndex relies on both lists being
    /// filled together in UpdateButtons.
    /// </summary>
    List<TeleportPoint> teleportPoints = new List<TeleportPoint>();
    List<MapButton> teleportButttons = new List<MapButton>();

    [Header("Options: ")]
    [SerializeField] private TMP_FilterDropdown filtersDropdown;

    [Header("Options: ")]
    [SerializeField]
    private uint refreshRate = 30;
    /// <summary>
    /// Static, so the filter state is shared by every instance and can be read elsewhere; it is
    /// keyed by MapViewFilter.
    /// </summary>
    public static Dictionary<MapViewFilter, bool> filters = new Dictionary<MapViewFilter, bool>();
    /// <summary>
    /// onUpdate runs on the throttled tick in Update, and onEveryUpdate runs in each LateUpdate
    /// while a camera exists; both start as empty lambdas, and handlers are attached and detached
    /// with += and -=.
    /// </summary>
    System.Action onUpdate = () => { }, onEveryUpdate = () => { };
    IEnumerator scrollCoroutine = null;
    IEnumerator messageCoroutine = null;

    /// <summary>
    /// Index of the button last chosen through SelectPoint; it is used to reselect that button and
    /// to find the target of the pin input.
    /// </summary>
    int lastUsedButtonIndex;

    TeleportPoint pointToTeleport;

    [Header("Refs: ")]
    [SerializeField] private Toggle pathsUIToggle;
    [SerializeField] private Image mapImage;
    MapViewCameraController spawnedCamera;
    LineRenderer spawnedLine;
    /// <summary>
    /// Gates TryTeleport and is switched from outside through ToggleTeleportInput.
    /// </summary>
    bool teleportInputEnable = true;
    /// <summary>
    /// Static so path targets can be set from anywhere through the static setters; in
    /// VisualizePath, overrideTarget wins over any per-flight entry in pathTargets.
    /// </summary>
    private static Transform overrideTarget;
    private static Dictionary<Flight, Transform> pathTargets;

    /// <summary>
    /// True while the line shows the straight two-point fallback instead of a pathfinder route; it
    /// is tracked so the material flag only switches when the mode changes.
    /// </summary>
    private bool simplifiedPath = false;
    private MaterialPropertyBlock mpb;
    private const int MAX_CACHE = 8;
    /// <summary>
    /// Enables the throttled tick in Update; set and cleared by ShowPaths.
    /// </summary>
    private bool active;
    private int frame;

    void Awake()
    {
        // Reassigned on every Awake, so targets registered earlier are dropped; the static setters
        // ignore calls until this dictionary exists.
        pathTargets = new Dictionary<Flight, Transform>();

        sortByDistanceToggle.onValueChanged.AddListener(OnSortMethodChanged);
        InitializeFilters();
    }
    /// <summary>
    /// Each call to AddInput must be paired with RemoveInput, because every call attaches the
    /// handlers again. Zoom and rotate are bound only for the 2D camera, and the style is read from
    /// PlayerPrefs on each call, so the GPS style must stay the same between the two calls for
    /// those handlers to be removed.
    /// </summary>
    public void AddInput()
    {
        InputManager.GetInstance().AddPerformed(Enums.Input.PinVehicleTablet, PinVehicleAction);

        onEveryUpdate += DragMap;
        if (Require2DCamera())
        {
            InputManager.GetInstance().AddPerformed(Enums.Input.MapViewZoom, ZoomMap);
            InputManager.GetInstance().AddPerformed(Enums.Input.MapViewLook, RotateMap);
        }
    }

    public void RemoveInput()
    {
        InputManager.GetInstance().RemovePerformed(Enums.Input.PinVehicleTablet, PinVehicleAction);

        onEveryUpdate -= DragMap;

        if (Require2DCamera())
        {
            InputManager.GetInstance().RemovePerformed(Enums.Input.MapViewZoom, ZoomMap);
            InputManager.GetInstance().RemovePerformed(Enums.Input.MapViewLook, RotateMap);
        }
    }

    /// <summary>
    /// Runs every LateUpdate through onEveryUpdate, reading the current MapViewMove value; the
    /// camera only moves while the cursor is over the map image.
    /// </summary>
    private void DragMap()
    {
        if (!spawnedCamera || !Utility.IsCursorInsideRectViewport(mapImage.rectTransform))
            return;

        if (Require2DCamera())
        {
            spawnedCamera.CameraDrag2D(InputManager.GetInstance().ReadActionValue<Vector2>(Enums.Input.MapViewMove));
        }
        else
        {
            spawnedCamera.CameraDrag3D(InputManager.GetInstance().ReadActionValue<Vector2>(Enums.Input.MapViewMove));
        }
    }

    private void ZoomMap(InputAction.CallbackContext ctx)
    {
        if (!spawnedCamera)
            return;

        spawnedCamera.Zoom(ctx.ReadValue<Vector2>());
    }

    private void RotateMap(InputAction.CallbackContext ctx)
    {
        if (!spawnedCamera)
            return;

        spawnedCamera.Rotate(ctx.ReadValue<Vector2>());
    }

    private void Update()
    {
        if (!active)
            return;

        // The counter is checked before it is incremented, which is why the first run lands on the
        // 31st frame rather than the 30th.
        if (frame >= refreshRate)
        {
            onUpdate?.Invoke();
            frame = 0;
        }

        frame++;
    }

    private void LateUpdate()
    {
        // Skips the per-frame handlers while no map camera is spawned.
        if (!spawnedCamera)
            return;

        onEveryUpdate?.Invoke();
    }

    private void OnDestroy()
    {
        // Drops every attached handler at once by replacing both delegates.
        onUpdate = () => { };
        onEveryUpdate = () => { };
    }

    public void ToggleTeleportInput(bool value)
    {
        teleportInputEnable = value;
    }

    /// <summary>
    /// Turning on instantiates a new camera from the 2D or 3D prefab, links its drag callback to
    /// the cursor, flips it when the grid asks for that, and restores the path line if the paths
    /// toggle is on. Turning off destroys the camera and the path line. Each enable spawns a new
    /// camera and overwrites spawnedCamera, so calls should alternate.
    /// </summary>
    public void ToggleMapRenderer(bool value)
    {
        mapImage.enabled = value;
        if (value)
        {
            if (Require2DCamera())
            {
                spawnedCamera = Instantiate(mapViewCamera2DPrefab);
                Grid.GetInstance().ToggleGPSMap2D(true);
            }
            else
            {
                spawnedCamera = Instantiate(mapViewCameraPrefab);
            }
            spawnedCamera.Initialize();
            // The camera reports its dragging state to SetCursor, which switches the cursor image.
            spawnedCamera.AddOnDragAction(SetCursor);

            if (Grid.GetInstance().GetFlipGPSMapVertically())
            {
                spawnedCamera.FlipCamera();
            }
            



            if (pathsUIToggle.isOn)
            {
                ShowPaths(true);
            }
        }
        else
        {
            // Runs whichever camera style was used.
            Grid.GetInstance().ToggleGPSMap2D(false);
            ShowPaths(false);
            if (spawnedCamera != null)
            {
                Destroy(spawnedCamera.gameObject);
            }
        }


    }

    /// <summary>
    /// Adds or replaces the path end point for a flight; the call is ignored until some instance's
    /// Awake has created the dictionary.
    /// </summary>
    public static void SetPathTarget(Transform target, Flight flight)
    {
        if (pathTargets == null)
            return;

        if (pathTargets.ContainsKey(flight))
        {
            pathTargets[flight] = target;
        }
        else
        {
            pathTargets.Add(flight, target);
        }
    }
    /// <summary>
    /// Takes priority over every per-flight target in VisualizePath until it is reset to null.
    /// </summary>
    public static void SetOverridePathTarget(Transform target)
    {
        overrideTarget = target;
    }

    public static void ResetOverridePathTarget()
    {
        overrideTarget = null;
    }

    public static void RemovePathTarget(Flight flight)
    {
        if (pathTargets == null)
            return;

        if (pathTargets.ContainsKey(flight))
        {
            pathTargets.Remove(flight);
        }
    }
    /// <summary>
    /// Showing needs a pinned or current flight; with neither, no line is created and the tick
    /// stays off. Hiding only acts when a line exists, and it also stops the tick. simplifiedPath
    /// is reset so the new line starts out tracked as not simplified.
    /// </summary>
    void ShowPaths(bool value)
    {
        simplifiedPath = false;
        if (value)
        {
            if (!Tablet.GetCurrentPinnedFlight(out _))
            {
                if (!Tablet.GetCurrentFlight(out _))
                    return;
            }

            spawnedLine = Instantiate(pathVisualisationPrefab);
            onUpdate += VisualizePath;
            active = true;
        }
        else
        {
            if (spawnedLine != null)
            {
                onUpdate -= VisualizePath;
                Destroy(spawnedLine.gameObject);
                active = false;
            }
        }
    }

    /// <summary>
    /// Picks the flight the same way ShowPaths does: the pinned flight first, then the current one.
    /// The end point is the override target, else the flight's registered target, else the plane's
    /// follow point. A target equal to the follow point, or one at the zero point, also falls back
    /// to the follow point. The start is the main camera, or the vehicle when the player is in one.
    /// </summary>
    private void VisualizePath()
    {
        if (!Tablet.GetCurrentPinnedFlight(out var flight))
        {
            if (!Tablet.GetCurrentFlight(out flight))
                return;
        }

        var grid = Grid.GetInstance();
        if (grid == null)
            return;

        if (flight.Plane != null)
        {
            var endPos = Vector3.zero;
            Transform target = null;
            if (overrideTarget != null)
            {
                target = overrideTarget;
            }
            else if (pathTargets.ContainsKey(flight))
            {
                target = pathTargets[flight];
            }

            if (target != null && !target.Equals(flight.Plane.GetFollowPoint()) && !Utility.IsAtZeroPoint(target.position))
            {
                endPos = target.position;
            }
            else
            {
                endPos = flight.Plane.GetFollowPoint().position;
            }


            // Empties the line rather than drawing to a point outside the grid.
            if (grid.IsOutOfBounds(endPos))
            {
                FillPositionsEmpty();
                return;
            }



            // Leaves the previous line unchanged while the grid is inactive.
            if (!grid.gameObject.activeInHierarchy)
                return;

            var startPos = PlayerManager.GetInstance().GetMainCam().transform.position;
            if (PlayerManager.GetInstance().IsInVehicle())
            {
                startPos = PlayerManager.GetInstance().GetVehicleController().transform.position;
            }

            // FillPositions treats a null or empty result by drawing a straight fallback line.
            var path = Pathfinder.FindPath(startPos, endPos, grid);
            
            FillPositions(path, startPos, endPos, false);
        }
    }

    /// <summary>
    /// Copies the pathfinder's node positions into the line. With no path it draws a straight
    /// two-point line from start to end, flattened to y = 0; for example, start (10,5,3) and end
    /// (40,2,-7) become (10,0,3) and (40,0,-7). The simplified material flag is switched only when
    /// moving between these two modes.
    /// </summary>
    private void FillPositions(List<JalroRen.Graphics.Simulation.Node> path, Vector3 startPos, Vector3 endPos, bool smoothen = false)
    {
        // Sized for the two-point fallback and replaced when a path exists.
        Vector3[] nodes = new Vector3[2];
        int positionCount = 0;
        if (path != null && path.Count > 0)
        {
            nodes = new Vector3[path.Count];

            for (int i = 0; i < path.Count; i++)
            {
                if (smoothen && i > 0 && i < path.Count - 1)
                {
                    nodes[i] = Vector3.Lerp(nodes[i - 1], nodes[i + 1], .5f);
                }
                else
                {
                    nodes[i] = path[i].worldPosition;
                }
            }

            positionCount = path.Count;
            
            if (simplifiedPath)
            {
                SwapLineTextures(false);
                simplifiedPath = false;
            }
        }
        else
        {
            // With no flight, the line is left as it was.
            if (!Tablet.GetCurrentPinnedFlight(out var flight))
            {
                if (!Tablet.GetCurrentFlight(out flight))
                    return;
            }

            if (!simplifiedPath)
            {
                SwapLineTextures(true);
                simplifiedPath = true;
            }
            nodes[0] = startPos;
            nodes[0].y = 0;
            nodes[1] = endPos;
            nodes[1].y = 0;
            positionCount = 2;
        }

        spawnedLine.positionCount = positionCount;
        spawnedLine.SetPositions(nodes);
    }

    private void FillPositionsEmpty()
    {
        spawnedLine.positionCount = 0;
    }


    /// <summary>
    /// Shows the drag cursor only while dragging with no controller active, tab 1 open and the
    /// cursor over the map; every other case resets it to the default image.
    /// </summary>
    void SetCursor(bool isDragging)
    {
        if (isDragging && (TMP_Integration.GetCurrentInputController() == InputController.None &&
            Tablet.LastOpenedTab == 1 && Utility.IsCursorInsideRectViewport(mapImage.rectTransform)))
        {
            UIManager.Instance.SetCursorImage(Enums.CursorImage.Drag);
        }
        else
        {
            UIManager.Instance.SetCursorImage(Enums.CursorImage.Default);
        }
    }

    /// <summary>
    /// A GPSStyle of 0 selects the 2D camera; a missing key also reads as 0 with
    /// PlayerPrefs.GetInt, so 2D is the default.
    /// </summary>
    bool Require2DCamera() => PlayerPrefs.GetInt("GPSStyle") == 0;

    /// <summary>
    /// Creates the property block on first use, seeding it from the line's current block, then sets
    /// the shader float _Simplified to 1 or 0. The block is kept across calls.
    /// </summary>
    void SwapLineTextures(bool useSimplified)
    {
        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
            spawnedLine.GetPropertyBlock(mpb);
        }

        mpb.SetFloat("_Simplified", useSimplified ? 1f : 0f);
        spawnedLine.SetPropertyBlock(mpb);
    }

    /// <summary>
    /// Turns a left click into normalized coordinates over the RawImage's texture and hands them to
    /// EnterRay. Other mouse buttons are ignored, as are presses that cannot be mapped onto the
    /// rect's plane. For example, local x 0 in a rect that starts at -100 and is 200 wide, over a
    /// 512-pixel texture, gives 256 and then 0.5.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        Vector2 localPoint = new Vector2(0, 0);
        bool valid = RectTransformUtility.ScreenPointToLocalPointInRectangle(
            GetComponent<RawImage>().rectTransform, // Center of the plane (your Raw Image)
            eventData.pressPosition, // Mouse position
            eventData.pressEventCamera, // Mouse camera. You can get it directly from eventData,
                                        // as pressEventCamera is already the camera you need.
                                        // You don't have to use Camera main as it's expensive.
            out localPoint); // OutPoint
                             // We now have clean mouse position in local rect space
        if (valid)
        {
            Texture currentTexture = GetComponent<RawImage>().texture;
            Rect currentRect = GetComponent<RawImage>().rectTransform.rect;
            float tX = Mathf.Clamp(0, (localPoint.x - currentRect.x) * currentTexture.width / currentRect.width, currentTexture.width);
            float tY = Mathf.Clamp(0, (localPoint.y - currentRect.y) * currentTexture.height / currentRect.height, currentTexture.height);

            float normalizedX = tX / currentTexture.width;
            float normalizedY = tY / currentTexture.height;
            localPoint = new Vector2(normalizedX, normalizedY);

            EnterRay(localPoint);
        }
    }

    /// <summary>
    /// Scales the normalized point to the map camera's pixel size and casts through every collider
    /// on teleportLayerMask. For the first hit whose TeleportPoint is in teleportPoints, it selects
    /// that point's button, tries to teleport and stops. RaycastAll returns hits in no guaranteed
    /// order. spawnedCamera must exist.
    /// </summary>
    void EnterRay(Vector2 vec)
    {
        Camera mapCamera = spawnedCamera.GetComponent<Camera>();
        var ray = mapCamera.ScreenPointToRay(new Vector3(vec.x * mapCamera.pixelWidth, vec.y * mapCamera.pixelHeight));

        RaycastHit[] hits;
        hits = Physics.RaycastAll(ray, Mathf.Infinity, teleportLayerMask);

        foreach (var hit in hits)
        {
            if (hit.collider.TryGetComponent<TeleportPoint>(out var point))
            {
                for (var i = 0; i < teleportPoints.Count; i++)
                {
                    if (teleportPoints[i].Equals(point))
                    {
                        SelectPoint(teleportButttons[i]);
                        TryTeleport(teleportButttons[i]);

                        return;
                    }
                }
            }
        }
    }



    /// <summary>
    /// The list is built only once: while teleportPoints has entries, this returns at once.
    /// Despawned points are initialized but not listed; the other points are initialized and
    /// appended, and buttons are then created for them.
    /// </summary>
    public void UpdateTeleportPanel()
    {
        if (teleportPoints.Count > 0)
            return;

        var teleports = TeleportManager.instance.GetMapViewIcons();

        var spawnedPoints = new List<TeleportPoint>();
        foreach (var point in teleports)
        {
            if (point.GetState() != Enums.VehicleTeleportState.Despawned)
            {
                spawnedPoints.Add(point);
            }
            else
                point.Initialize();
        }
        

        foreach (var point in spawnedPoints)
        {
            point.Initialize();
            teleportPoints.Add(point);
        }

        UpdateButtons();
    }

    /// <summary>
    /// Creates one button per point with index i, so each button stays paired with its point, and
    /// links the button's callbacks back into this controller before ordering the buttons.
    /// </summary>
    void UpdateButtons()
    {
        for (int i = 0; i < teleportPoints.Count; i++)
        {
            var button = Instantiate(vehicleBtnPrefab, vehicleButtonsContainer);

            button.Initialize(i, teleportPoints[i].GetName(), TryTeleport, SelectPoint, Scroll, RemoveCameraInput, AddCameraInput, OnButtonPinned, teleportPoints[i].transform.position);
            teleportButttons.Add(button);
        }

        SortButtons(teleportButttons, sortByDistanceToggle.isOn);
    }
    /// <summary>
    /// Orders buttons by squared distance from the player, or alphabetically by their text, then
    /// moves pinned buttons ahead of unpinned ones while keeping that order. The result is applied
    /// to sibling indices and navigation. Only the UI order changes, so the passed list keeps its
    /// index pairing with teleportPoints. For example, distances A 5, B 2 and C 9 with C pinned
    /// give the order C, B, A.
    /// </summary>
    private List<MapButton> SortButtons(List<MapButton> buttons, bool byDistance)
    {
        List<MapButton> new_buttons = new List<MapButton>();
        Vector3 playerPos = PlayerManager.GetInstance().transform.position;
        if (byDistance)
        {
            new_buttons = buttons.OrderBy(x => (x.GetVehiclePosition() - playerPos).sqrMagnitude).ToList();
        }
        else
        {
            new_buttons = buttons.OrderBy(x => x.GetText()).ToList();
        }

        
        var buttonsPinned = new List<MapButton>();
        var buttonsNotPinned = new List<MapButton>();
        foreach (var button in new_buttons)
        {
            if (button.GetIsPinned())
            {
                buttonsPinned.Add(button);
            }
            else
            {
                buttonsNotPinned.Add(button);
            }
        }

        var finalButtons = new List<MapButton>();
        finalButtons.AddRange(buttonsPinned);
        finalButtons.AddRange(buttonsNotPinned);
        for (int i = 0; i < buttons.Count; i++)
        {
            finalButtons[i].transform.SetSiblingIndex(i);
        }

        
        UpdateButtonsNavi(finalButtons);

        return finalButtons;
    }

    /// <summary>
    /// Links the buttons into an explicit vertical chain that wraps through the sort toggle at both
    /// ends. Every button goes right to the paths toggle and left to the scrollbar, and the first
    /// button becomes the panel's selection on open. buttons must be non-empty, because First and
    /// Last throw on an empty list.
    /// </summary>
    void UpdateButtonsNavi(List<MapButton> buttons)
    {
        for (var i = 0; i < buttons.Count; i++)
        {
            var navi = buttons[i].GetButton().navigation;

            navi.mode = Navigation.Mode.Explicit;

            // The first button's up link goes to the sort toggle; later buttons overwrite it with
            // their predecessor below. A single button links to the toggle both up and down.
            if (i == 0)
                navi.selectOnUp = sortByDistanceToggle;
            if (i < buttons.Count - 1)
                navi.selectOnDown = buttons[i + 1].GetButton();
            if (i > 0)
                navi.selectOnUp = buttons[i - 1].GetButton();
            if (i == buttons.Count - 1)
                navi.selectOnDown = sortByDistanceToggle;

            navi.selectOnRight = pathsUIToggle;
            navi.selectOnLeft = scrollRect.verticalScrollbar;

            buttons[i].GetButton().navigation = navi;
        }

        Navigation naviSortToggle = sortByDistanceToggle.navigation;
        naviSortToggle.mode = Navigation.Mode.Explicit;
        naviSortToggle.selectOnRight = pathsUIToggle;
        naviSortToggle.selectOnDown = buttons.First().GetButton();
        naviSortToggle.selectOnUp = buttons.Last().GetButton();
        sortByDistanceToggle.navigation = naviSortToggle;

        Navigation naviPathToggle = pathsUIToggle.navigation;
        naviPathToggle.mode = Navigation.Mode.Explicit;
        naviPathToggle.selectOnLeft = buttons.First().GetButton();
        pathsUIToggle.navigation = naviPathToggle;

        panel.SetSelectOnOpen(buttons.First().gameObject);
    }
    /// <summary>
    /// Focuses the button whose index matches lastUsedButtonIndex; teleportButttons must contain
    /// such a button.
    /// </summary>
    public void SelectLastUsedButton()
    {
        var pointButton = teleportButttons.Find(x => x.GetIndex() == lastUsedButtonIndex);
        EventSystem.current.SetSelectedGameObject(pointButton.gameObject);
    }
    /// <summary>
    /// Returns without a message when teleport input is off or the tablet's GraphicRaycaster is
    /// disabled, and with a message when the player's hands are not empty. Otherwise it records the
    /// point and opens the confirm panel if the point is available and the player is on foot. When
    /// both conditions fail, the vehicle message takes priority over the blocked message.
    /// </summary>
    void TryTeleport(MapButton mapButton)
    {
        if (!teleportInputEnable || !CanTeleport())
            return;

        var graphRaycaster = PlayerManager.GetInstance().GetTablet().GetComponent<GraphicRaycaster>();
        if (graphRaycaster.enabled == false)
            return;

        // TeleportToPoint later uses this point after the player confirms.
        pointToTeleport = teleportPoints[mapButton.GetIndex()];

        if (pointToTeleport.CheckAvailable() && !PlayerManager.GetInstance().IsInVehicle())
        {
            Tablet.ShowTeleporConfirmPanel();
        }
        else
        {
            if (PlayerManager.GetInstance().IsInVehicle())
            {
                ShowMessagePanel(Enums.PopUpText.TELEPORT_NOT_AVAILABLE_IN_VEHICLE, 1.5f);
            }
            else if (!pointToTeleport.CheckAvailable())
            {
                ShowMessagePanel(Enums.PopUpText.TELEPORT_POINT_IS_BLOCKED, 1.5f);
                SelectLastUsedButton();
            }
        }
    }

    bool CanTeleport()
    {
        bool resut = true;
        if (PlayerManager.GetInstance().PlayerHaveRopeInHand())
        {
            ShowMessagePanel(Enums.PopUpText.NEED_EMPTY_HANDS, 1.5f);
            resut = false;
        }

        return resut;
    }

    /// <summary>
    /// Resets every point to Enable, marks this point Selected, remembers it for teleporting and
    /// pinning, and scrolls the list to its button.
    /// </summary>
    public void SelectPoint(MapButton mapButton)
    {
        DeselectPoints();
        teleportPoints[mapButton.GetIndex()].SetState(Enums.VehicleTeleportState.Selected);
        pointToTeleport = teleportPoints[mapButton.GetIndex()];
        lastUsedButtonIndex = mapButton.GetIndex();
        ScrollToPoint(teleportButttons[mapButton.GetIndex()]);
    }

    void DeselectPoints()
    {
        foreach (var point in teleportPoints)
        {
            point.SetState(Enums.VehicleTeleportState.Enable);
        }
    }

    /// <summary>
    /// pointToTeleport must already have been set by SelectPoint or TryTeleport.
    /// </summary>
    public void TeleportToPoint()
    {
        PlayerManager.GetInstance().TeleportPlayer(pointToTeleport.GetTeleportPointPosition());
    }
    /// <summary>
    /// Opens the panel with localized text and restarts the close timer, so an earlier timer cannot
    /// close a newer message before its own time has passed.
    /// </summary>
    public void ShowMessagePanel(Enums.PopUpText textTag, float time)
    {
        string message = TextManager.GetStaticText(textTag.ToString());
        messagePanel.SetText(message, 0);
        messagePanel.Open();
        if (messageCoroutine != null)
        {
            StopCoroutine(messageCoroutine);
            messageCoroutine = null;
        }
        messageCoroutine = MessageCoroutine(time);
        StartCoroutine(messageCoroutine);
    }

    /// <summary>
    /// Clearing the field at the end tells ShowMessagePanel that no timer is pending.
    /// </summary>
    public IEnumerator MessageCoroutine(float time)
    {
        yield return new WaitForSeconds(time);
        messagePanel.Close();
        messageCoroutine = null;
    }


    void Scroll(PointerEventData eventData)
    {
        ScrollViewFocusFunctions.MoveToScrollPosition(scrollRect, eventData.scrollDelta, scrollSpeed);
    }

    /// <summary>
    /// Stops any running focus animation before starting a new one, so only one animation drives
    /// the ScrollRect.
    /// </summary>
    public void ScrollToPoint(MapButton button, float speed = 1f)
    {
        if (scrollCoroutine != null)
        {
            StopCoroutine(scrollCoroutine);
            scrollCoroutine = null;
        }
        scrollCoroutine = ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollRect, button.GetComponent<RectTransform>(), speed);
        StartCoroutine(scrollCoroutine);
    }

    /// <summary>
    /// Map camera input is blocked and unblocked through these button callbacks; spawnedCamera must
    /// exist.
    /// </summary>
    void AddCameraInput(MapButton mapButton)
    {
        spawnedCamera.SetInputBlocked(false);
    }

    void RemoveCameraInput(MapButton mapButton)
    {
        spawnedCamera.SetInputBlocked(true);
    }

    public void ToggleCameraInput(bool isOn)
    {
        spawnedCamera.SetInputBlocked(!isOn);
    }

    /// <summary>
    /// Toggles the pin only when the last chosen button is also the EventSystem's current
    /// selection; pinning then re-sorts the list through OnButtonPinned.
    /// </summary>
    private void PinVehicleAction(InputAction.CallbackContext context)
    {
        var mapButton = teleportButttons.Find(x => x.GetIndex() == lastUsedButtonIndex);
        var go = EventSystem.current.currentSelectedGameObject;
        if (mapButton.gameObject.Equals(go))
        {
            mapButton.PinToggle();
        }
    }

    void OnButtonPinned(MapButton mapButton)
    {
        SortButtons(teleportButttons, sortByDistanceToggle.isOn);
    }

    void OnSortMethodChanged(bool value)
    {
        SortButtons(teleportButttons, value);
    }

    /// <summary>
    /// Copies each dropdown value into filters by enum position, skipping positions that have no
    /// key, then passes the whole dictionary to TMP_Integration.
    /// </summary>
    void OnFiltersChanged(bool[] value)
    {
        for (int i = 0; i < value.Length; i++)
        {
            if (filters.ContainsKey((MapViewFilter)i))
            {
                filters[(MapViewFilter)i] = value[i];
            }
        }
        TMP_Integration.SetMapViewFilters(filters);
    }

    bool filtersInited = false;

    /// <summary>
    /// Runs once per instance. It rebuilds the dropdown and the static filters with one option for
    /// each MapViewFilter name, casting i from 0 upward, so the enum values are expected to run
    /// from 0 to count-1. Each filter starts true except Luggage, and values not listed in the
    /// switch get an empty label. The initial values are then applied directly through
    /// OnFiltersChanged.
    /// </summary>
    void InitializeFilters()
    {
        if (filtersInited)
            return;

        filtersDropdown.ClearOptions();
        filters.Clear();
        var count = System.Enum.GetNames(typeof(MapViewFilter)).Length;
        var optionDatas = new List<TMP_FilterDropdown.OptionData>();
        var values = new bool[count];
        for (int i = 0; i < count; i++)
        {
            var filter = (MapViewFilter)i;
            string word = string.Empty;
            bool val = true;
            switch (filter)
            {
                case MapViewFilter.Vehicles:
                    word = TextManager.GetStaticText("MAP_VIEW_FILTER_VEHICLES");
                    break;
                case MapViewFilter.Planes:
                    word = TextManager.GetStaticText("MAP_VIEW_FILTER_PLANES");
                    break;
                case MapViewFilter.ParkingSpots:
                    word = TextManager.GetStaticText("MAP_VIEW_FILTER_PARKINGSPOTS");
                    break;
                case MapViewFilter.LuggageZones:
                    word = TextManager.GetStaticText("MAP_VIEW_FILTER_LUGGAGEZONES");
                    break;
                case MapViewFilter.Luggage:
                    word = TextManager.GetStaticText("MAP_VIEW_FILTER_LUGGAGE");
                    val = false;
                    break;
                default:
                    break;
            }
            filters.Add(filter, val);
            optionDatas.Add(new TMP_FilterDropdown.OptionData(word));
            values[i] = val;

        }

        filtersDropdown.AddOptions(optionDatas);

        filtersDropdown.SetValue(values, true);

        // The listener is attached only after the initial values have been set on the dropdown.
        filtersDropdown.onValueChanged.AddListener(OnFiltersChanged);

        OnFiltersChanged(values);
        filtersInited = true;
    }

}
