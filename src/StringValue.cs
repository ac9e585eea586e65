/*
 * Holds a string in an ObservableValue, starting empty.
 */
using UnityEngine;

public class StringValue : MonoBehaviour
{
    public ObservableValue<string> ObservableValue = new ObservableValue<string>("");
}
