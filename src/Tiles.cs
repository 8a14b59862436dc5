/*
 * Keeps three sets of tiles (blocked, path and grid-construction squares), each as a dictionary
 * keyed by hash alongside a list, and feeds them into the GridManager singleton. drawMode chooses
 * which pair activeDictionary and activeList return, so the graphics and removal methods only
 * touch the set currently drawn. CreateGridManager adds a GridManager to this object when none
 * exists, and it runs from OnValidate, Reset and Start. During play, Start, and then Update while
 * loadedData is false, apply the stored squares to the manager and set loadedData. OnDestroy
 * clears the singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


[ExecuteInEditMode]
public class Tiles : MonoBehaviour
{
    public static Tiles localInstance = null;

    [Serializable]
    public class Square
    {
        public bool cannotStay = false;
        public int x = 0;
        public int y = 0;
        public Vector3 position = new Vector3();
        public bool blocked = false;
        public GameObject extra = null;

        public Square(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// For example, (3, 7) hashes to 30007. Keys stay distinct only while y is within 0..9999;
        /// (1, -1) and (0, 9999) both give 9999.
        /// </summary>
        public int GetHash()
        {
            return x * 10000 + y;
        }
    }

    [HideInInspector] public GameObject oldCombine;
    [HideInInspector] public GameObject oldTweenFlag;
    public bool keepGridVisible = false;
    public bool editMode = false;

    public enum DrawMode { Blocked, Path, GridConstruction };
    public DrawMode drawMode;

    public bool drawStayableSquares = true;
    public bool cameraFollow = true;

    public Vector2 moveBoard = new Vector2(0f, 0f);
    public int gameBoardSizeX = 128;
    public int gameBoardSizeY = 128;

    [Range(0f, 1f)]
    public float blockedSquareAlpha = .5f;

    [Range(0f, 1f)]
    public float pathSquareAlpha = .5f;

    [HideInInspector]
    public bool inspectorActive = false;
    [HideInInspector]
    public float TileWidth = Globals.GridSpacing;
    [HideInInspector]
    public float TileHeight = Globals.GridSpacing;
    [Range(-100f, 100f)]
    public float height = 0f;
    public int Rows = 0;
    public int Columns = 0;

    [HideInInspector]
    public Vector3 MarkerPosition = new Vector3();

    public GameObject constructionParent = null;
    public string constructionObjectPath = "";

    public Dictionary<int, Square> blockedSquares = new Dictionary<int, Square>();
    public List<Square> blockedSquareList = new List<Square>();
    public Dictionary<int, Square> pathSquares = new Dictionary<int, Square>();
    public List<Square> pathSquareList = new List<Square>();
    public Dictionary<int, Square> dictGridSquares = new Dictionary<int, Square>();
    public List<Square> gridSquares = new List<Square>();


    /// <summary>
    /// This switch and the one in activeList must stay matched so the dictionary and the list
    /// always describe the same set. Blocked mode, and any other value, falls to the blocked
    /// collections.
    /// </summary>
    public Dictionary<int, Square> activeDictionary
    {
        get
        {
            switch (drawMode)
            {
                case DrawMode.Path:
                    return pathSquares;
                case DrawMode.GridConstruction:
                    return dictGridSquares;
                default:
                    return blockedSquares;
            }
        }
    }
    public List<Square> activeList
    {
        get
        {
            switch (drawMode)
            {
                case DrawMode.Path:
                    return pathSquareList;
                case DrawMode.GridConstruction:
                    return gridSquares;
                default:
                    return blockedSquareList;
            }
        }
    }

    public void ChangeAllGraphics(GameObject parent, GameObject newPrefab)
    {
        // Instantiates one copy of the prefab per square in the active list, parents it when a
        // parent is given, and moves it to the square's stored position.
        foreach (var square in activeList)
        {
            square.extra = Instantiate(newPrefab);
            if (parent != null)
                square.extra.transform.parent = parent.transform;
            square.extra.transform.position = square.position;
        }
    }

    public void RemoveAllGraphics()
    {
        // Destroys the graphics objects but leaves the squares in both collections.
        // DestroyImmediate is used because it also works outside play mode.
        foreach (var square in activeList)
        {
            if (square.extra != null)
            {
                DestroyImmediate(square.extra);
            }
        }
    }

    public void RemoveFromMemory(Vector2 tilePos)
    {
        // A temporary Square is built only to compute the lookup hash. The int cast truncates, so
        // (2.9, 4.1) looks up 20004.
        Square square = new Square((int)tilePos.x, (int)tilePos.y);
        Square value = null;
        if (!activeDictionary.TryGetValue(square.GetHash(), out value))
            return;

        if (value.extra != null)
        {
            DestroyImmediate(value.extra);
        }

        activeDictionary.Remove(value.GetHash());
        // The entry is removed from both active collections so the dictionary and the list stay in
        // step.
        activeList.Remove(value);
    }

    void OnDestroy()
    {
        // Clears the shared reference so the next CreateGridManager call builds a new manager.
        GridManager.Singleton = null;
    }

    void OnValidate()
    {
        // OnValidate, Reset and Start all call this, so the manager exists as soon as the
        // component is edited in the editor.
        CreateGridManager();
    }

    void Start()
    {
        CreateGridManager();

        if (Application.isPlaying)
        {
            // When the manager does not start fully blocked, each stored blocked square is
            // blocked. Otherwise every grid-construction square is unblocked, so only one of the
            // two lists applies.
            if (GridManager.Singleton.allBlockedFromStart == false)
            {
                foreach (var square in blockedSquareList)
                {
                    GridManager.Singleton.BlockLocation(new ActionBase.BlockedLocation(square.position, 0f), false);
                }
            }
            else
            {
                foreach (var square in gridSquares)
                {
                    GridManager.Singleton.UnBlockLocation(new ActionBase.BlockedLocation(square.position, 0f));
                }
            }

            foreach (var square in pathSquareList)
            {
                // Converts the world position to grid indices and skips any outside the bounds.
                // The bounds come from grid, while the write goes to pathGrid.
                Vector2 p = TileSelector.GetGridPositionFromPosition(square.position);
                if (p.x >= GridManager.Singleton.grid.GetLength(0) || p.x < 0f)
                {
                    // do nothing
                    continue;
                }
                if (p.y >= GridManager.Singleton.grid.GetLength(1) || p.y < 0f)
                {
                    // do nothing
                    continue;
                }
                // Each in-range path square gets a fresh non-wall GridSquare whose CanStay is the
                // inverse of cannotStay.
                GridManager.Singleton.pathGrid[(int)p.x, (int)p.y] = new GridSquare()
                {
                    IsWall = false,
                    X = (int)p.x,
                    Y = (int)p.y,
                    CanStay = !square.cannotStay
                };
            }

            // Marks the data as loaded so Update does not apply it again.
            GridManager.Singleton.loadedData = true;
        }
    }

    void Update()
    {
        // Repeats the loading done in Start whenever the manager reports loadedData as false
        // during play. It then sets the flag so the next frame skips this block.
        if (Application.isPlaying && GridManager.Singleton != null && GridManager.Singleton.loadedData == false)
        {
            if (GridManager.Singleton.allBlockedFromStart == false)
            {
                foreach (var square in blockedSquareList)
                {
                    GridManager.Singleton.BlockLocation(new ActionBase.BlockedLocation(square.position, 0f), false);
                }
            } else
            {
                foreach (var square in gridSquares)
                {
                    GridManager.Singleton.UnBlockLocation(new ActionBase.BlockedLocation(square.position, 0f));
                }
            }

            foreach (var square in pathSquareList)
            {
                Vector2 p = TileSelector.GetGridPositionFromPosition(square.position);
                if (p.x >= GridManager.Singleton.grid.GetLength(0) || p.x < 0f)
                {
                    // do nothing
                    continue;
                }
                if (p.y >= GridManager.Singleton.grid.GetLength(1) || p.y < 0f)
                {
                    // do nothing
                    continue;
                }
                GridManager.Singleton.pathGrid[(int)p.x, (int)p.y] = new GridSquare()
                {
                    IsWall = false,
                    X = (int)p.x,
                    Y = (int)p.y,
                    CanStay = !square.cannotStay
                };
            }

            GridManager.Singleton.loadedData = true;
        }
    }

    void Reset()
    {
        CreateGridManager();
    }

    public void CreateGridManager()
    {
        if (GridManager.Singleton == null)
        {
            // Only the first call adds a component and sets its size. Later calls keep the
            // existing singleton as it is.
            GridManager.Singleton = gameObject.AddComponent<GridManager>();
            GridManager.Singleton.SetSize(gameBoardSizeX, gameBoardSizeY);
        }
    }

    public Vector3 GetTileGridPosition()
    {
        // Calculate the corners of the grid tile field
        float width = Columns * TileWidth;
        float height = Rows * TileHeight;
        // Returns the lower-left corner of the field. With 10 columns, 8 rows and tile size 2, the
        // offset from MarkerPosition is (-10, height, -8). The local height shadows the field, so
        // the field is read through this.height.
        return MarkerPosition + new Vector3(-width * 0.5f, this.height, -height * 0.5f);
    }

    /// <summary>
    /// Divides world x and z by the tile size, rounds to five decimals to snap near-integers, then
    /// truncates with the int cast. With tile width 2, x = 5 gives 2.5 and then 2, while x =
    /// 3.9999998 gives 2. The y value is discarded, and x becomes ROW while z becomes COL.
    /// </summary>
    private Vector2 GetTilePositionFromWorldPosition(Vector3 mouseHitPos)
    {
        // Figure out the NORMALIZED row-column for the position (ignore height)
        Vector3 mouseTilePosition = new Vector3(
            (mouseHitPos.x / TileWidth),
            GetTileGridPosition().y,
            mouseHitPos.z / TileHeight);

        mouseTilePosition = new Vector3(
            (int)System.Math.Round(mouseTilePosition.x, 5, MidpointRounding.ToEven),
            0f,
            (int)System.Math.Round(mouseTilePosition.z, 5, MidpointRounding.ToEven));

        int ROW = (int)mouseTilePosition.x;
        int COL = (int)mouseTilePosition.z;

        return new Vector2(ROW, COL);
    }
}
