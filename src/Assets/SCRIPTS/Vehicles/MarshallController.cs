/*
 * Drives a plane on the ground while the player marshalls it. Each frame, Update reads left, right
 * and slow-down input and turns it into a steering value, a front-wheel angle, a speed cap and an
 * animation state, then moves the plane forward. InitialiseMarshallController must run first: it
 * caches the animator, zeroes the speed and subscribes Update to the plane's OnUpdate. Holding
 * left and right together, once stopping is enabled, starts a five-second coroutine on the plane
 * that eases the speed to zero and then calls ToggleStop, which unsubscribes Update and shuts the
 * plane down. EmergencyStop forces that path and ignores further input.
 */
using UnityEngine;
using System.Collections;

using FishNet;

using JalroRen.MathSpace;
using JalroRen.Player;

namespace JalroRen.Vehicles
{
  public class MarshallController
  {

    /// <summary>
    /// Animator parameter ids are hashed once, so SetAnimations avoids a string lookup on every
    /// call.
    /// </summary>
    private static readonly int Stop         =  Animator.StringToHash("Stop");
    private static readonly int Left         =  Animator.StringToHash("Left");
    private static readonly int Right        =  Animator.StringToHash("Right");
    private static readonly int Forward      =  Animator.StringToHash("Forward");
    private static readonly int SlowDown     =  Animator.StringToHash("SlowDown");
    private static readonly int TurnOffEngine  = Animator.StringToHash("TurnOffEngine");
    private         Animator     animator;

    private Plane plane;

    private bool  forward;
    private bool  left;
    private bool  right;

    /// <summary>
    /// Set true only in ToggleStop, once the plane has been halted; GetStopping reports it.
    /// </summary>
    private bool  stopping;

    /// <summary>
    /// Gates whether holding left and right can start a stop; EnableStopping sets it and nothing
    /// here clears it.
    /// </summary>
    private bool  stoppingEnabled;

    /// <summary>
    /// Set by EmergencyStop; while true, Update ignores input and only eases the steering back.
    /// </summary>
    private bool disableInput = false;

    /// <summary>
    /// Signed seconds of held turn, negative for left and positive for right, kept near
    /// ±TimeToMaxTurnSpeed; dividing by that limit gives the wheel-angle fraction.
    /// </summary>
    private float steering;
    /// <summary>
    /// Non-null while the stop ramp runs, and StartStopping checks it so a second ramp is never
    /// started.
    /// </summary>
    private Coroutine stoppingCoroutine;

    //--------------------------------------------------------------------------

    public bool GetStopping()
    {
      return this.stopping;
    } // end GetStopping() function

    //--------------------------------------------------------------------------

    public void EnableStopping()
    {
      this.stoppingEnabled = true;
    } // end EnableStopping() function

    //--------------------------------------------------------------------------

    public void InitialiseMarshallController( Plane plane )
    {
      this.animator = PlayerManager.GetInstance().GetAnimator();
      this.stopping = false;

      this.plane    = plane;
      plane.OverrideMaxSpeed(plane.MaxSpeedInMarshall);
      plane.SetCurrentSpeed(0.0f);

      SetAnimations(animator, Enums.MarshallAnimationState.None);
      
      this.forward  = false;
      this.left     = false;
      this.right    = false;
      this.steering = 0f;

      // Calling this again without a ToggleStop in between would add Update a second time, so it
      // would run twice per frame.
      plane.OnUpdate += Update;
    } // end InitialiseMarshallController() function

    //--------------------------------------------------------------------------

    public void ChangeSteering( float multi )
    {
      // For example, with multi -2 and a 0.02 s frame, steering drops by 0.04, then is clamped to
      // the turn limit.
      steering = Mathf.Clamp(steering + Time.deltaTime * multi, -plane.TimeToMaxTurnSpeed, plane.TimeToMaxTurnSpeed);
    }

    //--------------------------------------------------------------------------

