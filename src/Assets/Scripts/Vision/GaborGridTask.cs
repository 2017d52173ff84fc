/*
 * Places Gabor patches and distractors on a coarse occupancy grid laid over the panel, so that
 * stimuli do not overlap and keep a buffer of free cells between them. CalculateGrid runs from
 * Start and must run before any placement: it sizes the cells from the panel rect and the screen
 * ratios, and it allocates field. A placement either picks a random start and walks to a free
 * spot, tests a given spot, or forces one. It then marks the footprint plus its buffer in field
 * and hands off to AddGabor or AddDistractor, which spawn, configure and position the object and
 * record its anchor in gridLocations. RemoveFeature and ClearGabors release those cells again.
 */
using RALNOFEN.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Vision
{
    public abstract partial class GaborGridTask: GaborTask
    {
        /// <summary>
        /// Parent of every spawned Gabor and distractor; ClearGabors destroys all of its children.
        /// </summary>
        [Header("Grid References")]
        [SerializeField] protected Transform gaborContainer;


        /// <summary>
        /// Pixel size of the panel, or of the whole screen when the panel has no positive rect;
        /// GetMissTone normalizes press positions by these.
        /// </summary>
        protected int screenWidth;
        protected int screenHeight;

        /// <summary>
        /// Panel size divided by screen size on each axis; both are 1 when the panel fills the
        /// screen.
        /// </summary>
        protected float widthRatio;
        protected float heightRatio;

        /// <summary>
        /// The smaller ratio scales Gabor size and cell size, so a patch fits the tighter
        /// dimension.
        /// </summary>
        protected float minScreenRatio;
        protected float maxScreenRatio;

        /// <summary>
        /// Number of cells that fit between the borders on each axis; these bound every anchor
        /// check.
        /// </summary>
        protected int cellCountHoriz;
        protected int cellCountVertical;

        /// <summary>
        /// Edge of one cell in pixels; a feature's footprint is OVERLAP_FACTOR cells on each side.
        /// </summary>
        protected int cellSize;

        /// <summary>
        /// Indexed [x, y]; true means the cell is covered by a feature or by its exclusion buffer.
        /// </summary>
        protected bool[,] field;

        /// <summary>
        /// Four offsets, each one full footprint (OVERLAP_FACTOR cells) away along a single axis in
        /// each direction.
        /// </summary>
        private List<GridLocation> GridSearch;

        /// <summary>
        /// Edge length of a Gabor in pixels before scaling by minScreenRatio.
        /// </summary>
        protected virtual int GaborPixelSize { get { return 128; } }

        protected virtual int X_BORDER { get { return 50; } }
        protected virtual int Y_BORDER { get { return 50; } }

        /// <summary>
        /// Cells per footprint edge; with the 128-pixel Gabor and a ratio of 1, this gives 16-pixel
        /// cells.
        /// </summary>
        protected virtual int OVERLAP_FACTOR { get { return 8; } }

        /// <summary>
        /// Extra cells marked around each footprint, so neighbouring features stay at least this
        /// many cells apart.
        /// </summary>
        protected virtual int EXCLUSION_BUFFER_CELL_COUNT { get { return 2; } }


        /// <summary>
        /// Anchor of every positioned feature, used by RemoveFeature to free its cells;
        /// Dictionary.Add throws if the same object is positioned twice.
        /// </summary>
        protected Dictionary<GameObject, GridLocation> gridLocations = new Dictionary<GameObject, GridLocation>();

        private void Start()
        {
            CalculateGrid();
        }

        /// <summary>
        /// Example: with a 1920x1080 panel on a 1920x1080 screen, both ratios are 1, cellSize =
        /// ceil(128/8) = 16, cellCountHoriz = round(1820/16) = 114 and cellCountVertical =
        /// round(980/16) = 61.
        /// </summary>
        protected virtual void CalculateGrid()
        {
            RectTransform ownRect = transform as RectTransform;
            // A RectTransform that has not been laid out yet can report zero size, so the code
            // falls back to the screen size.
            if(ownRect != null && ownRect.rect.width > 0 && ownRect.rect.height > 0)
            {
                screenWidth = (int)ownRect.rect.width;
                screenHeight = (int)ownRect.rect.height;
            }
            else
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;
            }

            widthRatio = (float)screenWidth / Screen.width;
            heightRatio = (float)screenHeight / Screen.height;

            minScreenRatio = Math.Min(widthRatio, heightRatio);
            maxScreenRatio = Math.Max(widthRatio, heightRatio);

            // Ceiling keeps cells from being too small; at a ratio of 0.5, ceil(64/8) = 8 pixels.
            cellSize = (int)Math.Ceiling(GaborPixelSize * minScreenRatio / OVERLAP_FACTOR);

            cellCountHoriz = (int)Math.Round((screenWidth - 2f * X_BORDER * widthRatio) / cellSize);
            cellCountVertical = (int)Math.Round((screenHeight - 2f * Y_BORDER * heightRatio) / cellSize);

            // Allocates a fresh array, so any marks from an earlier grid are dropped.
            field = new bool[cellCountHoriz, cellCountVertical];

            GridSearch = new List<GridLocation>()
            {
                new GridLocation(OVERLAP_FACTOR, 0),
                new GridLocation(0, OVERLAP_FACTOR),
                new GridLocation(-OVERLAP_FACTOR, 0),
                new GridLocation(0, -OVERLAP_FACTOR)
            };
        }

        /// <summary>
        /// Readonly, so the same set and stack instances persist for the life of the component.
        /// </summary>
        private readonly HashSet<GridLocation> TriedLocations = new HashSet<GridLocation>();
        private readonly Stack<GridLocation> LocationsToTry = new Stack<GridLocation>();

        protected bool AddRandomUnbiasedDistractor(DistractorType type, bool isStatic, float contrast = float.NaN, float orientation = float.NaN, float offset = float.NaN, float spatialFrequency = float.NaN, Action<float, float> tapFeedback = null, Action<float, float> missFeedback = null)
        {
            // The integer Random.Range excludes its maximum, so anchors run from 0 to cellCount -
            // OVERLAP_FACTOR, the last anchor whose footprint fits (0..106 for 114 cells).
            GridLocation desiredCenter = new GridLocation(UnityEngine.Random.Range(0, cellCountHoriz - OVERLAP_FACTOR + 1), UnityEngine.Random.Range(0, cellCountVertical - OVERLAP_FACTOR + 1));

            // Cells are marked only when the walk reports a location; otherwise nothing is spawned
            // and false is returned.
            if(AddFeature_WalkFromLocation(desiredCenter, out GridLocation loc))
            {
                MarkCoordinates(loc, true);
                AddDistractor(loc, type, isStatic, contrast, orientation, offset, spatialFrequency, tapFeedback, missFeedback);
                return true;
            }

            return false;
        }

        protected bool AddRandomUnbiasedGabor(float contrast = float.NaN, float orientation = float.NaN, float offset = float.NaN, float spatialFrequency = float.NaN, Action<float, float> spawnFeedback = null, Action<float, float> tapFeedback = null, Action<float, float> missFeedback = null)
        {
            GridLocation desiredCenter = new GridLocation(UnityEngine.Random.Range(0, cellCountHoriz - OVERLAP_FACTOR + 1), UnityEngine.Random.Range(0, cellCountVertical - OVERLAP_FACTOR + 1));

            if(AddFeature_WalkFromLocation(desiredCenter, out GridLocation loc))
            {
                MarkCoordinates(loc, true);
                AddGabor(loc, contrast, orientation, offset, spatialFrequency, spawnFeedback, tapFeedback, missFeedback);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike ForceAddGabor, refuses a spot that is off-grid or that touches any marked cell.
        /// </summary>
        protected bool TryAddGabor(in GridLocation location, float contrast = float.NaN, float orientation = float.NaN, float offset = float.NaN, float spatialFrequency = float.NaN, Action<float, float> spawnFeedback = null, Action<float, float> tapFeedback = null, Action<float, float> missFeedback = null, bool target = true)
        {
            if(!TestGridLocation(location))
                return false;

            MarkCoordinates(location, true);

            AddGabor(location, contrast, orientation, offset, spatialFrequency, spawnFeedback, tapFeedback, missFeedback, target);

            return true;
        }

        /// <summary>
        /// Passes 1f as the first feature value; subclasses can override this to treat targets
        /// differently.
        /// </summary>
        protected virtual void InitializeGabor(Gabor gabor, float contrast, float orientation, float offset, float spatialFrequency, bool target)
        {
            gabor.SetFeatures(1f, contrast, orientation, offset, spatialFrequency);
        }

        protected virtual void PositionFeature(GameObject feature, in GridLocation location)
        {
            RectTransform gaborRect = feature.GetComponent<RectTransform>();
            // The size scales with minScreenRatio; at a ratio of 0.5, a 128-pixel Gabor becomes
            // 64x64.
            gaborRect.sizeDelta = new Vector2(GaborPixelSize, GaborPixelSize) * minScreenRatio;
            gaborRect.localScale = Vector3.one;

            Vector2 screenPos = GetScreenPosition(location);

            SetScreenPosition(feature, screenPos);

            gridLocations.Add(feature, location);
        }

        protected void SetScreenPosition(GameObject obj, Vector2 screenPos)
        {
            RectTransform rectTrans = obj.transform as RectTransform;

            // IsLinearRendering, inherited from the panel base, chooses between anchored
            // (panel-local) placement and world-space position.
            if(IsLinearRendering)
                rectTrans.anchoredPosition = screenPos;
            else
                rectTrans.position = screenPos;
        }

        /// <summary>
        /// Objects never registered through PositionFeature are ignored; otherwise the whole
        /// buffered region around the anchor is set back to free.
        /// </summary>
        protected void RemoveFeature(GameObject feature)
        {
            if(gridLocations.ContainsKey(feature))
            {
                GridLocation g = gridLocations[feature];

                MarkCoordinates(g, false);

                gridLocations.Remove(feature);
            }
        }

        protected virtual void FinalizeGabor(Gabor gabor, bool target) { }

        protected virtual void InitializeDistractor(Distractor distractor, bool isStatic) { }

        protected virtual void FinalizeDistractor(Distractor distractor, bool isStatic) { }

        /// <summary>
        /// Does not mark field itself, so callers must mark first. The order matters: NaN defaults
        /// are filled, then the Gabor is initialized, positioned and finalized.
        /// </summary>
        protected void AddGabor(in GridLocation location, float contrast = float.NaN, float orientation = float.NaN, float offset = float.NaN, float spatialFrequency = float.NaN, Action<float, float> spawnFeedback = null, Action<float, float> tapFeedback = null, Action<float, float> missFeedback = null, bool target = true)
        {
            Gabor gabor = SpawnGabor(gaborContainer);

            PopulateArguments(ref contrast, ref orientation, ref offset, ref spatialFrequency);
            InitializeGabor(gabor, contrast, orientation, offset, spatialFrequency, target);
            PositionFeature(gabor.gameObject, location);
            FinalizeGabor(gabor, target);

            // The anchor is mapped to 0..1 over the valid range; with 114 columns, x = 53 gives
            // 53/106 = 0.5.
            float lateralization = (float)location.x / (cellCountHoriz - OVERLAP_FACTOR);
            float height = (float)location.y / (cellCountVertical - OVERLAP_FACTOR);

            // Spawn feedback fires immediately, while tap and miss feedback are stored as closures
            // over the same coordinates.
            spawnFeedback?.Invoke(lateralization, height);

            if(tapFeedback != null)
            {
                gabor.TapFeedback = () => tapFeedback(lateralization, height);
            }

            if(missFeedback != null)
            {
                gabor.MissFeedback = () => missFeedback(lateralization, height);
            }
        }

        protected void AddDistractor(in GridLocation location, DistractorType type, bool isStatic, float contrast = float.NaN, float orientation = float.NaN, float offset = float.NaN, float spatialFrequency = float.NaN, Action<float, float> tapFeedback = null, Action<float, float> missFeedback = null)
        {
            Distractor distractor = Distractor.SpawnDistractor(type, gaborContainer);

            // A failed spawn is logged and the method returns before anything is positioned or
            // registered.
            if(distractor == null)
            {
                Debug.LogError($"Failed to spawn distractor of type {type}");
                return;
            }

            // Fills NaN parameters before they reach SetFeatures, the same way AddGabor does.
            PopulateArguments(ref contrast, ref orientation, ref offset, ref spatialFrequency);

            // Distractors are not configured through the base class!
            distractor.SetFeatures(1f, contrast, orientation, offset, spatialFrequency);

            InitializeDistractor(distractor, isStatic);
            PositionFeature(distractor.gameObject, location);
            FinalizeDistractor(distractor, isStatic);

            if(tapFeedback != null)
            {
                // Uses the same 0..1 mapping as AddGabor.
                float lateralization = (float)location.x / (cellCountHoriz - OVERLAP_FACTOR);
                float height = (float)location.y / (cellCountVertical - OVERLAP_FACTOR);

                distractor.TapFeedback = () => tapFeedback(lateralization, height);
            }

            if(missFeedback != null)
            {
                float lateralization = (float)location.x / (cellCountHoriz - OVERLAP_FACTOR);
                float height = (float)location.y / (cellCountVertical - OVERLAP_FACTOR);

                distractor.MissFeedback = () => missFeedback(lateralization, height);
            }
        }

        /// <summary>
        /// Checks only that the footprint fits the grid and ignores occupancy, so the new Gabor may
        /// overlap existing ones.
        /// </summary>
        protected void ForceAddGabor(in GridLocation location, float contrast = float.NaN, float orientation = float.NaN, float offset = float.NaN, float spatialFrequency = float.NaN, Action<float, float> spawnFeedback = null, Action<float, float> tapFeedback = null, Action<float, float> missFeedback = null, bool target = true)
        {
            if(!GetLocationInRange(location))
            {
                Debug.LogError($"Attempted add aborted because off-screen: ({location.x}, {location.y})");
                return;
            }

            MarkCoordinates(location, true);

            AddGabor(location, contrast, orientation, offset, spatialFrequency, spawnFeedback, tapFeedback, missFeedback, target);
        }

        protected void ClearGabors()
        {
            // field is null until CalculateGrid has run.
            if(field != null)
                Array.Clear(field, 0, field.Length);

            // Unity's Destroy is deferred, so the children remain until the end of the frame.
            foreach(Transform child in gaborContainer)
                Destroy(child.gameObject);

            gridLocations.Clear();
        }

        private bool GetLocationInRange(in GridLocation loc)
        {
            // The anchor plus the footprint must fit; with 114 columns, x = 106 passes and x = 107
            // fails.
            if(loc.x + OVERLAP_FACTOR > cellCountHoriz || loc.x < 0) return false;
            if(loc.y + OVERLAP_FACTOR > cellCountVertical || loc.y < 0) return false;

            return true;
        }

        /// <summary>
        /// Checks only the footprint; the spacing between features comes from the buffer that
        /// MarkCoordinates adds.
        /// </summary>
        private bool TestGridLocation(in GridLocation loc)
        {
            if(!GetLocationInRange(loc)) return false;

            int xStart = loc.x;
            int xEnd = loc.x + OVERLAP_FACTOR;
            int yStart = loc.y;
            int yEnd = loc.y + OVERLAP_FACTOR;

            for(int i = xStart; i < xEnd; ++i)
            {
                for(int j = yStart; j < yEnd; ++j)
                {
                    if(field[i, j]) return false;
                }
            }

            return true;
        }

        protected void MarkCoordinates(in GridLocation loc, bool value = true)
        {
            // Example: anchor (10,5) with a footprint of 8 and a buffer of 2 sets x 8..19 and y
            // 3..14, clipped to the grid.
            int xStart = Math.Max(0, loc.x - EXCLUSION_BUFFER_CELL_COUNT);
            int xEnd = Math.Min(cellCountHoriz, loc.x + OVERLAP_FACTOR + EXCLUSION_BUFFER_CELL_COUNT);
            int yStart = Math.Max(0, loc.y - EXCLUSION_BUFFER_CELL_COUNT);
            int yEnd = Math.Min(cellCountVertical, loc.y + OVERLAP_FACTOR + EXCLUSION_BUFFER_CELL_COUNT);

            for(int i = xStart; i < xEnd; ++i)
            {
                for(int j = yStart; j < yEnd; ++j)
                {
                    field[i, j] = value;
                }
            }
        }

        protected Vector2 GetScreenPosition(in GridLocation loc)
        {
            // The border is added as a fixed pixel count; with 16-pixel cells, anchor (3,2) gives
            // (98,82).
            return new Vector2(X_BORDER + loc.x * cellSize, Y_BORDER + loc.y * cellSize);
        }

        protected Bounds GetBoxBounds(in GridLocation center, int width, int height)
        {
            // The centre is the anchor position plus half a footprint; with a width of 2 and
            // 16-pixel cells, the box edge is (4+8+1)*16 = 208 pixels.
            Vector2 centerInPixels = GetScreenPosition(center) + new Vector2(cellSize * OVERLAP_FACTOR / 2, cellSize * OVERLAP_FACTOR / 2);

            return new Bounds(centerInPixels, new Vector2((2 * width + OVERLAP_FACTOR + 1) * cellSize, (2 * height + OVERLAP_FACTOR + 1) * cellSize));
        }

        protected FeedbackChords GetMissTone(Vector2 pressPosition)
        {
            // The press position is passed as fractions of the panel size on each axis.
            return new FeedbackChords(false, pressPosition.x / screenWidth, pressPosition.y / screenHeight, NoteProgression.Scale, 0, 3);
        }



        /// <summary>
        /// Within GaborGridTask this nested struct hides Vision.GridLocation, so every GridLocation
        /// in this class refers to the struct.
        /// </summary>
        protected readonly struct GridLocation
        {
            public readonly int x;
            public readonly int y;

            public GridLocation(int x, int y)
            {
                this.x = x;
                this.y = y;
            }

            public override bool Equals(object obj)
            {
                if(obj is not GridLocation other)
                    return false;

                return x == other.x && y == other.y;
            }

            /// <summary>
            /// Float scaling truncates toward zero: (3,5) * 0.5f gives (1,2).
            /// </summary>
            public static GridLocation operator *(in GridLocation value, float scalar) => new GridLocation((int)(scalar * value.x), (int)(scalar * value.y));
            public static GridLocation operator *(float scalar, in GridLocation value) => new GridLocation((int)(scalar * value.x), (int)(scalar * value.y));

            public static GridLocation operator *(in GridLocation value, int scalar) => new GridLocation(scalar * value.x, scalar * value.y);
            public static GridLocation operator *(int scalar, in GridLocation value) => new GridLocation(scalar * value.x, scalar * value.y);

            public static GridLocation operator +(in GridLocation lhs, in GridLocation rhs) => new GridLocation(lhs.x + rhs.x, lhs.y + rhs.y);
            public static GridLocation operator -(in GridLocation lhs, in GridLocation rhs) => new GridLocation(lhs.x - rhs.x, lhs.y - rhs.y);

            public static GridLocation operator -(in GridLocation value) => new GridLocation(-value.x, -value.y);

            public static bool operator ==(in GridLocation lhs, in GridLocation rhs) => lhs.x == rhs.x && lhs.y == rhs.y;
            public static bool operator !=(in GridLocation lhs, in GridLocation rhs) => lhs.x != rhs.x || lhs.y != rhs.y;

            public static GridLocation Clamp(in GridLocation value, in GridLocation min, in GridLocation max)
            {
                // Clamps each axis independently within its own min and max.
                return new GridLocation(GeneralMath.Clamp(value.x, min.x, max.x), GeneralMath.Clamp(value.y, min.y, max.y));
            }

            public GridLocation Clamp(in GridLocation min, in GridLocation max) => Clamp(this, min, max);

            /// <summary>
            /// Treats the location as a size and returns its cell count.
            /// </summary>
            public int Area() => x * y;

            /// <summary>
            /// The integer Random.Range excludes its maximum, so the result lies in 0..x-1 and
            /// 0..y-1.
            /// </summary>
            public GridLocation RandomWithin() => new GridLocation(UnityEngine.Random.Range(0, x), UnityEngine.Random.Range(0, y));

            public override int GetHashCode()
            {
                // The y hash is half-swapped before the XOR, so (1,2) and (2,1) hash differently.
                return x.GetHashCode() ^ Rotate(y.GetHashCode());
            }

            public static int Rotate(int value)
            {
                // For non-negative values this swaps the low and high 16-bit halves.
                return (value << 16) | (value >> 16);
            }

            public override string ToString() => $"({x},{y})";
        }


        protected GaborGridTask() { }
    }
}
