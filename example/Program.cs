// The host: plays Unity's part for the game. It registers the scenes, runs frames at a fixed step
// and reads commands from standard input, one a line, until input ends.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin.Example
{
    public static class Program
    {
        public static void Main()
        {
            Scenes.Start();
            Host.Run(2f);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try { Command(line); }
                catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
            }
        }

        /// <summary>Runs one command line; the tests call it too.</summary>
        public static void Command(string line)
        {
            string[] w = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            switch (w[0])
            {
                case "press":
                    Press(w[1], w[2], w.Length > 3 ? w[3] : null);
                    Host.Frame();
                    break;
                case "type":
                    Find(w[1]).GetComponent<InputField>().text = line.Split(' ', 3)[2];
                    break;
                case "open":
                    Transform panel = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.Find(w[1])).FirstOrDefault(t => t != null);
                    if (panel == null) throw new ArgumentException("no object " + w[1] + " under an active one");
                    panel.gameObject.SetActive(true);
                    Host.Frame();
                    break;
                case "close":
                    Find(w[1]).SetActive(false);
                    Host.Frame();
                    break;
                case "touch":
                    Input.SetTouch(w[1] == "down");
                    Host.Frame();
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    Host.Frame();
                    break;
                case "wait":
                    Host.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                case "show":
                    foreach (string s in Show()) Console.WriteLine(s);
                    break;
                default:
                    Console.WriteLine("commands: press OBJECT METHOD [ARG] | open OBJECT | close OBJECT | type OBJECT TEXT | touch down|up | key escape | wait SECONDS | show");
                    break;
            }
        }

        public static string[] Show()
        {
            return UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.gameObject.name + ": " + t.text).ToArray();
        }

        public static GameObject Find(string name)
        {
            // NAME#N is the N-th active object of that name, from 0 (list cells share their prefab's name).
            int n = name.Contains('#') ? int.Parse(name.Substring(name.LastIndexOf('#') + 1)) : 0;
            if (name.Contains('#')) name = name.Substring(0, name.LastIndexOf('#'));
            GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == name).Skip(n).FirstOrDefault();
            if (go == null) throw new ArgumentException("no active object " + name);
            return go;
        }

        static void Press(string objectName, string method, string arg)
        {
            foreach (MonoBehaviour c in Find(objectName).GetComponents<MonoBehaviour>())
            {
                MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
                if (m == null) continue;
                object[] args = arg == null ? new object[0] : new[] { Arg(m.GetParameters()[0].ParameterType, arg) };
                object r = m.Invoke(c, args);
                if (r is System.Collections.IEnumerator e) c.StartCoroutine(e);
                return;
            }
            throw new ArgumentException(objectName + " has no method " + method);
        }

        static object Arg(Type type, string arg)
        {
            if (typeof(Component).IsAssignableFrom(type)) return Find(arg).GetComponent(type);
            if (type == typeof(GameObject)) return Find(arg);
            if (type.IsEnum) return Enum.Parse(type, arg, true);
            if (type == typeof(string)) return arg;
            return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }
    }
}
