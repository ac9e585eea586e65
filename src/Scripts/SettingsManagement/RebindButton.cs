using UnityEngine;

public class RebindButton : MonoBehaviour
{
    
}
