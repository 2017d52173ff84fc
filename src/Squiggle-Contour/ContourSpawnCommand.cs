/*
 * Spawns one trial's stimuli in a fixed order: first targets and distractors through the contour
 * command, then background field gabors through the field command. PrepareForSpawning initializes
 * both commands before any spawn call. Target and distractor counts are set from outside and are
 * lowered in place when some cannot be placed. The field budget is derived from the target count
 * left after that step. When the base class finishes spawning, the optional callback given to the
 * constructor runs.
 */
using System;
using System.Collections;

using UnityEngine;

using RALNOFEN.Mathematics;

namespace Vision
{
    public class ContourGaborSpawner : GaborSpawner
    {
        private int spawnedFieldGabors;
        private int spawnedTargets;
        private int spawnedDistractors;

        /// <summary>
        /// Counts field failures in total, not in a row, before SpawnField stops; a success does
        /// not reset the tally.
        /// </summary>
        private const int MAX_FIELD_SPAWN_FAILURE = 5;
        /// <summary>
        /// Normal tries per target or distractor index before one last forced try, so each index
        /// costs at most three calls.
        /// </summary>
        private const int MAX_TARGET_ATTEMPT = 2;

        private readonly ISimpleCommand fieldSpawnCommand;
        private readonly Action spawningComplete;

        public IContourCommand ContourSpawnCommand { get; private set; }

        /// <summary>
        /// -1 means unset. If it stays at -1, no targets spawn and IsDoneSpawning stays false,
        /// because 0 never equals -1.
        /// </summary>
        public int targetCount = -1;
        public int distractorCount = -1;

        public ContourGaborSpawner(IContourCommand contourSpawnCommand, ISimpleCommand fieldSpawnCommand, Action spawningComplete)
        {
            ContourSpawnCommand = contourSpawnCommand;
            this.fieldSpawnCommand = fieldSpawnCommand;
            this.spawningComplete = spawningComplete;
        }

        public override Boolean IsDoneSpawning { get { return this.targetCount == this.spawnedTargets; } }

        protected sealed override void PrepareForSpawning()
        {
            ContourSpawnCommand.Initialize();
            fieldSpawnCommand.Initialize();
        }

        protected override IEnumerator _Spawn(int spawnCount)
        {
            SpawnTargets();
            SpawnDistractors();
            // The field budget uses targetCount after SpawnTargets may have lowered it. For
            // example, spawnCount 100 with 12 targets, 2 of which failed, leaves 10 and allows up
            // to 90 field gabors.
            SpawnField(spawnCount - targetCount);

            yield break;
        }

        private void SpawnTargets()
        {
            spawnedTargets = 0;
            int failures = 0;

            for (int i = 0; i < targetCount; ++i)
            {
                bool success = false;

                for (int j = 0; j < MAX_TARGET_ATTEMPT; ++j)
                {
                    if (ContourSpawnCommand.TrySpawnTarget(i))
                    {
                        success = true;
                        spawnedTargets++;
                        break;
                    }
                }

                // Reached only when both normal tries failed; if the forced try succeeds, the
                // index still counts as spawned.
                if (!success && !ContourSpawnCommand.TrySpawnTarget(i, forceSpawn: true))
                    failures++;
                else if (!success)
                    spawnedTargets++;
            }

            // Shrinking targetCount to the number actually placed keeps IsDoneSpawning true after
            // a partial run.
            if (failures > 0)
            {
                targetCount = spawnedTargets;
                Debug.LogError($"Failed to generate {failures} target gabors.");
            }
        }

        private void SpawnDistractors()
        {
            spawnedDistractors = 0;
            int failures = 0;

            for (int i = 0; i < distractorCount; ++i)
            {
                bool success = false;

                for (int j = 0; j < MAX_TARGET_ATTEMPT; ++j)
                {
                    if (ContourSpawnCommand.TrySpawnDistractor(i))
                    {
                        success = true;
                        spawnedDistractors++;
                        break;
                    }
                }

                if (!success && !ContourSpawnCommand.TrySpawnDistractor(i, forceSpawn: true))
                    failures++;
                else if (!success)
                    spawnedDistractors++;
            }

            if (failures > 0)
            {
                distractorCount = spawnedDistractors;
                Debug.LogError($"Failed to generate {failures} distractor gabors.");
            }
        }

        private void SpawnField(int maxFieldCount)
        {
            spawnedFieldGabors = 0;
            int spawnFailures = 0;

            int spawnAttempts = 0;
            while (spawnedFieldGabors < maxFieldCount && spawnFailures < MAX_FIELD_SPAWN_FAILURE)
            {
                if (fieldSpawnCommand.TryExecute())
                    spawnedFieldGabors++;
                else
                    spawnFailures++;

                spawnAttempts++;
            }
        }

        protected override void SpawningComplete()
        {
            base.SpawningComplete();
            spawningComplete?.Invoke();
        }
    }
}
