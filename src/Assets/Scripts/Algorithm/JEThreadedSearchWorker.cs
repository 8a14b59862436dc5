using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Algorithm
{
    /// <summary>
    /// Path searches that the caller polls for their results.
    /// </summary>
    public class JEThreadedSearchWorker
    {
        public class SearchObject
        {
            public Vector3 from;
            public Vector3 to;
            public bool completed;
            public IEnumerable<GridSquare> path;
        }

        public GridManager.MySolver _aStar;
        GridManager grid;
        int searches;

        /// <summary>Runs the search at once; its time goes into the average of the grid's own searches.</summary>
        public SearchObject AddSearch(Vector3 from, Vector3 to, bool respectWalls, bool lineOfSight)
        {
            var obj = new SearchObject { from = from, to = to };
            var watch = global::System.Diagnostics.Stopwatch.StartNew();
            obj.path = _aStar.Search(TileSelector.GetGridPositionFromPosition(from), TileSelector.GetGridPositionFromPosition(to));
            obj.completed = true;
            searches = grid == GridManager.Singleton ? searches + 1 : 1;
            grid = GridManager.Singleton;
            if (GridManager.Singleton != null)
                GridManager.Singleton.averageSearchTime += ((float)watch.Elapsed.TotalMilliseconds - GridManager.Singleton.averageSearchTime) / searches;
            return obj;
        }

        /// <summary>True with the path (null when there is none) once the search has run.</summary>
        public bool IsSearchComplete(SearchObject obj, out IEnumerable<GridSquare> path)
        {
            path = obj.path;
            return obj.completed;
        }
    }
}
