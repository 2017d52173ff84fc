/*
 * Builds an assessment in code, saves it to a temporary data folder, loads it back and checks that
 * the reloaded copy matches: the same serialized text, task type, digit language, range type and
 * module list. A second test renders a one-stimulus collection into audible stereo clips for a
 * target and a standard interval. The save test points PROGRAM_DATA at a fresh folder and restores
 * the earlier value in finally. That is why the class joins the shared xUnit collection, whose
 * tests do not run in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using Serialization;
using Stimuli;
using Stimuli.DigitSequence;
using Stimuli.FM;
using Xunit;

namespace Program.Tests
{
    // The auditory assessment model: saving and loading an assessment, rendering its stimuli.
    // The save test sets PROGRAM_DATA, hence the shared collection.
    [Collection("ProgramEnvironment")]
    public class AssessmentTests
    {
        [Fact]
        public void SharedAssessmentSurvivesSaveAndLoad()
        {
            // Kept so the finally block can put the variable back; if it was unset this is null,
            // and setting null removes the variable again.
            string previous = Environment.GetEnvironmentVariable("PROGRAM_DATA");
            // A GUID in "N" form makes the folder name unique per run, so a folder left behind by
            // an earlier failed run cannot collide with this one.
            string folder = Path.Combine(Path.GetTempPath(), "assessment-" + Guid.NewGuid().ToString("N"));
            try
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", folder);

                var assessment = new AssessmentInfo();
                assessment.InitializeProperties();
                assessment.Name = "Spanish Digits";
                ((DigitSequenceTask)assessment.TaskConfiguration).DigitLanguage = AVDAT.AVDATLanguage.Spanish;
                var digits = new DigitSequenceStimulus();
                digits.InitializeProperties();
                digits.ItemTitle = "Digits";
                var tone = new FrequencyModulationStimulus();
                tone.InitializeProperties();
                tone.ItemTitle = "FM";
                var range = new ControlledFrequencyModulationRange();
                range.InitializeProperties();
                // The controlled range is set explicitly so that the loaded template's
                // controlledParameter can be checked for this exact type.
                tone.FrequencyModulationRange = range;
                assessment.StimulusCollection.Stimuli.Add(digits);
                assessment.StimulusCollection.Stimuli.Add(tone);
                // Called after both stimuli are added and before Serialize, the same order the
                // rendering test uses.
                assessment.BuildPartialPropertyGroup();
                // This text is the reference that the reloaded assessment must reproduce character
                // for character.
                string saved = assessment.Serialize().ToString(false);

                Assert.Equal(SaveDataResult.SavedNew, AssessmentSerialization.AddSharedAssessment(assessment));
                // Loading is triggered explicitly before the assessment is looked up by the Name
                // given above.
                AssessmentSerialization.DeserializeAll();
                AssessmentInfo loaded = AssessmentSerialization.GetSharedAssessment("Spanish Digits");

                Assert.Equal(saved, loaded.Serialize().ToString(false));
                Assert.Equal(TaskType.DigitSequence, loaded.TaskType);
                Assert.Equal(AVDAT.AVDATLanguage.Spanish, ((IDigitSequenceTask)loaded.TaskConfiguration).DigitLanguage);
                Assert.IsType<ControlledFrequencyModulationRange>(loaded.GetTemplates().Single().controlledParameter);
                var modules = new List<ModuleType>();
                loaded.PopulateModuleTypes(modules);
                // Exactly one module is expected: Digits_SP for the Spanish digit language, and
                // nothing from the FM stimulus.
                Assert.Equal(new[] { ModuleType.Digits_SP }, modules);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", previous);
                if (Directory.Exists(folder))
                {
                    // Recursive delete, because saving writes files inside the folder.
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void CollectionRendersATargetAndAStandardInterval()
        {
            var collection = new StimulusCollection();
            collection.InitializeProperties();
            var stimulus = new FrequencyModulationStimulus();
            stimulus.InitializeProperties();
            stimulus.ItemTitle = "FM";
            collection.Stimuli.Add(stimulus);
            collection.BuildPartialPropertyGroup();

            StimulusCollectionRenderer renderer = collection.ConstructSound();
            // One flag per interval, true for the target and false for the standard, so two clips
            // are expected.
            renderer.BuildSet(new[] { true, false });

            Assert.True(renderer.AllSoundsReady);
            Assert.Empty(renderer.cachedExceptions);
            List<IBGCStream> clips = renderer.GetClips().ToList();
            Assert.Equal(2, clips.Count);
            Assert.All(clips, clip => Assert.Equal(2, clip.Channels));
            // Every clip must hold samples and at least one channel with a nonzero RMS, which
            // means it is not silent.
            Assert.All(clips, clip => Assert.True(clip.ChannelSamples > 0 && clip.GetChannelRMS().Max() > 0));
        }
    }
}
