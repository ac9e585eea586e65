/*
 * Initliaze hands the CarDashboardControler found on this object or a parent to each listed
 * dashboard control.
 */
using UnityEngine;

public class CarDashboardInitializer : MonoBehaviour
{
    [SerializeField] private CarDashboardControl[] carDashoboardControls;

    public void Initliaze()
    {
        var controler = GetComponentInParent<CarDashboardControler>();

        for(int i = 0; i < carDashoboardControls.Length; i++)
        {
            carDashoboardControls[i].Initialize(controler);
        }
    }
}
