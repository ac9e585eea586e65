/*
 * Draws one task row in the tracker panel and restyles it for each task state. Initialize copies
 * in the task's name and extra text and records the label's starting color. The state methods
 * change the font style, the text color and the background alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JalroRen.UI
{
    public class Subtask : MonoBehaviour
    {
        [SerializeField]
        Color highlightColor = Color.yellow;
        [SerializeField]
        Color warningColor = new Color(0.85f, 0.4f, 0);
        [SerializeField]
        Color failedColor = Color.red;
        [SerializeField]
        TextMeshProUGUI name;
        [SerializeField]
        TextMeshProUGUI extraTextLabel;
        [SerializeField]
        Image field;
        Color primaryColor;
        Color completionColor;

        public void Initialize(FlightTask flightTask)
        {
            name.text = flightTask.Name;

            primaryColor = name.color;
            // The completed color has the same RGB as the starting color at half opacity. For
            // example, opaque white (1,1,1,1) becomes (1,1,1,0.5).
            completionColor = new Color(primaryColor.r, primaryColor.g, primaryColor.b, 0.5f);

            extraTextLabel.text = flightTask.FlightTaskRaw.GetExtraText();
        }

        public void Deactivate()
        {
            name.fontStyle = FontStyles.Normal;
            name.color = primaryColor;
            // CrossFadeAlpha(1, 1, true) fades the background to full opacity over one second,
            // ignoring Time.timeScale.
            field.CrossFadeAlpha(1, 1, true);
        }

        public void Activate()
        {
            name.fontStyle = FontStyles.Bold;
            name.color = highlightColor;
            field.CrossFadeAlpha(1, 1, true);
        }

        public void Complete()
        {
            name.fontStyle = FontStyles.Strikethrough;
            name.color = completionColor;
            // Completed is the only state that dims the background, down to 25% opacity.
            field.CrossFadeAlpha(0.25f, 1, true);
        }

        public void SetWarning()
        {
            name.fontStyle = FontStyles.Bold;
            name.color = warningColor;
            field.CrossFadeAlpha(1, 1, true);
        }

        public void Fail()
        {
            name.fontStyle = FontStyles.Strikethrough;
            name.color = failedColor;
            field.CrossFadeAlpha(1, 1, true);
        }

        public void UpdateExtraText(string text)
        {
            extraTextLabel.text = text;
        }
    }
}
