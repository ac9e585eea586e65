using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Utility
{
    /// <summary>The part of the screen (width, height) that the rect covers.</summary>
    public static Vector2 CalcRectScreenProportion(RectTransform rectTransform)
    {
        Vector3 scale = rectTransform.lossyScale;
        return new Vector2(rectTransform.rect.width * scale.x / Screen.width, rectTransform.rect.height * scale.y / Screen.height);
    }

    /// <summary>Links the buttons top to bottom: up selects the one before, down the one after.</summary>
    public static void SetupButtonsNavigation_Vertical(List<Button> buttons)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            Navigation navigation = new Navigation();
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = i > 0 ? buttons[i - 1] : null;
            navigation.selectOnDown = i < buttons.Count - 1 ? buttons[i + 1] : null;
            buttons[i].navigation = navigation;
        }
    }
}
