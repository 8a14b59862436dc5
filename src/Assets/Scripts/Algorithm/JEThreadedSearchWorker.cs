using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Algorithm
{
    /// <summary>
    /// Path searches asked for now and polled later: a search runs when its result is first asked
    /// for, and its time goes into the grid's average search time.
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
        int searches;

        public SearchObject AddSearch(Vector3 from, Vector3 to, bool respectWalls, bool lineOfSight)
        {
            return new SearchObject { from = from, to = to };
        }

        /// <summary>True with the path (null when there is none) once the search has run.</summary>
        public bool IsSearchComplete(SearchObject obj, out IEnumerable<GridSquare> path)
        {
            if (!obj.completed)
            {
                var watch = global::System.Diagnostics.Stopwatch.StartNew();
                obj.path = _aStar.Search(TileSelector.GetGridPositionFromPosition(obj.from), TileSelector.GetGridPositionFromPosition(obj.to));
                obj.completed = true;
                searches++;
                if (GridManager.Singleton != null)
                    GridManager.Singleton.averageSearchTime += ((float)watch.Elapsed.TotalMilliseconds - GridManager.Singleton.averageSearchTime) / searches;
            }
            path = obj.path;
            return true;
        }
    }
}
