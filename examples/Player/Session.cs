// The Player's session: the scene and the frame loop, driven by typed input commands, each what a
// user does on the screen (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using B83.Win32;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// Plays a script of input lines against a scene. Call Start first to build the scene, then
    /// call Execute once for each line. Every result, error and scene dump goes to the given
    /// writer, and the session keeps one piece of state of its own, the object the pointer is over.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// 30 frames per second of simulated time; Start, Act and RunFrames all step the engine by
        /// this amount.
        /// </summary>
        public const float FrameTime = 1f / 30f;
        readonly TextWriter output;

        public Session(TextWriter output) { this.output = output; }

        /// <summary>A fresh scene (the Cubism 5 viewer's own scene when cubism), with one frame run
        /// so that every Start has run.</summary>
        public void Start(bool cubism = false)
        {
            // The engine is reset before the new scene is built, so nothing from an earlier scene
            // is left. The single frame afterwards lets every Start method run.
            Engine.Reset();
            if (cubism) Scene.BuildCubism();
            else Scene.Build();
            Engine.Frame(FrameTime);
        }

        /// <summary>
        /// Walks up from the program's directory to the first ancestor that holds "stubs/bin" and
        /// puts that folder at the front of PATH. For example, starting from /a/b/c with
        /// /a/stubs/bin present, PATH becomes "/a/stubs/bin" plus the separator plus the old PATH.
        /// It stops at the first folder it finds and does nothing if none exists.
        /// </summary>
        public static void PutStubsOnPath()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var bin = Path.Combine(dir.FullName, "stubs", "bin");
                if (!Directory.Exists(bin)) continue;
                var path = Environment.GetEnvironmentVariable("PATH") ?? "";
                if (!path.Split(Path.PathSeparator).Contains(bin))
                    Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
                return;
            }
        }

        /// <summary>Frames keep pace with the clock, as in Unity, so that work the program runs in
        /// the background (awaited tasks, delays) is done in the frames it takes. Tests run
        /// without it.</summary>
        public bool RealTime { get; set; }

        public void RunFrames(float seconds)
        {
            // The duration is rounded to whole frames and never drops below one. For example, 1
            // second gives 30 frames, while 0.01 seconds rounds to 0 and is raised to 1.
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                Engine.Frame(FrameTime);
                // How far the run is ahead of the clock: the time at which frame i+1 should end,
                // minus the time actually elapsed. After the third frame (i = 2) the target is 0.1
                // s, so at 0.04 s elapsed the loop sleeps 0.06 s. When it is behind, it does not
                // sleep and does not skip frames.
                var ahead = (i + 1) * FrameTime - clock.Elapsed.TotalSeconds;
                if (RealTime && ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }

        /// <summary>Plays one input line; false once the program has ended.</summary>
        public bool Execute(string line)
        {
            var words = Split(line);
            // Blank lines and lines starting with "#" run no frame; only the current quit state is
            // reported.
            if (words.Count == 0 || words[0].StartsWith("#")) return !Engine.QuitRequested;
            try
            {
                switch (words[0])
                {
                    // A wait runs its frames directly, not through Act, so no extra frame is added
                    // after it.
                    case "wait": RunFrames(Number(words, 1)); break;
                    case "call": Act(() => Call(Find(words[1]), words[2], words.Skip(3).ToList())); break;
                    case "click": Act(() => Click(Find(words[1]), words.Count > 2 && words[2] == "right")); break;
                    // Only the word "on" switches the toggle on; any other word switches it off.
                    case "toggle": Act(() => Widget<Toggle>(words[1]).isOn = words[2] == "on"); break;
                    case "type":
                        Act(() =>
                        {
                            var field = Widget<InputField>(words[1]);
                            // Everything after the field path is joined with single spaces.
                            // onEndEdit is invoked by hand because setting text does not raise it,
                            // and end-of-edit is what the program's handlers listen for.
                            var text = string.Join(" ", words.Skip(2));
                            field.text = text;
                            field.onEndEdit.Invoke(text);
                        });
                        break;
                    case "slide": Act(() => Widget<Slider>(words[1]).value = Number(words, 2)); break;
                    // The number is truncated to an int, so "2.7" chooses option 2.
                    case "choose": Act(() => Widget<Dropdown>(words[1]).value = (int)Number(words, 2)); break;
                    case "key":
                        Act(() =>
                        {
                            // Key names are matched ignoring case. "down" holds the key, "up"
                            // releases it, and anything else is a single press.
                            var key = Enum.TryParse<KeyCode>(words[1], true, out var k) ? k : throw new InputError($"no key {words[1]}");
                            if (words.Count > 2 && words[2] == "down") HostInput.Hold(key);
                            else if (words.Count > 2 && words[2] == "up") HostInput.Release(key);
                            else HostInput.Press(key);
                        });
                        break;
                    // Plugging a microphone in is not a screen action, so no frame follows it.
                    case "microphone": Microphone.Plug(words[1]); break;
                    case "drop":
                        Act(() =>
                        {
                            // Paths are made absolute and dropped at the current mouse position.
                            // If the hook reports 0 files taken, a message is printed.
                            var files = words.Skip(1).Select(Path.GetFullPath).ToList();
                            if (UnityDragAndDropHook.DropFiles(files, new POINT((int)Input.mousePosition.x, (int)Input.mousePosition.y)) == 0)
                                output.WriteLine("drop: nothing takes dropped files");
                        });
                        break;
                    case "mouse":
                        Act(() =>
                        {
                            // Moves the pointer, and an optional "down" or "up" holds or releases
                            // the left button at the new position.
                            HostInput.MoveMouse(new Vector3(Number(words, 1), Number(words, 2), 0));
                            if (words.Count > 3 && words[3] == "down") HostInput.Hold(KeyCode.Mouse0);
                            if (words.Count > 3 && words[3] == "up") HostInput.Release(KeyCode.Mouse0);
                        });
                        break;
                    case "scroll": Act(() => HostInput.Scroll(Number(words, 1))); break;
                    case "drag":
                        Act(() =>
                        {
                            // Three words means dragging onto a second object with no offset.
                            // Otherwise words 2 and 3 give the screen offset.
                            if (words.Count == 3) Drag(Find(words[1]), Vector2.zero, Find(words[2]));
                            else Drag(Find(words[1]), new Vector2(Number(words, 2), Number(words, 3)));
                        });
                        break;
                    // "hover" without a path only makes the pointer leave whatever it was over.
                    case "hover": Act(() => Hover(words.Count > 1 ? Find(words[1]) : null)); break;
                    // Printing the scene runs no frame, so it shows the state left by the previous
                    // command.
                    case "show": Show(words.Count > 1 ? Find(words[1]) : null); break;
                    case "quit": Application.Quit(); break;
                    default: output.WriteLine($"unknown command: {words[0]}"); break;
                }
            }
            catch (InputError e)
            {
                // An input that does not fit the scene is reported in the output, and the script
                // goes on with the next line.
                output.WriteLine($"error: {e.Message}");
            }
            catch (Exception e)
            {
                // What the program's own code throws, the engine logs, and the program goes on.
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
            }
            // The caller stops feeding lines once the engine reports that quitting was requested.
            return !Engine.QuitRequested;
        }

        // A user's action happens inside a frame; its effects show from the next one.
        void Act(Action action)
        {
            action();
            Engine.Frame(FrameTime);
        }

        /// <summary>
        /// Numbers are parsed with the invariant culture, so "0.5" reads the same in every locale.
        /// A missing or unreadable word becomes an InputError.
        /// </summary>
        static float Number(List<string> words, int i)
            => i < words.Count && float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : throw new InputError($"{words[0]} needs a number");

        /// <summary>
        /// Splits on whitespace outside double quotes and drops the quote marks themselves. A quote
        /// also marks a word as present, so `""` yields an empty word: `type Field "a  b"` gives
        /// three words, the last being "a  b". A quote that is never closed runs to the end of the
        /// line.
        /// </summary>
        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear(); any = false;
                    continue;
                }
                word.Append(c); any = true;
            }
            if (any) words.Add(word.ToString());
            return words;
        }

        /// <summary>The object at PATH ("a/b/c", matched from the end as GameObject.Find does),
        /// or named PATH as a whole (rows named by a key or a file path), active ones first;
        /// inactive ones too, as an editor binding reaches them.</summary>
        public static GameObject Find(string path)
        {
            // "Row[2]": the third of the shown objects that fit, for rows of the same name.
            int nth = -1;
            // A trailing "[n]" is cut off the path and becomes the zero-based index of the active
            // match to return.
            var index = System.Text.RegularExpressions.Regex.Match(path, @"\[(\d+)\]$");
            if (index.Success) { nth = int.Parse(index.Groups[1].Value); path = path.Substring(0, index.Index); }
            var parts = path.Trim('/').Split('/');
            GameObject found = null;
            foreach (var t in Object.FindObjectsOfType<Transform>(true))
            {
                // A name equal to the whole path, slashes included, matches without checking
                // parents; rows named after file paths rely on this.
                bool whole = t.name == path;
                if (!whole && t.name != parts[^1]) continue;
                var p = t;
                bool match = true;
                // Parents are compared from the second-to-last part upwards. The path only has to
                // match the end of the chain, not start at a root: "b/c" matches a/b/c.
                for (int i = parts.Length - 2; i >= 0 && match && !whole; i--)
                {
                    p = p.parent;
                    match = p != null && p.name == parts[i];
                }
                if (!match) continue;
                // nth is decremented only for active matches, because && short-circuits. With no
                // index nth is -1, so the first active match returns; with "[2]" the third active
                // match returns.
                if (t.gameObject.activeInHierarchy && nth-- <= 0) return t.gameObject;
                // When an index was given, inactive matches are never used as a fallback.
                if (index.Success) continue;
                // The first inactive match is kept, so it is returned only if no active object
                // matches.
                found ??= t.gameObject;
            }
            return found ?? throw new InputError($"no object at {path}");
        }

        static T Widget<T>(string path) where T : Component
            => Find(path).GetComponent<T>() ?? throw new InputError($"no {typeof(T).Name} at {path}");

        /// <summary>
        /// The target is "Component.Method", split at its last dot, and the component is looked up
        /// by its type name. Public instance overloads with that name are tried in the order
        /// reflection gives them, and the first one whose parameters accept the words is invoked. A
        /// return value, if the method has one, is printed through Describe.
        /// </summary>
        void Call(GameObject go, string target, List<string> args)
        {
            var dot = target.LastIndexOf('.');
            var component = go.GetComponent(target.Substring(0, dot)) ?? throw new InputError($"no {target.Substring(0, dot)} on {go.name}");
            var name = target.Substring(dot + 1);
            foreach (var method in component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name))
            {
                var values = Convert(method.GetParameters(), args);
                if (values == null) continue;
                var result = method.Invoke(component, values);
                if (method.ReturnType != typeof(void)) output.WriteLine($"{target}: {Describe(result)}");
                return;
            }
            throw new InputError($"no {target} taking {args.Count} argument(s) of those kinds");
        }

        /// <summary>
        /// Returns null when the words cannot fill these parameters. Missing words take the
        /// defaults of optional parameters, and extra words reject the overload. A final array
        /// parameter takes all the remaining words: for (string a, int[] b) with words x 1 2, b
        /// becomes [1, 2], and a lone "null" passes null.
        /// </summary>
        object[] Convert(ParameterInfo[] parameters, List<string> args)
        {
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                bool last = i == parameters.Length - 1;
                if (last && type.IsArray && type != typeof(string) && args.Count >= i)
                {
                    var rest = args.Skip(i).ToList();
                    if (rest.Count == 1 && rest[0] == "null") { values[i] = null; return values; }
                    var array = Array.CreateInstance(type.GetElementType(), rest.Count);
                    for (int j = 0; j < rest.Count; j++)
                        if (!TryConvert(rest[j], type.GetElementType(), out var v)) return null; else array.SetValue(v, j);
                    values[i] = array;
                    return values;
                }
                if (i >= args.Count)
                {
                    if (!parameters[i].IsOptional) return null;
                    values[i] = parameters[i].DefaultValue;
                    continue;
                }
                if (!TryConvert(args[i], type, out values[i])) return null;
            }
            // Extra words that no parameter took make this overload fail.
            return args.Count <= parameters.Length ? values : null;
        }

        bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            var inv = CultureInfo.InvariantCulture;
            // "null" is checked first, so a string or object parameter given "null" receives null
            // rather than the text.
            if (text == "null" && !type.IsValueType) return true;
            // "@path" names a scene object: either the GameObject itself or its component of the
            // parameter's type. Find throws an InputError when nothing matches.
            if (text.StartsWith("@") && typeof(Object).IsAssignableFrom(type))
            {
                var go = Find(text.Substring(1));
                value = type == typeof(GameObject) ? go : (object)go.GetComponent(type);
                return value != null;
            }
            if (type == typeof(string) || type == typeof(object)) { value = text; return true; }
            if (type == typeof(bool) && bool.TryParse(text, out var b)) { value = b; return true; }
            if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, inv, out var n)) { value = n; return true; }
            if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, inv, out var f)) { value = f; return true; }
            if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, inv, out var d)) { value = d; return true; }
            if (type.IsEnum && Enum.TryParse(type, text, true, out var e)) { value = e; return true; }
            if (type == typeof(Vector2) || type == typeof(Vector3))
            {
                // "1,2" makes a Vector2; for a Vector3 a missing third number becomes 0.
                var p = text.Split(',').Select(s => float.Parse(s, inv)).ToArray();
                value = type == typeof(Vector2) ? (object)new Vector2(p[0], p[1]) : new Vector3(p[0], p[1], p.Length > 2 ? p[2] : 0);
                return true;
            }
            if (type == typeof(List<string>)) { value = text.Split(',').ToList(); return true; }
            // Only delegate parameters accept "print"; they receive a callback that prints its
            // arguments.
            if (text == "print" && typeof(Delegate).IsAssignableFrom(type)) { value = Printer(type); return true; }
            return false;
        }

        // A callback argument given as "print": prints what the program hands it.
        Delegate Printer(Type type)
        {
            // Builds a lambda of the delegate's own type that boxes each argument into an object
            // array and passes the array to print. An Action<int, string> called with (3, "a")
            // prints: callback: 3, "a".
            var args = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Action<object[]> print = values => output.WriteLine("callback: " + string.Join(", ", values.Select(Describe)));
            var values = Expression.NewArrayInit(typeof(object), args.Select(a => Expression.Convert(a, typeof(object))));
            return Expression.Lambda(type, Expression.Invoke(Expression.Constant(print), values), args).Compile();
        }

        /// <summary>
        /// The string case comes before the IEnumerable case because a string is itself enumerable.
        /// Lists are described element by element, recursively: a list holding "a" and "b" prints
        /// as ["a", "b"].
        /// </summary>
        static string Describe(object value) => value switch
        {
            null => "null",
            string s => $"\"{s}\"",
            System.Collections.IEnumerable list => "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]",
            _ => value.ToString(),
        };

        // A click: pointer down, then click, each to the nearest object up the hierarchy that
        // handles it, as the event system sends them.
        static void Click(GameObject go, bool right)
        {
            // A hidden object cannot be clicked, so this is reported as an input error rather than
            // sent.
            if (!go.activeInHierarchy) throw new InputError($"{go.name} is not shown");
            var data = new PointerEventData(EventSystem.current)
            {
                button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left,
                position = Input.mousePosition,
                clickCount = 1,
            };
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        // A drag of the UI object by a screen offset, or onto TO: pointer down, begin drag, drag,
        // drop on TO (to the nearest handler up its hierarchy), end drag.
        static void Drag(GameObject go, Vector2 delta, GameObject to = null)
        {
            // Both the dragged object and the drop target must be shown; when there is no target,
            // `to ?? go` checks the dragged object twice.
            foreach (var shown in new[] { go, to ?? go })
                if (!shown.activeInHierarchy) throw new InputError($"{shown.name} is not shown");
            // pointerDrag is set so that drop handlers can tell which object is being dragged.
            var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition, delta = delta, pointerDrag = go };
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Send<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
            Send<IDragHandler>(go, h => h.OnDrag(data));
            if (to != null) Send<IDropHandler>(to, h => h.OnDrop(data));
            Send<IEndDragHandler>(go, h => h.OnEndDrag(data));
        }

        // The pointer leaves the UI object it was over and enters the one given (none: it leaves).
        GameObject hovered;
        /// <summary>
        /// Exit goes to the previous object before the new one is stored, so the same object
        /// receives exit and then enter when it is hovered again.
        /// </summary>
        void Hover(GameObject go)
        {
            var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            if (hovered != null) Send<IPointerExitHandler>(hovered, h => h.OnPointerExit(data));
            hovered = go;
            if (go != null) Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
        }

        /// <summary>
        /// Climbs from the object towards the root and stops at the first level that has a handler.
        /// Every handler on that level receives the event. A Behaviour counts only when it is
        /// active and enabled, while any other component always counts. If no level has a handler,
        /// nothing is sent.
        /// </summary>
        static void Send<T>(GameObject go, Action<T> send) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers) send(h);
                return;
            }
        }

        void Show(GameObject root)
        {
            // With a root, only that subtree is printed, and nothing is printed if the root is
            // hidden.
            if (root != null) { Print(root, 0); return; }
            output.WriteLine($"screen {Screen.width}x{Screen.height}{(Screen.fullScreen ? " full screen" : " windowed")}");
            foreach (var t in Object.FindObjectsOfType<Transform>())
                if (t.parent == null) Print(t.gameObject, 0);
        }

        /// <summary>
        /// Hidden objects are skipped together with all of their children, and each level is
        /// indented by two more spaces.
        /// </summary>
        void Print(GameObject go, int depth)
        {
            if (!go.activeInHierarchy) return;
            output.WriteLine(new string(' ', depth * 2) + go.name + Details(go));
            foreach (Transform child in go.transform) Print(child.gameObject, depth + 1);
        }

        /// <summary>
        /// Appends a short tag for each widget component on the object. Newlines in label text are
        /// escaped so each object stays on one line, a dropdown whose value is past its options
        /// shows an empty caption, and images appear only when they have a sprite or texture.
        /// </summary>
        static string Details(GameObject go)
        {
            var s = new StringBuilder();
            foreach (var c in go.GetComponents<Component>())
                switch (c)
                {
                    case Text t: s.Append($" \"{t.text?.Replace("\n", "\\n")}\""); break;
                    case InputField f: s.Append($" [input \"{f.text}\"]"); break;
                    case Toggle t: s.Append(t.isOn ? " [on]" : " [off]"); break;
                    case Slider sl: s.Append($" [slider {sl.value.ToString(CultureInfo.InvariantCulture)}]"); break;
                    case Dropdown d: s.Append($" [choice {d.value}: \"{(d.value < d.options.Count ? d.options[d.value].text : "")}\"]"); break;
                    case Button _: s.Append(" [button]"); break;
                    case Image i when i.sprite != null: s.Append($" <{i.sprite.name}>"); break;
                    case RawImage r when r.texture != null: s.Append($" <{r.texture.width}x{r.texture.height}>"); break;
                }
            return s.ToString();
        }
    }

    /// <summary>An input line that does not fit the scene: the Player says so and goes on.</summary>
    public class InputError : Exception
    {
        /// <summary>
        /// Thrown for input that does not fit the scene. Execute prints it and carries on instead
        /// of logging it as a program exception.
        /// </summary>
        public InputError(string message) : base(message) { }
    }
}
