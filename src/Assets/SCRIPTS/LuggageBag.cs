/*
 * Luggage bag that can be picked up, shows a plane code and a local arrival or departure time,
 * reacts to drop zones and the luggage cart, fades in and out, and tracks health and wetness. In
 * multiplayer, Initialize sends its data to the server, which relays it to every observer so each
 * client fills in its labels; in single player the labels are set directly. A departure bag
 * entering a drop zone fades out, is moved to the wrong-spawn point, fades back in, and a scenario
 * event keyed by its plane code is sent. Collisions lower health, and weather wets or dries the
 * bag every physics step, working with an optional DestroyableBag component.
 */
using System.Collections;
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using JalroRen.Interactions;
using UnityEngine;
using TMPro;
using System;
using static Enums;
using OperationStage = Enums.OperationStage;
using JalroRen.EvleZa;
using JalroRen.Scenarios;
using JalroRen.Weather;

public class LuggageBag : PickupObject
{
    [SerializeField] private SingleInteraction closeInteraction;
    [SerializeField] private CheckObject checkObject;

    [SerializeField] private TextMeshProUGUI planeCodeLabel;
    [SerializeField] private TextMeshProUGUI arrivalDepartureTimeLabel;

    [SerializeField] private BoxCollider mainCollider;
    [SerializeField] private LuggageType luggageType;

    [SerializeField] private LayerMask rainLayerMask;

    /// <summary>
    /// Set only through InitializeDataInternal; also used as the key of the scenario event sent
    /// after each hide.
    /// </summary>
    private string planeCode;
    /// <summary>
    /// Chooses the drop-zone reaction: arrival bags are reported to the vehicle manager, other bags
    /// are hidden and moved.
    /// </summary>
    private bool arrival;

    [SerializeField] private float launchForce = 10f;

    [Space] [SerializeField] private float defaultHealth = 10f;

    /// <summary>
    /// Compared with the squared relative speed, so 35 corresponds to a speed of about 5.9 units
    /// per second.
    /// </summary>
    [SerializeField] private float minDamageVelocity = 35f;

    /// <summary>
    /// Both wetness values start at 100, fall as the bag gets wet and are kept within 0 to 100; the
    /// inside only loses wetness once protection has reached 0 or while the bag is open.
    /// </summary>
    [SerializeField] private float wetnessProtection = 100f;
    [SerializeField] private float wetnessInside = 100f;
    /// <summary>
    /// Divided by 100 and scaled by the clear-sky percentage: with 20 percent cloud cover, each
    /// physics step adds 80 × 0.0005 = 0.04.
    /// </summary>
    [SerializeField] private float wetnessRemovingSpeed = 0.05f;


    /// <summary>
    /// Damage is squared relative speed divided by this: a hit at speed 8 gives 64, which is above
    /// 35, so damage is 3.2.
    /// </summary>
    [SerializeField] private float collisionPowerToDamageDivider = 20f;

    /// <summary>
    /// While true, drop-zone triggers are ignored; TeleportToSafeSpot clears it.
    /// </summary>
    private bool duringCoroutine;
    private bool wasDestroyed;

    /// <summary>
    /// An open bag takes no collision damage and lets rain reach its inside directly.
    /// </summary>
    private bool isOpen;
    private bool inTrailer;

    float health;

    public bool fadeIn;

    public float fadeInTime = 1f;

    public MeshRenderer[] renderers;

    private Coroutine activeCoroutine;

    DestroyableBag destroyableBag;

    /// <summary>
    /// Realtime of the last rain wetting, so that rain wets the bag at most once per second.
    /// </summary>
    float lastWetnessActionTime;


    /// <summary>
    /// Reports 0 once the bag has been destroyed, whatever value health holds.
    /// </summary>
    public float GetHealth()
    {
        if (wasDestroyed)
        {
            return 0f;
        }
        else
        {
            return health;
        }
    }

    public bool GetWasDestroyed()
    {
        return wasDestroyed;
    }

    public float GetWetnessInside()
    {
        return wetnessInside;
    }

    public string GetPlaneCode()
    {
        return planeCode;
    }

