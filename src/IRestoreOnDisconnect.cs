using UnityEngine;

/// <summary>An item that is put back where it was when its carrier disconnects, unless it is taken off that list.</summary>
public interface IRestoreOnDisconnect
{
    void RemoveFromRestore();
}
