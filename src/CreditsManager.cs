/*
 * Shows the credits. It reads a Credits text asset from Resources, groups names under department
 * headings, spawns one DepartmentItem per department, and scrolls the content upward until it has
 * moved its own height, then returns to the previous menu. Start runs these steps in order because
 * SpawnCredits reads the dictionary that LoadCreditsText fills. The content fades in through
 * LeanTween, and OnDestroy cancels this object's tweens.
 */
using Bramerio_MainMenu;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CreditsManager : InstantiatedPanel
{
    [Space]
    [SerializeField] private float movementSpeed = 70f;
    [SerializeField] private float waitTimeAfterCredits = 2f;

    /// <summary>
    /// Serialized fields
    /// </summary>
    [SerializeField] private DepartmentItem departmentItem;
    [SerializeField] private RectTransform departmentsContent;
    [SerializeField] private RectTransform content;
    [SerializeField] private CanvasGroup contentCanvasGroup;

    /// <summary>
    /// Text file and runtime variables
    /// </summary>
    private Dictionary<string, List<string>> creditsLookup;
    private Coroutine movementCoroutine;

    #region Main methods
    private void Start()
    {
        LoadCreditsText();
        SpawnCredits();
        StartMovement();
        // Clears the UI selection so no button stays selected while the credits run.
        EventSystem.current.SetSelectedGameObject(null);
        // Fade-in: a 0.25 s pause, then the canvas group's alpha goes to 1 over 1.5 s.
        LeanTween.sequence()
            .append(0.25f)
            .append(LeanTween.alphaCanvas(contentCanvasGroup, 1f, 1.5f));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        LeanTween.cancel(gameObject);
    }
    #endregion

    #region Loading text methods
    /// <summary>
    /// A line starting with '_' names a department, and the lines after it are that department's
    /// names. For example '_Art', 'A', 'B', '_Code', 'C' gives Art → [A, B] and Code → [C].
    /// </summary>
    private void LoadCreditsText()
    {
        try
        {
            TextAsset textFile = (TextAsset)Resources.Load("Credits", typeof(TextAsset));
            string[] lines = textFile.text.Split('\n');

            // If splitting on '\n' yields a single line, the file is split on '\r' instead;
            // TrimEnd below removes the '\r' left behind by '\r\n' endings.
            if (lines.Length == 1)
            {
                lines = textFile.text.Split('\r');
            }


            creditsLookup = new Dictionary<string, List<string>>();

            string department = "";
            List<string> names = new List<string>();


            for (int i = 0; i < lines.Length; i++)
            {
                try
                {
                    string line = lines[i].TrimEnd('\r');

                    if (line.StartsWith('_'))
                    {
                        department = line.TrimStart('_');
                    }
                    else
                    {
                        // The first line must be a department heading. This exception is caught
                        // below and logged, and the loop continues with the next line.
                        if (i == 0)
                        {
                            throw new Exception("Wrong file text format.");
                        }
                        names.Add(line);
                    }

                    // A group is closed at the last line or just before the next heading. A
                    // trailing newline leaves an empty last line, which is added as a name. A
                    // repeated department name makes Add throw, and that exception is caught and
                    // logged.
                    if (i == lines.Length - 1 || lines[i + 1].StartsWith('_'))
                    {
                        creditsLookup.Add(department, names);
                        names = new List<string>();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Issue with credits text file format has been occured: " + e.Message);
                }
            }
        }
        catch (Exception e)
        {
            // A missing asset leaves textFile null, and the exception this causes is caught here.
            Debug.LogError("Credits text file cannot be found: " + e.Message);
        }
    }

    private void SpawnCredits()
    {
        foreach (KeyValuePair<string, List<string>> kvp in creditsLookup)
        {
            DepartmentItem department = Instantiate(departmentItem, departmentsContent);
            department.SetDepartmentName(kvp.Key);
            department.AddNames(kvp.Value);
        }
    }
    #endregion

    #region Credits scrolling methods
    private void StartMovement()
    {
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
        }
        movementCoroutine = StartCoroutine(MovementCoroutine());
    }

    /// <summary>
    /// Moves the content up by movementSpeed × deltaTime each frame, for example 70 × 0.016 ≈ 1.1
    /// units at 60 fps, so content 2100 units tall takes about 30 s before the 2 s wait. The
    /// do-while makes at least one step before checking the height.
    /// </summary>
    private IEnumerator MovementCoroutine()
    {
        do
        {
            content.anchoredPosition = new Vector2(0, content.anchoredPosition.y + movementSpeed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        } while (content.anchoredPosition.y <= content.rect.height);

        yield return new WaitForSeconds(waitTimeAfterCredits);

        movementCoroutine = null;
        BackToPreviousMenu();
    }
    #endregion
}
