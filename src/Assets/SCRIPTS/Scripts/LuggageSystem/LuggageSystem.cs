/*
 * Feeds luggage into the baggage area either by carts or by conveyor belts. Carts loop along a
 * chain of Bezier path elements and drop a bag at a slide, while belts spawn bags themselves.
 * Awake stores the static instance and runs Initialize, which may shuffle the slides, queues them
 * for round-robin assignment, indexes them by code and sometimes puts one monitor into its error
 * state. AddSpawnTaskCart queues cart work. Update then moves every cart, loads a bag each time a
 * cart completes a lap and releases the bag once the cart has travelled its slide's drop distance.
 */
using System.Collections.Generic;
using System.Linq;
using JalroRen.Interactions;
using JalroRen.Luggage;
using JalroRen.PathsTool;
using UnityEngine;
using Random = UnityEngine.Random;

public class LuggageSystem : MonoBehaviour
{
    [SerializeField] private bool usingCarts = true;
    public static LuggageSystem Instance;
    [SerializeField] private float cartsSpeed;
    [SerializeField] private GameObject cartPrefab;
    [SerializeField] private float spaceBetweenCarts;
    [SerializeField] private Point luggageSpawnPoint;
    [SerializeField] private Transform[] spawnPoints;
    [SerializeField] private List<ConveyorBelt> spawnBelts;
    [SerializeField] private Transform wrongSpawn;
    [SerializeField] private List<LuggageSlide> slidesList = new List<LuggageSlide>();

    [HideInNormalInspector]
    [SerializeField] private bool doNotRandomizeSlides = false;
    public const float cartRotateTime = 0.2f;
    public const float cartRotatedTime = 2f;
    [SerializeField] private List<PathElement> path;
    [SerializeField] private List<LuggageCart> carts;
    
    /// <summary>
    /// Each entry is one bag waiting for a cart: the target slide, the plane code and the callback
    /// that receives the spawned bag.
    /// </summary>
    private Queue<System.Tuple<LuggageSlide, string, System.Action<GameObject>>> toSpawn = new Queue<System.Tuple<LuggageSlide, string, System.Action<GameObject>>>();
    private Queue<LuggageSlide> slides = new Queue<LuggageSlide>();
    /// <summary>
    /// Counts the bags riding carts. Together with toSpawn it decides whether the carts move at
    /// all.
    /// </summary>
    private int amountOfBags;
    private float curveDistance;
    [SerializeField] private Transform mapPathTargetArrival;
    [SerializeField] private Transform mapPathTargetDeparture;
    
    private Queue<Transform> spawnPointsQue=new Queue<Transform>();

    private Dictionary<string, LuggageSlide> allSlides = new Dictionary<string, LuggageSlide>();
    private List<SlideMonitor> allMonitors = new List<SlideMonitor>();

    public Transform GetMapPathTargetArrival()
    {
        return mapPathTargetArrival;
    }
    public Transform GetMapPathTargetDeparture()
    {
        return mapPathTargetDeparture;
    }

    public bool IsUsingCarts()
    {
        return usingCarts;
    }

    public Transform GetWrongSpawn()
    {
        return wrongSpawn;
    }
    
    private void Awake()
    {
        Instance = this;
        Initialize();
    }

    private void Initialize()
    {
        if (!doNotRandomizeSlides)
        {
            slidesList = Shuffle(slidesList);
        }

        for(int i = 0; i < slidesList.Count; i++)
        {
            slides.Enqueue(slidesList[i]);
            allSlides.Add(slidesList[i].SlideCode, slidesList[i]);
            allMonitors.AddRange(slidesList[i].Monitors);
        }
        
        // Range(0, 100) yields 0 to 99, so a value below 25 gives a one-in-four chance per load of
        // showing a monitor error.
        if (UnityEngine.Random.Range(0, 100) < 25 && slidesList.Count > 0)
        {
            LuggageSlide slide = slidesList[UnityEngine.Random.Range(0, slidesList.Count - 1)];
            if (slide != null)
            {
                if (slide.Monitors.Length > 0)
                {
                    slide.Monitors[UnityEngine.Random.Range(0, slide.Monitors.Length - 1)].Error();
                }
            }
        }
    }

