/*
 * Holds the day number a calendar cell shows and, on click, passes that number to
 * CalendarController.Instance, which must be initialized by then.
 */
namespace JalroRen.UI
{
  using JalroRen.UI;
  using TMPro;
  using UnityEngine;

  public class CalendarDateItem : MonoBehaviour
  {
    [SerializeField]
    private TextMeshProUGUI text;
    private int day;

    public void OnDateItemClick()
    {
      CalendarController.Instance.OnDateItemClick(day);
    }

    public void SetDay(int value)
    {
      day = value;
      text.SetText(day.ToString());
    }
  }

}
