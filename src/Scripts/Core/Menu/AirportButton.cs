/*
 * Drives one airport entry in the menu. The first Init shows the airport's name, scenario count
 * and image and keeps the scenario panel. A click then either picks the airport for the
 * multiplayer lobby or opens the scenario or challenge panel. The second Init replaces the runtime
 * click listeners with a callback supplied by the caller, which receives the airport data.
 */
using static Enums;
using UnityEngine;
using UnityEngine.UI;

public class AirportButton : MonoBehaviour
{
    [SerializeField] private Text airportName;
    [SerializeField] private Text availableScenarios;
    [SerializeField] private Image image;
    [SerializeField] private Image whiteBorder;

    private AirportSO data;
    private ScenerioPanel scenerioPanel;
    private System.Action<AirportSO> action;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void Init(AirportSO data, int sceneriosNumber, ScenerioPanel scenerioPanel)
    {
        gameObject.SetActive(true);

        this.scenerioPanel = scenerioPanel;
        this.data = data;

        airportName.text = data.AirportName.ToUpper();
        availableScenarios.text = $" {sceneriosNumber}";
        image.sprite = data.Image;

        // A count of zero or less makes the button non-interactable.
        if (sceneriosNumber <= 0)
        {
            GetComponent<Button>().interactable = false;
        }
    }

    public void Init(AirportSO data, System.Action<AirportSO> clicked)
    {
        Button me = GetComponent<Button>();
        // Clears the runtime listeners, including OnClick if Awake has already added it, before
        // wiring up the callback.
        me.onClick.RemoveAllListeners();
        me.onClick.AddListener(ClickedAction);
        action = clicked;

        gameObject.SetActive(true);

        this.data = data;

        airportName.text = data.AirportName.ToUpper();
        image.sprite = data.Image;
    }

    private void OnClick()
    {
        UIAudio.Instance.Click();

        // In multiplayer the click selects the lobby airport and closes the sub-panel branch
        // instead of opening the scenario panels.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            OnChooseClick(data.AirportType);
            return;
        }

        scenerioPanel.SetUp(data);

        // After SetUp, the panel's challenge flag decides which menu panel opens.
        if (!scenerioPanel.GetChallenge())
        {
            MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelInstance.Scenario);
        }
        else
        {
            MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelInstance.Challenge);
        }
    }

    private void ClickedAction()
    {
        action(data);
    }

    public void PlayHighlight()
    {
        UIAudio.Instance.Highlight();
    }

    public void ResetWhiteBorder()
    {
        whiteBorder.gameObject.SetActive(false);
    }

    private void OnChooseClick(EAirportType airportType)
    {
        LobbyManager.Instance.SetAirport(airportType);
        MenuPanelManager.GetInstance().CloseSubPanelBranch();
    }
}
