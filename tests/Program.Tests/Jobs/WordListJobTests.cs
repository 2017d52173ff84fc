/*
 * Runs the word-list stages in batteries on a HostSession and checks what they log, including the
 * Ogg Vorbis recordings they save. A MicrophoneSound built from a 440 Hz sine at amplitude 0.25
 * stays in place for the whole of each test that records, so the recordings can be checked for
 * length and loudness. ModuleServer supplies the ACT module's downloads where a test needs them.
 * Stage builds each stage from its initial properties plus the test's values, Until steps frames
 * against a wall-clock limit, Logged polls the battery log for a task's entry, and ReadOgg decodes
 * a saved recording back into samples.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ACT.WordList;
using NVorbis;
using RALNOFEN.Parameters;
using Stimuli;
using Xunit;

namespace Program.Tests.Jobs
{
    // The word list's stages, run in a battery opened from Manage in the battery editor; what the user says comes from
    // the microphone stand-in (a WAV of a tone), and the ACT module's word audio and pictures from the stand-in server.
    [Collection("ProgramEnvironment")]
    public class WordListJobTests
    {
        /// <summary>
        /// Recordings must come back at this same rate, which ReadOgg asserts before decoding.
        /// </summary>
        private const int MicrophoneRate = MicrophoneSound.Rate;
        /// <summary>
        /// The sine's amplitude; a sine's RMS is its amplitude over √2, so about 0.177 is expected
        /// in the decoded recording.
        /// </summary>
        private const double ToneLevel = 0.25;

        [Fact]
        public void ShowWordsRecallAndRecognitionLogTheWordsTheRecordingAndARightAndAWrongAnswer()
        {
            // The using blocks nest, so the host is disposed before the microphone tone it reads
            // from.
            using (var microphone = MicrophoneTone())
            using (var host = new HostSession())
            {
                var show = Stage<WordListShowWordsStageInfo>(s =>
                {
                    s.WordOrder = "Custom";
                    s.WordShowTime = 500;
                    s.Words = new List<WordListWordElement> { new WordListWordElement { Word = "Butter" }, new WordListWordElement { Word = "Arm" } };
                });
                var recall = Stage<WordListRecallStageInfo>(s => s.ShowDoneButtonDelay = 1);
                var recognition = Stage<WordListRecognitionStageInfo>(s =>
                {
                    s.WordOrder = "Custom";
                    s.Words = new List<WordListRecognitionWordElement>
                    {
                        new WordListRecognitionWordElement { Word = "Butter", IsCorrect = true },
                        new WordListRecognitionWordElement { Word = "Chair", IsCorrect = false },
                    };
                });
                // The three stages run in order: shown words, then recall, then recognition.
                host.RunBattery("Words", show, recall, recognition);
                host.Do("wait 1");
                // One second in, both words have been shown and the recall stage is on screen.
                Assert.True(host.Shows("[Text] WordListScene/titleText \"Word List Recall\""));
                // The second wait passes the recall stage's done-button delay of 1 before
                // continuing.
                host.Do("wait 1", "click continueButton");

                // The recording is compressed on a worker thread; the battery goes on once it is written.
                Until(host, () => host.Shows("[Text] WordListScene/wordText \"Butter\""));
                // Yes on Butter (IsCorrect) is a right answer and Yes on Chair a wrong one, giving
                // the 2/1/1 counts checked below.
                host.Do("click yesButton", "wait 0.6");
                Assert.True(host.Shows("[Text] WordListScene/wordText \"Chair\""));
                host.Do("click yesButton", "wait 0.5");

                string[] log = host.Log("_Battery_");
                string words = log.Single(line => line.Contains("\"Task\":\"WordListShowWords\""));
                // EndTime must begin with a digit 1 to 9, so an end time of 0 or any value below 1
                // fails the match.
                Assert.Matches("\\{\"Word\":\"Butter\",\"StartTime\":[0-9.]+,\"EndTime\":[1-9][0-9.]*\\},\\{\"Word\":\"Arm\"", words);
                string summary = log.Single(line => line.Contains("\"Task\":\"WordListRecognition\""));
                Assert.Contains("\"NumAnswers\":2,\"NumCorrectAnswers\":1,\"NumIncorrectAnswers\":1", summary);
                Assert.Matches("\"Word\":\"Chair\",\"DisplayTime\":[0-9.]+,\"AnswerTime\":[0-9.]+,\"IsCorrect\":false,\"IsYes\":true", summary);

                string recording = log.Single(line => line.Contains("\"Task\":\"Recording\""));
                // The invariant culture makes the logged dot parse as a decimal point whatever the
                // machine's culture.
                double length = double.Parse(Regex.Match(recording, "\"RecordingLength\":([0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
                string name = Regex.Match(recording, "\"RecordingFilename\":\"([^\"]+\\.ogg)\"").Groups[1].Value;
                float[] heard = ReadOgg(Directory.GetFiles(host.DataFolder, name, SearchOption.AllDirectories).Single());
                // RecordingLength is treated as milliseconds: a 2000 ms recording at rate R must
                // decode to 2R samples, give or take 0.01R.
                Assert.Equal(length / 1000 * MicrophoneRate, heard.Length, 0.01 * MicrophoneRate);
                // The decoded RMS must be within 0.02 of 0.25/√2 ≈ 0.177, so the tone has to
                // survive encoding at close to its level.
                Assert.Equal(ToneLevel / Math.Sqrt(2), Math.Sqrt(heard.Average(x => x * x)), 0.02);
            }
        }

        [Fact]
        public void InstructionsMultipleChoiceAndAPlayedQuestionLogTheAnswersAndTheRecording()
        {
            using (var server = new ModuleServer())
            using (var microphone = MicrophoneTone())
            using (var host = new HostSession())
            {
                // The server variable is pointed at the module server for this test only, and the
                // finally restores the old value so later tests of the collection do not see it;
                // restoring null removes the variable.
                string previous = Environment.GetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable);
                Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, server.Address);
                try
                {
                    // The ACT module is downloaded first; its button reading "Redownload" is taken
                    // as the sign that the download finished.
                    host.Do("click modulesTab", "click actButton");
                    Until(host, () => host.Shows("[Button] SettingsMenuScene/modulesUI/actButton \"Redownload\""));
                    var instructions = Stage<WordListInstructionsStageInfo>(s => s.Instructions = "Listen and answer.");
                    var choice = Stage<WordListMultipleChoiceStageInfo>(s => { });
                    var question = Stage<WordListPlayAudioStageInfo>(s =>
                    {
                        s.AudioType = new ACTQuestionAudioType { Question = "Panama" };
                        s.MinimumRecordingTime = 1;
                    });
                    host.RunBattery("Act", instructions, choice, question);
                    Assert.True(host.Shows("[Text] WordListScene/instructionsText \"Listen and answer.\""));
                    host.Do("click continueButton");
                    Until(host, () => host.Shows("[Button] WordListScene/answerButton4"));
                    // Three choices are made, each followed by a continue; the asserts below
                    // expect red to be wrong for the prompt LARGE and the other two to be right.
                    host.Do("click speak", "click continueButton", "wait 0.2", "click red", "click continueButton", "wait 0.2", "click start", "click continueButton");

                    // The question plays (a second), then the answer is recorded until the user goes on.
                    host.Do("wait 2.5", "click continueButton");
                    // Polls the battery log rather than the screen, since the check is for the
                    // VerbalQuestion entry itself.
                    Until(host, () => host.Log("_Battery_").Any(line => line.Contains("\"Task\":\"VerbalQuestion\"")));

                    string[] log = host.Log("_Battery_");
                    Assert.Contains(log, line => line.Contains("\"Task\":\"WordListInstructions\""));
                    string answers = log.Single(line => line.Contains("\"Task\":\"WordListMultipleChoice\""));
                    Assert.Contains("\"NumCorrect\":2,\"NumAnswers\":3", answers);
                    Assert.Matches("\"Prompt\":\"LARGE\",\"Answer\":\"red\",\"AnswerTime\":[0-9.]+,\"IsCorrect\":false", answers);
                    string verbal = log.Single(line => line.Contains("\"Task\":\"VerbalQuestion\""));
                    Assert.Contains("\"Question\":\"Panama\"", verbal);
                    string name = Regex.Match(verbal, "\"RecordingName\":\"([^\"]+\\.ogg)\"").Groups[1].Value;
                    float[] heard = ReadOgg(Directory.GetFiles(host.DataFolder, name, SearchOption.AllDirectories).Single());
                    // The 2.5 s wait after the question leaves more than a second of answer, so
                    // over Rate samples are expected.
                    Assert.True(heard.Length > MicrophoneRate, "the answer recorded for over a second");
                }
                finally
                {
                    Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, previous);
                }
            }
        }

        [Fact]
        public void MultipleChoiceWhoseWordsFailToDownloadEndsWithNoAnswersAndTheBatteryGoesOn()
        {
            using (var server = new ModuleServer())
            using (var host = new HostSession())
            {
                string previous = Environment.GetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable);
                Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, server.Address);
                try
                {
                    // The words list points at a file the server does not provide, and the test
                    // expects the stage to end with no answers.
                    var choice = Stage<WordListMultipleChoiceStageInfo>(s => s.WordsJsonURL = "https://stimuli.example/PART/Images/Missing.json");
                    host.RunBattery("Act", choice, Stage<WordListInstructionsStageInfo>(s => s.Instructions = "The end."));
                    // The second stage's text appearing shows the battery moved past the stage
                    // whose download failed.
                    Until(host, () => host.Shows("[Text] WordListScene/instructionsText \"The end.\""));

                    Assert.Contains("\"NumAnswers\":0", host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"WordListMultipleChoice\"")));
                }
                finally
                {
                    Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, previous);
                }
            }
        }

        [Fact]
        public void WordPairTrainingAndRecallAndBostonImagesLogThePairsTheRecordingsAndAnUnansweredImage()
        {
            using (var server = new ModuleServer())
            using (var microphone = MicrophoneTone())
            using (var host = new HostSession())
            {
                host.Do("click modulesTab", "click actButton");
                Until(host, () => host.Shows("[Button] SettingsMenuScene/modulesUI/actButton \"Redownload\""));
                var training = Stage<WordListWordPairStageInfo>(s =>
                {
                    s.WordPairOrder = "Set 1";
                    s.TimeBetweenPairsMS = 100;
                });
                var recall = Stage<WordListWordPairRecallStageInfo>(s =>
                {
                    s.WordPairOrder = "Set 2";
                    // This is checked below as a first recording of more than 0.9 s of samples.
                    s.RecordTime = 1000;
                });
                var images = Stage<WordListBostonImagesStageInfo>(s =>
                {
                    s.ImageSet = "ADPR";
                    // Below, unanswered images are expected to log spans between 3000 and 3500.
                    s.RecordTime = 3;
                });
                host.RunBattery("Pairs", training, recall, images);

                // Eight pairs are played, then eight first words, each followed by a second's recording.
                Until(host, () => Logged(host, "WordPairRecall"));
                // The first image is named (the user goes on after two seconds); the others go unanswered until their
                // recording time is up.
                Until(host, () => host.Shows("[Button] WordListScene/continueButton \"Next Image\""));
                // Going on early ends the first image's span, which is expected to fall between
                // 2000 and 2500.
                host.Do("click continueButton");
                Until(host, () => Logged(host, "ImagesRecall"));

                string[] log = host.Log("_Battery_");
                string pairs = log.Single(line => line.Contains("\"Task\":\"WordPairTraining\""));
                Assert.Matches("\"WordPairs\":\\[\\{\"Word1\":\"Apple\",\"Word1Timestamp\":[0-9.]+,\"Word2\":\"Table\"", pairs);
                // One Word1 per pair, eight in all.
                Assert.Equal(8, Regex.Matches(pairs, "\"Word1\"").Count);
                string recalled = log.Single(line => line.Contains("\"Task\":\"WordPairRecall\""));
                // The recall log alternates Play and Record entries; the first plays Button, and
                // its recording expects Carpet.
                Assert.Matches("\\{\"Type\":\"Play\",\"StartTime\":[0-9.]+,\"EndTime\":[0-9.]+,\"Word\":\"Button\"\\},"
                    + "\\{\"Type\":\"Record\",\"StartTime\":[0-9.]+,\"EndTime\":[0-9.]+,\"Name\":\"[^\"]+\\.ogg\",\"ExpectedWord\":\"Carpet\"", recalled);
                Assert.Equal(8, Regex.Matches(recalled, "\"Type\":\"Record\"").Count);
                string recording = Regex.Match(recalled, "\"Name\":\"([^\"]+\\.ogg)\"").Groups[1].Value;
                // Only the first recording named in the entry is decoded and checked for length.
                Assert.True(ReadOgg(Directory.GetFiles(host.DataFolder, recording, SearchOption.AllDirectories).Single()).Length > 0.9 * MicrophoneRate);
                string named = log.Single(line => line.Contains("\"Task\":\"ImagesRecall\""));
                var lengths = Regex.Matches(named, "\"StartTime\":([0-9.]+),\"EndTime\":([0-9.]+)")
                    .Select(m => double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) - double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
                    .ToList();
                // One span per image is expected, ten in all.
                Assert.Equal(10, lengths.Count);
                Assert.InRange(lengths[0], 2000, 2500);
                Assert.InRange(lengths[1], 3000, 3500);
            }
        }

        /// <summary>The mono samples of an Ogg Vorbis recording at the microphone's rate.</summary>
        private static float[] ReadOgg(string path)
        {
            // Disposed at the end of the using block; the recording must be mono and at the
            // microphone's rate.
            using (var reader = new VorbisReader(path))
            {
                Assert.Equal(1, reader.Channels);
                Assert.Equal(MicrophoneRate, reader.SampleRate);
                var samples = new List<float>();
                var buffer = new float[4096];
                int read;
                // ReadSamples returns how many samples it filled and 0 at the end, and only those
                // are copied because the last buffer may be partly full.
                while ((read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    samples.AddRange(buffer.Take(read));
                }
                return samples.ToArray();
            }
        }

        /// <summary>Whether the battery log holds an entry of the given task yet.</summary>
        private static bool Logged(HostSession host, string task) =>
            Directory.GetFiles(host.DataFolder, "*_Battery_*", SearchOption.AllDirectories).Length > 0
            && host.Log("_Battery_").Any(line => line.Contains("\"Task\":\"" + task + "\""));

        /// <summary>Runs frames until the condition holds, for at most a few seconds of real time.</summary>
        private static void Until(HostSession host, Func<bool> condition)
        {
            // Times wall-clock time, not frames, so slow work on other threads is waited for
            // however many frames that takes, up to 20 s.
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // On timeout, the message carries the whole screen and the host's output to show
                // where the run stopped.
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out:\n" + string.Join("\n", host.Screen) + "\n" + string.Join("\n", host.Output));
                host.Do("wait 0.1");
            }
        }

        /// <summary>A stage with the defaults the editor gives a new one, then the given values.</summary>
        private static T Stage<T>(Action<T> set) where T : BatteryStageInfo, new()
        {
            // Initial properties come first, so the test's values overwrite the defaults and not
            // the other way round.
            var stage = new T();
            stage.InitializeProperties();
            set(stage);
            return stage;
        }

        // A second of a 440 Hz tone on the microphone.
        private static MicrophoneSound MicrophoneTone() =>
            new MicrophoneSound(i => ToneLevel * Math.Sin(2 * Math.PI * 440 * i / MicrophoneRate));
    }
}
