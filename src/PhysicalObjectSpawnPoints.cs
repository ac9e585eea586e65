/*
 * At Start, registers two scene transforms with the PhysicalObjectManager singleton as the default
 * and vehicle spawn points. It also draws a colored sphere at each assigned point in the editor.
 */
using UnityEngine;

public class PhysicalObjectSpawnPoints : MonoBehaviour
{
    [SerializeField] private Transform defaultSpawnPoint;
    [SerializeField] private Transform vehicleSpawnPoint;

    [SerializeField] private Color defaultSpawnPointGizmoColor = Color.cyan;
    [SerializeField] private Color vehicleSpawnPointGizmoColor = Color.green;
    [SerializeField] private float gizmoSphereRadius = 0.5f;


    private void Start()
    {
        // Both fields are passed as they are, including null when left unassigned.
        PhysicalObjectManager.GetInstance().SetDefaultSpawnPoint(defaultSpawnPoint);
        PhysicalObjectManager.GetInstance().SetVehicleSpawnPoint(vehicleSpawnPoint);
    }


    private void OnDrawGizmos()
    {
        // The null checks let gizmos draw while only one point is assigned.
        if (defaultSpawnPoint != null)
        {
            Gizmos.color = defaultSpawnPointGizmoColor;
            Gizmos.DrawSphere(defaultSpawnPoint.position, gizmoSphereRadius);
        }

        if (vehicleSpawnPoint != null)
        {
            Gizmos.color = vehicleSpawnPointGizmoColor;
            Gizmos.DrawSphere(vehicleSpawnPoint.position, gizmoSphereRadius);
        }
    }
}