    public void SetDuringCoroutine(bool duringCoroutine)
    {
        this.duringCoroutine = duringCoroutine;
    }

    public bool GetDuringCoroutine()
    {
        return duringCoroutine;
    }

    public BoxCollider GetMainCollider()
    {
        return mainCollider;
    }

    public LuggageType GetLuggageType()
    {
        return luggageType;
    }

    public void SetIsOpen(bool value)
    {
        isOpen = value;
    }

    public void SetInTrailer(bool value)
    {
        inTrailer = value;
    }

    public bool GetInTrailer()
    {
        return inTrailer;
    }

    public override void Awake___UserLogic()
    {
        // Sets up the close interaction callback, links any DestroyableBag back to this bag and
        // starts health at its default. The DestroyableBag component may be absent, so the
        // null-conditional call is needed.
        base.Awake();

        closeInteraction.SetAction(CloseBag);
        destroyableBag = GetComponent<DestroyableBag>();
        destroyableBag?.SetLuggageBag(this);
        health = defaultHealth;
    }

    public void Initialize(string code, string arrivalDepartureTime, bool isArrival)
    {
        checkObject.SetOwner(this);
        checkObject.SetCanBeAdded(true);
        // The time is converted to local time once on the calling side, so every peer receives the
        // same already-converted text.
        string str = TimeSystem.ConvertTimeStringToLocalTime(arrivalDepartureTime);
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // The server relays the call to all observers, and those observers apply the data,
            // including on the calling client.
            ServerRpcInitializeData(code, str, isArrival);
        }
        else
        {
            InitializeDataInternal(code, str, isArrival);
        }
    }

    private void InitializeDataInternal(string code, string arrivalDepartureTime, bool isArrival)
    {
        arrival = isArrival;
        planeCode = code;
        planeCodeLabel.text = code;
        arrivalDepartureTimeLabel.text = arrivalDepartureTime;
    }

    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);

        // Arrival or wrong-drop handling only applies to a loose bag that is not already being
        // moved by a coroutine.
        if (!duringCoroutine)
        {
            if (!PickedUp)
            {
                if (other.CompareTag("LuggageDropZone"))
                {
                    if (arrival)
                    {
                        VehicleManager.GetInstance().SendEvent(Enums.Event.BagsUnloaded, this);
                    }
                    else
                    {
                        // TeleportToSafeSpot runs as the hide callback, after the fade-out has
                        // finished.
                        Hide(TeleportToSafeSpot);
                    }
                }
            }
        }

        // The cart check runs regardless of the coroutine or pickup state, so a carried bag is
        // still flagged as in the trailer and cannot take damage.
        if (other.CompareTag("LuggageCart"))
        {
            Rb.drag = 2;
            Rb.angularDrag = 2;
            Rb.interpolation = RigidbodyInterpolation.Interpolate;
            SetInTrailer(true);
        }
    }

    protected override void OnTriggerExit(Collider other)
    {
        base.OnTriggerExit(other);

        if (other.CompareTag("LuggageCart"))
        {
            if (!PickedUp)
            {
                // Rigidbody values are changed here only for a bag that is not held, so the
                // settings of a held bag are left alone.
                SetRbValues(false);
            }
            SetInTrailer(false);
        }
    }

    #region Rendering

    /// <summary>
    /// With RequireOwnership set to false, any client may call this RPC, not only the owner of the
    /// bag.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcInitializeData(string code, string arrivalDepartureTime, bool isArrival)
    {
        RpcWriter___Server_ServerRpcInitializeData_3589193952(code, arrivalDepartureTime, isArrival);
    }

    [ObserversRpc]
    private void ObserverRpcInitializeData(string code, string arrivalDepartureTime, bool isArrival)
    {
        RpcWriter___Observers_ObserverRpcInitializeData_3589193952(code, arrivalDepartureTime, isArrival);
    }

    /// <summary>
    /// The guard makes registration run only once, even when NetworkInitializeIfDisabled calls this
    /// again.
    /// </summary>
    private bool acl;
    public override void NetworkInitialize___Early()
    {
        if (acl)
            return;
        acl = true;
        base.NetworkInitialize___Early();
        // The ids 0 and 1 must match the ids passed to SendServerRpc_Internal and
        // SendObserversRpc_Internal below.
        base.RegisterServerRpc_Internal(0U, RpcReader___Server_ServerRpcInitializeData_3589193952);
        base.RegisterObserversRpc_Internal(1U, RpcReader___Observers_ObserverRpcInitializeData_3589193952);
    }

    private bool acm;
    public override void NetworkInitialize__Late()
    {
        if (acm)
        {
            return;
        }

        acm = true;
        base.NetworkInitialize__Late();
    }

    public override void NetworkInitializeIfDisabled()
    {
        this.NetworkInitialize___Early();
        this.NetworkInitialize__Late();
    }

    /// <summary>
    /// On a peer that is not a client, this logs a warning and sends nothing; it uses the network
    /// manager if one can be found and Unity's logger otherwise.
    /// </summary>
    private void RpcWriter___Server_ServerRpcInitializeData_3589193952(string code, string arrivalDepartureTime, bool isArrival)
    {
        if (!base.IsClient)
        {
            NetworkManager networkManager = base.NetworkManager;
            if ((object)networkManager == null)
            {
                networkManager = InstanceFinder.NetworkManager;
            }

            bool flag = (object)networkManager == null;
            if (!flag)
            {
                networkManager.LogWarning(
                    "Cannot complete action because client is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off.");
            }
            else
            {
                Debug.LogWarning(
                    "Cannot complete action because client is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off.");
            }

            return;
        }

        FishNet.Transporting.Channel channel = FishNet.Transporting.Channel.Reliable;
        // The values are written as two strings and then a bool; the readers must read them back
        // in exactly that order.
        FishNet.Serializing.PooledWriter writer = FishNet.Serializing.WriterPool.GetWriter();
        writer.WriteString(code);
        writer.WriteString(arrivalDepartureTime);
        writer.WriteBoolean(isArrival);
        this.SendServerRpc_Internal(0U, writer, channel);
        // The pooled writer is returned to its pool only after the send has finished.
        writer.Store();
    }

    private void RpcLogic___ServerRpcInitializeData_3589193952(string code, string arrivalDepartureTime, bool isArrival)
    {
        // The server does not apply the data itself here; it forwards it to all observers.
        ObserverRpcInitializeData(code, arrivalDepartureTime, isArrival);
    }

    private void RpcReader___Server_ServerRpcInitializeData_3589193952(
        FishNet.Serializing.PooledReader PooledReader0, FishNet.Transporting.Channel channel,
        FishNet.Connection.NetworkConnection conn)
    {
        // All three values are read first; the call is dropped afterward if this instance is not a
        // server.
        string tmp = PooledReader0.ReadString();
        string tmp1 = PooledReader0.ReadString();
        bool tmp2 = PooledReader0.ReadBoolean();

        if (!base.IsServer)
        {
            return;
        }

        this.RpcLogic___ServerRpcInitializeData_3589193952(tmp, tmp1, tmp2);
    }

    private void RpcWriter___Observers_ObserverRpcInitializeData_3589193952(string code, string arrivalDepartureTime,
        bool isArrival)
    {
        // Only a server may broadcast to observers; otherwise a warning is logged and nothing is
        // sent.
        if (!base.IsServer)
        {
            NetworkManager networkManager = base.NetworkManager;
            if ((object)networkManager == null)
            {
                networkManager = InstanceFinder.NetworkManager;
            }

            bool flag = (object)networkManager == null;
            if (!flag)
            {
                networkManager.LogWarning(
                    "Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off");
            }
            else
            {
                Debug.LogWarning(
                    "Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to LoggingType.Off");
            }

            return;
        }

        FishNet.Transporting.Channel channel = FishNet.Transporting.Channel.Reliable;
        FishNet.Serializing.PooledWriter writer = FishNet.Serializing.WriterPool.GetWriter();
        writer.WriteString(code);
        writer.WriteString(arrivalDepartureTime);
        writer.WriteBoolean(isArrival);
        this.SendObserversRpc_Internal(1U, writer, channel, false, false, false);
        writer.Store();
    }

    private void RpcLogic___ObserverRpcInitializeData_3589193952(string code, string arrivalDepartureTime,
        bool isArrival)
    {
        InitializeDataInternal(code, arrivalDepartureTime, isArrival);
    }

    private void RpcReader___Observers_ObserverRpcInitializeData_3589193952(
        FishNet.Serializing.PooledReader PooledReader0, FishNet.Transporting.Channel channel)
    {
        string tmp = PooledReader0.ReadString();
        string tmp1 = PooledReader0.ReadString();
        bool tmp2 = PooledReader0.ReadBoolean();
        // Only clients apply the data, so on a host the labels are filled in through this path.
        if (!base.IsClient)
        {
            return;
        }

        this.RpcLogic___ObserverRpcInitializeData_3589193952(tmp, tmp1, tmp2);
    }

    #endregion

    #region Desk

    /// <summary>
    /// The object parameter is unused and exists so the method fits Hide's Action&lt;object&gt;
    /// callback. In multiplayer only the server moves the transform, but every peer shows the bag
    /// again.
    /// </summary>
    public void TeleportToSafeSpot(object o)
    {
        duringCoroutine = false;

        if (character != null)
        {
            Drop(character, new Interactable.ForceInteractionData());
        }

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (IsServer)
            {
                transform.position = LuggageSystem.Instance.GetWrongSpawn().position;
            }
        }
        else
        {
            transform.position = LuggageSystem.Instance.GetWrongSpawn().position;
        }

        Show();
    }

    #endregion


    #region Opening

    /// <summary>
    /// Opening drops the bag if it is held and removes it from any conveyor, then swaps the pickup
    /// interaction for the close interaction. isOpen itself is set elsewhere, through SetIsOpen.
    /// </summary>
    public void OpenBag()
    {
        if (character != null)
        {
            Drop(character, new Interactable.ForceInteractionData());
        }

        if (conveyor != null)
        {
            conveyor.UnregisterRigidbody(this);
        }

        interaction.gameObject.SetActive(false);
        closeInteraction.gameObject.SetActive(true);
    }

    public void CloseBag(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Requires a DestroyableBag on the same object.
        GetComponent<DestroyableBag>().Close();

        interaction.gameObject.SetActive(true);
        closeInteraction.gameObject.SetActive(false);
    }

    #region Interactions

    public override void PickUp(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Any running fade is stopped once the base pickup has run.
        base.PickUp(character, forceInteractionData);

        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
        }
    }
    
    #endregion

    #region Showing and Hiding

    public void Show(System.Action action = null)
    {
        // The interaction is enabled before the fade-in starts, so the bag can be grabbed while it
        // is still fading in.
        interaction.gameObject.SetActive(true);

        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
        }

        StartCoroutine(ShowCoroutine(action));
    }

    public void Hide(Action<object> action = null)
    {
        // The interaction is disabled first, so the bag cannot be grabbed while it fades out.
        interaction.gameObject.SetActive(false);

        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
        }

        StartCoroutine(HideCoroutine(action));
    }

    private IEnumerator ShowCoroutine(System.Action callback)
    {
        yield return Utility.ShowCoroutine(renderers, fadeInTime);
        callback?.Invoke();
    }

    private IEnumerator HideCoroutine(Action<object> callback)
    {
        yield return Utility.HideCoroutine(renderers, fadeInTime);

        callback?.Invoke(this);

        // Sent on every hide, after the callback has run, and keyed by the bag's plane code.
        ScenarioSystem.GetInstance().SendEvent(planeCode, OperationStage.Luggage_BagsLoadedToTerminal, this);
    }

    /// <summary>
    /// The object parameter lets this method also serve as a Hide callback.
    /// </summary>
    public void DestroyBag(object obj)
    {
        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
        }

        Destroy(gameObject);
    }

    #endregion

    #endregion

    public void Launch()
    {
        GetComponent<Rigidbody>().AddForce(transform.forward * 10);
    }

    private void OnEnable()
    {
        // Bags flagged with fadeIn fade in each time they are enabled.
        if (fadeIn)
        {
            Show();
        }
    }

    #region Damage

    protected override void FixedUpdateInternal()
    {
        base.FixedUpdateInternal();

        float intensity = WeatherSystem.WeatherData.RainIntensity;
        float snow = WeatherSystem.WeatherData.SnowIntensity;
        // Despite its name, this holds the clear-sky percentage: 100 minus the cloud coverage.
        float cloudCoverage = 100 - WeatherSystem.WeatherData.CloudCoverage;

        // Heavy rain wets the bag at most once per real second, and only if nothing on
        // rainLayerMask lies within 30 units above it; an intensity of 40 removes 4 per wetting.
        if (intensity > 5)
        {
            if (Time.realtimeSinceStartup > lastWetnessActionTime + 1f)
            {
                if (!Physics.Raycast(transform.position, Vector3.up, out _, 30f, rainLayerMask))
                {
                    ReceiveWetness(intensity / 10);
                    lastWetnessActionTime = Time.realtimeSinceStartup;
                }
            }
        }
        else if (intensity <= 0 && snow <= 0 && cloudCoverage > 10)
        {
            RemoveWetness(cloudCoverage * (wetnessRemovingSpeed / 100));
        }
    }

    protected override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // In multiplayer only the owner runs the damage calculation, so a collision is counted
            // once rather than on every peer.
            if (!IsOwner)
            {
                return;
            }

            OnCollisionEnterInternal(collision);
        }
        else
        {
            OnCollisionEnterInternal(collision);
        }
    }

    private void OnCollisionEnterInternal(Collision collision)
    {
        float velocity = collision.relativeVelocity.sqrMagnitude;
        if (velocity > minDamageVelocity)
        {
            ReceiveDamage(velocity / collisionPowerToDamageDivider);
        }
    }

    public void ReceiveDamage(float value)
    {
        // A held, open or in-trailer bag ignores damage, as does a bag whose DestroyableBag
        // reports true.
        if (isOpen || character != null || inTrailer)
        {
            return;
        }

        if (destroyableBag != null && destroyableBag.Value())
        {
            return;
        }

        health -= value;

        // When health reaches 0 the bag is flagged as destroyed. If DestroyableBag.DestroyBag
        // returns true, the method returns before clamping; otherwise the bag is marked open.
        // Without a DestroyableBag, the flag is the only change.
        if (health <= 0)
        {
            wasDestroyed = true;

            if (destroyableBag != null)
            {
                if (destroyableBag.DestroyBag())
                {
                    return;
                }

                isOpen = true;
            }
        }

        // For example, health 10 with damage 12 gives -2, which is clamped to 0.
        health = Mathf.Clamp(health, 0, defaultHealth);
    }

    public void ReceiveWetness(float value)
    {
        // For example, protection 3 with value 4 drops to -1, so the inside also loses 4 (100 to
        // 96), and protection is then clamped to 0.
        if (wetnessProtection > 0)
        {
            wetnessProtection -= value;
        }

        if (wetnessProtection <= 0 || isOpen)
        {
            if (wetnessInside > 0)
            {
                wetnessInside -= value;
            }
        }

        wetnessProtection = Mathf.Clamp(wetnessProtection, 0, 100);
        wetnessInside = Mathf.Clamp(wetnessInside, 0, 100);
    }

    public void RemoveWetness(float value)
    {
        // An open bag dries inside and out at the same rate; a closed bag dries inside only once
        // protection is full, and then at a tenth of the rate.
        if (isOpen)
        {
            wetnessProtection += value;
            wetnessInside += value;
        }
        else
        {
            wetnessProtection += value;

            if (wetnessProtection >= 100)
            {
                wetnessInside += value / 10;
            }
        }


        wetnessProtection = Mathf.Clamp(wetnessProtection, 0, 100);
        wetnessInside = Mathf.Clamp(wetnessInside, 0, 100);
    }

    #endregion

    #region Integration with other systems

    public void BagClosed()
    {
        // Restores full health and the closed state; wetness and wasDestroyed are left unchanged.
        health = defaultHealth;
        isOpen = false;
    }

    #endregion
}
