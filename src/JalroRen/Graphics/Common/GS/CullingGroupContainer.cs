/*
 * Switches groups of GameObjects on and off and fires DoEvent callbacks as the main camera moves
 * between distance bands around this object. Awake waits for the scene named GlobalLogic to load,
 * then Initialize builds a Unity CullingGroup with one bounding sphere and the configured band
 * distances. The group calls OnStateChanged when the band changes, which passes the band index on
 * to Execute. OnDestroy unsubscribes and disposes the group.
 */
using UnityEngine;

namespace JalroRen.Graphics.Common
{
    public class CullingGroupContainer : MonoBehaviour
    {
        /// <summary>
        /// Each entry's distance becomes one band boundary in array order, so band index i reported
        /// by the culling group selects entry i in Execute.
        /// </summary>
        [SerializeField] DistanceBasedEvent[] distanceEvent;
        [SerializeField][Header("Out of bounds: ")] DoEvent outsideEvent;
        [SerializeField] GameObject[] elementsToCull;
        [SerializeField] GameObject[] elementsToShow;
        CullingGroup group;
        BoundingSphere[] boundingSpheres;
        [Space]public bool drawGizmos = true;
        [SerializeField, Tooltip("Check for visibility of bounding spheres before distance.")] bool checkVisibility;

        void Awake()
        {
            // The scene-load hook is added only when the object is active in the hierarchy at
            // Awake; otherwise Initialize is never reached and no group exists.
            if (gameObject.activeInHierarchy)
            {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            }
        }
        void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            if (scene.name == "GlobalLogic")
            {
                Initialize();
            }
        }
        void Initialize()
        {
            // Removing the handler first makes Initialize run once, so a later load of the same
            // scene does not build a second group.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            group = new CullingGroup();
            group.targetCamera = Camera.main;
            SetBoundsData();
            group.onStateChanged += OnStateChanged;
        }

        void OnDestroy()
        {
            // Unsubscribing here as well covers objects destroyed before that scene loaded, when
            // group is still null.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            if (group != null)
            {
                group.onStateChanged -= OnStateChanged;
                group.Dispose();
                group = null;
                boundingSpheres = null;
            }
        }
        void Reset()
        {
            // Editor reset gives one band at 50 units and creates child objects holding the enter
            // and outside DoEvents.
            distanceEvent = new DistanceBasedEvent[1];
            distanceEvent[0].distance = 50f;
            distanceEvent[0].enterEvent = new GameObject("EnterEvent").AddComponent<DoEvent>();
            distanceEvent[0].enterEvent.transform.parent = transform;
            outsideEvent = new GameObject("ExitEvent").AddComponent<DoEvent>();
            outsideEvent.transform.parent = transform;
        }
        public void Execute(int distance)
        {
            // A band index equal to the array length means beyond the last distance: with
            // distances 50 and 100, index 2 takes this branch, hiding elementsToCull, showing
            // elementsToShow and firing outsideEvent.
            if (distance > distanceEvent.Length - 1)
            {
                CullObjects(elementsToCull, true);
                CullObjects(elementsToShow, false);
                outsideEvent?.InvokeToDo();
                return;
            }
            CullObjects(distanceEvent[distance].elementsToHide, true);
            CullObjects(distanceEvent[distance].elementsToShow, false);
            distanceEvent[distance].enterEvent?.InvokeToDo();
        }
        void OnStateChanged(CullingGroupEvent evt)
        {
            // With checkVisibility on, band changes reported while the sphere is out of view are
            // skipped, so nothing is toggled for them.
            if (!evt.isVisible && checkVisibility)
            {
                return;
            }
            Execute(evt.currentDistance);
        }
        public float GetMaxRadius()
        {
            // Returns the largest band distance, or 0 when the array is empty or every distance is
            // 0 or less.
            float max = 0;
            for (int i = 0; i < distanceEvent.Length; i++)
            {
                if (distanceEvent[i].distance > max)
                {
                    max = distanceEvent[i].distance;
                }
            }
            return max;
        }
        void CullObjects(GameObject[] objs, bool hide)
        {
            foreach (GameObject obj in objs)
            {
                obj.SetActive(!hide);
            }
        }
        void SetBoundsData()
        {
            // One sphere of radius 1 placed at the object's position at the time this runs; the
            // position is not refreshed afterwards.
            boundingSpheres = new BoundingSphere[1];
            boundingSpheres[0].position = transform.position;
            boundingSpheres[0].radius = 1;

            float[] distanceData = new float[distanceEvent.Length];
            for (int i = 0; i < distanceEvent.Length; i++)
            {
                distanceData[i] = distanceEvent[i].distance;
            }
            group.SetBoundingSpheres(boundingSpheres);
            group.SetBoundingSphereCount(boundingSpheres.Length);
            group.SetBoundingDistances(distanceData);
            // Band distances are measured from the main camera's transform, the same camera set as
            // the group's target.
            group.SetDistanceReferencePoint(Camera.main.transform);
        }
        [System.Serializable]
        public struct DistanceBasedEvent
        {
            public float distance;
            public GameObject[] elementsToHide;
            public GameObject[] elementsToShow;
            public DoEvent enterEvent;
        }
    }
}
