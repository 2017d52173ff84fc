/*
 * Checks two parts of the program with xUnit: a state machine whose triggers move it between
 * states while running enter, update and exit callbacks in a fixed order, and a per-user store
 * that saves values under the folder named by the PROGRAM_DATA environment variable and reloads
 * them at log-in. The user test points PROGRAM_DATA at a fresh temporary folder, then restores the
 * variable and deletes the folder in finally. The shared collection keeps these tests from running
 * in parallel with others that read or set that variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALNOFEN.StateMachine;
using RALNOFEN.Users;
using Xunit;

namespace Program.Tests
{
    [Collection("ProgramEnvironment")]
    public class StateAndUsersTests
    {
        /// <summary>
        /// Only used as the machine's first type argument; the test needs none of its values.
        /// </summary>
        private enum Flag
        {
            None
        }

        /// <summary>
        /// Go matches no transition, Init leads from Entry to Init, and Done leads from Init to
        /// Task.
        /// </summary>
        private enum Trigger
        {
            Go,
            Init,
            Done
        }

        [Fact]
        public void TriggerMovesStateAndRunsEnterAndExitOnce()
        {
            var calls = new List<string>();
            var machine = new StateMachine<Flag, Trigger>(false);
            var entry = new UpdatingLambdaState("Entry", () => calls.Add("enter Entry"), () => calls.Add("exit Entry"), () => calls.Add("update Entry"));
            // The first lambda yields the trigger this state raises; Done matches the Init-to-Task
            // transition, so the machine passes straight through Init and records only its exit.
            var init = new TriggeringLambdaState<Trigger>("Init", () => Trigger.Done, () => calls.Add("exit Init"));
            var task = new LambdaState("Task", () => calls.Add("enter Task"));
            machine.AddEntryState(entry);
            machine.AddState(init);
            machine.AddState(task);
            machine.AddTransition(entry, init, machine.CreateTriggerCondition(Trigger.Init));
            machine.AddTransition(init, task, machine.CreateTriggerCondition(Trigger.Done));

            // Start enters Entry and the first Update runs its update callback, giving the first
            // two recorded calls.
            machine.Start();
            machine.Update();
            machine.ActivateTriggerImmediate(Trigger.Go);    // no transition on Go: stays
            machine.ActivateTriggerImmediate(Trigger.Init);  // Init fires Done on entering: on to Task
            // Task was given only an enter callback, so this update adds nothing to the list.
            machine.Update();

            Assert.Equal("Task", machine.CurrentState.Name);
            Assert.Equal(new[] { "enter Entry", "update Entry", "exit Entry", "exit Init", "enter Task" }, calls);
        }

        [Fact]
        public void UserValuesSurviveSaveAndLoad()
        {
            // The old value is kept so finally can restore it; setting null removes the variable
            // if it was unset before.
            string previous = Environment.GetEnvironmentVariable("PROGRAM_DATA");
            // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder.
            string folder = Path.Combine(Path.GetTempPath(), "program-users-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PROGRAM_DATA", folder);
            try
            {
                Assert.True(PlayerData.AddUser("Ann", "ann_log"));
                // A second user with the same name is refused.
                Assert.False(PlayerData.AddUser("Ann"));
                Assert.True(PlayerData.LogIn("Ann", null));
                PlayerData.SetInt("LNTargetLength", 6);
                PlayerData.SetBool("LeftHanded", true);
                PlayerData.Save();
                PlayerData.LogOut();
                // After Save and LogOut the key is gone, so values are read only from the
                // logged-in user.
                Assert.False(PlayerData.HasKey("LNTargetLength"));

                // Reading the user straight from storage confirms Save wrote the int, without
                // going through PlayerData's log-in.
                var saved = new UserData("Ann");
                Assert.True(saved.Deserialize());
                Assert.Equal(6, saved.GetInt("LNTargetLength"));

                Assert.True(PlayerData.LogIn("Ann", null));
                // The logging name given to AddUser comes back after a fresh log-in.
                Assert.Equal("ann_log", PlayerData.LoggingName);
                Assert.Equal(6, PlayerData.GetInt("LNTargetLength", 0));
                Assert.True(PlayerData.GetBool("LeftHanded"));
                Assert.Contains("Ann", PlayerData.GetUserNames());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", previous);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
