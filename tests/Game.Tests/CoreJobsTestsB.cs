/*
 * Covers music fades, system triggers, tag-write tracing, tween controllers, paused-time
 * animation, the app rating prompt, the purchase dialog flow, camera shake, the spring helper and
 * the null-tolerant UI helpers. The timing asserts depend on PlayerLoop advancing 1/30 s of real
 * time per frame: 15 frames reach the middle of a one-second tween and 31 frames give 31/30 s of
 * particle time. Statics such as JESoundClipFade.track1, JESystemTriggerReceiver.receivers, the
 * JETagSimple write hooks and JEAppRate's private caches outlive each scene, so the tests that use
 * them clear them first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Assets.Scripts.System.Security;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CoreJobsTestsB : SceneTest
    {
        /// <summary>
        /// Builds a bare relay, optionally parented, whose triggered flag the tests read.
        /// </summary>
        static OnTriggerInteraction Relay(string name, GameObject parent = null)
        {
            return Make<OnTriggerInteraction>(name, null, parent);
        }

        [Fact]
        public void MusicFadeCrossesIntoTheNewTrackAndHandsItOver()
        {
            // The current track and fade are static and would otherwise leak in from earlier
            // tests.
            JESoundClipFade.track1 = null;
            JESoundClipFade.track1Fade = null;
            // Each track gets an AudioSource with a 10 second clip, long enough that it does not
            // end during the fade.
            JESoundClip Track(string name) => Make<JESoundClip>(name, c => c.gameObject.AddComponent<AudioSource>().clip = new AudioClip { length = 10f });
            var menu = Track("menu music");
            var level = Track("level music");
            menu.PlayClip();
            JESoundClipFade.track1 = menu;
            // With time scale at zero the fade must still advance, so it runs on real time.
            Time.timeScale = 0f;

            var fade = Make<JESoundClipFade>("fade", f => f.track2 = level);
            // At creation the old track is at full volume and the new one silent.
            Assert.Equal(new[] { 1f, 0f }, new[] { menu.GetComponent<AudioSource>().volume, level.GetComponent<AudioSource>().volume });
            PlayerLoop.Run(16);
            // Midway through, both sources sit at half volume.
            Assert.Equal(0.5f, menu.GetComponent<AudioSource>().volume, 2);
            Assert.Equal(0.5f, level.GetComponent<AudioSource>().volume, 2);
            PlayerLoop.Run(16);

            // Once done, the fade object deactivates, the old track stops, the new one plays at
            // full volume and becomes track1, with this fade recorded as track1Fade.
            Assert.False(fade.gameObject.activeSelf);
            Assert.False(menu.GetComponent<AudioSource>().isPlaying);
            Assert.True(level.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(1f, level.GetComponent<AudioSource>().volume);
            Assert.Same(level, JESoundClipFade.track1);
            Assert.Same(fade, JESoundClipFade.track1Fade);
        }

        [Fact]
        public void SystemTriggersFireTheEnabledReceiversOfTheirTriggerOnEnableOrOnClick()
        {
            // The receiver registry is static and is cleared so that only these three receivers
            // listen.
            JESystemTriggerReceiver.receivers.Clear();
            JESystemTriggerReceiver Receiver(JESystemTrigger.Triggers trigger) => Make<JESystemTriggerReceiver>("hud", r => { r.trigger = trigger; r.relay = Relay("relay"); });
            var (objectives, gamebar, hiddenGamebar) = (Receiver(JESystemTrigger.Triggers.ShowObjectives), Receiver(JESystemTrigger.Triggers.HideGamebar), Receiver(JESystemTrigger.Triggers.HideGamebar));
            // A disabled receiver is skipped even though its trigger matches.
            hiddenGamebar.enabled = false;
            var button = Make<ButtonClicked>("objectives button");
            var onClick = Make<JESystemTrigger>("show objectives", t => { t.trigger = JESystemTrigger.Triggers.ShowObjectives; t.triggerOnClick = button; });
            // With no button to wait for, this trigger fires on enable.
            var onEnable = Make<JESystemTrigger>("hide gamebar", t => t.trigger = JESystemTrigger.Triggers.HideGamebar);

            Assert.True(gamebar.relay.triggered);
            Assert.False(objectives.relay.triggered || hiddenGamebar.relay.triggered);
            // Both triggers disable themselves after setup, yet the click trigger still reacts to
            // its button, as the click below shows.
            Assert.False(onEnable.enabled);
            Assert.False(onClick.enabled);
            UICamera.Click(button.gameObject);

            Assert.True(objectives.relay.triggered);
        }

        [Fact]
        public void TagWriteTraceListensToTagAndNotificationWrites()
        {
            // The hooks are nulled so their invocation lists hold only the trace's handlers.
            JETag.JETagSimple.tagWritten = null;
            JETag.JETagSimple.notificationWritten = null;
            var trace = Make<JETraceTagWrite>("trace", t => t.listenTag = new JETag.JETagSimple { idx = 7 });

            // Creating the trace subscribes its own methods to both static hooks.
            Assert.Contains(JETag.JETagSimple.tagWritten.GetInvocationList(), d => ReferenceEquals(d.Target, trace) && d.Method.Name == nameof(JETraceTagWrite.WrittenTag));
            Assert.Contains(JETag.JETagSimple.notificationWritten.GetInvocationList(), d => ReferenceEquals(d.Target, trace) && d.Method.Name == nameof(JETraceTagWrite.WrittenNotification));
            var log = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured; the finally block restores it even if a Set throws.
            Console.SetOut(log);
            try
            {
                new JETag.JETagSimple { idx = 8 }.Set(true);
                new JETag.JETagSimple { idx = 7 }.Set(true);
                new JETag.JETagSimple { idx = 7 }.SetNotification(true);
            }
            finally { Console.SetOut(console); }

            // Writing idx 8 logs nothing, so the trace reports only writes to its listenTag, one
            // line per kind of write.
            Assert.Equal(new[] { "Tag Written", "Notification Written" }, log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void TweenControllerFollowsItsFlagAndRestsAtEitherEnd()
        {
            // An active flag sends the controller toward one.
            var flag = new GameObject("flag");
            TweenAlpha fade = null;
            var controller = Make<JETweenController>("controller", c =>
            {
                // The tween starts disabled so the controller drives its value.
                fade = Make<TweenAlpha>("panel", t => { t.from = 0f; t.to = 1f; t.duration = 1f; t.enabled = false; }, c.gameObject);
                c.fadeTweens.Add(fade);
                c.flag = flag;
                c.onZero = Relay("on zero", c.gameObject);
                c.onOne = Relay("on one", c.gameObject);
                c.onTweening = Relay("on tweening", c.gameObject);
            });

            PlayerLoop.Run(15);
            // 15 frames of 1/30 s are half of the one-second duration.
            Assert.Equal(0.5f, fade.value, 3);
            Assert.True(controller.onTweening.triggered);
            Assert.False(controller.onOne.triggered);
            // Past the end the value stops at 1, onOne fires and the controller disables itself.
            PlayerLoop.Run(16);
            Assert.Equal(1f, fade.value);
            Assert.True(controller.onOne.triggered);
            Assert.False(controller.enabled);

            flag.SetActive(false);
            // Deactivating the flag re-enables the controller at once, and 31 more frames carry
            // the value down to 0.
            Assert.True(controller.enabled);
            PlayerLoop.Run(31);

            Assert.Equal(0f, fade.value);
            Assert.True(controller.onZero.triggered);
            Assert.False(controller.enabled);
        }

        [Fact]
        public void DestroyedTweenControllerLetsItsFlagToggleOn()
        {
            var flag = new GameObject("flag");
            var controller = Make<JETweenController>("controller", c =>
            {
                c.flag = flag;
                c.onZero = Relay("on zero", c.gameObject);
            });
            PlayerLoop.Frame();
            // After the controller is destroyed, toggling the flag must not raise anything that
            // PlayerLoop collects in errors.
            UnityEngine.Object.Destroy(controller.gameObject);
            PlayerLoop.Frame();

            flag.SetActive(false);
            flag.SetActive(true);
            Assert.Empty(PlayerLoop.errors);
        }

        [Fact]
        public void AnimationAndParticlesRunOnRealTimeWhilePaused()
        {
            // With time scale at zero, both components must advance on real time.
            Time.timeScale = 0f;
            var door = Make<TimeScaleIndependentAnimation>("door", a => a.gameObject.AddComponent<Animation>().AddClip(new AnimationClip { length = 1f }, "open"));
            var sparks = Make<TimeScaleIndependentParticleSystem>("sparks", p => p.gameObject.AddComponent<ParticleSystem>());
            var open = door.GetComponent<Animation>()["open"];
            bool opened = false;

            door.Play("open", () => opened = true);
            PlayerLoop.Run(15);
            // Half of the one-second clip after 15 frames; the particle system has also advanced
            // by 0.5 s.
            Assert.Equal(0.5f, open.normalizedTime, 3);
            Assert.Equal(0.5f, sparks.GetComponent<ParticleSystem>().time, 3);
            Assert.False(opened);
            PlayerLoop.Run(16);

            // After 31 frames the clip has ended and the completion callback has run.
            Assert.True(opened);
            Assert.Equal(31f / 30f, sparks.GetComponent<ParticleSystem>().time, 3);
        }

        /// <summary>
        /// Restores JEAppRate's private static caches so the next prompt behaves as on a new
        /// launch.
        /// </summary>
        static void ResetAppRateCache()
        {
            foreach (string name in new[] { "loadedRated", "hasRated", "onlyOncePerStart", "loadedTriggeredTimes", "triggeredTimes", "loadedNeverRate", "neverRate" })
            {
                FieldInfo field = typeof(JEAppRate).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
                // Activator.CreateInstance on a value type yields its default (false or 0), so
                // each cache reads as not loaded and unset.
                field.SetValue(null, Activator.CreateInstance(field.FieldType));
            }
        }

        static JEAppRate MakeAppRate()
        {
            // The dialog gets its three answer buttons and four relays as children.
            return Make<JEAppRate>("rate dialog", r =>
            {
                r.rateButton = Make<ButtonClicked>("rate", null, r.gameObject);
                r.neverRateButton = Make<ButtonClicked>("never", null, r.gameObject);
                r.notRightNowButton = Make<ButtonClicked>("not now", null, r.gameObject);
                r.notYetRated = Relay("show prompt", r.gameObject);
                r.onRated = Relay("on rated", r.gameObject);
                r.onNeverRate = Relay("on never", r.gameObject);
                r.onNotRightNow = Relay("on not now", r.gameObject);
            });
        }

        [Fact]
        public void RatePromptShowsOnceWhenRequestedAndCountsLaunches()
        {
            ResetAppRateCache();
            // The static request asks for the prompt on the next menu.
            JEAppRate.TriggerRateNextMenu = true;

            var rate = MakeAppRate();
            PlayerLoop.Frame();
            Assert.True(rate.notYetRated.triggered);
            // Showing the prompt adds one to the stored triggeredRate count.
            Assert.Equal(1, JEDataAccess.GetInt("triggeredRate", 0));

            // Re-enabling in the same run does not show the prompt again.
            rate.gameObject.SetActive(false);
            rate.notYetRated.ResetMemory();
            rate.gameObject.SetActive(true);
            Assert.False(rate.notYetRated.triggered);

            // Resetting the caches stands in for a new launch; the count is read back from the
            // store and rises to 2.
            ResetAppRateCache();
            MakeAppRate();
            PlayerLoop.Frame();
            Assert.Equal(2, JEDataAccess.GetInt("triggeredRate", 0));
        }

        [Fact]
        public void RatePromptButtonsSaveTheAnswers()
        {
            ResetAppRateCache();
            JEAppRate.TriggerRateNextMenu = true;
            var rate = MakeAppRate();
            PlayerLoop.Frame();

            // "Not now" fires its relay, clears the request and writes 0 to the count; the default
            // of -1 shows the value was written.
            UICamera.Click(rate.notRightNowButton.gameObject);
            Assert.True(rate.onNotRightNow.triggered);
            Assert.False(JEAppRate.TriggerRateNextMenu);
            Assert.Equal(0, JEDataAccess.GetInt("triggeredRate", -1));
            // "Never" stores neverRate and opens nothing.
            UICamera.Click(rate.neverRateButton.gameObject);
            Assert.True(rate.onNeverRate.triggered);
            Assert.True(JEDataAccess.GetBool("neverRate", false));
            Assert.Null(Application.lastOpenedURL);
            // "Rate" stores hasRated and opens the URL the assertion builds from bundleVersion.
            UICamera.Click(rate.rateButton.gameObject);

            Assert.True(rate.onRated.triggered);
            Assert.True(JEDataAccess.GetBool("hasRated", false));
            Assert.Equal("market://details?id=" + rate.bundleVersion, Application.lastOpenedURL);
        }

        /// <summary>
        /// Runs once for each debug outcome the shop is set to simulate.
        /// </summary>
        [Theory]
        [InlineData(JEPurchaseDialog.debugoptions.purchaseSuccess)]
        [InlineData(JEPurchaseDialog.debugoptions.purchaseFailed)]
        public void PurchaseShowsWaitingThenTheResultAndConfirmClosesTheShop(JEPurchaseDialog.debugoptions outcome)
        {
            // Builds a hidden notification dialog with title and reward labels and a confirm
            // button.
            JEPurchaseNotificationDialog Dialog(string name)
            {
                var dialog = Make<JEPurchaseNotificationDialog>(name, d =>
                {
                    d.itemTitle = Make<UILabel>("title", null, d.gameObject);
                    d.itemRewardText = Make<UILabel>("reward", null, d.gameObject);
                    d.confirm = Make<ButtonClicked>("ok", null, d.gameObject);
                });
                dialog.gameObject.SetActive(false);
                return dialog;
            }
            var item = Make<JEPurchaseItem>("gold pack", i => { i.itemInfoTitle = "Sack of gold"; i.itemRewardText = "+500 coins"; i.buy = Make<ButtonClicked>("buy", null, i.gameObject); });
            var shop = Make<JEPurchaseDialog>("shop", s =>
            {
                s.options = outcome;
                s.delayTime = 0.5f;
                s.waiting = Dialog("waiting");
                s.success = Dialog("success");
                s.failure = Dialog("failure");
                s.items = new List<JEPurchaseItem> { item };
            });
            // The dialog expected for this outcome, and the other one, which must stay hidden.
            var result = outcome == JEPurchaseDialog.debugoptions.purchaseFailed ? shop.failure : shop.success;
            var other = result == shop.success ? shop.failure : shop.success;
            bool confirmed = false;
            result.confirmEvent += d => confirmed = true;
            // One frame lets the shop set itself up before the buy click.
            PlayerLoop.Frame();

            UICamera.Click(item.buy.gameObject);
            // With delayTime 0.5, ten frames still show the waiting dialog and twenty show the
            // result.
            PlayerLoop.Run(10);
            Assert.True(shop.waiting.gameObject.activeSelf);
            Assert.False(result.gameObject.activeSelf);
            PlayerLoop.Run(10);
            Assert.False(shop.waiting.gameObject.activeSelf);
            Assert.True(result.gameObject.activeSelf);
            Assert.False(other.gameObject.activeSelf);
            // The item's title and reward text are copied into the result dialog's labels.
            Assert.Equal(new[] { "Sack of gold", "+500 coins" }, new[] { result.itemTitle.text, result.itemRewardText.text });
            // Confirm raises confirmEvent and closes both the dialog and the shop.
            UICamera.Click(result.confirm.gameObject);

            Assert.True(confirmed);
            Assert.False(result.gameObject.activeSelf);
            Assert.False(shop.gameObject.activeSelf);
        }

        [Fact]
        public void CameraShakeJittersWithinTheDecayingIntensityThenRestoresThePose()
        {
            var pose = new Vector3(1f, 2f, 3f);
            var turn = Quaternion.Euler(10f, 40f, 0f);
            var camera = Make<SniperCameraShake>("camera", c => { c.transform.position = pose; c.transform.rotation = turn; });
            PlayerLoop.Frame();

            // The offset bound starts at 0.5 and drops by 1/30 each frame, reaching zero after 15
            // frames.
            SniperCameraShake.Shake(0f, 0.5f);
            var offsets = new List<float>();
            for (int i = 0; i < 15; i++)
            {
                PlayerLoop.Frame();
                offsets.Add(Vector3.Distance(pose, camera.transform.position));
                Assert.InRange(offsets[i], 0f, 0.5f - i / 30f + 1e-4f);
            }
            // At least one frame must really move the camera, so a shake that does nothing fails.
            Assert.Contains(offsets, d => d > 0.01f);
            // A few more frames end the shake, restoring position and rotation exactly.
            PlayerLoop.Run(3);

            Assert.Equal(pose, camera.transform.position);
            Assert.Equal(turn, camera.transform.rotation);
            Assert.False(camera.Shaking);
        }

        [Fact]
        public void SpringPullsThePositionToItsTargetAndSettles()
        {
            // The spring is a plain object: Update takes the current position and returns the next
            // one.
            var spring = new Assets.Scripts.System.Math.JESpring { desiredPosition = new Vector3(10f, 0f, -4f) };
            var position = Vector3.zero;

            PlayerLoop.Frame();
            position = spring.Update(position);
            // The first step moves partway toward (10, 0, -4) on both axes without passing the
            // target.
            Assert.InRange(position.x, 0.001f, 10f);
            Assert.InRange(position.z, -4f, -0.001f);
            // 200 more steps must settle within 0.001 of the target.
            for (int i = 0; i < 200; i++)
            {
                PlayerLoop.Frame();
                position = spring.Update(position);
            }

            Assert.True(Vector3.Distance(position, spring.desiredPosition) < 0.001f, position.ToString());
        }

        [Fact]
        public void SafeNguiHelpersSetTextSpriteAndClickHandlers()
        {
            var label = Make<UILabel>("wave label");
            // SafeSetText on a null label does nothing, and setting null text leaves the label
            // usable for later text.
            label.SafeSetText("Wave 3");
            ((UILabel)null).SafeSetText("ignored");
            Assert.Equal("Wave 3", label.text);
            label.SafeSetText(null);
            label.SafeSetText("Wave 4");
            Assert.Equal("Wave 4", label.text);

            var icon = Make<UISprite>("icon");
            var coin = Make<UISprite>("coin", s => { s.spriteName = "coin"; s.atlas = Make<UIAtlas>("atlas"); });
            // SafeSetSprite copies the sprite name and atlas from the other sprite and leaves the
            // icon active.
            icon.SafeSetSprite(coin);
            Assert.Equal("coin", icon.spriteName);
            Assert.Same(coin.atlas, icon.atlas);
            Assert.True(icon.gameObject.activeSelf);

            var button = Make<ButtonClicked>("button");
            var clicks = new List<string>();
            button.SafeBindButtonClicked((s, c) => clicks.Add("old"));
            // Passing true replaces the handler bound earlier, so only the new one runs.
            button.SafeBindButtonClicked((s, c) => clicks.Add("new"), true);
            UICamera.Click(button.gameObject);
            Assert.Equal(new[] { "new" }, clicks);
        }
    }
}
