/*
 * Exercises small gameplay utility components by building them in a scene with Make (name,
 * optional setup callback, optional parent) and then driving them through clicks, enabling and
 * disabling, or stepping PlayerLoop frames. Several tests read static values (the registered
 * cameras, the active game camera, the quit flag, the coin factor) that the components set as they
 * come alive or switch off.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UtilityJobsTests : SceneTest
    {
        [Fact]
        public void EnableDisableButtonSwitchesAtOnceAndAfterTheDelay()
        {
            var script = Make<JETDUnitHealthInfo>("script");
            var body = Make<Rigidbody>("crate", r => r.isKinematic = true);
            var door = new GameObject("door");
            var button = Make<EnableDisableButton>("button", b =>
            {
                b.activate = new Object[] { script, body };
                // Delays pair with activate entries by index, so the script switches on the click
                // and the rigidbody waits half a second.
                b.delayActivate = new[] { 0f, 0.5f };
                b.deactivate = new Object[] { door };
                // An empty delay list still deactivates the door on the click, so a missing delay
                // counts as none.
                b.delayDeactivate = new float[0];
            });
            script.enabled = false;

            UICamera.Click(button.gameObject);

            Assert.True(script.enabled);
            Assert.False(door.activeSelf);
            // The rigidbody is unchanged right after the click because its entry has the 0.5
            // delay.
            Assert.True(body.isKinematic);
            // After 10 frames the delay has not passed; after 16 frames in all it has, so the
            // activation lands between the two checks.
            PlayerLoop.Run(10);
            Assert.True(body.isKinematic);
            PlayerLoop.Run(6);
            Assert.False(body.isKinematic);
        }

        [Fact]
        public void ClickGroupLetsOneButtonClickUntilTheBlockedFramesPass()
        {
            var group = Make<ButtonClickedGroup>("group");
            // The third argument parents both buttons under the group, which is what makes them
            // share one click block.
            var (play, quit) = (Make<ButtonClicked>("play", null, group.gameObject), Make<ButtonClicked>("quit", null, group.gameObject));
            int clicks = 0;
            play.OnFullButtonClick = quit.OnFullButtonClick = (b, c) => clicks++;

            UICamera.Click(play.gameObject);
            // Swallowed: the group is still blocked by the click on play.
            UICamera.Click(quit.gameObject);
            Assert.Equal(1, clicks);
            // Two frames later the block still holds; it ends only after the third frame.
            PlayerLoop.Run(2);
            UICamera.Click(quit.gameObject);
            Assert.Equal(1, clicks);
            PlayerLoop.Run(1);
            UICamera.Click(quit.gameObject);
            Assert.Equal(2, clicks);
        }

        [Fact]
        public void QuitComponentQuitsWhenEnabled()
        {
            // The object starts inactive so the quit request fires only on the later
            // SetActive(true).
            var quit = Make<JEApplicationQuit>("quit", q => q.gameObject.SetActive(false));
            Assert.False(Application.quitRequested);

            quit.gameObject.SetActive(true);

            Assert.True(Application.quitRequested);
        }

        [Fact]
        public void CameraManagerAndSwitchCameraRegisterTheirCameras()
        {
            var game = Make<Camera>("game");
            var ui = Make<Camera>("ui");
            Make<JECameraManager>("cameras", m => { m.gameCamera = game; m.uiCamera = ui; });
            Assert.Same(game, JECameraManager.GameCamera);
            Assert.Same(ui, JECameraManager.UICamera);

            // Adding a Camera to a switch makes that camera the active game camera as soon as the
            // switch is enabled.
            var scope = Make<JESwitchCamera>("scope", s => s.gameObject.AddComponent<Camera>());
            Assert.Same(scope.GetComponent<Camera>(), JESwitchCamera.activeGameCamera);
            // Disabling the only switch falls back to the game camera the manager registered.
            scope.enabled = false;
            Assert.Same(game, JESwitchCamera.activeGameCamera);
        }

        [Fact]
        public void SwitchCameraKeepsTheLaterCameraWhenAnEarlierOneTurnsOff()
        {
            var game = Make<Camera>("game");
            var scope = Make<JESwitchCamera>("scope", s => s.gameObject.AddComponent<Camera>());
            var drone = Make<JESwitchCamera>("drone", s => s.gameObject.AddComponent<Camera>());

            // Turning off the earlier switch leaves the later one active; the game camera returns
            // only when no switch is enabled.
            scope.enabled = false;
            Assert.Same(drone.GetComponent<Camera>(), JESwitchCamera.activeGameCamera);
            drone.enabled = false;
            Assert.Same(game, JESwitchCamera.activeGameCamera);
        }

        [Fact]
        public void CollisionActivationPutsSphereAndListInOppositeStates()
        {
            var sphere = new GameObject("sphere");
            var shard = new GameObject("shard");
            var toggle = Make<JECollisionInteractionActivation>("toggle", t => { t.sphere = sphere; t.activate = new[] { shard }; });

            // Activate hides the sphere and shows the list, and DeActivate reverses both.
            toggle.Activate();
            Assert.False(sphere.activeSelf);
            Assert.True(shard.activeSelf);
            toggle.DeActivate();
            Assert.True(sphere.activeSelf);
            Assert.False(shard.activeSelf);
        }

        [Fact]
        public void SoftFlickerMovesIntensityWithinItsBounds()
        {
            var flicker = Make<SoftFlicker>("torch");
            var light = flicker.GetComponent<Light>();
            var seen = new System.Collections.Generic.HashSet<float>();

            for (int i = 0; i < 60; i++)
            {
                PlayerLoop.Frame();
                Assert.InRange(light.intensity, flicker.minIntensity, flicker.maxIntensity);
                seen.Add(light.intensity);
            }
            // More than 30 distinct values over 60 frames shows the intensity moves each frame
            // instead of sitting at a bound.
            Assert.True(seen.Count > 30);
        }

        [Fact]
        public void HeightOffsetKeepsObjectsAboveTheUnit()
        {
            var marker = new GameObject("marker");
            var unit = Make<JETDUnitHeightOffset>("unit", u => { u.height = 2f; u.objectsToRaise = new[] { marker }; });

            unit.transform.position = new Vector3(3f, 1f, 4f);
            PlayerLoop.Frame();

            // Objects follow the unit's x and z, and y is the unit's y plus height: 1 + 2 = 3.
            Assert.Equal(new Vector3(3f, 3f, 4f), marker.transform.position);
        }

        [Fact]
        public void LastEnabledPreferenceManagerSetsTheCoinFactor()
        {
            Make<JETDUnitPreferenceManager>("easy", m => m.coinFactor = 2f);
            Make<JETDUnitPreferenceManager>("hard", m => m.coinFactor = 1.25f);

            // The last manager wins: 10 × 1.25 = 12.5 comes back as 12, while the first manager's
            // factor would have given 20.
            Assert.Equal(12, JETDUnitPreferenceManager.ModifiedValue(10));
        }
    }
}
