/*
 * Shows a month grid for TimeData.PreviewDateTime and lets the user page through months and years,
 * pick a day and move between days with directional navigation. Initialize must run first: it
 * fills a fixed list of 42 day cells, which CreateCalendar then hides or numbers for the previewed
 * month. Each paging method changes the shared PreviewDateTime, rebuilds the grid and then rewires
 * navigation, which also selects day 1. A clicked cell reports its day back through the static
 * Instance, which replaces the day of PreviewDateTime and updates the date label.
 */
namespace JalroRen.UI
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using static JalroRen.EvleZa.TimeSystem;
  using TMPro;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.InputSystem;
  using UnityEngine.UI;

  public class CalendarController : MonoBehaviour
  {
    /// <summary>
    /// Set in Initialize rather than on Awake; CalendarDateItem reaches the controller only through
    /// it, so it stays null until Initialize runs.
    /// </summary>
    public static CalendarController Instance;

    [SerializeField]
    private GameObject dayPrefab;

    [SerializeField]
    private GridLayoutGroup daysParent;

    [SerializeField]
    private TextMeshProUGUI dateText;
    private List<CalendarDateItem> dateItems = new List<CalendarDateItem>();
    private CultureInfo culture = new CultureInfo("en-us");
    /// <summary>
    /// Six rows of seven cells: the longest reach is a 31-day month starting on Saturday (offset
    /// 6), whose last day lands in cell 36, so 42 cells always fit.
    /// </summary>
    private const int _totalDateNum = 42;
    private const float calendarDaySpacing = 2f;
    public TextMeshProUGUI _monthNumText;

    [SerializeField]
    private UIPanel calendarBgPanel;

    [SerializeField]
    private Selectable activateOnClose;

    public void Initialize()
    {
      Instance = this;
      dateItems.Clear();
      // The prefab object's own cell becomes cell 0, so only 41 clones are made and the list still
      // ends with 42 entries.
      dateItems.Add(dayPrefab.GetComponent<CalendarDateItem>());
      for (int i = 1; i < _totalDateNum; i++)
      {
        // Clones are parented to the grid so the layout group positions them; names run Item2 to
        // Item42 because cell 0 is the prefab object itself.
        var clone = Instantiate(dayPrefab, daysParent.transform).GetComponent<RectTransform>();
        clone.name = "Item" + (i + 1);
        clone.transform.localScale = Vector3.one;
        clone.transform.localRotation = Quaternion.identity;
        dateItems.Add(clone.GetComponent<CalendarDateItem>());
      }
    }

    private void CreateCalendar()
    {
      // Steps back Day - 1 days to the first of the month, keeping the time of day; for example,
      // the 17th minus 16 days is the 1st.
      var firstDayOfMonth = TimeData.PreviewDateTime.AddDays(-(TimeData.PreviewDateTime.Day - 1));
      // DayOfWeek counts Sunday as 0, so the first column is Sunday; a month starting on Wednesday
      // leaves cells 0 to 2 blank and puts day 1 in cell 3.
      var daysOfFirstWeekofMonth = (int)firstDayOfMonth.DayOfWeek;
      var dayCounter = 0;
      for (int i = 0; i < _totalDateNum; i++)
      {
        dateItems[i].gameObject.SetActive(false);
        if (i >= daysOfFirstWeekofMonth)
        {
          // Cells past the month's last day fail this test, so dayCounter stops at the month
          // length and the remaining cells stay hidden.
          if (firstDayOfMonth.AddDays(dayCounter).Month == firstDayOfMonth.Month)
          {
            dateItems[i].gameObject.SetActive(true);
            dateItems[i].SetDay(dayCounter + 1);
            dayCounter++;
          }
        }
      }

      _monthNumText.text = TimeData.PreviewDateTime.ToString("MMMM yyyy", culture);
    }

    public void SetNavigation()
    {
      SetDateItemsNavi(dateItems);
    }

    private void SetDateItemsNavi(List<CalendarDateItem> dateItems)
    {
      List<Selectable> list = new List<Selectable>();

      foreach (var item in dateItems)
      {
        list.Add(item.GetComponent<Selectable>());
      }

      // Treats the list as rows of seven, matching the weekday offset in CreateCalendar: seven
      // steps back is the cell above, and one step back is the cell to the left, which for the
      // first column is the last cell of the row above.
      for (int i = 0; i < list.Count; i++)
      {
        if (list[i].gameObject.activeSelf)
        {
          var navigation = list[i].navigation;
          navigation.mode = Navigation.Mode.Explicit;

          if (i - 7 >= 0 && list[i - 7].gameObject.activeSelf)
          {
            navigation.selectOnUp = list[i - 7];

          }

          if ((i + 7 < list.Count) && list[i + 7].gameObject.activeSelf)
          {
            navigation.selectOnDown = list[i + 7];
          }

          if ((i > 0) && list[i - 1].gameObject.activeSelf)
          {
            navigation.selectOnLeft = list[i - 1];
          }

          if ((i < list.Count - 1) && list[i + 1].gameObject.activeSelf)
          {
            navigation.selectOnRight = list[i + 1];
          }

          list[i].navigation = navigation;
        }
        else
        {
          // Hidden cells are also set to Explicit mode, keeping whatever links they already hold.
          var navigation = list[i].navigation;
          navigation.mode = Navigation.Mode.Explicit;
          list[i].navigation = navigation;
        }
      }

      // Selection runs after the links are set and lands on the first visible cell, which is day
      // 1.
      SetActiveItem(dateItems);
    }

    private void SetActiveItem(List<CalendarDateItem> dateItems)
    {
      EventSystem current = EventSystem.current;

      if (current != null)
      {
        CalendarDateItem calendarItem = FirstActiveDateItem(dateItems);

        if (calendarItem != null)
        {
          current.SetSelectedGameObject(calendarItem.gameObject);
        }
      }
    }

    private CalendarDateItem FirstActiveDateItem(List<CalendarDateItem> dateItems)
    {
      foreach (var item in dateItems)
      {
        if (item.gameObject.activeSelf)
        {
          return item;
        }
      }

      return default;
    }

    /// <summary>
    /// The label uses date while the grid is built from TimeData.PreviewDateTime, so both show the
    /// same month only when PreviewDateTime is already in date's month.
    /// </summary>
    public void SetDate(DateTime date)
    {
      dateText.text = date.ToString("dd MMMM yyyy", culture);

      CreateCalendar();
    }

    /// <summary>
    /// Input System callback wrapper; the context is ignored, so every callback delivered here
    /// pages once.
    /// </summary>
    public void SetYearPrev(InputAction.CallbackContext context)
    {
      YearPrev();
    }

    public void YearPrev()
    {
      TimeData.PreviewDateTime = TimeData.PreviewDateTime.AddYears(-1);
      CreateCalendar();

      SetNavigation();
    }

    public void SetYearNext(InputAction.CallbackContext context)
    {
      YearNext();
    }

    public void YearNext()
    {
      TimeData.PreviewDateTime = TimeData.PreviewDateTime.AddYears(1);
      CreateCalendar();

      SetNavigation();
    }

    public void SetMonthPrev(InputAction.CallbackContext context)
    {
      MonthPrev();
    }

    /// <summary>
    /// AddMonths keeps the day when possible and otherwise clamps it to the month's last day, so 31
    /// January becomes 28 or 29 February; AddYears does the same for 29 February.
    /// </summary>
    public void MonthPrev()
    {
      TimeData.PreviewDateTime = TimeData.PreviewDateTime.AddMonths(-1);
      CreateCalendar();

      SetNavigation();
    }

    public void SetMonthNext(InputAction.CallbackContext context)
    {
      MonthNext();
    }

    public void MonthNext()
    {
      TimeData.PreviewDateTime = TimeData.PreviewDateTime.AddMonths(1);
      CreateCalendar();

      SetNavigation();
    }

    public void OnDateItemClick(int day)
    {
      // day comes from a cell that CreateCalendar numbered for this month, so it is in range; the
      // new value keeps hour, minute and second but not milliseconds, and the grid is not rebuilt
      // because the month is unchanged.
      var date = new DateTime(TimeData.PreviewDateTime.Year, TimeData.PreviewDateTime.Month, day, TimeData.PreviewDateTime.Hour,
        TimeData.PreviewDateTime.Minute, TimeData.PreviewDateTime.Second);
      dateText.text = date.ToString("dd MMMM yyyy", culture);
      TimeData.PreviewDateTime = date;
    }

    public void OpenCalendarBgPanel()
    {
      calendarBgPanel.Open();
    }

    public void CloseCalendarBgPanel()
    {
      calendarBgPanel.Close();
      if (activateOnClose != null)
      {
        // Hands focus back to the chosen control so navigation continues outside the calendar.
        EventSystem.current.SetSelectedGameObject(activateOnClose.gameObject);
      }
    }
  }

}
