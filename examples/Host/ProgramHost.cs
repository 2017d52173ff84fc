/*
 * Builds the scene table and the main scene, then lets typed commands inspect and drive the
 * running UI. Boot merges each task group's setups into one dictionary by scene name, registers
 * every entry of Scenes with SceneTable under its resolved panel type, and builds the main object,
 * whose MenuManager is kept in Menu. Screen, Find and PathOf all rebuild the same list of active
 * objects and paths from Player.Roots through Active and Collect, so a path printed by the screen
 * command can be given back to name a target. Execute parses one line, resolves its targets
 * through Find or SplitTarget, calls HostInput, and then runs the frames for 0.1 s. Boot has to
 * run before any command, because the roots and the scene table come from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The host's part of the program: the scene table (the panel each scene of MenuManager.GetScene holds), the
    /// boot of the main scene with MenuManager, as the engine starts it, and the typed commands on the frame loop.
    /// </summary>
    public static partial class ProgramHost
    {
        /// <summary>
        /// Each panel name is looked up by FindPanelType, first as a full type name and then as a
        /// simple one. An entry that contains a dot, such as "Pod.PodInitializationPanelUI", can
        /// only match as a full name, because a simple Type.Name never contains one.
        /// </summary>
        private static readonly (string scene, string panel)[] Scenes =
        {
            ("TitleScene", "TitleScreenUI"),
            ("SettingsMenuScene", "SettingsInnerPanel"),
            ("BatteryEditorScene", "BatteryCustomizationUI"),
            ("AssessmentEditorScene", "AssessmentSettingsUI"),
            ("ManageEditorScene", "ManagePanelUI"),
            ("ViewReportsScene", "ViewReportsPanelUI"),
            ("InstructionsScene", "InstructionsPanelUI"),
            ("SoundLevelWarningScene", "SoundLevelDialog"),
            ("InputScene", "InputPanelUI"),
            ("BreakScene", "BreakPanelUI"),
            ("ReportScene", "ReportPanelUI"),
            ("PodInitializationScene", "Pod.PodInitializationPanelUI"),
            ("VisualizationScene", "VisualizationPanelUI"),
            ("QAAQTaskScene", "QAAQTaskEngine"),
            ("QCCQTaskScene", "QCCQTaskEngine"),
            ("CRMGridTaskScene", "SpatialReleaseEngine"),
            ("SwipeTaskScene", "SwipeTaskEngine"),
            ("DialTaskScene", "DialTaskEngine"),
            ("DichoticSentencesTaskScene", "DichoticSentencesTaskEngine"),
            ("DigitSequenceTaskScene", "DigitSequenceEngine"),
            ("YesNoTaskScene", "YesNoTaskEngine"),
            ("OpenIntervalTaskScene", "OpenIntervalTaskEngine"),
            ("CustomSelectionTaskScene", "CustomSelectionTaskEngine"),
            ("CorsiTaskScene", "Cognitive.CorsiBlocks.NeoCorsiBlocksEngine"),
            ("MatrixReasoningTaskScene", "Cognitive.MatrixReasoning.MatrixReasoningEngine"),
            ("DogsAndMonkeysTaskScene", "Cognitive.DogsAndMonkeys.DogsAndMonkeysEngine"),
            ("SurveyScene", "SurveyPanelUI"),
            ("WordListScene", "WordListTaskEngine"),
            ("DrawingScene", "DrawingTaskEngine"),
            ("TrailMakingScene", "TrailMakingTaskEngine"),
            ("QuestionScene", "QuestionTaskEngine"),
            ("PipesScene", "PipesTaskEngine"),
            ("AvdatScene", "AvdatTaskEngine"),
            ("ReadingSpeedScene", "ReadingSpeedTaskEngine"),
            ("SpaceRaceScene", "SpaceRaceEngine"),
            ("SpaceRaceTutorialScene", "SpaceRaceEngineTutorial"),
            ("D2", "D2Engine"),
            ("LetterNumberSpan", "LetterNumberSpanEngine"),
            ("Flanker", "FlankerEngine"),
            ("nearTransferTask", "NearTransferEngine"),
            ("RuleSwitch", "RuleSwitchEngine"),
            ("PLAssessmentEditorScene", "PLAssessmentSettingsUI"),
            ("PLABTaskScene", "PL.ABTaskEngine"),
            ("PLYesNoTaskScene", "PL.YesNoTaskEngine"),
            ("PLPeripheryTaskScene", "PeripheryTaskEngine"),
            ("PLTLTaskScene", "TLTaskEngine"),
            ("PLLandoltCTaskScene", "LandoltCTaskEngine"),
            ("PLLuminanceScene", "PL.LuminanceCalibrationUI"),
            ("PodViewCalibrationScene", "Pod.ViewPodCalibrationPanel"),
            ("PASATPlusScene", "PasatPlusEngine"),
            ("PASATPlusTrainingScene", "PasatPlusTrainingModePanel"),
            ("MagnitudeComparisonTaskScene", "MagnitudeComparisonTaskModePanel"),
            ("NumberLineTaskScene", "NumberLineTaskModePanel"),
            ("RunningSpanTaskScene", "RunningSpanTaskModePanel"),
            ("NumericalStroopTaskScene", "NumericalStroopTaskModePanel"),
            ("VisionContourTaskScene", "Vision.GaborContourTaskEngine"),
            ("VisionContourTutorialScene", "Vision.GaborContourTutorialEngine"),
            ("ER40Scene", "ER40Engine"),
            ("PodYesNoTaskScene", "PodYesNoTaskEngine"),
            ("PodOpenIntervalTaskScene", "PodOpenIntervalTaskEngine"),
            ("PodCustomSelectionTaskScene", "PodCustomSelectionTaskEngine"),
            ("PodAmbientNoiseMonitoringScene", "AmbientNoiseMonitorPanelUI"),
            ("ControlledEditorScene", "ControlledSettingsUI"),
            ("KnowledgeBuildersScene", "KBModePanel"),
        };

        /// <summary>The MenuManager of the booted main scene.</summary>
        public static MenuManager Menu { get; private set; }

        /// <summary>
        /// Registers the scene table and creates the main scene with MenuManager: its Awake opens the Settings screen,
        /// which shows after a few frames.
        /// </summary>
        public static MenuManager Boot()
        {
            Player.Install();
            // Each group adds its entries through the indexer, so a scene key set by two groups
            // keeps the setup of the later call in this order.
            var setups = new Dictionary<string, Action<Component>>();
            SetupBattery(setups);
            SetupCognitive(setups);
            SetupMath(setups);
            SetupAct(setups);
            SetupAuditory(setups);
            SetupVision(setups);
            SetupPod(setups);
            // Every scene in the table is registered once. A setup keyed by a name that is not in
            // Scenes is never used.
            foreach ((string scene, string panel) in Scenes)
            {
                // When the scene has no setup, TryGetValue leaves setup null and the scene is
                // registered without one.
                setups.TryGetValue(scene, out Action<Component> setup);
                // FindPanelType throws when a name does not resolve, so a bad entry stops Boot
                // before the main object exists.
                SceneTable.Register(scene, FindPanelType(panel), setup);
            }

            // AddComponent runs a component's Awake at once on an active object. The EventSystem
            // and the window manager are therefore already on Main when MenuManager's Awake runs.
            var main = new GameObject("Main");
            main.AddComponent<RectTransform>();
            main.AddComponent<EventSystem>();
            // The main scene's window manager (internal to the app), which the battery runner sets up for each battery.
            main.AddComponent(typeof(MenuManager).Assembly.GetType("ACT.Utility.WindowManager"));
            Menu = main.AddComponent<MenuManager>();
            // The frames run for 0.5 s so that the Settings screen opened by Awake is up before
            // Boot returns.
            Player.Run(0.5f);
            return Menu;
        }

        // What each scene file would have set on its panel before Awake (structure, array lengths, values), by scene
        // name; each task group's part of this class adds its scenes' setups.
        static partial void SetupBattery(Dictionary<string, Action<Component>> setups);
        static partial void SetupCognitive(Dictionary<string, Action<Component>> setups);
        static partial void SetupMath(Dictionary<string, Action<Component>> setups);
        static partial void SetupAct(Dictionary<string, Action<Component>> setups);
        static partial void SetupAuditory(Dictionary<string, Action<Component>> setups);
        static partial void SetupVision(Dictionary<string, Action<Component>> setups);
        static partial void SetupPod(Dictionary<string, Action<Component>> setups);

        /// <summary>Sets a serialized field of a component, as a scene file does.</summary>
        public static void SetField(object component, string field, object value)
        {
            // The walk goes from the runtime type up through its base types, and DeclaredOnly
            // looks at one level at a time, so private fields declared in a base class are found
            // too. The most derived field with the name wins. If no level has it, an
            // ArgumentException is thrown.
            for (Type t = component.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo info = t.GetField(field, System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(component, value);
                    return;
                }
            }
            throw new ArgumentException($"{component.GetType().Name} has no field {field}");
        }

        /// <summary>Reads a serialized field of a component, as a scene file's reference holds it.</summary>
        public static T GetField<T>(object component, string field)
        {
            // This is the same walk as SetField. The cast to T throws when the stored value is of
            // another type, and a null value cannot be read as a value type.
            for (Type t = component.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo info = t.GetField(field, System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return (T)info.GetValue(component);
                }
            }
            throw new ArgumentException($"{component.GetType().Name} has no field {field}");
        }

        /// <summary>A new child object of the parent, with a RectTransform.</summary>
        public static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.AddComponent<RectTransform>();
            // With worldPositionStays false the child keeps its local position and scale under the
            // parent.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>Moves each field's object into the container field's object, as the scene file nests them.</summary>
        private static void Into(Component owner, string container, params string[] fields)
        {
            // The container and the moved fields may each hold a GameObject or a Component. For
            // example, PLLuminanceScene moves stepFactorInputField and its label under
            // stepFactorContainer.
            Transform parent = ObjectOf(GetField<object>(owner, container)).transform;
            foreach (string field in fields)
            {
                ObjectOf(GetField<object>(owner, field)).transform.SetParent(parent, false);
            }
        }

        /// <summary>
        /// A value that is neither a GameObject nor a Component fails at the cast, and a null value
        /// fails when gameObject is read.
        /// </summary>
        private static GameObject ObjectOf(object value) => value as GameObject ?? ((Component)value).gameObject;

        /// <summary>The panel type by its full name, or by its simple name when that is unique among the panels.</summary>
        private static Type FindPanelType(string name)
        {
            Type[] types = typeof(MenuManager).Assembly.GetTypes();
            // The full-name match looks at every type in the assembly, not only at MonoBehaviours.
            Type exact = types.FirstOrDefault(t => t.FullName == name);
            if (exact != null)
            {
                return exact;
            }
            // The simple-name fallback counts only MonoBehaviour types. Zero matches or two or
            // more throw with that count in the message.
            Type[] matches = types.Where(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t)).ToArray();
            if (matches.Length != 1)
            {
                throw new InvalidOperationException($"Panel type {name}: {matches.Length} matches");
            }
            return matches[0];
        }

        /// <summary>
        /// Every active UI element, one a line: [Kind] path "label", then the colour or picture that the task has set on
        /// it where that differs from how it rests. [Touch] is an element other than a control that takes presses, drags or
        /// drops.
        /// </summary>
        public static List<string> Screen()
        {
            var lines = new List<string>();
            foreach ((GameObject go, string path) in Active())
            {
                string line = Describe(go, path);
                if (line != null)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>
        /// The first component that is a control decides the line. After that the checks fall
        /// through in order: any pointer or drop handler, then the first non-empty text, and then a
        /// changed image. An object with none of these returns null and is left off the screen.
        /// </summary>
        private static string Describe(GameObject go, string path)
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Button _:
                        return $"[Button] {path} \"{Label(go)}\"{Look(go)}";
                    case InputField field:
                        return $"[Input] {path} \"{field.text}\"";
                    case Toggle toggle:
                        return $"[Toggle] {path} {(toggle.isOn ? "on" : "off")}";
                    case Dropdown dropdown:
                        // If the selected index is past the options, an empty label is shown. For
                        // example, a dropdown with no options and value 0 shows "".
                        return $"[Dropdown] {path} \"{(dropdown.options.Count > dropdown.value ? dropdown.options[dropdown.value].text : "")}\"";
                    case TMP_Dropdown tmpDropdown:
                        return $"[Dropdown] {path} \"{(tmpDropdown.options.Count > tmpDropdown.value ? tmpDropdown.options[tmpDropdown.value].text : "")}\"";
                    case Slider slider:
                        // The invariant culture prints a dot as the decimal mark whatever the
                        // machine's locale is, matching how wait and drag parse numbers.
                        return $"[Slider] {path} {slider.value.ToString(CultureInfo.InvariantCulture)}";
                }
            }
            // This catches elements without a control component that still take presses, clicks,
            // drags or drops.
            if (go.GetComponents<Component>().Any(c => c is IPointerDownHandler || c is IPointerClickHandler || c is IDragHandler || c is IDropHandler))
            {
                return $"[Touch] {path} \"{Label(go)}\"{Look(go)}";
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Text text && !string.IsNullOrEmpty(text.text))
                {
                    return $"[Text] {path} \"{text.text}\"";
                }
                if (c is TMP_Text tmp && !string.IsNullOrEmpty(tmp.text))
                {
                    return $"[Text] {path} \"{tmp.text}\"";
                }
            }
            // An element with no text and no changed look is omitted entirely.
            string look = Look(go);
            return look.Length > 0 ? $"[Image] {path}{look}" : null;
        }

        // The picture (by its name) and the colour of the element's image, each where it differs from the resting one.
        private static string Look(GameObject go)
        {
            var look = new StringBuilder();
            // Only active, enabled images count. Their changes are appended one after another, so
            // an element with two changed images lists both.
            foreach (Image image in go.GetComponents<Image>().Where(i => i.isActiveAndEnabled))
            {
                // A changed picture is shown only when an override sprite is set and it is not the
                // resting one.
                if (image.overrideSprite != image.restingSprite && image.overrideSprite != null)
                {
                    look.Append($" picture \"{image.overrideSprite.name}\"");
                }
                if (image.color != image.restingColor)
                {
                    look.Append(" colour " + ColourName(image.color));
                }
            }
            return look.ToString();
        }

        private static string ColourName(Color colour)
        {
            var named = new (string name, Color value)[]
            {
                ("white", Color.white), ("black", Color.black), ("clear", Color.clear), ("red", Color.red), ("green", Color.green),
                ("blue", Color.blue), ("gray", Color.gray), ("yellow", Color.yellow),
            };
            // Color's == operator picks the first matching name. For example, (1,0,0,1) prints
            // red, while any colour not in the list prints through Color.ToString.
            return named.Where(n => n.value == colour).Select(n => n.name).DefaultIfEmpty(colour.ToString()).First();
        }

        private static string Label(GameObject go)
        {
            // GetComponentsInChildren also returns the object itself and its descendants in
            // depth-first order. All Text components are tried before any TMP_Text, so a Text
            // deeper down beats a TMP_Text label on the object.
            foreach (Text text in go.GetComponents<Text>().Concat(go.GetComponentsInChildren<Text>()))
            {
                if (!string.IsNullOrEmpty(text.text))
                {
                    return text.text;
                }
            }
            foreach (TMP_Text text in go.GetComponents<TMP_Text>().Concat(go.GetComponentsInChildren<TMP_Text>()))
            {
                if (!string.IsNullOrEmpty(text.text))
                {
                    return text.text;
                }
            }
            return "";
        }

        /// <summary>
        /// The active element whose label or name is the given one, or whose path ends with it; NAME#k picks the k-th of
        /// the elements of one label.
        /// </summary>
        public static GameObject Find(string name)
        {
            // The order of priority is: a Selectable whose label equals the name, then an object
            // name, a whole path or a path ending in "/name", and each of these takes the last hit
            // in hierarchy order. For example, with two buttons labelled OK, "OK" picks the second
            // one and "OK#1" picks the first. The object is null when nothing matches.
            List<(GameObject go, string path)> found = Active();
            (GameObject go, string path) match = found.LastOrDefault(x => x.go.GetComponents<Selectable>().Any() && Label(x.go) == name);
            if (match.go == null)
            {
                match = found.LastOrDefault(x => x.go.name == name || x.path == name || x.path.EndsWith("/" + name, StringComparison.Ordinal));
            }
            int mark = name.LastIndexOf('#');
            // NAME#k is tried only if nothing else matched. The mark must come after at least one
            // character, and k must be plain digits greater than zero. For example, "OK#3" picks
            // the third Selectable labelled OK, or null if there are fewer.
            if (match.go == null && mark > 0 && int.TryParse(name.Substring(mark + 1), NumberStyles.None, CultureInfo.InvariantCulture, out int k) && k > 0)
            {
                match = found.Where(x => x.go.GetComponents<Selectable>().Any() && Label(x.go) == name.Substring(0, mark)).ElementAtOrDefault(k - 1);
            }
            return match.go;
        }

        /// <summary>The path by which the screen shows an active element (numbered among siblings of its name), or null.</summary>
        public static string PathOf(GameObject go)
        {
            // An element that is not reached by the walk from the roots yields the default tuple,
            // so the path is null.
            return Active().FirstOrDefault(x => x.go == go).path;
        }

        // Every active object with its path, in the order of the hierarchy; among active siblings of one name, each path
        // ends with its place among them (#1, #2, ...).
        private static List<(GameObject go, string path)> Active()
        {
            var found = new List<(GameObject, string)>();
            // The list is rebuilt on every call, so paths always reflect the hierarchy as it is
            // now.
            Collect(Player.Roots, "", found);
            return found;
        }

        private static void Collect(IEnumerable<GameObject> objects, string parentPath, List<(GameObject, string)> found)
        {
            // Only activeSelf objects are visited, and children of an inactive object are never
            // reached. Numbers are counted among the active siblings only, so activating a sibling
            // can renumber the others.
            List<GameObject> active = objects.Where(go => go.activeSelf).ToList();
            var counts = active.GroupBy(go => go.name).ToDictionary(g => g.Key, g => g.Count());
            var seen = new Dictionary<string, int>();
            foreach (GameObject go in active)
            {
                string path = parentPath + go.name;
                // For example, active siblings Row, Row and Cell become Row#1, Row#2 and Cell. A
                // name that occurs once gets no number.
                if (counts[go.name] > 1)
                {
                    seen[go.name] = seen.TryGetValue(go.name, out int before) ? before + 1 : 1;
                    path += "#" + seen[go.name];
                }
                found.Add((go, path));
                // The recursion runs before the next sibling, giving a depth-first, parent-first
                // order that Find's "last" and "k-th" rules depend on.
                Collect(go.transform.Cast<Transform>().Select(t => t.gameObject).ToList(), path + "/", found);
            }
        }

        /// <summary>Runs one command line; returns false for quit. Afterwards the frames run for 0.1 s.</summary>
        public static bool Execute(string line, Action<string> output)
        {
            // The first word is the command, and the rest of the trimmed line stays whole as the
            // argument, so target names may contain spaces.
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                // Blank lines, screen, wait and unknown commands return without the trailing 0.1 s
                // run.
                return true;
            }
            string argument = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "screen":
                    Screen().ForEach(output);
                    return true;
                case "wait":
                    // An argument that is not a number throws FormatException to the caller.
                    Player.Run(float.Parse(argument, CultureInfo.InvariantCulture));
                    return true;
                case "click":
                    Report(HostInput.Click(Find(argument)), line, output);
                    break;
                case "hold":
                    {
                        // The last space separates the seconds. For example, "Start Button 2"
                        // holds "Start Button" for 2 s. With no space, the whole argument is read
                        // as the seconds and the target name is "".
                        int space = argument.LastIndexOf(' ');
                        float seconds = float.Parse(argument.Substring(space + 1), CultureInfo.InvariantCulture);
                        Report(HostInput.Hold(Find(argument.Substring(0, Math.Max(space, 0))), seconds), line, output);
                        break;
                    }
                case "key":
                    // The key name is matched without regard to case, so "return" gives
                    // KeyCode.Return. An unknown name throws, and no reach report is made for
                    // keys.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), argument, true));
                    break;
                case "type":
                case "select":
                    {
                        (GameObject target, string value) = SplitTarget(argument);
                        Report(parts[0] == "type" ? HostInput.Type(target, value) : HostInput.Select(target, value), line, output);
                        break;
                    }
                // The guarded case must come before the plain drag. The source is the text before
                // the first " onto ", and the target is the text after it; 6 is the length of "
                // onto ".
                case "drag" when argument.Contains(" onto "):
                    {
                        int onto = argument.IndexOf(" onto ", StringComparison.Ordinal);
                        Report(HostInput.DragOnto(Find(argument.Substring(0, onto)), Find(argument.Substring(onto + 6))), line, output);
                        break;
                    }
                case "drag":
                    {
                        // The last two words are the x and y offsets. For example, "Slider 40 0"
                        // drags Slider by (40, 0). Fewer than two words makes the index negative
                        // and throws.
                        string[] words = argument.Split(' ');
                        var delta = new Vector2(float.Parse(words[words.Length - 2], CultureInfo.InvariantCulture),
                            float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture));
                        Report(HostInput.Drag(Find(string.Join(" ", words.Take(words.Length - 2))), delta), line, output);
                        break;
                    }
                default:
                    output($"unknown command: {parts[0]}");
                    return true;
            }
            // Input commands end here. They return false if a quit was requested during these
            // frames.
            Player.Run(0.1f);
            return !Application.isQuitRequested;
        }

        /// <summary>The element named by the longest prefix of the words that names one, and the rest as the value.</summary>
        private static (GameObject, string) SplitTarget(string argument)
        {
            string[] words = argument.Split(' ');
            // Longer prefixes are tried first, and at least one word is always left for the value.
            // For example, "Name field Alice Smith" tries "Name field Alice" and then "Name
            // field", which gives the value "Alice Smith". A one-word argument tries nothing and
            // returns a null target.
            for (int n = words.Length - 1; n >= 1; n--)
            {
                GameObject target = Find(string.Join(" ", words.Take(n)));
                if (target != null)
                {
                    return (target, string.Join(" ", words.Skip(n)));
                }
            }
            return (null, "");
        }

        private static void Report(bool reached, string line, Action<string> output)
        {
            // Reaching the target is silent, and only a failure is printed, with the whole command
            // line.
            if (!reached)
            {
                output($"not reached: {line}");
            }
        }
    }
}
