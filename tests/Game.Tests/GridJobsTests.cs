/*
 * Checks the grid layer: authored tiles loaded into GridManager, registered GridObjects found by
 * type and range, the path solver on plain square arrays, blocked and standable locations, and
 * free-square search. It also covers a zombie steering toward a target and the FPS counter label.
 * The squares are 2 world units wide, as the positions in the asserts show, so square (i, j) is
 * centred at (2i + 1, 2j + 1).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GridJobsTests : SceneTest
    {
        public GridJobsTests()
        {
            // The grid keeps static state, so each test starts from cleared references.
            GridManager.ClearAllStaticReferences();
        }

        static GridSquare[,] Open(int width, int height)
        {
            // Every square starts open and carries its own indices, which the solver reports back.
            var grid = new GridSquare[width, height];
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    grid[x, y] = new GridSquare { X = x, Y = y };
            return grid;
        }

        /// <summary>The squares of the path as "x,y x,y ...", or null when there is none.</summary>
        static string Search(GridSquare[,] grid, int x0, int y0, int x1, int y1)
        {
            // The solver works on the bare array, and grid cells go in as Vector2 coordinates.
            var path = new GridManager.MySolver(grid).Search(new Vector2(x0, y0), new Vector2(x1, y1));
            return path == null ? null : string.Join(" ", path.Select(s => s.X + "," + s.Y));
        }

        static GameObject At(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go;
        }

        static BetterList<GridManager.SphereObject> Targets(Globals.TargetType type)
        {
            var targets = new BetterList<GridManager.SphereObject>();
            // Returns every registered object of one type, with no range applied.
            GridManager.BetterTargets(Globals.SetupBits(new[] { type }), targets);
            return targets;
        }

        static List<GameObject> Objects(BetterList<GridManager.SphereObject> spheres)
        {
            var objects = new List<GameObject>();
            foreach (GridManager.SphereObject s in spheres)
                objects.Add(s.gameObject);
            return objects;
        }

        static GridManager Grid(int width, int height)
        {
            GridManager grid = Make<GridManager>("grid");
            // SetSize lays out the grid and path grid for tests that do not load tiles.
            grid.SetSize(width, height);
            return grid;
        }

        [Fact]
        public void TilesLoadTheAuthoredSquaresIntoTheGridOncePerPlay()
        {
            var tiles = Make<Tiles>("tiles", t =>
            {
                t.gameBoardSizeX = t.gameBoardSizeY = 4;
                t.blockedSquareList.Add(new Tiles.Square(1, 1) { position = new Vector3(3f, 0f, 3f) });
                t.pathSquareList.Add(new Tiles.Square(0, 0) { position = new Vector3(1f, 0f, 1f) });
                t.pathSquareList.Add(new Tiles.Square(2, 0) { position = new Vector3(5f, 0f, 1f), cannotStay = true });
            });
            // Loading takes more than the first frame, so the test runs three.
            PlayerLoop.Run(3);

            GridManager grid = GridManager.Singleton;
            // The tiles' object itself becomes the grid singleton.
            Assert.Same(tiles.gameObject, grid.gameObject);
            Assert.True(grid.loadedData);
            Assert.True(grid.grid[1, 1].IsWall);
            // The blocked square is a wall because it holds exactly one blocked location.
            Assert.Single(grid.grid[1, 1].blockedLocations);
            Assert.False(grid.grid[0, 0].IsWall);
            Assert.True(grid.pathGrid[0, 0].IsWalkable() && grid.pathGrid[0, 0].CanStay);
            Assert.False(grid.pathGrid[2, 0].CanStay);
            // Squares not listed as path squares stay null in the path grid.
            Assert.Null(grid.pathGrid[1, 1]);
        }

        [Fact]
        public void GridObjectIsFoundByTypeAndRadiusUntilDisabled()
        {
            var unit = Make<GridObject>("unit", o =>
            {
                o.ObjectType = Globals.TargetType.Infantry;
                o.sizeRadius = 1f;
                o.transform.position = new Vector3(5f, 0f, 0f);
            });
            var turret = At("turret", Vector3.zero);
            PlayerLoop.Frame();

            // The unit sits 5 away with radius 1. A range of 3.9 misses it and 4 reaches it, so
            // the radius counts toward the range.
            Assert.Empty(Objects(GridManager.FindAllInRange(Targets(Globals.TargetType.Infantry), turret, 3.9f)));
            var found = GridManager.FindAllInRange(Targets(Globals.TargetType.Infantry), turret, 4f);
            Assert.Same(unit.gameObject, Assert.Single(Objects(found)));
            Assert.Empty(Objects(Targets(Globals.TargetType.Building)));

            unit.AddToDisabled();
            // While disabled, the object is listed only as NotAttackable.
            Assert.Same(unit.gameObject, Assert.Single(Objects(Targets(Globals.TargetType.NotAttackable))));
            unit.RemoveFromDisabled();
            Assert.Empty(Objects(Targets(Globals.TargetType.NotAttackable)));

            unit.enabled = false;
            // A disabled component drops out even of the list found earlier, so results filter on
            // the live state.
            Assert.Empty(Objects(GridManager.FindAllInRange(found, turret, 4f)));
            Assert.Empty(Objects(Targets(Globals.TargetType.Infantry)));
        }

        [Fact]
        public void PathGoesAroundWallsAndIsNullWhenTheGoalIsWalledOff()
        {
            var grid = Open(3, 3);
            grid[1, 0].IsWall = grid[1, 1].IsWall = true;
            // Walls at (1,0) and (1,1) force the route over the top row and down the far column.
            Assert.Equal("0,0 0,1 0,2 1,2 2,2 2,1 2,0", Search(grid, 0, 0, 2, 0));

            var fenced = Open(2, 3);
            // A placed wall blocks the edge between two squares but not the squares themselves.
            fenced[0, 0].PlaceWall(fenced[1, 0], new GameObject("fence"));
            fenced[0, 1].PlaceWall(fenced[1, 1], new GameObject("fence"));
            // Both lower edges are fenced, so the path must cross through row 2.
            Assert.Equal("0,0 0,1 0,2 1,2 1,1 1,0", Search(fenced, 0, 0, 1, 0));

            grid[1, 2].PlaceWall(grid[2, 2], new GameObject("fence"));
            // Fencing the last gap in the top row cuts off the goal, so the search returns null. A
            // goal that is itself a wall also has no path.
            Assert.Null(Search(grid, 0, 0, 2, 0));
            Assert.Null(Search(grid, 0, 0, 1, 1));
        }

        [Fact]
        public void ZombieTurnsUprightTowardItsTargetAndChargesAtIt()
        {
            var target = At("player", new Vector3(10f, 3f, 0f));
            var zombie = Make<FSMZombie>("zombie", z =>
            {
                z.zombie = target;
                z.gameObject.AddComponent<Rigidbody>();
            });
            PlayerLoop.Frame();

            Vector3 velocity = zombie.GetComponent<Rigidbody>().velocity;
            Assert.Equal(10f, velocity.magnitude, 3);
            // The zombie starts at the origin, so the target's position is also its direction: the
            // charge speed is 10 straight at it.
            Assert.Equal(0f, Vector3.Angle(velocity, target.transform.position), 1);
            // After one frame the yaw is only part of the way round, so the turn is gradual.
            Assert.InRange(zombie.transform.eulerAngles.y, 1f, 89f);

            PlayerLoop.Run(60);
            Vector3 facing = zombie.transform.eulerAngles;
            Assert.InRange(facing.y, 89.5f, 90.5f);
            // Once settled, the yaw faces +x and pitch and roll stay zero even though the target
            // is 3 units up, so the zombie stays upright.
            Assert.True(facing.x == 0f && facing.z == 0f);
        }

        [Fact]
        public void FpsCounterShowsTheRateInItsColourAndTheSearchTime()
        {
            var counter = Make<JEFPSCounter>("fps", f =>
            {
                f.displayText = f.gameObject.AddComponent<UILabel>();
                f.averageSearchTime = new GameObject("search").AddComponent<UILabel>();
            });
            // The search-time label shows the grid's averageSearchTime.
            Grid(1, 1).averageSearchTime = 0.25f;
            try
            {
                PlayerLoop.frameDuration = 0.125f;
                PlayerLoop.Run(3);
                // Three frames of 0.125 s are not enough for a reading. The fourth brings the
                // total to 0.5 s and shows 1 / 0.125 = 8 fps.
                Assert.Equal("", counter.displayText.text);
                PlayerLoop.Frame();
                Assert.Equal("8.00", counter.displayText.text);
                Assert.Equal(Color.red, counter.displayText.color);
                Assert.Equal("0.25", counter.averageSearchTime.text);

                PlayerLoop.frameDuration = 0.0625f;
                // 8 × 0.0625 and 16 × 0.03125 also span 0.5 s each, giving readings of 16 and 32.
                // The label colour moves from red through yellow to green as the rate rises.
                PlayerLoop.Run(8);
                Assert.Equal("16.00", counter.displayText.text);
                Assert.Equal(Color.yellow, counter.displayText.color);

                PlayerLoop.frameDuration = 0.03125f;
                PlayerLoop.Run(16);
                Assert.Equal("32.00", counter.displayText.text);
                Assert.Equal(Color.green, counter.displayText.color);
            }
            finally
            {
                // Later tests rely on the frame length being restored even when an assert fails.
                PlayerLoop.frameDuration = 1f / 30f;
            }
        }

        [Fact]
        public void RangeQueriesGoNearestFirstWithinCountPlaneAndSight()
        {
            var origin = At("origin", Vector3.zero);
            // The origin is itself registered, yet it never appears in its own results.
            GridManager.AddObject(Globals.TargetType.Infantry, origin, 1f);
            GameObject far = At("far", new Vector3(6f, 0f, 0f)), near = At("near", new Vector3(2f, 0f, 0f));
            GameObject middle = At("middle", new Vector3(4f, 0f, 0f)), above = At("above", new Vector3(0f, 10f, 1f));
            foreach (GameObject go in new[] { far, near, middle, above })
                GridManager.AddObject(Globals.TargetType.Infantry, go, 0f);
            var all = Targets(Globals.TargetType.Infantry);

            // Results come nearest first: 2, 4 then 6.
            Assert.Equal(new[] { near, middle, far }, Objects(GridManager.FindAllInRange(all, origin, 8f)));
            Assert.Equal(new[] { near, middle }, Objects(GridManager.FindAllInRange(all, origin, 8f, false, 2)));
            // above is 10 up but only 1 across. Measured on the plane it is nearest and falls in
            // range, while in full 3D it is about 10.05 away and outside 8.
            Assert.Equal(new[] { above, near }, Objects(GridManager.FindAllInRange(all, origin, 8f, false, 2, true)));
            Assert.Same(above, GridManager.FindClosestInRange(all, origin, 8f, false, true).gameObject);
            // The nearest target is 2 away, so nothing lies within 1.5.
            Assert.Null(GridManager.FindClosestInRange(all, origin, 1.5f, false, false));

            Make<SphereCollider>("hill", h =>
            {
                h.radius = 0.5f;
                h.transform.position = new Vector3(1f, 0f, 0f);
                h.gameObject.layer = Globals.TerrainLayer;
            });
            // A terrain sphere at x 1 hides every target along the x axis when sight is checked,
            // and above is outside 8 in 3D.
            Assert.Empty(Objects(GridManager.FindAllInRange(all, origin, 8f, true)));
            // With a range of 12, above is reached over the hill, and removing it leaves nothing
            // visible.
            Assert.Same(above, GridManager.FindClosestInRange(all, origin, 12f, true, false).gameObject);
            GridManager.RemoveObject(Globals.TargetType.Infantry, above);
            Assert.Null(GridManager.FindClosestInRange(all, origin, 12f, true, false));
        }

        [Fact]
        public void LocationsOffTheGridOrWithoutAPathSquareAreBlockedAndCannotBeStoodOn()
        {
            GridManager grid = Grid(2, 2);
            grid.pathGrid[0, 0] = new GridSquare { X = 0, Y = 0 };
            grid.pathGrid[1, 0] = new GridSquare { X = 1, Y = 0, CanStay = false };

            // (3.9, 3.9) lies in square (1,1) of the 2×2 grid, while 4 or anything negative falls
            // off the grid and counts as blocked.
            Assert.False(GridManager.IsLocationBlocked(new Vector3(3.9f, 0f, 3.9f), grid.grid));
            Assert.True(GridManager.IsLocationBlocked(new Vector3(4f, 0f, 1f), grid.grid));
            Assert.True(GridManager.IsLocationBlocked(new Vector3(-0.1f, 0f, 1f), grid.grid));
            Assert.True(GridManager.IsLocationBlocked(new Vector3(1f, 0f, -0.1f), grid.grid));
            Assert.False(GridManager.CanStay(new Vector3(1f, 0f, 4f), grid.grid));

            Assert.True(GridManager.CanStay(new Vector3(1f, 0f, 1f), grid.pathGrid));
            Assert.False(GridManager.CanStay(new Vector3(3f, 0f, 1f), grid.pathGrid));
            // (3, 1) is square (1,0): it exists but cannot be stood on, so it is not blocked. (1,
            // 3) is square (0,1), which has no path square, so it is both blocked and not
            // standable.
            Assert.False(GridManager.IsLocationBlocked(new Vector3(3f, 0f, 1f), grid.pathGrid));
            Assert.True(GridManager.IsLocationBlocked(new Vector3(1f, 0f, 3f), grid.pathGrid));
            Assert.False(GridManager.CanStay(new Vector3(1f, 0f, 3f), grid.pathGrid));

            // The hero grid is the path grid, so blocking there leaves the normal grid open.
            GridManager.BlockLocation(new Vector3(1f, 0f, 1f), GridManager.GetGrid(GridManager.GridSquareType.HeroGrid));
            Assert.True(GridManager.IsLocationBlocked(new Vector3(1f, 0f, 1f), grid.pathGrid));
            Assert.False(GridManager.IsLocationBlocked(new Vector3(1f, 0f, 1f), GridManager.GetGrid(GridManager.GridSquareType.NormalGrid)));
        }

        [Fact]
        public void ClosestFreeSquareIsSearchedRingByRingOnTheGrid()
        {
            GridManager grid = Grid(3, 3);
            grid.grid[0, 0].IsWall = true;
            grid.grid[1, 0].CanStay = false;
            bool found;

            Vector3 free = GridManager.GetClosestFreeSquareAround(new Vector3(0.5f, 7f, 1.5f), 1, grid.grid, out found);
            Assert.True(found);
            // The start lies in square (0,0), which is a wall. Ring 1 skips (1,0), which cannot be
            // stood on, and lands on the centre of (0,1). The input's y of 7 is kept.
            Assert.Equal(new Vector3(1f, 7f, 3f), free);

            // A start on a free square comes back unchanged.
            Assert.Equal(new Vector3(5f, 0f, 1f), GridManager.GetClosestFreeSquareAround(new Vector3(5f, 0f, 1f), 2, grid.grid, out found));
            Assert.True(found);

            grid.grid[0, 1].IsWall = grid.grid[1, 1].IsWall = true;
            Vector3 start = new Vector3(0.5f, 0f, 0.5f);
            // With every ring-1 neighbour unusable the start comes back with found false. Ring 2
            // reaches (0,2), whose centre is (1, 0, 5).
            Assert.Equal(start, GridManager.GetClosestFreeSquareAround(start, 1, grid.grid, out found));
            Assert.False(found);
            Assert.Equal(new Vector3(1f, 0f, 5f), GridManager.GetClosestFreeSquareAround(start, 2, grid.grid, out found));
            Assert.True(found);
        }

        [Fact]
        public void SquareStaysWalledWhileAnotherBlockedLocationRemains()
        {
            GridManager grid = Grid(2, 2);
            var authored = new ActionBase.BlockedLocation(new Vector3(1f, 0f, 1f), 0f);
            var building = new ActionBase.BlockedLocation(new Vector3(1f, 0f, 1f), 3f);
            // (1.5, 0.5) still falls in square (0,0), so all three locations share one square.
            var corner = new ActionBase.BlockedLocation(new Vector3(1.5f, 0f, 0.5f), 1f);
            grid.BlockLocation(authored, false);
            grid.BlockLocation(building, false);
            grid.BlockLocation(corner, false);
            // The square's height is the tallest of its blocked locations.
            Assert.Equal(3f, grid.grid[0, 0].Height);

            grid.UnBlockLocation(building);
            Assert.True(grid.grid[0, 0].IsWall);
            // Removing the tallest location drops the height to the next one, and the square stays
            // a wall until its last blocked location is removed.
            Assert.Equal(1f, grid.grid[0, 0].Height);
            grid.UnBlockLocation(corner);
            Assert.True(grid.grid[0, 0].IsWall);
            grid.UnBlockLocation(authored);
            Assert.False(grid.grid[0, 0].IsWall);
        }
    }
}