    private void Update()
    {
        // Carts stand still when nothing is queued and no bag is aboard.
        if (toSpawn.Count > 0 || amountOfBags > 0)
        {
            foreach (var cart in carts)
            {
                cart.Distance += cartsSpeed * Time.deltaTime;
                cart.TotalDistance += cartsSpeed * Time.deltaTime;

                // The overshoot carries into the next element, so the cart keeps an even speed
                // across element joins.
                if (cart.Distance > cart.CurrentPathElement.BezierCurve.Distance)
                {
                    cart.Distance -= cart.CurrentPathElement.BezierCurve.Distance;

                    if (cart.CurrentPathElementIndex < path.Count - 1)
                    {
                        cart.CurrentPathElementIndex++;
                    }
                    else
                    {
                        // Wrapping past the last element completes a lap. Only then is a bag
                        // loaded, so a queued bag waits for a cart to reach the end of the path.
                        cart.CurrentPathElementIndex = 0;
                        if (toSpawn.Count > 0)
                        {
                            amountOfBags++;
                            var slideData = toSpawn.Dequeue();
                            cart.DropOnDistance = slideData.Item1.GetDropDistance();
                            // The cart tips by 65 degrees one way or the other, depending on the
                            // slide's Right flag.
                            cart.RotateDirection = slideData.Item1.Right ? -65 : 65;
                            cart.TotalDistance = 0;
                            // The suffix is the queue length after the dequeue. For example, three
                            // bags queued alone for plane AB1 get the codes AB12, AB11 and AB10.
                            SpawnBagForCart(cart, slideData.Item2 + toSpawn.Count, slideData.Item3);
                        }
                    }

                    cart.CurrentPathElement = path[cart.CurrentPathElementIndex];
                }

                cart.transform.position =
                    cart.CurrentPathElement.BezierCurve.GetPositionOfBezierCurveByDistance(cart.Distance);
                cart.transform.localEulerAngles = new Vector3(0,
                    cart.CurrentPathElement.BezierCurve.GetRotationOfBezierCurveByDistance(cart.Distance), 0);

                // TotalDistance was reset to 0 when the bag was loaded, so the drop happens after
                // the slide's drop distance. At that point physics takes over, the cart tips and
                // the follow component is removed.
                if (cart.TotalDistance > cart.DropOnDistance)
                {
                    amountOfBags--;
                    cart.BagRigidbody.isKinematic = false;
                    cart.Rotate();
                    cart.BagRigidbody.GetComponent<LuggageObject>().IsOnLuggageRoomCart = false;
                    Destroy(cart.BagFollowPosition);
                }
            }
        }
    }

    private void SpawnBagForCart(LuggageCart cart, string luggageCode, System.Action<GameObject> onSpawn)
    {
        // If the spawner returns no bag, the cart travels empty and onSpawn is not called.
        LuggageBag bag = LuggageSpawner.Instance.SpawnLuggage(cart.BagSpawnPoint.position, luggageCode, Enums.LuggageType.None);
        if (bag == null)
        {
            return;
        }
        bag.transform.localEulerAngles = cart.BagSpawnPoint.localEulerAngles;
        cart.BagRigidbody = bag.GetComponent<Rigidbody>();
        // The bag stays kinematic and pinned to the spawn point by FollowPosition until Update
        // drops it.
        cart.BagRigidbody.isKinematic = true;
        cart.BagFollowPosition = bag.gameObject.AddComponent<JalroRen.Luggage.FollowPosition>();
        cart.BagFollowPosition.target = cart.BagSpawnPoint;
        
        bag.GetComponent<LuggageObject>().IsOnLuggageRoomCartSavedState = true;

        onSpawn(bag.gameObject);
    }
    
    public LuggageSlide AddSpawnTaskCart(int count, string planeCode, System.Action<GameObject> onSpawn)
    {
        // Taking the front slide and putting it back at the end moves through the slides one call
        // at a time. Dequeue throws if there are no slides.
        var slide = slides.Dequeue();
        for (var i = 0; i < count; i++)
        {
            toSpawn.Enqueue(new System.Tuple<LuggageSlide, string, System.Action<GameObject>>(slide, planeCode, onSpawn));
        }
        
        slides.Enqueue(slide);

        return slide;
    }

