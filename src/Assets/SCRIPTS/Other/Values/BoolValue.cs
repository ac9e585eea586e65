/*
 * A component holding one observable bool, starting false, for others to watch.
 */
using UnityEngine;

public class BoolValue : MonoBehaviour
{
    public ObservableValue<bool> ObservableValue = new ObservableValue<bool>(false);
}
