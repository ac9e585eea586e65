/*
 * Once per second while enabled, checks every registered cistern to see whether all of its parking
 * control points lie inside the area polygon. When a cistern fully inside is found and the cistern
 * nearest this area is stationary, it sends Fuel_CisternInArea for the plane and stops scanning
 * for that second. The event is sent again every second for as long as this holds. Disabling the
 * component stops the loop and hides the area effect.
 */
using System.Collections;
using JalroRen.MathSpace;
using JalroRen.Scenarios;
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class CisternParkArea : MonoBehaviour
    {
        [SerializeField] private PolygonCreator polygon;
        [SerializeField] private GameObject areaEffect;
        
        private bool resultForThisCistern;
        private Plane plane;
        private Cistern parkedCistern;
        
        public void ToggleAreaEffect(bool state)
        {
            areaEffect.SetActive(state);
        }

        public void Initialize(Plane plane)
        {
            this.plane = plane;
        }

        private void OnEnable()
        {
            StartCoroutine(Loop());
            ToggleAreaEffect(true);
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            ToggleAreaEffect(false);
        }

        private IEnumerator Loop()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);

                for (int i = 0; i < VehiclesRegister.Cisterns.Length; i++)
                {
                    // Reset for each cistern. After the loop it holds the result of the last
                    // cistern checked, or of the one that triggered the break.
                    resultForThisCistern = true;
                    // For each cisterns...
                    for (int j = 0; j < VehiclesRegister.Cisterns[i].ParkingSpotControlPoints.Length; j++)
                    {
                        // For each control point...
                        if (!Math.IsPointInPolygon(polygon.Polygon, Math.VecThreeToVecTwo(VehiclesRegister.Cisterns[i].ParkingSpotControlPoints[j].position)))
                        {
                            resultForThisCistern = false;
                            break;
                        }
                    }

                    if (resultForThisCistern)
                    {
                        // Caches the cistern nearest this area, which need not be the one found
                        // inside the polygon. The cache is cleared only when a pass ends with a
                        // failed result.
                        if(parkedCistern == null) parkedCistern = GetNearestCistern();
                        if (!parkedCistern.IsCisternInMove)
                        {
                            ScenarioSystem.GetInstance().SendEvent(plane, Enums.OperationStage.Fuel_CisternInArea);
                            break; // Breaks the entire loop.
                        }
                    }
                }

                if (!resultForThisCistern)
                {
                    parkedCistern = null;
                }
            }
        }

        /// <summary>
        /// Linear scan over the registry; ties keep the lower index. It reads Cisterns[0] directly,
        /// so at least one cistern must be registered.
        /// </summary>
        private Cistern GetNearestCistern()
        {
            float smallestDistance = Vector3.Distance(transform.position, VehiclesRegister.Cisterns[0].transform.position);
            int index = 0;
            for (int i = 1; i < VehiclesRegister.Cisterns.Length; i++)
            {
                float distance = Vector3.Distance(transform.position, VehiclesRegister.Cisterns[i].transform.position);
                if (distance < smallestDistance)
                {
                    smallestDistance = distance;
                    index = i;
                }
            }
            return VehiclesRegister.Cisterns[index];
        }
    }
}
