/*
 * Scene tests for the UI, layout and editor-side jobs: random material picks, the time-scale ramp
 * after a pause, atlas swaps, model variant switching, tweens and their controllers, border
 * snapping, cached child lookups, spawn-group layout and decal projection. Each test builds its
 * objects with SceneTest's Make helper, whose callback fills in fields before the asserts run. It
 * then drives time with PlayerLoop.Run or Frame and checks the result. The frame counts fit a 1/30
 * s step: 15 frames land halfway through a 1 s ramp and 31 frames finish it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UiAndLayoutJobsTests : SceneTest
    {
        [Fact]
        public void RandomMaterialHeadGivesEveryChildTheSameVariant()
        {
            // head and body are assigned inside the callback, so they can only be used after Make
            // returns.
            JERandomMaterialChild head = null, body = null;
            var unit = Make<JERandomMaterialHead>("unit", h =>
            {
                // The head starts disabled so each pick happens at unit.enabled = true in the
                // loop, after both children and their material lists exist.
                h.enabled = false;
                head = Make<JERandomMaterialChild>("head", c => c.gameObject.AddComponent<MeshRenderer>(), h.gameObject);
                body = Make<JERandomMaterialChild>("body", c => c.gameObject.AddComponent<MeshRenderer>(), h.gameObject);
                head.materialsForRenderer.AddRange(new[] { new Material { name = "head0" }, new Material { name = "head1" } });
                body.materialsForRenderer.AddRange(new[] { new Material { name = "body0" }, new Material { name = "body1" } });
            });

            // Collects every index the head drew; over eight enable cycles both 0 and 1 must
            // appear, and in every cycle the body must match the head.
            var picked = new HashSet<int>();
            for (int i = 0; i < 8; i++)
            {
                unit.enabled = true;
                // IndexOf looks the renderer's current material up in the child's own list, so a
                // match means the renderer holds one of those listed entries; the final assert on
                // picked then requires the values 0 and 1 themselves.
                int index = head.materialsForRenderer.IndexOf(head.GetComponent<MeshRenderer>().material);
                Assert.Equal(index, body.materialsForRenderer.IndexOf(body.GetComponent<MeshRenderer>().material));
                picked.Add(index);
                // Disabling between rounds lets the next enable draw again.
                unit.enabled = false;
            }
            Assert.Equal(new[] { 0, 1 }, picked.OrderBy(i => i));
        }

        [Fact]
        public void RandomMaterialHeadPassesOverAnEmptySlotAndAShorterList()
        {
            JERandomMaterialChild head = null, body = null;
            var unit = Make<JERandomMaterialHead>("unit", h =>
            {
                h.enabled = false;
                head = Make<JERandomMaterialChild>("head", c => c.gameObject.AddComponent<MeshRenderer>(), h.gameObject);
                body = Make<JERandomMaterialChild>("body", c => c.gameObject.AddComponent<MeshRenderer>(), h.gameObject);
                head.materialsForRenderer.AddRange(new[] { new Material { name = "head0" }, new Material { name = "head1" } });
                body.materialsForRenderer.Add(new Material { name = "body0" });
                // randomMaterials is filled by hand: only head plus a null slot, so body is not in
                // the list the head works through.
                h.randomMaterials.AddRange(new[] { head, null });
            });

            var picked = new HashSet<string>();
            for (int i = 0; i < 8; i++)
            {
                unit.enabled = true;
                picked.Add(head.GetComponent<MeshRenderer>().material.name);
                unit.enabled = false;
            }
            // Head still shows both of its materials across eight rounds, even with the null slot
            // after it.
            Assert.Equal(new[] { "head0", "head1" }, picked.OrderBy(n => n));
            // Body has a single material and ends on body0 whichever index the head drew.
            Assert.Equal("body0", body.GetComponent<MeshRenderer>().material.name);
        }

        [Fact]
        public void ResumeRampsTimeScaleBackToOneOverASecond()
        {
            // pauseResume is static, so it is cleared to keep a resume left over from another test
            // out of this one.
            JEResumeAfterPause.pauseResume = null;
            Time.timeScale = 0f;

            // Starting from timeScale 0, 15 frames (0.5 s) must reach 0.5 to two decimals, which
            // means a straight ramp up to 1 over one second.
            JEResumeAfterPause.Resume(true);
            PlayerLoop.Run(15);
            Assert.Equal(0.5f, Time.timeScale, 2);
            // 16 more frames bring the total to 31, past the one-second mark, and timeScale must
            // then be exactly 1.
            PlayerLoop.Run(16);

            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void AtlasSwitcherSwapsOnAwakeOrBeforeTheLevelSwitch()
        {
            var hd = Make<UIAtlas>("hd");
            var sd = Make<UIAtlas>("sd");
            var icons = Make<UIAtlas>("icons");
            var iconsSd = Make<UIAtlas>("iconsSd");

            // "now" has no runBeforeLevelLoad flag, so it must already have set hd.replacement to
            // sd by the time Make returns, before any call below.
            Make<JEAtlasSwitcher>("now", s => s.atlasChanges = new[] { new JEAtlasSwitcher.AtlasRef { CurrentAtlas = hd, ReplacementAtlas = sd } });
            Make<JEAtlasSwitcher>("later", s =>
            {
                s.runBeforeLevelLoad = true;
                s.atlasChanges = new[] { new JEAtlasSwitcher.AtlasRef { CurrentAtlas = icons, ReplacementAtlas = iconsSd } };
            });

            Assert.Same(sd, hd.replacement);
            Assert.Null(icons.replacement);
            // The static call applies the deferred switcher; before it, icons had no replacement.
            JEAtlasSwitcher.RunBeforeLevelSwitch();
            Assert.Same(iconsSd, icons.replacement);
        }

        [Fact]
        public void EnablingAModelVariantHidesTheOthersAndTakesTheSharedObjects()
        {
            JETDUnitBIPSwitch soldier = null, officer = null;
            GameObject weapon = null;
            // Both variants share a parent that carries an Animation, and the weapon is a separate
            // root object that both variants' moves want to take.
            PlayerLoop.BuildScene(() =>
            {
                var unit = new GameObject("unit");
                unit.AddComponent<Animation>();
                weapon = new GameObject("weapon");
                soldier = Make<JETDUnitBIPSwitch>("soldier", s => s.group = new List<JETDUnitBIPSwitch>(), unit);
                // The group lists are not symmetric: soldier's is empty and officer's names
                // soldier.
                officer = Make<JETDUnitBIPSwitch>("officer", s => s.group = new List<JETDUnitBIPSwitch> { soldier }, unit);
                soldier.moves.Add(new JETDUnitBIPSwitch.switchgroup { objectsToMove = new[] { weapon }, placementParent = soldier.gameObject });
                officer.moves.Add(new JETDUnitBIPSwitch.switchgroup { objectsToMove = new[] { weapon }, placementParent = officer.gameObject });
            });

            // Object names double as state: the active variant keeps its own name and a hidden one
            // is renamed "inactive". After building, soldier is active, officer is hidden and
            // soldier holds the weapon.
            Assert.Equal(new[] { "soldier", "inactive" }, new[] { soldier.name, officer.name });
            Assert.False(officer.gameObject.activeSelf);
            Assert.Same(soldier.transform, weapon.transform.parent);

            // Activating officer reverses everything: soldier is hidden and renamed, officer gets
            // its name back, and the weapon is reparented under officer.
            officer.gameObject.SetActive(true);

            Assert.Equal(new[] { "inactive", "officer" }, new[] { soldier.name, officer.name });
            Assert.False(soldier.gameObject.activeSelf);
            Assert.Same(officer.transform, weapon.transform.parent);
        }

        [Fact]
        public void RelativePositionTweenMovesBetweenItsEnds()
        {
            var tween = Make<JETweenRelativePosition>("panel", t =>
            {
                t.duration = 1f;
                t.rFrom = new Vector3(-100f, 0f, 0f);
                t.rTo = new Vector3(100f, 50f, 0f);
            });

            // After 15 frames (0.5 s) the halfway point is x = -100 + 200 × 0.5 = 0 and y = 50 ×
            // 0.5 = 25.
            PlayerLoop.Run(15);
            Assert.Equal(0f, tween.transform.localPosition.x, 2);
            Assert.Equal(25f, tween.transform.localPosition.y, 2);
            // 31 frames pass the 1 s duration; the position must sit exactly on rTo and the tween
            // turns itself off.
            PlayerLoop.Run(16);

            Assert.Equal(new Vector3(100f, 50f, 0f), tween.transform.localPosition);
            Assert.False(tween.enabled);
        }

        [Fact]
        public void GroupTweenControlHoldsItsTweensUntilItIsDriven()
        {
            TweenAlpha fade = null;
            var group = Make<JEUIGroupTweenControl>("group", g =>
            {
                // tweenFactor is set on the controller, not on the TweenAlpha; the first frame
                // must push 0.25 into the child, whose 0-to-1 range makes its value 0.25 too.
                g.tweenFactor = 0.25f;
                fade = Make<TweenAlpha>("fade", t => { t.from = 0f; t.to = 1f; t.duration = 0.5f; }, g.gameObject);
            });

            // After one frame the controller has deactivated its own object and the child tween is
            // disabled, holding the factor instead of running.
            PlayerLoop.Frame();
            Assert.False(group.gameObject.activeSelf);
            Assert.False(fade.enabled);
            Assert.Equal(0.25f, fade.value, 4);

            // AddTime reactivates the group, but the 0.1 passed here does not show in the factor.
            // Only the next frame moves it: 1/30 s over the 0.5 s duration is 2/30, so 0.25
            // becomes about 0.3167.
            group.AddTime(0.1f);
            Assert.True(group.gameObject.activeSelf);
            PlayerLoop.Frame();

            Assert.Equal(0.25f + 2f / 30f, fade.tweenFactor, 4);
            Assert.Equal(0.25f + 2f / 30f, fade.value, 4);
        }

        [Fact]
        public void FlagTrackReportsEnableAndDisable()
        {
            var changes = new List<bool>();
            // onChange is set in the callback, so the enable during creation already reports true;
            // disabling then reports false.
            var flag = Make<JETweenControllerFlagTrack>("flag", f => f.onChange = changes.Add);

            flag.enabled = false;

            Assert.Equal(new[] { true, false }, changes);
        }

        [Fact]
        public void UILimitSnapsTheContentWhenAThresholdCrossesItsBorder()
        {
            // Makes a root object at the given x, so moving the thresholds never moves content
            // with them.
            GameObject At(string name, float x) { var go = new GameObject(name); go.transform.position = new Vector3(x, 0f, 0f); return go; }
            var content = At("content", 1f);
            var leftThreshold = At("leftThreshold", -3f);
            var rightThreshold = At("rightThreshold", 3f);
            // Borders sit at -5 and 5, the thresholds start inside them at -3 and 3, and content
            // starts at x = 1.
            Make<JEUILimit>("limit", l =>
            {
                l.objectToLimit = content;
                l.leftBorderObject = At("leftBorder", -5f);
                l.rightBorderObject = At("rightBorder", 5f);
                l.leftThresholdObject = leftThreshold;
                l.rightThresholdObject = rightThreshold;
            });

            // With both thresholds between the borders, the first frame leaves content where it
            // is.
            PlayerLoop.Frame();
            Assert.Equal(1f, content.transform.position.x);
            // The left threshold moves to -6, one unit past the left border at -5; content is then
            // expected at 0.
            leftThreshold.transform.position = new Vector3(-6f, 0f, 0f);
            PlayerLoop.Frame();
            Assert.Equal(6f + -6f, content.transform.position.x);
            // The left threshold goes back inside to -3 and the right one moves to 7, two units
            // past the right border at 5; content, now at 0, is expected at 3.
            leftThreshold.transform.position = new Vector3(-3f, 0f, 0f);
            rightThreshold.transform.position = new Vector3(7f, 0f, 0f);
            PlayerLoop.Frame();
            Assert.Equal(-4f + 7f, content.transform.position.x);
        }

        [Fact]
        public void CachedChildLookupKeepsItsFirstAnswerAndCanIncludeInactiveChildren()
        {
            var list = new GameObject("list");
            MeshRenderer Item(string name) { var go = new GameObject(name); go.transform.parent = list.transform; return go.AddComponent<MeshRenderer>(); }
            var shown = Item("shown");
            var hidden = Item("hidden");
            hidden.gameObject.SetActive(false);

            // Without true the inactive hidden child is left out; with true it is included after
            // shown, in child order.
            Assert.Equal(new[] { shown }, list.GetCachedComponentsInChildren<MeshRenderer>());
            Assert.Equal(new[] { shown, hidden }, list.GetCachedComponentsInChildren<MeshRenderer>(true));
            // A third child is added after both lookups, yet neither answer changes, so each
            // includeInactive value keeps its own first result.
            Item("later");

            Assert.Equal(new[] { shown }, list.GetCachedComponentsInChildren<MeshRenderer>());
            Assert.Equal(new[] { shown, hidden }, list.GetCachedComponentsInChildren<MeshRenderer>(true));
        }

        [Fact]
        public void FixPositionsLaysOutLanesAndDropsEmptyEntriesWithTheirData()
        {
            var a = new GameObject("a");
            var b = new GameObject("b");
            var c = new GameObject("c");
            // Lane 0 holds a null entry between a and b, with its own position (9,0,2) and release
            // time 7.
            var group = Make<JETDSpawnGroup>("wave", g => g.paths = new List<JETDSpawnGroup.PathNode>
            {
                new JETDSpawnGroup.PathNode { spawnObjects = { a, null, b }, positions = { new Vector3(9, 0, 1), new Vector3(9, 0, 2), new Vector3(9, 0, 3) }, releaseTime = { 1f, 7f, 2f } },
                new JETDSpawnGroup.PathNode { spawnObjects = { c }, positions = { new Vector3(0, 0, 5) }, releaseTime = { 4f } },
            });

            // FixPositions drops the null entry together with its position and release time. It
            // rewrites x per lane, 0.25 for lane 0 and 2.25 for lane 1, and keeps y and z.
            group.FixPositions();

            Assert.Equal(new[] { a, b }, group.paths[0].spawnObjects);
            Assert.Equal(new[] { new Vector3(0.25f, 0, 1), new Vector3(0.25f, 0, 3) }, group.paths[0].positions);
            Assert.Equal(new[] { 1f, 2f }, group.paths[0].releaseTime);
            Assert.Equal(new[] { new Vector3(2.25f, 0, 5) }, group.paths[1].positions);
            // The release duration is the largest remaining release time, 4 from lane 1; the
            // dropped entry's 7 no longer counts.
            Assert.Equal(4f, group.CalculateReleaseDuration());
        }

        [Fact]
        public void MoveObjectsBetweenPathsTakesPositionAndReleaseTimeAlong()
        {
            var a = new GameObject("a");
            var strayed = new GameObject("strayed");
            // These local x values match the lane x values FixPositions produces, so strayed sits
            // in lane 1's column while listed in lane 0.
            a.transform.localPosition = new Vector3(0.25f, 0, 0);
            strayed.transform.localPosition = new Vector3(2.25f, 0, 0);
            var group = Make<JETDSpawnGroup>("wave", g => g.paths = new List<JETDSpawnGroup.PathNode>
            {
                new JETDSpawnGroup.PathNode { spawnObjects = { a, strayed }, positions = { new Vector3(0, 0, 1), new Vector3(0, 0, 2) }, releaseTime = { 1f, 3f } },
                new JETDSpawnGroup.PathNode(),
            });

            // The group is passed as its own argument; strayed moves into lane 1 with its position
            // (0,0,2) and release time 3, while a stays put.
            group.MoveObjectsBetweenPaths(group, false);

            Assert.Equal(new[] { a }, group.paths[0].spawnObjects);
            Assert.Equal(new[] { new Vector3(0, 0, 1) }, group.paths[0].positions);
            Assert.Equal(new[] { 1f }, group.paths[0].releaseTime);
            Assert.Equal(new[] { strayed }, group.paths[1].spawnObjects);
            Assert.Equal(new[] { new Vector3(0, 0, 2) }, group.paths[1].positions);
            Assert.Equal(new[] { 3f }, group.paths[1].releaseTime);
        }

        [Fact]
        public void DecalApplyerProjectsItsMeshOntoTheGroundAndResetsIt()
        {
            var original = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0.5f, 1) };
            var mesh = new Mesh { vertices = original };
            // A sphere of radius 100 centred at y = -100 has its top at y = 0, 2 units below the
            // decal.
            Make<SphereCollider>("ground", g => { g.radius = 100f; g.transform.position = new Vector3(0, -100f, 0); });
            var decal = Make<JEDecalApplyer>("decal", d =>
            {
                d.transform.position = new Vector3(0, 2f, 0);
                d.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            });

            decal.applyMesh = true;
            // Each vertex ends near local y = -2 with x and z unchanged. For (0,0.5,1) the sphere
            // surface lies at y = -100 + √9999 ≈ -0.005, so local y ≈ -2.005, which is within the
            // one-decimal check.
            PlayerLoop.Validate(decal);
            Assert.All(mesh.vertices.Zip(original), p => { Assert.Equal(-2f, p.First.y, 1); Assert.Equal(p.Second.x, p.First.x, 4); Assert.Equal(p.Second.z, p.First.z, 4); });

            // resetMesh must bring back the exact original vertices, not an approximation.
            decal.resetMesh = true;
            PlayerLoop.Validate(decal);
            Assert.Equal(original, mesh.vertices);
        }
    }
}