    public LuggageSlide AddSpawnTaskBelt(int count, string planeCode, string departureTime, System.Action<ConveyorBelt> action)
    {
        // Always returns null, because the belt is picked later by the coroutine.
        StartCoroutine(StartSpawn(count, planeCode, departureTime, action));
        return null;
    }

    IEnumerator<WaitForSeconds> StartSpawn(int count, string planeCode, string departureTime, System.Action<ConveyorBelt> action)
    {
        var spawnBelts = GetUnusedBeltList();
        // Polls once a second until some belt reports it is not in use, then picks one of the free
        // belts at random.
        while(spawnBelts.Count == 0)
        {
            yield return new WaitForSeconds(1f);
            spawnBelts = GetUnusedBeltList();
        }
        
        var belt = spawnBelts[Random.Range(0, spawnBelts.Count)];
        belt.SetAction(action);

        StartCoroutine(belt.SpawnLuggage(count, planeCode, departureTime));
    }

    private List<ConveyorBelt> GetUnusedBeltList()
    {
        List<ConveyorBelt> ans = new List<ConveyorBelt>();
        foreach (var belt in spawnBelts)
        {
            if (belt.GetUsed() == false)
            {
                ans.Add(belt);
            }
        }

        return ans;
    }

    /// <summary>
    /// A Fisher–Yates shuffle done in place: each step swaps position n with a random index from 0
    /// to n, and the same list is returned.
    /// </summary>
    private List<T> Shuffle<T>(List<T> list)
    {
        System.Random rnd = new System.Random();

        var n = list.Count;
        while(n > 1) {
            n--;
            int k = rnd.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }

        return list;
    }

    public LuggageSlide GetSlide(string slideCode)
    {
        // Returns null only when no slides were registered. An unknown code, when slides exist,
        // makes the dictionary indexer throw.
        if (allSlides.Count <= 0)
        {
            return null;
        }

        return allSlides[slideCode];
    }
    
    #region test
    [ContextMenu("SpawnLuggageInTrailer_15_Test")]
    private void SpawnLuggageInTrailer_15_Test()
    {
        SpawnLuggageInTrailer_Test(15, null);
    }

    /// <summary>
    /// A test helper. Without a transform it targets the trailer nearest the player, then spawns
    /// 1.5 units above it and 5 units along z.
    /// </summary>
    public void SpawnLuggageInTrailer_Test(int count, Transform trailerTransform)
    {
        Vector3 pos = Vector3.zero;
        if (trailerTransform == null)
        {
            var trailers = FindObjectsOfType<LuggageTrailer>();
            var player = JalroRen.Player.PlayerManager.GetInstance();
            if (trailers == null || trailers.Length == 0)
            {
                return;
            }
        
            float minDistance = 999999;
            int minIndex = 0;
            for (int i = 0; i < trailers.Length; i++)
            {
                float cur = Vector3.Distance(player.transform.position, trailers[i].transform.position);
                if (cur < minDistance)
                {
                    minDistance = cur;
                    minIndex = i;
                }
            }

            pos = trailers[minIndex].transform.position;
        }
        else
        {
            pos = trailerTransform.position;
        }

        pos.y += 1.5f;
        pos.z += 5;

        StartCoroutine(SpawnLuggageInTrailerCor_Test(count, pos));
    }

    private IEnumerator<WaitForSeconds> SpawnLuggageInTrailerCor_Test(int count, Vector3 pos)
    {
        // Spawns one bag per second and counts down, so the codes run from test plus count down to
        // test1.
        while (count > 0)
        {
            var bag = LuggageSpawner.Instance.SpawnLuggage(pos, "test" + count, Enums.LuggageType.None);
            if (bag != null)
            {
                bag.Initialize("test", "test", false);
                bag.GetComponent<Rigidbody>().isKinematic = false;
            }

            count--;

            yield return new WaitForSeconds(1);
        }
    }

    #endregion
    
}
