/*
 * Lists plane skins from SkinManager as buttons filtered by three source toggles (official, local
 * and Steam-subscribed), shows a preview of the chosen skin and lets a player-made skin be
 * uploaded to the Steam Workshop once an agreement panel is accepted. Enabling the panel reloads
 * the skin list, rebuilds the buttons and registers UI and InputManager listeners. ShowSkins
 * destroys and recreates every button, rewires explicit gamepad navigation and previews the first
 * entry through ButtonClickAction, which also decides whether the upload button is visible.
 * Opening the agreement panel removes the main listeners and closing it adds them back, so
 * AddInput and RemoveInput must stay paired.
 */
using System.IO;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class SkinManagerPanel : InstantiatedPanel
{
    /// <summary>
    /// Unfiltered skin list from SkinManager; ShowSkins filters it again each time a toggle
    /// changes.
    /// </summary>
    List<PlaneSkin> planeSkins = new List<PlaneSkin>();
    /// <summary>
    /// Buttons currently instantiated under skinButtonsContainer, in the same name-sorted order as
    /// shown.
    /// </summary>
    List<SkinEditorButton> buttons = new List<SkinEditorButton>();
    [SerializeField]
    float scrollSpeed = 0.1f;

    [SerializeField] private Sprite defaultPreviewSprite;
    [SerializeField] Image previewImage;
    [SerializeField] TextMeshProUGUI previewTextSkinName;
    [SerializeField] TextMeshProUGUI previewTextDescription;
    [SerializeField] TextMeshProUGUI noSkinsText;

    [Space]
    [SerializeField] Toggle officialSkinsToggle;
    [SerializeField] GameObject officialSkinsToggleCheckmark;
    [SerializeField] Toggle localSkinsToggle;
    [SerializeField] GameObject localSkinsToggleCheckmark;
    [SerializeField] Toggle steamSkinsToggle;
    [SerializeField] GameObject steamSkinsToggleCheckmark;

    [Space]
    [SerializeField] SkinEditorButton skinButtonPrefab;
    [SerializeField] Transform skinButtonsContainer;

    [Space]
    [SerializeField] ScrollRect scrollRect;

    [Space]
    [SerializeField] Button uploadToSteamButton;
    [SerializeField] Transform agreementPanel;
    [SerializeField] Button agreementButtonAccept;
    [SerializeField] Button agreementButtonCancel;
    [SerializeField] Button agreementPageButton;
    [SerializeField] Button steamWorkshopButton;
    [SerializeField] Button liveryGuideButton;
    

    /// <summary>
    /// Running focus animation, kept so a new ScrollToPoint can stop it before starting another.
    /// </summary>
    private IEnumerator scrollCoroutine;
    /// <summary>
    /// Player skin that the upload button refers to; null whenever the preview shows a skin that
    /// cannot be uploaded or nothing at all.
    /// </summary>
    private PlaneSkin skinToUpload;

    void OnEnable()
    {
        Initialize();
    }

    /// <summary>
    /// Runs from OnEnable, so the list, buttons and listeners are rebuilt each time the panel is
    /// shown.
    /// </summary>
    public void Initialize()
    {
        planeSkins.Clear();
        planeSkins = SkinManager.instance.GetPlaneSkins();
        ShowSkins();

        AddInput();
    }

    /// <summary>
    /// Listeners are removed before leaving, so the next OnEnable does not register them a second
    /// time alongside the old ones.
    /// </summary>
    protected override void BackToPreviousMenu()
    {
        RemoveInput();
        base.BackToPreviousMenu();
    }

    private void AddInput()
    {
        uploadToSteamButton.onClick.AddListener(UploadButtonAction);

        officialSkinsToggle.onValueChanged.AddListener(ShowSkinsFilter);
        localSkinsToggle.onValueChanged.AddListener(ShowSkinsFilter);
        steamSkinsToggle.onValueChanged.AddListener(ShowSkinsFilter);

        steamWorkshopButton.onClick.AddListener(GoSteamWorkshop);
        liveryGuideButton.onClick.AddListener(GoLiveryGuide);

        InputManager inputManager = InputManager.GetInstance();
        inputManager.AddPerformed(Enums.Input.SkinManagerUpload, UploadButtonAction);
        inputManager.AddPerformed(Enums.Input.SkinManagerWorkShopLink, GoSteamWorkshopAction);
        inputManager.AddPerformed(Enums.Input.SkinManagerLiveryGuideLink, GoLiveryGuideAction);
    }

    private void RemoveInput()
    {
        uploadToSteamButton.onClick.RemoveListener(UploadButtonAction);

        officialSkinsToggle.onValueChanged.RemoveListener(ShowSkinsFilter);
        localSkinsToggle.onValueChanged.RemoveListener(ShowSkinsFilter);
        steamSkinsToggle.onValueChanged.RemoveListener(ShowSkinsFilter);

        steamWorkshopButton.onClick.RemoveListener(GoSteamWorkshop);
        liveryGuideButton.onClick.RemoveListener(GoLiveryGuide);

        InputManager inputManager = InputManager.GetInstance();
        inputManager.RemovePerformed(Enums.Input.SkinManagerUpload, UploadButtonAction);
        inputManager.RemovePerformed(Enums.Input.SkinManagerWorkShopLink, GoSteamWorkshopAction);
        inputManager.RemovePerformed(Enums.Input.SkinManagerLiveryGuideLink, GoLiveryGuideAction);
    }

    public void GoSteamWorkshopAction(InputAction.CallbackContext ctx)
    {
        GoSteamWorkshop();
    }

    public void GoSteamWorkshop()
    {
        Application.OpenURL("https://steamcommunity.com/app/YOUR_STEAM_APP_ID/workshop/");
    }

    public void GoLiveryGuideAction(InputAction.CallbackContext ctx)
    {
        GoLiveryGuide();
    }

    public void GoLiveryGuide()
    {
        Application.OpenURL("https://steamcommunity.com/sharedfiles/filedetails/?id=YOUR_LIVERY_GUIDE_ID");
    }

    private void Back(InputAction.CallbackContext ctx)
    {
        BackToPreviousMenu();
    }

    public void ShowSkinsFilter(bool value)
    {
        ShowSkins(false);
    }

    /// <summary>
    /// Each checkmark object is active while its toggle is off and hidden while it is on.
    /// </summary>
    private void UpdateToglesGraphic()
    {
        officialSkinsToggleCheckmark.SetActive(!officialSkinsToggle.isOn);
        localSkinsToggleCheckmark.SetActive(!localSkinsToggle.isOn);
        steamSkinsToggleCheckmark.SetActive(!steamSkinsToggle.isOn);
    }

    /// <summary>
    /// selectFirst is false when a toggle triggers the rebuild, so focus stays on that toggle while
    /// the preview still switches to the first skin.
    /// </summary>
    public void ShowSkins(bool selectFirst = true)
    {
        List<PlaneSkin> planeSkinsFiltered = new List<PlaneSkin>();
        // Old buttons are destroyed every time, so each call fully replaces the list rather than
        // updating it.
        if (buttons.Count>0)
        {
            foreach (var item in buttons)
            {
                Destroy(item.gameObject);
            }
            buttons.Clear();
        }

        // Each skin has one type, so it matches at most one of the three checks and is never added
        // twice.
        foreach (var item in planeSkins)
        {
            if (officialSkinsToggle.isOn && item.skinType == Enums.PlaneSkinType.Default)
                planeSkinsFiltered.Add(item);

            if (localSkinsToggle.isOn && item.skinType == Enums.PlaneSkinType.Player)
                planeSkinsFiltered.Add(item);

            if (steamSkinsToggle.isOn && item.skinType == Enums.PlaneSkinType.Subscribed)
                planeSkinsFiltered.Add(item);
        }

        UpdateToglesGraphic();

        // With nothing to show, the preview is reset and the upload button hidden, and the method
        // returns before any navigation is rewired.
        if (planeSkinsFiltered.Count == 0)
        {
            ShowDefaultPreview();
            noSkinsText.gameObject.SetActive(true);
            skinToUpload = null;
            uploadToSteamButton.gameObject.SetActive(false);
            return;
        }

        // Side controls reachable from the skin list; hidden ones are skipped so navigation never
        // lands on an inactive object.
        List<UnityEngine.UI.Selectable> selectables = new List<UnityEngine.UI.Selectable>();
        if(officialSkinsToggle.gameObject.activeSelf)
            selectables.Add(officialSkinsToggle);
        
        if (localSkinsToggle.gameObject.activeSelf)
            selectables.Add(localSkinsToggle);
        
        if (steamSkinsToggle.gameObject.activeSelf)
            selectables.Add(steamSkinsToggle);
        
        if (liveryGuideButton.gameObject.activeSelf)
            selectables.Add(liveryGuideButton);
        
        if (steamWorkshopButton.gameObject.activeSelf)
            selectables.Add(steamWorkshopButton);

        // This reflects the upload button's visibility from the previous preview, because
        // ButtonClickAction for the new first skin runs further down.
        if (uploadToSteamButton.gameObject.activeSelf)
            selectables.Add(uploadToSteamButton);
        
        // Buttons are created in skinName order, so list position and navigation follow
        // alphabetical order.
        foreach (var item in planeSkinsFiltered.OrderBy(x => x.skinName))
        {
            SkinEditorButton button = Instantiate(skinButtonPrefab, skinButtonsContainer);
            button.Initialize(item, ButtonClickAction, ScrollToPoint, Scroll, ToggleClickAction);
            buttons.Add(button);
        }

        // Builds a vertical chain with no wraparound: for skins A, B, C, B goes up to A and down
        // to C, A has no up link and C no down link; every button goes left to the first active
        // side control.
        for (int i = 0; i < buttons.Count; i++)
        {
            Navigation navigation = buttons[i].GetButton().navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = selectables.First();
            if (i < buttons.Count - 1)
            {
                navigation.selectOnDown = buttons[i + 1].GetButton();
            }
            if (i > 0)
            {
                navigation.selectOnUp = buttons[i - 1].GetButton();
            }
            buttons[i].GetButton().navigation = navigation;
        }

        // Every side control goes right to the first skin button, whichever button was focused
        // before.
        for (int i = 0; i < selectables.Count; i++)
        {
            Navigation navigation = selectables[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnRight = buttons.First().GetButton();
            selectables[i].navigation = navigation;
        }

        if(selectFirst)
            EventSystem.current.SetSelectedGameObject(buttons.First().gameObject);
        ButtonClickAction(buttons.First());

        ScrollToPoint(buttons.First());

        noSkinsText.gameObject.SetActive(false);

        // The back button goes up to the last active side control in the order above.
        Navigation backButtonNavigation = backButton.navigation;
        backButtonNavigation.mode = Navigation.Mode.Explicit;
        backButtonNavigation.selectOnUp = selectables.Last();
        backButton.navigation = backButtonNavigation;
    }

    /// <summary>
    /// Updates the preview and upload state for the clicked skin, then marks only this button as
    /// selected.
    /// </summary>
    public void ButtonClickAction(SkinEditorButton skinEditorButton)
    {
        PlaneSkin skin = skinEditorButton.GetSkin();
        previewTextSkinName.text = skin.skinName;
        previewTextDescription.text = skin.description;
        DisplayPreviewImage(skin);

        // Only player-made skins can be uploaded; official and subscribed ones hide the button.
        if(skin.skinType == Enums.PlaneSkinType.Player)
        {
            skinToUpload = skin;
            uploadToSteamButton.gameObject.SetActive(true);
        }
        else
        {
            skinToUpload = null;
            uploadToSteamButton.gameObject.SetActive(false);
        }

        // Clicking a button that is already selected also flips its toggle before the selection is
        // reset.
        if (skinEditorButton.GetSelected())
        {
            skinEditorButton.ToggleClick();
        }

        DeselectButtons();
        skinEditorButton.SetSelected(true);
    }

    /// <summary>
    /// Saves the toggle state under a key built from the skin's fields, e.g. skin "Blue", plane
    /// "A1", airline "Air", type Player gives "BlueA1AirPlayerSelected" set to 1 or 0.
    /// </summary>
    public void ToggleClickAction(SkinEditorButton skinEditorButton, bool value)
    {
        PlaneSkin skin = skinEditorButton.GetSkin();
        
        if (value) PlayerPrefs.SetInt(skin.skinName + skin.planeName + skin.airlineName + skin.skinType.ToString() + "Selected", 1);
        else PlayerPrefs.SetInt(skin.skinName + skin.planeName + skin.airlineName + skin.skinType.ToString() + "Selected", 0);
        
        // Also updates the matching entries in SkinManager's list, so the change applies there
        // without reading PlayerPrefs again.
        foreach (var item in SkinManager.instance.GetPlaneSkins())
        {
            if (item.Equals(skin))
            {
                item.selected = value;
            }
        }
    }

    private void DeselectButtons()
    {
        foreach (var item in buttons)
        {
            item.SetSelected(false);
        }
    }

    private void Scroll(PointerEventData eventData)
    {
        ScrollViewFocusFunctions.MoveToScrollPosition(scrollRect, eventData.scrollDelta, scrollSpeed);
    }

    /// <summary>
    /// Stops any running focus animation first so that only one coroutine moves the scroll view at
    /// a time.
    /// </summary>
    public void ScrollToPoint(SkinEditorButton button)
    {
        float scrollVelocity = 1.0f; // set scrolling speed

        if (scrollCoroutine != null)
        {
            StopCoroutine(scrollCoroutine);
            scrollCoroutine = null;
        }

        scrollCoroutine = ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollRect, button.GetComponent<RectTransform>(), scrollVelocity);

        StartCoroutine(scrollCoroutine);
    }

    private void DisplayPreviewImage(PlaneSkin skin)
    {
        // Official skins use the sprite assigned to them; other types load PreviewImage.png from
        // their folder on disk.
        if(skin.skinType == Enums.PlaneSkinType.Default)
        {
            if (skin.previewSprite != null)
            {
                previewImage.sprite = skin.previewSprite;
            }
            else
            {
                ShowDefaultSprite();
            }
        }
        else
        {
            string spritePath = Path.Combine(skin.folderPath, "PreviewImage.png");
            if (File.Exists(spritePath))
            {
                FileInfo fileInfo = new FileInfo(spritePath);
                Texture2D logo = null;
                var fileData = File.ReadAllBytes(spritePath);
                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                logo = new Texture2D(2, 2);
                logo.LoadImage(fileData);

                var rect = new Rect(0, 0, logo.width, logo.height);
                // Pivot at the centre and 100 pixels per unit.
                previewImage.sprite = Sprite.Create(logo, rect, new Vector2(0.5f, 0.5f), 100);
                
                if(previewImage.sprite != null) return;
            }

            // Reached when the file is missing or no sprite was created.
            ShowDefaultSprite();
        }
    }

    private void ShowDefaultPreview()
    {
        ShowDefaultSprite();
        previewTextSkinName.text = "";
        previewTextDescription.text = "";
    }

    private void ShowDefaultSprite()
    {
        previewImage.sprite = defaultPreviewSprite;
    }

    public void UploadButtonAction()
    {
        ShowAgreementPanel();
    }

    
    public void UploadButtonAction(InputAction.CallbackContext ctx)
    {
        UploadButtonAction();
    }

    
    /// <summary>
    /// Main listeners are removed while the panel is open, so the filter toggles, links and upload
    /// shortcut stay inactive until it closes.
    /// </summary>
    public void ShowAgreementPanel()
    {
        agreementPanel.gameObject.SetActive(true);

        agreementButtonAccept.onClick.AddListener(AcceptUploadButton);
        agreementButtonCancel.onClick.AddListener(CloseAgreementPanel);
        agreementPageButton.onClick.AddListener(OpenSteamAgreementPage);

        EventSystem.current.SetSelectedGameObject(agreementButtonAccept.gameObject);

        RemoveInput();
    }

    /// <summary>
    /// Puts focus back on the first skin, or on the local toggle when there are no buttons, then
    /// registers the main listeners again.
    /// </summary>
    public void CloseAgreementPanel()
    {
        agreementPanel.gameObject.SetActive(false);

        agreementButtonAccept.onClick.RemoveListener(AcceptUploadButton);
        agreementButtonCancel.onClick.RemoveListener(CloseAgreementPanel);
        agreementPageButton.onClick.RemoveListener(OpenSteamAgreementPage);

        if(buttons != null && buttons.Count > 0)
            EventSystem.current.SetSelectedGameObject(buttons.First().gameObject);
        else
            EventSystem.current.SetSelectedGameObject(localSkinsToggle.gameObject);

        AddInput();
    }

    /// <summary>
    /// Closing first restores input and removes the agreement listeners before the upload starts.
    /// </summary>
    private void AcceptUploadButton()
    {
        CloseAgreementPanel();
        UploadItem();
    }

    /// <summary>
    /// Runs only if the upload button is visible and a player skin is set, so it does nothing after
    /// an official or subscribed skin or an empty filter.
    /// </summary>
    public void UploadItem()
    {
        if (!uploadToSteamButton.gameObject.activeSelf || skinToUpload == null)
            return;

        Debug.Log("SkinManagerPanel: Uploading started, " + skinToUpload.skinName);

        MainMenu.GetInstance().GetSteamWorkshopUpload().Upload(skinToUpload);
    }
    /// <summary>
    /// Opens the page in the Steam overlay through Steamworks, while the other links use
    /// Application.OpenURL.
    /// </summary>
    private void OpenSteamAgreementPage()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
    }
}
