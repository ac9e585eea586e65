using System.Linq;
using JalroRen.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>The player on foot in the start's level: walking, looking, picking up, carrying and throwing.</summary>
    public class PlayerOnFootTests
    {
        /// <summary>Turns the view to the point with the mouse (whatever its sensitivity), as the player aims.</summary>
        internal static void LookAt(Character player, Vector3 point)
        {
            var eye = player.transform.Find("PlayerCameraRoot");
            // Up to 50 correction frames. Each press turns the view by the remaining angle scaled
            // by the mouse sensitivity, so the view converges over several frames whatever the
            // sensitivity is.
            for (int i = 0; i < 50; i++)
            {
                var to = point - eye.position;
                // DeltaAngle gives the signed shortest turn in -180..180. Turning from a yaw of
                // 350 to 10 degrees is +20, not -340.
                float yaw = Mathf.DeltaAngle(player.transform.eulerAngles.y, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
                // Negated because a positive x rotation tilts the view down. A point above the eye
                // needs a negative pitch.
                float pitch = Mathf.DeltaAngle(eye.localEulerAngles.x, -Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg);
                // Within a tenth of a degree on both axes counts as aimed.
                if (Mathf.Abs(yaw) < 0.1f && Mathf.Abs(pitch) < 0.1f) break;
                // The remaining angles are fed in as the mouse delta for this frame.
                InputSystem.Press("<Mouse>/delta", new Vector2(yaw, pitch));
                Engine.RunFrames(1);
                // Released each frame so a stale delta never keeps turning the view.
                InputSystem.Release("<Mouse>/delta");
            }
            // One more frame so the last turn has settled before the caller acts.
            Engine.RunFrames(1);
        }

        /// <summary>
        /// Distance on the ground plane only, so the eye's height over a point does not count
        /// toward reach.
        /// </summary>
        static float Flat(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));

        internal static void Hold(string key, int frames)
        {
            InputSystem.Press(key);
            Engine.RunFrames(frames);
            InputSystem.Release(key);
            // The extra frame lets the release register before the next input.
            Engine.RunFrames(1);
        }

        /// <summary>Walks up to the cone, looks down at it and takes it with E.</summary>
        internal static void PickUp(Character player, Bollard cone)
        {
            LookAt(player, cone.transform.position);
            InputSystem.Press("<Keyboard>/w");
            // Capped at 300 frames. An unreached cone is not asserted here, so the failure shows
            // later.
            Engine.RunUntil(() => Flat(player.transform.position, cone.transform.position) < 1.5f, 300);
            InputSystem.Release("<Keyboard>/w");
            // The collider's centre rather than the pivot, which stands at the cone's foot.
            LookAt(player, cone.Collider.bounds.center);
            Hold("<Keyboard>/e", 1);
        }

        /// <summary>Walks up to the handle (unless it is in reach), looks at it, sees its prompt's handle found by the look
        /// and presses its key, as the player uses a handle.</summary>
        internal static void UseHandle(Character player, Component handle, string key = "<Keyboard>/e", float reach = 1.5f)
        {
            var at = handle.GetComponent<Collider>().bounds.center;
            if (Flat(player.transform.position, at) > reach)
            {
                LookAt(player, at);
                InputSystem.Press("<Keyboard>/w");
                // Capped at 600 frames. The assert below fails if the handle is still out of
                // reach.
                Engine.RunUntil(() => Flat(player.transform.position, at) < reach, 600);
                InputSystem.Release("<Keyboard>/w");
            }
            LookAt(player, at);
            Engine.RunFrames(1); // the camera follows the view a frame late
            Assert.Same(handle, SceneWiring.Get(player, "interactable")); // the look ray finds it
            Hold(key, 1);
        }

        [Fact]
        public void PlayerWalksFromTheSpawnPointPicksUpTwoConesAndThrowsOneAhead()
        {
            var player = Scenes.OnFoot();
            var start = player.transform.position;
            Assert.True(Flat(start, new Vector3(0, 0, -30)) <= 5f); // put at the spawn point
            Hold("<Keyboard>/w", 40);
            Assert.True(Vector3.Dot(player.transform.position - start, player.transform.forward) > 2f);

            // the two by the spawn point, the nearer first (the farther may stand behind it)
            var cones = GameObject.Find("Pickups").GetComponentsInChildren<Bollard>().OrderBy(c => Flat(c.transform.position, player.transform.position)).ToArray();
            PickUp(player, cones[0]);
            PickUp(player, cones[1]);
            Assert.Equal(2, player.GetPickupAmount()); // stacked in the hands

            // A point 10 m ahead at eye height (1.65), so the throw goes level and forward.
            LookAt(player, player.transform.position + player.transform.forward * 10 + Vector3.up * 1.65f);
            Hold("<Mouse>/leftButton", 10); // the cone stacked on the first is put down
            Engine.RunFrames(50); // on the ground, out of the look
            Hold("<Mouse>/leftButton", 25); // the first is thrown
            Assert.Equal(0, player.GetPickupAmount());
            var thrown = cones[0];
            Engine.RunFrames(60);
            // Exactly zero: the thrown cone must have come to rest within the 60 frames.
            Assert.Equal(Vector3.zero, thrown.Rb.velocity);
            Assert.InRange(thrown.Collider.bounds.min.y, -0.01f, 0.01f); // it lies on the apron
            Assert.True(Vector3.Dot(thrown.transform.position - player.transform.position, player.transform.forward) > 3f);
        }

        [Fact]
        public void PlayerJumpsWithSpaceCrouchesWithCAndStandsBackOnTheApron()
        {
            var player = Scenes.OnFoot();
            var eye = player.transform.Find("PlayerCameraRoot");
            Hold("<Keyboard>/space", 10);
            Assert.True(player.transform.position.y > 0.5f); // off the ground
            Engine.RunFrames(60);
            // An exact zero: after landing, the player stands on the apron's surface.
            Assert.Equal(0f, player.transform.position.y); // landed
            Hold("<Keyboard>/c", 30);
            Assert.True(eye.localPosition.y < 1.5f); // the view lowered
            Hold("<Keyboard>/c", 30);
            Assert.Equal(1.65f, eye.localPosition.y, 2);
            Assert.Equal(0f, player.transform.position.y); // back on its feet on the apron
            Hold("<Keyboard>/c", 30);
            Assert.True(eye.localPosition.y < 1.5f); // and crouches again
        }

        [Fact]
        public void PlayerTakesTheStuckSignToTheSafeRoom()
        {
            var player = Scenes.OnFoot();
            var sign = GameObject.Find("StuckSign").transform;
            LookAt(player, sign.position + Vector3.up);
            InputSystem.Press("<Keyboard>/w");
            Engine.RunUntil(() => Flat(player.transform.position, sign.position) < 2f, 300);
            InputSystem.Release("<Keyboard>/w");
            LookAt(player, sign.position + Vector3.up);
            Hold("<Keyboard>/e", 1);
            Assert.Equal(Object.FindObjectOfType<PlayerSafeRoom>().GetPosition(), player.transform.position);
        }
    }
}
