// The host: plays Unity's part for the game. It registers the scenes, runs frames at a fixed step
// and reads commands from standard input, one a line, until input ends or the game quits.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PelreLin.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Scenes.Start registers the scenes and loads the sign-in scene. Host.Run takes
            // seconds, as the wait command shows, so the scene gets two seconds of frames before
            // the first command is read.
            Scenes.Start();
            Host.Run(2f);
            string line;
            // Reading stops at the end of input, where ReadLine returns null, or once the game has
            // asked to quit, even if lines are left.
            while (!Application.isQuitting && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without an echo, so a script
                // file can hold notes.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // Each command is echoed with a > prefix, so output lines follow the command that
                // caused them.
                Console.WriteLine("> " + line);
                // A failing command prints one error line and the loop goes on. Reflection wraps
                // an error thrown inside an invoked method in an outer exception, so the inner
                // message is shown when there is one.
                try { Command(line); }
                catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
            }
        }

        /// <summary>Runs one command line; the tests call it too.</summary>
        public static void Command(string line)
        {
            // Splits into at most four words and drops repeated spaces, so the fourth word keeps
            // the rest of the line: press Button Method a b gives the argument "a b". A command
            // that lacks a word fails on the index and is reported by Main.
            string[] w = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            switch (w[0])
            {
                case "press":
                    // Press, call, open, close, touch, key and scene each run one frame
                    // afterwards, so the change takes effect before the next line. Type and show
                    // run none.
                    Press(w[1], w[2], w.Length > 3 ? w[3] : null);
                    Host.Frame();
                    break;
                case "type":
                    // The line is split again on single spaces into three parts, so everything
                    // after the object name, spaces included, becomes the field's text. No frame
                    // runs here.
                    Find(w[1]).GetComponent<InputField>().text = line.Split(' ', 3)[2];
                    break;
                case "open":
                    // Looks first for a child of that name under every object FindObjectsOfType
                    // returns, then for a root object of that name in the active scene. A closed
                    // panel can thus be opened while its parent is found or while it sits at the
                    // root.
                    Transform panel = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.Find(w[1]))
                        .Concat(SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.name == w[1]).Select(g => g.transform)).FirstOrDefault(t => t != null);
                    if (panel == null) throw new ArgumentException("no object " + w[1] + " under an active one or at the root");
                    panel.gameObject.SetActive(true);
                    Host.Frame();
                    break;
                case "close":
                    Find(w[1]).SetActive(false);
                    Host.Frame();
                    break;
                case "touch":
                    // Any word other than down lifts the touch.
                    Input.SetTouch(w[1] == "down");
                    Host.Frame();
                    break;
                case "key":
                    // The key name is parsed ignoring case, so escape gives KeyCode.Escape. An
                    // unknown name throws.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    Host.Frame();
                    break;
                case "wait":
                    // Seconds are parsed with the invariant culture, so 0.5 means half a second
                    // whatever the machine's locale.
                    Host.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                case "call":
                    Call(w[1], w[2], w.Length > 3 ? w[3] : null);
                    Host.Frame();
                    break;
                case "scene":
                    // N is the build index given in Scenes.Start.
                    SceneManager.LoadScene(int.Parse(w[1]));
                    Host.Frame();
                    break;
                case "show":
                    foreach (string s in Show()) Console.WriteLine(s);
                    break;
                default:
                    Console.WriteLine("commands: press OBJECT METHOD [ARG] | call CLASS METHOD [ARG] | open OBJECT | close OBJECT | type OBJECT TEXT | touch down|up | key escape | wait SECONDS | scene N | show");
                    break;
            }
        }

        /// <summary>
        /// Returns "name: text" for every Text component FindObjectsOfType returns, in that order.
        /// </summary>
        public static string[] Show()
        {
            return UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.gameObject.name + ": " + t.text).ToArray();
        }

        public static GameObject Find(string name)
        {
            // NAME#N is the N-th active object of that name, from 0 (list cells share their prefab's name).
            int n = name.Contains('#') ? int.Parse(name.Substring(name.LastIndexOf('#') + 1)) : 0;
            // LastIndexOf lets a name that itself holds # still take a suffix: Cell#2 gives the
            // name Cell and skips two matches. A suffix that is not a number throws.
            if (name.Contains('#')) name = name.Substring(0, name.LastIndexOf('#'));
            GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == name).Skip(n).FirstOrDefault();
            // Throws when there are fewer than N+1 matches.
            if (go == null) throw new ArgumentException("no active object " + name);
            return go;
        }

        static void Press(string objectName, string method, string arg)
        {
            // Components are tried in the order GetComponents returns them. The first one with a
            // matching method is invoked and the rest are ignored.
            foreach (MonoBehaviour c in Find(objectName).GetComponents<MonoBehaviour>())
            {
                MethodInfo m = Method(c.GetType(), method, arg);
                if (m == null) continue;
                // A method that returns IEnumerator is run as a coroutine on the same component
                // rather than dropped.
                if (Invoke(m, c, arg) is IEnumerator e) c.StartCoroutine(e);
                return;
            }
            throw new ArgumentException(objectName + " has no method " + method);
        }

        // A public static method or field of a game class, or a method of the instance its static accessor returns.
        static void Call(string className, string member, string arg)
        {
            // Classes are matched by simple name within the assembly that holds UIMain, and the
            // first match wins.
            Type type = typeof(UIMain).Assembly.GetTypes().FirstOrDefault(t => t.Name == className) ?? throw new ArgumentException("no class " + className);
            // A public static field is only printed, never assigned.
            FieldInfo field = type.GetField(member, BindingFlags.Public | BindingFlags.Static);
            if (field != null)
            {
                Console.WriteLine("= " + field.GetValue(null));
                return;
            }
            MethodInfo m = Method(type, member, arg) ?? throw new ArgumentException(className + " has no method " + member);
            // For an instance method, the target comes from the class's public static
            // parameterless methods that return the class, then from its public static fields of
            // that type. The sequence is lazy, so only the first candidate is invoked or read.
            object target = m.IsStatic ? null : type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(a => a.ReturnType == type && a.GetParameters().Length == 0).Select(a => a.Invoke(null, null))
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == type).Select(f => f.GetValue(null))).FirstOrDefault();
            object r = Invoke(m, target, arg);
            // A coroutine started here has no component of its own, so it runs on the host's
            // routine object.
            if (r is IEnumerator e) Routines().StartCoroutine(e);
            else if (m.ReturnType != typeof(void)) Console.WriteLine("= " + r);
        }

        // The object whose coroutines the host runs; it stays across scenes.
        static Routine routines;
        public class Routine : MonoBehaviour { }
        static Routine Routines()
        {
            if (routines == null)
            {
                routines = new GameObject("HostRoutines").AddComponent<Routine>();
                // Kept through scene loads, so a coroutine started by call keeps running after the
                // scene changes.
                UnityEngine.Object.DontDestroyOnLoad(routines.gameObject);
            }
            return routines;
        }

        // Without ARG, a method that takes a pointer event gets a fresh one.
        static MethodInfo Method(Type type, string name, string arg) => type.GetMethods().FirstOrDefault(x => x.Name == name
            && (arg != null ? x.GetParameters().Length == 1 : x.GetParameters().Length == 0 || x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(PointerEventData)));

        static object Invoke(MethodInfo m, object target, string arg)
        {
            ParameterInfo[] p = m.GetParameters();
            // Method lets through only methods with no parameter, one parameter when ARG is given,
            // or one PointerEventData parameter. A missing ARG with a parameter therefore always
            // means the PointerEventData case.
            return m.Invoke(target, p.Length == 0 ? new object[0] : new[] { arg == null ? new PointerEventData(null) : Arg(p[0].ParameterType, arg) });
        }

        static object Arg(Type type, string arg)
        {
            // Component and GameObject arguments are names resolved with Find, so NAME#N works
            // here too.
            if (typeof(Component).IsAssignableFrom(type)) return Find(arg).GetComponent(type);
            if (type == typeof(GameObject)) return Find(arg);
            // Enum names are parsed ignoring case.
            if (type.IsEnum) return Enum.Parse(type, arg, true);
            if (type == typeof(string)) return arg;
            // Anything else goes through Convert.ChangeType with the invariant culture, so 3
            // becomes an int for an int parameter and 0.5 a float. A value that does not convert
            // throws.
            return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }
    }
}
