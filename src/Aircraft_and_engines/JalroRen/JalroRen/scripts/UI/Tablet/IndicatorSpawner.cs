/*
 * Creates Indicator markers as children of this object and exposes the most recently awakened
 * spawner through Instance. Both SpawnIndicator overloads instantiate the prefab, parent it here
 * and initialize it with distance display on, and they differ only in passing a distance callback.
 * GetIndicators and DestroyAllIndicators find markers by searching the children, so only
 * indicators still parented here are counted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.UI
{
    public class IndicatorSpawner : MonoBehaviour
    {
        [SerializeField] private Transform playerPositioner;
        [SerializeField] private Indicator indicatorPrefab;

        public static IndicatorSpawner Instance { get; private set; }

        public List<Indicator> GetIndicators()
        {
            List<Indicator> indicators = new List<Indicator>();
            // Without includeInactive, inactive indicators are not returned.
            GetComponentsInChildren(indicators);

            return indicators;
        }

        void Awake()
        {
            Instance = this;
        }

        public Indicator SpawnIndicator(Transform target)
        {
            Indicator indicator = Instantiate(indicatorPrefab, Vector3.zero, Quaternion.identity);
            // The object is parented after instantiation, and SetParent keeps world position by
            // default, but Update moves the marker on its next frame anyway.
            indicator.transform.SetParent(transform);
            // Initialize also activates the instance in case the prefab is saved inactive.
            indicator.Initialize(target, true);
            return indicator;
        }

        public Indicator SpawnIndicator(Transform target, Action<float> onDistanceCalculated)
        {
            Indicator indicator = Instantiate(indicatorPrefab, Vector3.zero, Quaternion.identity);
            indicator.transform.SetParent(transform);
            indicator.Initialize(target, true, onDistanceCalculated);
            return indicator;
        }

        public void DestroyAllIndicators()
        {
            // Unity's Destroy is deferred to the end of the frame, so GetIndicators can still
            // return these markers within the same frame.
            var indicators = GetComponentsInChildren<Indicator>();

            foreach (var item in indicators)
            {
                item.Destroy();
            }
        }
    }
}
