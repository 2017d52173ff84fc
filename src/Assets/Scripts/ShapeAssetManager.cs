/*
 * Loads the shape textures from three Resources folders once and turns each into a centered
 * sprite. They go into one shared array in order: A first, then B, then C. The start and end
 * indices of the A and B blocks are kept, so callers can draw a random id from one group or from
 * the whole array, and later resolve that id to a sprite. LoadShapes must run before any random id
 * is drawn. GetSprite handles an uninitialized state or an out-of-range id by logging an error and
 * returning null.
 */
using UnityEngine;

namespace Vision
{
    public static class ShapeAssetManager
    {
        private static Sprite[] shapeSprites = null;
        /// <summary>
        /// Set only at the end of LoadShapes, so repeated calls return at once and the array is
        /// built a single time.
        /// </summary>
        private static bool _initialized = false;
        private const string assetPathA = "Distractors/ShapesA";
        private const string assetPathB = "Distractors/ShapesB";
        private const string assetPathC = "Distractors/ShapesC";

        /// <summary>
        /// Half-open index ranges into shapeSprites: with 4 A textures and 3 B textures, A covers
        /// ids 0 to 3 (_aEnd is 4) and B covers 4 to 6 (_bEnd is 7).
        /// </summary>
        private static int _aStart;
        private static int _aEnd;
        private static int _bStart;
        private static int _bEnd;

        public static void LoadShapes()
        {
            if (_initialized)
                return;
            Texture2D[] loadA = Resources.LoadAll<Texture2D>(assetPathA);
            Texture2D[] loadB = Resources.LoadAll<Texture2D>(assetPathB);
            Texture2D[] loadC = Resources.LoadAll<Texture2D>(assetPathC);

            shapeSprites = new Sprite[loadA.Length + loadB.Length + loadC.Length];

            int firstIndex = 0;
            _aStart = firstIndex;
            _aEnd = firstIndex + loadA.Length;

            for (int i = 0; i < loadA.Length; i++)
            {
                var tex = loadA[i];
                // Crops a 50-pixel border from every side and puts the pivot at the center; a 200
                // by 200 texture yields a 100 by 100 sprite region. The B and C loops below do the
                // same.
                shapeSprites[firstIndex + i] = Sprite.Create(
                                                tex,
                                                new Rect(50, 50, tex.width - 100, tex.height - 100),
                                                new Vector2(0.5f, 0.5f));
            }
            firstIndex += loadA.Length;
            _bStart = firstIndex;
            _bEnd = firstIndex + loadB.Length;

            for (int i = 0; i < loadB.Length; i++)
            {
                var tex = loadB[i];
                shapeSprites[firstIndex + i] = Sprite.Create(
                                                tex,
                                                new Rect(50, 50, tex.width - 100, tex.height - 100),
                                                new Vector2(0.5f, 0.5f));
            }
            firstIndex += loadB.Length;
            // Group C gets no recorded range, so its sprites are reachable only through
            // GetRandomSpriteId or a direct id.
            for (int i = 0; i < loadC.Length; i++)
            {
                var tex = loadC[i];
                shapeSprites[firstIndex + i] = Sprite.Create(
                                                tex,
                                                new Rect(50, 50, tex.width - 100, tex.height - 100),
                                                new Vector2(0.5f, 0.5f));
            }
            _initialized = true;
        }
        public static int GetRandomSpriteAId()
        {
            // The integer overload of Random.Range excludes the maximum, so the result stays
            // inside the half-open range.
            return Random.Range(_aStart, _aEnd);
        }
        public static int GetRandomSpriteBId()
        {
            return Random.Range(_bStart, _bEnd);
        }
        public static int GetRandomSpriteId()
        {
            // Reads shapeSprites.Length directly with no initialization check, so it needs
            // LoadShapes to have run.
            return Random.Range(0, shapeSprites.Length);
        }
        public static Sprite GetSprite(int id)
        {
            if (!_initialized)
            {
                Debug.LogError("ShapeAssetManager Uninitialized");
                return null;
            }
            if((id < 0) || (id >= shapeSprites.Length))
            {
                Debug.LogError(string.Format("Invalid requested ShapeID: {0}",id));
                return null;
            }
            return shapeSprites[id];
        }
    }
}
