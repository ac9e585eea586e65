/*
 * Shows breadcrumb labels for open main-menu panels. Add fills and shows the next text and image
 * slot, Remove hides the last one, and lastIndex tracks the last shown slot, so calls must pair.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuTopBar : MonoBehaviour
{
    private TextMeshProUGUI[] textes;

    private Image[] images;

    private int lastIndex = -1;

    private void Awake()
    {
        textes = GetComponentsInChildren<TextMeshProUGUI>(true);
        images = transform.GetChild(0).GetComponentsInChildren<Image>(true);
    }

    public void Add(string name)
    {
        lastIndex++;

        // Upper-cased names that have a static text tag show translated text; other names show as
        // given.
        name = name.ToUpper();
        if (TextManager.HasStaticTag(name))
        {
            textes[lastIndex].text = TextManager.GetStaticText(name);

        }
        else
        {
            textes[lastIndex].text = name;
        }

        textes[lastIndex].gameObject.SetActive(true);
        images[lastIndex].gameObject.SetActive(true);
    }

    public void Remove()
    {
        textes[lastIndex].gameObject.SetActive(false);
        images[lastIndex].gameObject.SetActive(false);
        lastIndex--;
    }
}