    private void Update()
    {
      InputManager inputManager = InputManager.GetInstance();

      bool left       = inputManager.IsPressed(Enums.Input.MarshallLeft);
      bool right      = inputManager.IsPressed(Enums.Input.MarshallRight);
      bool slowDown   = inputManager.IsPressed(Enums.Input.MarshallSlowDown);

      if (plane != null)
      {
        // State is a bit mask: 1 is left, 2 is right and 4 is slow down. Mixed values such as 5, 6
        // or 7 fall to default and drive straight.
        ushort state = 0;

        // Forward is set every frame, so the movement flag passed to OutOfPathSpeedCalculation is
        // true.
        forward = true;
        this.left = false;
        this.right = false;

        if (!disableInput)
        {
          if (left)
            state += 1;

          if (right)
            state += 2;

          if (slowDown)
            state += 4;

          switch (state)
          {
            case 1: // left
            {
              this.left = true;
              // The limit is checked before the step, so steering can pass it by up to one frame's
              // deltaTime; the Lerp below clamps the wheel angle.
              if (steering > -plane.TimeToMaxTurnSpeed)
                steering -= Time.deltaTime;

              SetAnimations(animator, Enums.MarshallAnimationState.Left);
              MarshallSetMovement(Enums.MarshallAnimationState.Left);
            }
            break;

            case 2: // right
            {
              this.right = true;
              if (steering < plane.TimeToMaxTurnSpeed)
                steering += Time.deltaTime;

              SetAnimations(animator, Enums.MarshallAnimationState.Right);
              MarshallSetMovement(Enums.MarshallAnimationState.Right);
            }
            break;

            case 3: // left + right
            {
              // The steering is eased using a target of 0 and a step of deltaTime times
              // MarshallLoosingRotationSpeed. Animations change only if a stop actually starts.
              steering = MathSpace.Math.ChangeFloatIntoDirection(Time.deltaTime * plane.MarshallLoosingRotationSpeed, 0f, steering);
              StartStopping(stoppingEnabled);
            }
            break;

            case 4: // slow down
            {
              plane.SlowDown();

              SetAnimations(animator, Enums.MarshallAnimationState.SlowDown);
              MarshallSetMovement(Enums.MarshallAnimationState.SlowDown);
            }
            break;

            default:
            {
              steering = MathSpace.Math.ChangeFloatIntoDirection(Time.deltaTime * plane.MarshallLoosingRotationSpeed, 0f, steering);
              SetAnimations(animator, Enums.MarshallAnimationState.Forward);
              MarshallSetMovement(Enums.MarshallAnimationState.Forward);
            }
            break;
          } // end switch

          // Releasing the left-and-right pair before the ramp ends cancels it, and the speed stays
          // where the ramp left it.
          if (stoppingCoroutine != null && state != 3)
          {
            plane.StopCoroutine(stoppingCoroutine);
            stoppingCoroutine = null;
          }
        }
        else
        {
          steering = MathSpace.Math.ChangeFloatIntoDirection(Time.deltaTime * plane.MarshallLoosingRotationSpeed, 0f, steering);
        }


        if (steering > 0f)
        {
          // For example, with steering 0.25, a limit of 0.5 and a maximum of 30, the wheel is set
          // to -15; right turns get a negated angle.
          plane.SetFrontWheelLocalRotationServerRpc(-Mathf.Lerp(0.0f, plane.WheelRotationDuringTurnsInMarshall, steering / plane.TimeToMaxTurnSpeed));
        }
        else if (steering < 0f)
        {
          plane.SetFrontWheelLocalRotationServerRpc(Mathf.Lerp(0.0f, plane.WheelRotationDuringTurnsInMarshall, -steering / plane.TimeToMaxTurnSpeed));
        }
        else
        {
          // Only an exact zero takes this path instead of the RPC.
          plane.RotateMarshallWheelInTime(0f);
        }
        plane.MoveRotation();

        // This uses the raw input locals, not the fields, so the turn speed cap also applies when
        // both keys are held or input is disabled.
        plane.OverrideMaxSpeed(right || left ? plane.SpeedModDuringTurnsInMarshall : plane.MaxSpeedInMarshall);
        plane.OutOfPathSpeedCalculation(forward || left || right);
        plane.MoveForward();
      }
    } // end Update() function

    //--------------------------------------------------------------------------

    public static void SetAnimations(Animator animator, Enums.MarshallAnimationState state)
    {
      // Exactly one bool is true for the given state; None clears all five.
      animator.SetBool(Stop,  state == Enums.MarshallAnimationState.Stop);
      animator.SetBool(Left, state == Enums.MarshallAnimationState.Left);
      animator.SetBool(Right, state == Enums.MarshallAnimationState.Right);
      animator.SetBool(Forward, state == Enums.MarshallAnimationState.Forward);
      animator.SetBool(SlowDown, state == Enums.MarshallAnimationState.SlowDown);
    }

    //--------------------------------------------------------------------------

    public void StartStopping(bool stoppingEnabled)
    {
      if (stoppingEnabled && stoppingCoroutine == null)
      {
        // The coroutine runs on the plane because this class has no coroutine host of its own;
        // Update stops it through the plane as well.
        stoppingCoroutine = plane.StartCoroutine(StoppingCoroutine());

        SetAnimations(animator, Enums.MarshallAnimationState.Stop);
        MarshallSetMovement(Enums.MarshallAnimationState.Stop);
      }
    } // end StartStopping() function

    //--------------------------------------------------------------------------

    private IEnumerator StoppingCoroutine()
    {
      float deltaTime = 0.0f;

      float startSpeed = plane.GetCurrentSpeed();

      // The speed falls linearly, so at 2.5 s it is half of startSpeed; ToggleStop then halts the
      // plane outright.
      while (deltaTime <= 5.0f)
      {
        plane.SetCurrentSpeed(Mathf.Lerp(startSpeed, 0.0f, (deltaTime) / 5.0f));
        deltaTime += Time.deltaTime;

        yield return null;
      } // end while

      ToggleStop();
    } // end StoppingCoroutine() function

    //--------------------------------------------------------------------------

    public void EmergencyStop()
    {
      // Passing true skips the stoppingEnabled gate, but nothing starts if a ramp is already
      // running.
      disableInput = true;
      StartStopping(true);
    }

    //--------------------------------------------------------------------------

    public void ToggleStop()
    {
      // Update is unsubscribed, so no further frame drives the plane after it stops.
      plane.OnUpdate -= Update;
      stopping = true;
      plane.Stop();
      plane.ToggleEngineMarshall(false);

      // The front wheel's yaw tweens back to zero over 0.2 s while its x and z angles are kept.
      LeanTween.rotateLocal(plane.GetFrontWheel().gameObject, new Vector3(plane.GetFrontWheel().localEulerAngles.x, 0f, plane.GetFrontWheel().localEulerAngles.z), 0.2f);
    } // end ToggleStop() function

    //--------------------------------------------------------------------------

    public static void MarshallSetMovement(Enums.MarshallAnimationState state)
    {
      // In single player the animation is only set locally, by SetAnimations.
      if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
        return;

      // Sends the state and this client's id to the owned player's network avatar.
      LocalNetworkManager.GetInstance().GetOwnedPlayer().GetNetworkAvatar().ToggleMarshallAnim(state, InstanceFinder.ClientManager.Connection.ClientId);
    }
    
  } // end MarshallController class
} // end JalroRen.Vehicles namespace
