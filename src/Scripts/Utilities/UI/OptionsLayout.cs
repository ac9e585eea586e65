/*
 * Groups SpriteSwapToggle options so only the one at index Value is on, reporting changes through
 * a UnityEvent and an optional delegate.
 */
namespace JalroRen.UI
{
  using System;
  using System.Collections.Generic;
  using UnityEngine;

  [Serializable]
  public class OptionsEvent : UnityEngine.Events.UnityEvent<int>
  {
  }

  public class OptionsLayout : MonoBehaviour
  {
    [SerializeField]
    private OptionsEvent onValueChanged = new OptionsEvent();
    [SerializeField]
    private List<SpriteSwapToggle> options;
    private Delegates.ValueChanged onValueChangedDelegate;
    private int value;

    public void SetOnValueChanged(Delegates.ValueChanged action)
    {
      onValueChangedDelegate = action;
    }

    public int Value
    {
      get { return value; }
    }

    public int OptionsCount
    {
      get { return options.Count; }
    }

    public void SetValue(int val)
    {
      value = val;
      UpdateValuesWithoutNotify(value);
      onValueChanged.Invoke(value);
      onValueChangedDelegate?.Invoke(value);
    }

    /// <summary>
    /// IndexOf gives -1 for an option not in the list, which turns every toggle off and reports -1.
    /// </summary>
    public void SetValue(SpriteSwapToggle option)
    {
      value = options.IndexOf(option);
      UpdateValuesWithoutNotify(value);
      onValueChanged.Invoke(value);
      onValueChangedDelegate?.Invoke(value);
    }

    public void RemoveOption(SpriteSwapToggle option)
    {
      options.Remove(option);
      // Removing an option shifts later indices, so the value is reset to 0 and listeners are
      // notified.
      SetValue(0);
    }

    /// <summary>
    /// Wraps around: with three options, 2 goes to 0.
    /// </summary>
    public void SetNextValue()
    {
      var tmpValue = value + 1;

      if (tmpValue >= OptionsCount)
      {
        tmpValue = 0;
      }

      SetValue(tmpValue);
    }

    /// <summary>
    /// Changes the toggles and the value without raising either notification.
    /// </summary>
    public void UpdateValuesWithoutNotify(int val)
    {
      value = val;
      for (int i = 0; i < options.Count; i++)
      {
        options[i].SetIsOnWithoutNotify(i == value);
        options[i].ResolveGraphics();
      }
    }

    /// <summary>
    /// Fires the current toggle's own event as if it had just been turned on; Value must be a valid
    /// index.
    /// </summary>
    public void InvokeCurrentButton()
    {
      options[value].onValueChanged.Invoke(true);
    }
  }
}
