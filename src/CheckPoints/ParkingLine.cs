using UnityEngine;

/// <summary>
/// Object which is placed on platform and it tells plane how it should stop
/// </summary>
public class ParkingLine : MonoBehaviour
{
    /// <summary>
    /// Offset from the object's position in world axes; the object's rotation is not applied.
    /// </summary>
    [SerializeField] Vector3 endPoint;

    [Tooltip("Red dot is halfWay point")]
    [SerializeField] Color debugColor = Color.red;

    [SerializeField] bool showDebug = true;

    public Vector3 GetEndPoint() { return this.transform.position + endPoint; }

    public Vector3 GetStartPoint() { return this.transform.position; }

    /// <summary>
    /// E.g. position (0,0,0) and endPoint (0,0,10) give a halfway point at (0,0,5).
    /// </summary>
    public Vector3 GetHalfWayPoint() { return this.transform.position + (endPoint / 2); }

    void OnDrawGizmos()
    {
        if(showDebug == true)
        {
            Gizmos.color = debugColor;
            Gizmos.DrawLine(this.transform.position, this.transform.position + endPoint);

            Gizmos.DrawSphere(GetHalfWayPoint(), 0.2f);
        }
    }
}
