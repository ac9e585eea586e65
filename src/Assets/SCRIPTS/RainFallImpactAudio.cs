/*
 * Starts and stops a rain sound depending on what lies above the top face of this object's
 * BoxCollider. StartRaycasting stores the layer and ray length, subscribes to WeatherAudio
 * intensity changes and starts a loop. Every delayBetweenRaycasts real-time seconds, the loop
 * recomputes the four top corners and casts rays upward from them. The sound plays while some
 * corner has cloud above it but no hit on the rain collider layer, and stops otherwise. Once no
 * corner is under cloud, the loop ends itself and unsubscribes, so StartRaycasting must be called
 * again to resume.
 */
using UnityEngine;
using System.Collections;

public class RainFallImpactAudio : MonoBehaviour
{
    /// <summary>
    /// cloudColliderLayer comes from the Inspector, while rainColliderLayer and rayCastMaxDistance
    /// are supplied by each StartRaycasting call.
    /// </summary>
    [SerializeField] private UnityEngine.LayerMask cloudColliderLayer;
    [SerializeField] private FmodEvent rainFallEvent;
    [SerializeField] private bool drawFramingGizmos;
    [SerializeField] private float delayBetweenRaycasts = 0.1f;
    
    private bool isSFXPlaying;
    private Coroutine raycastCoroutine;
    private BoxCollider selfCollider;
    private LayerMask rainColliderLayer;
    private float rayCastMaxDistance;
    private bool drawVerticesGizmos;
    Vector3[] topVertices;

    private void Awake()
    {
        selfCollider = GetComponent<BoxCollider>();

        // A missing event is allowed here; StartRaycasting and UpdateAudioEventPosition also check
        // IsNull and then do nothing.
        if (!rainFallEvent.IsNull())
        {   
            rainFallEvent.Initialize();
        }
    }

    private void OnDisable()
    {
        StopRaycasting();
    }

    public void StartRaycasting(LayerMask rainColliderLayer, float rayCastMaxDistance, bool drawVerticesGizmos)
    {
        // Ignores calls while a loop is already running, so repeated calls add neither a second
        // subscription nor a second coroutine.
        if (raycastCoroutine != null || rainFallEvent.IsNull())
        {
            return;
        }

        this.rainColliderLayer = rainColliderLayer;
        this.rayCastMaxDistance = rayCastMaxDistance;
        this.drawVerticesGizmos = drawVerticesGizmos;

        WeatherAudio.GetInstance().WeatherIntensityEvent += SetIntensity;
        // Applies the current intensity at once instead of waiting for the next change.
        SetIntensity(WeatherAudio.GetInstance().GetIntensity());

        raycastCoroutine = StartCoroutine(RaycastCoroutine());
    }

    public void UpdateAudioEventPosition(Vector3 position)
    {
        if (rainFallEvent.IsNull())
        {   
            return;
        }

        rainFallEvent.Set3DAttributes(position);
    }

    private void StopRaycasting()
    {
        if (raycastCoroutine == null)
        {
            return;
        }

        StopCoroutine(raycastCoroutine);
        raycastCoroutine = null;

        // Removes the handler added by StartRaycasting. The null check above keeps each removal
        // paired with one subscription.
        WeatherAudio.GetInstance().WeatherIntensityEvent -= SetIntensity;
    }

    
    private void SetIntensity(float value)
    {
        rainFallEvent.SetParameter("Intensity", value);
    }

    private IEnumerator RaycastCoroutine()
    {
        while (true)
        {
            CalculateVertices();

            bool isVertexUnderRainness = false;
            bool isVertexUnderRainCloud = false;
            // Scans the corners in order and breaks at the first one that has cloud above and no
            // rain-layer hit. isVertexUnderRainCloud records whether any corner checked so far hit
            // cloud.
            foreach (var vertex in topVertices)
            {
                if (IsVertexUnderRainCloudCollider(vertex))
                {
                    isVertexUnderRainCloud = true;

                    if (!IsVertexUnderRainCollider(vertex))
                    {
                        isVertexUnderRainness = true;
                        break;
                    }
                }
            }

            if (isVertexUnderRainness)
            {
                if (!isSFXPlaying)
                {
                    PlayRainFall();
                }

            }
            else
            {
                if (isSFXPlaying)
                {
                    StopRainFall();
                }
            }

            // When no corner hits cloud, isVertexUnderRainness is also false, so the sound has
            // already been stopped above before the loop ends itself.
            if (!isVertexUnderRainCloud)
            {   
                topVertices = null;
                StopRaycasting();
            }

            yield return new WaitForSecondsRealtime(delayBetweenRaycasts);
        }
    }

    private void CalculateVertices()
    {
        Transform selfTransform = transform;
        Vector3 position = selfTransform.position;
        Quaternion rotation = selfTransform.rotation;
        // Half the world scale times the collider size gives the half extents. For example,
        // lossyScale (2,2,2) with size (1,4,1) gives (1,4,1), so the corners are position plus
        // (±1, 4, ±1). Each is then passed with position and rotation to
        // Utility.RotatePointAroundPivot.
        Vector3 scale = selfTransform.lossyScale / 2;
        scale.Scale(selfCollider.size);

        topVertices = new[]
        {
            Utility.RotatePointAroundPivot(position + new Vector3(-scale.x, scale.y, -scale.z), position, rotation),
            Utility.RotatePointAroundPivot(position + new Vector3(-scale.x, scale.y, scale.z), position, rotation),
            Utility.RotatePointAroundPivot(position + new Vector3(scale.x, scale.y, scale.z), position, rotation),
            Utility.RotatePointAroundPivot(position + new Vector3(scale.x, scale.y, -scale.z), position, rotation)
        };
    }

    private bool IsVertexUnderRainCloudCollider(Vector3 vertex)
    {
        // The ray goes straight up in world space from the corner, no farther than
        // rayCastMaxDistance.
        return Physics.Raycast(vertex, Vector3.up, rayCastMaxDistance, cloudColliderLayer);
    }
    
    private bool IsVertexUnderRainCollider(Vector3 vertex)
    {
        return Physics.Raycast(vertex, Vector3.up, rayCastMaxDistance, rainColliderLayer);
    }

    private void PlayRainFall()
    {
        rainFallEvent.Play();
        isSFXPlaying = true;
    }

    private void StopRainFall()
    {
        rainFallEvent.Stop();
        isSFXPlaying = false;
    }

    private void OnDrawGizmos()
    {
        if (drawFramingGizmos)
        {
            DrawFraming();
        }

        if (drawVerticesGizmos)
        {
            DrawTopBoundsVertices();
        }
    }
    
    private void DrawTopBoundsVertices()
    {
        if (topVertices == null)
        {
            return;
        }

        Gizmos.color = Color.red;
        foreach (var vertex in topVertices)
        {
            Gizmos.DrawSphere(vertex, 0.5f);
        }
    }

    private void DrawFraming()
    {
        if (Application.isEditor)
        {
            // In the editor the vertices are recomputed on every draw, and the collider is fetched
            // here if Awake has not run yet.
            if (!selfCollider)
            {
                selfCollider = GetComponent<BoxCollider>();
            }
            CalculateVertices();
        }

        Gizmos.color = Color.green;
        // GetVertex maps index Length back to 0, so the four lines close the outline of the top
        // face.
        for (int i = 0; i < topVertices.Length; i++)
        {
            Gizmos.DrawLine(GetVertex(i), GetVertex(i + 1));
        }
    }
    Vector3 GetVertex(int index)
    {
        if(index >= topVertices.Length)
        {
            return topVertices[0];
        }

        return topVertices[index];
    }
}
