/*
 * Spawns stimuli as a coroutine: it prepares, waits a delay or until end of frame, steps the
 * subclass's _Spawn routine, then signals completion. IsDoneSpawning lets callers poll the result.
 */
using System.Collections;

namespace Vision
{
    public abstract class GaborSpawner
    {
        public abstract bool IsDoneSpawning { get; }

        public IEnumerator SpawnAfterDelay(int spawnCount, float delay = float.NaN)
        {
            PrepareForSpawning();

            if(float.IsNaN(delay))
                yield return new UnityEngine.WaitForEndOfFrame();
            else
                yield return new UnityEngine.WaitForSeconds(delay);

            IEnumerator childProcess = _Spawn(spawnCount);

            // Each inner step takes one frame, and values yielded by _Spawn are discarded, so
            // waits requested inside it do not delay anything.
            while(childProcess.MoveNext())
                yield return null;

            SpawningComplete();
        }

        protected abstract IEnumerator _Spawn(int spawnCount);

        protected abstract void PrepareForSpawning();

        /// <summary>
        /// By default every stimulus is accepted for finalizing and removal.
        /// </summary>
        public virtual bool FinalizeGabor(VisualStimulus gabor) { return true; }

        public virtual bool RemoveGabor(VisualStimulus gabor) { return true; }

        protected virtual void SpawningComplete() { }
    }
}
