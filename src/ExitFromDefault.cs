/*
 * Provides an Exit method that quits the running application.
 */
using UnityEngine;

public class ExitFromDefault : MonoBehaviour
{
    public void Exit()
    {
        Application.Quit();
    }
}
