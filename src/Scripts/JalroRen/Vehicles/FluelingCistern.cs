/*
 * Runs a fuel cistern that transfers fuel to the plane connected to it. Opening and closing the
 * cistern panel starts and stops the pump. In multiplayer each start or stop goes through a server
 * RPC and then an observers RPC that runs on every observer, including the host. Otherwise it is
 * applied locally. The component's enabled flag doubles as the pump-running state, so Update, and
 * with it the per-frame fuel transfer, runs only while the pump is on.
 */
using FishNet.Object;
using JalroRen.Scenarios;
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class Cistern : NetworkBehaviour, IBoolable
    {
        [field: SerializeField] public Transform[] ParkingSpotControlPoints { get; private set; }
        [field: SerializeField] public ToggleInteraction CisternPanel { get; private set; }

        [SerializeField] private Rigidbody rb;
        
        /// <summary>
        /// Counts as moving above 0.25 units per second of rigidbody speed.
        /// </summary>
        public bool IsCisternInMove => rb.velocity.magnitude > 0.25f;
        
        [SerializeField] private CisternPomp cisternPomp;
        [SerializeField] private GameObject activationLight;

        [SerializeField] private AudioInstance fuelingAmbient;
        
        private Plane connectedPlane;

        /// <summary>
        /// The per-frame fuel amount is fuelTransitionMaxSpeed × this multiplier × deltaTime ×
        /// timeScale. For example, 150 × 0.5 × 0.02 × 1 gives 1.5 per frame.
        /// </summary>
        public float FuelTransitionSpeedValveMultiplier { get; set; } = 1f;
        [SerializeField] private int fuelTransitionMaxSpeed = 150;

        #region Connect Methods

        /// <summary>
        /// The pump state is the component's enabled flag, which TogglePompInternal sets.
        /// </summary>
        public bool IsPompRunning() => enabled;

        public Plane GetConnectedPlane() => connectedPlane;

        public void ConnectPlane(Plane plane)
        {
            connectedPlane = plane;
        }

        /// <summary>
        /// Re-enables the plane's fuel-pistol trigger before dropping the reference, so a plane
        /// must be connected when this is called.
        /// </summary>
        public void DisconnectPlane()
        {
            connectedPlane.ConnectFuelPistolTrigger.SetActive(true);
            connectedPlane = null;
        }

        private bool IsConnected => connectedPlane != null;

        #endregion --

        /// <summary>
        /// IBoolable reports whether a plane is connected, not whether the pump is running.
        /// </summary>
        public bool Value() => IsConnected;

        #region Events

        private void Awake()
        {
            CisternPanel.SetOpenAction((character, data) => StartPomp());
            CisternPanel.SetCloseAction((character, data) => StopPomp());
        }

        public void StartPomp()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                TogglePompServerRpc(true);
                return;
            }
            TogglePompInternal(true);
        }
        
        public void StopPomp()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                TogglePompServerRpc(false);
                return;
            }

            TogglePompInternal(false);
        }
        
        /// <summary>
        /// Relays straight to observers; that RPC does not exclude the server, so the host applies
        /// the change as well.
        /// </summary>
        [ServerRpc]
        private void TogglePompServerRpc(bool start)
        {
            TogglePompObserversRpc(start);
        }
        
        [ObserversRpc]
        private void TogglePompObserversRpc(bool start)
        {
            TogglePompInternal(start);
        }
        
        /// <summary>
        /// Both branches use connectedPlane, so a plane must be connected before the pump is
        /// started or stopped.
        /// </summary>
        private void TogglePompInternal(bool start)
        {
            if (start)
            {
                enabled = true;
                cisternPomp.IsRunning = true;
                activationLight.SetActive(true);
                
                connectedPlane.SetTankingUp(true);
                connectedPlane.FuelingAmbient.Play();
                fuelingAmbient.Play();
            }
            else
            {
                enabled = false;
                cisternPomp.IsRunning = false;
                activationLight.SetActive(false);
                
                connectedPlane.SetTankingUp(false);
                connectedPlane.FuelingAmbient.Stop();
                fuelingAmbient.Stop();
            }
        }

        /// <summary>
        /// Runs only while the component is enabled, that is, while the pump is on.
        /// </summary>
        private void Update()
        {
            connectedPlane.AddFuel(fuelTransitionMaxSpeed * FuelTransitionSpeedValveMultiplier * Time.deltaTime * Time.timeScale);
        }
        
        #endregion --
    }
}
