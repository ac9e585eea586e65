/*
 * Shows the score in a text field, filled once from ScoreSystem in Start and again on every
 * ScoreChanged event.
 */
using TMPro;
using UnityEngine;

public class UIScoreSystem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI scoreText;

    private void Start()
    {
        ScoreSystem.Instance.ScoreChanged += OnScoreChanged;
        scoreText.text = ScoreSystem.Instance.GetScore().ToString();
    }

    private void OnScoreChanged(int currentScore)
    {
        scoreText.text = currentScore.ToString();
    }
}
