// The command interpreter: feeds keyboard and mouse input, steps frames, calls methods as UI buttons and
// event wires do in the editor, plays the event system's pointer and drag events, and prints what the
// screen shows and what plays. One command a line (see Help); unknown commands or names say so.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Turns one text command at a time into held keys, mouse state, frame steps, reflective method
/// calls and pointer events, and reports each result to the writer. The writer is its only state;
/// everything else lives in StandIn and the scene.
/// </summary>
public class Host
{
    public const string Help =
        "commands: frames N | wait S | key K down|up | tap K | mouse X Y | click [left|right|middle] |\n" +
        "  call OBJECT METHOD [args...] | hover OBJECT enter|exit | drag OBJECT X Y | show | where OBJECT | listen |\n" +
        "  load SCENE | help   (names with spaces in double quotes; lines starting with # are ignored)";

    /// <summary>
    /// Numbers are parsed and printed in the invariant culture, so a script reads and writes "1.5"
    /// with a dot whatever the machine's locale is.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    readonly TextWriter output;

    public Host(TextWriter output)
    {
        // A null writer becomes TextWriter.Null, so every later WriteLine can skip a null check;
        // the output is then discarded.
        this.output = output ?? TextWriter.Null;
    }

    /// <summary>Runs one command line.</summary>
    public void Execute(string line)
    {
        // A null line counts as empty and yields no words. A first word starting with '#' makes
        // the whole line a comment, so "#frames 5" is ignored too.
        List<string> words = Split(line ?? "");
        if (words.Count == 0 || words[0].StartsWith("#")) return;
        // Only the command word is case-insensitive. Arguments keep their case, so "key a DOWN"
        // fails the exact "down"/"up" check.
        string cmd = words[0].ToLowerInvariant();
        var args = words.Skip(1).ToList();
        // A UsageException prints only its own message. Any other exception is reported with the
        // trimmed line and the exception type, so one failing command does not end a script.
        try
        {
            switch (cmd)
            {
                // frames needs a non-negative integer and wait needs a finite float; anything else
                // throws the usage line.
                case "frames": StandIn.Frames(Int(args, 0, "frames N")); break;
                case "wait": StandIn.Seconds(Float(args, 0, "wait S")); break;
                case "key": Key(args); break;
                case "tap": Tap(args); break;
                case "mouse": Mouse(args); break;
                case "click": Click(args); break;
                case "call": Call(args); break;
                case "hover": Hover(args); break;
                case "drag": Drag(args); break;
                case "show": Show(); break;
                case "where": Where(args); break;
                case "listen": Listen(); break;
                // The arguments are rejoined with single spaces, so "load Main Menu" works without
                // quotes.
                case "load": Load(string.Join(" ", args)); break;
                case "help": output.WriteLine(Help); break;
                default: output.WriteLine($"unknown command '{words[0]}' (help lists them)"); break;
            }
        }
        catch (UsageException e) { output.WriteLine(e.Message); }
        catch (Exception e) { output.WriteLine($"'{line.Trim()}' failed: {e.GetType().Name}: {e.Message}"); }
    }

    /// <summary>
    /// Marks errors in a command's own arguments, as opposed to failures inside the code the
    /// command runs.
    /// </summary>
    sealed class UsageException : Exception { public UsageException(string m) : base(m) { } }

    // ---------- input and time ----------
    void Key(List<string> args)
    {
        if (args.Count != 2 || (args[1] != "down" && args[1] != "up")) throw new UsageException("usage: key K down|up");
        SetKey(args[0], args[1] == "down");
    }

    void Tap(List<string> args)
    {
        if (args.Count != 1) throw new UsageException("usage: tap K");
        // Down, one step, up: the key is held for exactly one StandIn.Step. Anything that polls
        // input during that step sees it held.
        SetKey(args[0], true);
        StandIn.Step();
        SetKey(args[0], false);
    }

    static void SetKey(string key, bool down)
    {
        // StandIn.SetKey reports an unknown key name as an ArgumentException; this turns it into a
        // usage message that lists the accepted names.
        try { StandIn.SetKey(key, down); }
        catch (ArgumentException) { throw new UsageException($"unknown key '{key}' (a..z, 0..9, space, tab, enter, escape, up, down, left, right)"); }
    }

    void Mouse(List<string> args)
    {
        if (args.Count != 2) throw new UsageException("usage: mouse X Y");
        // The coordinates are in the same pixel frame that show prints as @(x,y).
        StandIn.SetMousePosition(new Vector2(Float(args, 0, "mouse X Y"), Float(args, 1, "mouse X Y")));
    }

    void Click(List<string> args)
    {
        string which = args.Count > 0 ? args[0].ToLowerInvariant() : "left";
        // With no argument the button is left (0). For example "click right" gives 1, and "click
        // up" gives -1, which is a usage error; a second argument is one too.
        int button = which == "left" ? 0 : which == "right" ? 1 : which == "middle" ? 2 : -1;
        if (button < 0 || args.Count > 1) throw new UsageException("usage: click [left|right|middle]");
        // As with tap, the button is down for one step and then released.
        StandIn.SetMouseButton(button, true);
        StandIn.Step();
        StandIn.SetMouseButton(button, false);
    }

    void Load(string scene)
    {
        if (scene.Length == 0) throw new UsageException("usage: load SCENE");
        // "loaded" is printed only when LoadScene returns normally. The ArgumentException it
        // throws for a name outside the build list becomes a message instead of a failure.
        try { StandIn.LoadScene(scene); output.WriteLine($"loaded {scene}"); }
        catch (ArgumentException) { output.WriteLine($"no scene '{scene}' in the build list"); }
    }

    // ---------- call ----------
    void Call(List<string> args)
    {
        if (args.Count < 2) throw new UsageException("usage: call OBJECT METHOD [args...]");
        string[] values = args.Skip(2).ToArray();
        var targets = new List<object>();
        // The lookup is quiet because the name may still match an asset. Candidates are tried in
        // this order: the object's components, then the GameObject itself, then the asset. If a
        // scene object and an asset share a name, the scene object's methods are tried first.
        GameObject go = Find(args[0], quiet: true);
        if (go != null) { targets.AddRange(go.GetComponents<Component>()); targets.Add(go); }
        Object asset = Assets.Find(args[0]);
        if (asset != null) targets.Add(asset);
        if (targets.Count == 0) { output.WriteLine($"no object or asset named '{args[0]}'"); return; }

        // Records whether any method had the name, which decides which of the two failure messages
        // is printed.
        bool named = false;
        foreach (object target in targets)
            foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!string.Equals(m.Name, args[1], StringComparison.OrdinalIgnoreCase)) continue;
                named = true;
                // An overload whose parameters cannot take the given strings is skipped. The loop
                // goes on, so the first method of that name that fits runs, and only that one.
                if (!TryConvertArgs(m.GetParameters(), values, out object[] converted)) continue;
                Invoke(target, m, converted);
                return;
            }
        output.WriteLine(named
            ? $"'{args[0]}' has {args[1]} but not for the arguments ({string.Join(", ", values)})"
            : $"'{args[0]}' has no public method {args[1]}");
    }

    void Invoke(object target, MethodInfo m, object[] args)
    {
        // Labels the target for the report: a component as "Object.Type", any other Unity object
        // by its name, anything else by ToString.
        string who = target is Component c ? $"{c.gameObject.name}.{c.GetType().Name}" : target is Object o ? o.name : target.ToString();
        object result;
        // An exception thrown inside the method arrives wrapped. The inner one is logged and
        // summarised, and the command still counts as handled. An ArgumentException from Invoke
        // itself is not caught here and reaches Execute's handler.
        try { result = m.Invoke(target, args); }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
            output.WriteLine($"called {who}.{m.Name}: it threw {e.InnerException?.GetType().Name}");
            return;
        }
        // a coroutine method runs as a coroutine on its behaviour, as a UnityEvent wired to StartCoroutine would
        if (result is IEnumerator routine && target is MonoBehaviour mb && mb.isActiveAndEnabled)
        {
            mb.StartCoroutine(routine);
            output.WriteLine($"called {who}.{m.Name} (started as a coroutine)");
            return;
        }
        // A void method prints only the call; any other prints its result through Describe.
        output.WriteLine(m.ReturnType == typeof(void) ? $"called {who}.{m.Name}" : $"called {who}.{m.Name} -> {Describe(result)}");
    }

    /// <summary>
    /// The value count must lie between the required and the total parameter count, and trailing
    /// optional parameters take their defaults. For M(int a, float b = 1), "5" gives [5, 1f], while
    /// "5 2 3" and no values at all are both rejected.
    /// </summary>
    static bool TryConvertArgs(ParameterInfo[] ps, string[] values, out object[] converted)
    {
        converted = null;
        int required = ps.Count(p => !p.IsOptional);
        if (values.Length < required || values.Length > ps.Length) return false;
        var result = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            if (i >= values.Length) { result[i] = ps[i].DefaultValue; continue; }
            if (!TryConvert(values[i], ps[i].ParameterType, out result[i])) return false;
        }
        converted = result;
        return true;
    }

    /// <summary>
    /// The literal "null" fits any reference type, and string or object take the raw text. An enum
    /// name is matched case-insensitively, but the value must be defined, so a number such as "99"
    /// is refused unless that enum has it.
    /// </summary>
    static bool TryConvert(string s, Type t, out object value)
    {
        value = null;
        if (s == "null" && !t.IsValueType) return true;
        if (t == typeof(string) || t == typeof(object)) { value = s; return true; }
        if (t == typeof(int) && int.TryParse(s, NumberStyles.Integer, Inv, out int i)) { value = i; return true; }
        if (t == typeof(long) && long.TryParse(s, NumberStyles.Integer, Inv, out long l)) { value = l; return true; }
        if (t == typeof(float) && float.TryParse(s, NumberStyles.Float, Inv, out float f)) { value = f; return true; }
        if (t == typeof(double) && double.TryParse(s, NumberStyles.Float, Inv, out double d)) { value = d; return true; }
        if (t == typeof(bool) && bool.TryParse(s, out bool b)) { value = b; return true; }
        if (t.IsEnum && Enum.TryParse(t, s, true, out object e) && Enum.IsDefined(t, e)) { value = e; return true; }
        if (t == typeof(Vector2) || t == typeof(Vector3))
        {
            // Vectors are written comma-separated, without spaces, as "1,2" or "1,2,3". A part
            // that fails to parse becomes NaN, which rejects the whole value, as does a wrong part
            // count.
            float[] parts = s.Split(',').Select(p => float.TryParse(p, NumberStyles.Float, Inv, out float x) ? x : float.NaN).ToArray();
            if (parts.Any(float.IsNaN)) return false;
            if (t == typeof(Vector2) && parts.Length == 2) { value = new Vector2(parts[0], parts[1]); return true; }
            if (t == typeof(Vector3) && parts.Length == 3) { value = new Vector3(parts[0], parts[1], parts[2]); return true; }
            return false;
        }
        // For Unity object parameters a registered asset wins over a scene object. A component
        // type takes the object's component of that type. The final type check refuses a match
        // that does not fit, and once an asset is found the scene is not searched.
        if (typeof(Object).IsAssignableFrom(t))
        {
            Object o = Assets.Find(s);
            if (o == null) { GameObject g = FindObject(s); o = g == null ? null : t == typeof(GameObject) ? g : (Object)g.GetComponent(t); }
            if (o != null && t.IsInstanceOfType(o)) { value = o; return true; }
        }
        return false;
    }

    // ---------- pointer events ----------
    void Hover(List<string> args)
    {
        if (args.Count != 2 || (args[1] != "enter" && args[1] != "exit")) throw new UsageException("usage: hover OBJECT enter|exit");
        GameObject go = Find(args[0]);
        if (go == null) return;
        // The event carries the object's screen point and goes directly to this object's own
        // components; parents' handlers are not reached.
        var data = new PointerEventData(null) { position = ScreenPoint(go) };
        int n = 0;
        foreach (Component c in go.GetComponents<Component>())
        {
            // Safe logs a throwing handler so the remaining handlers still run, and n counts the
            // handlers called.
            if (args[1] == "enter" && c is IPointerEnterHandler enter) { Safe(() => enter.OnPointerEnter(data)); n++; }
            if (args[1] == "exit" && c is IPointerExitHandler exit) { Safe(() => exit.OnPointerExit(data)); n++; }
        }
        output.WriteLine(n > 0 ? $"pointer {args[1]} {go.name}" : $"'{go.name}' has no pointer {args[1]} handler");
    }

    void Drag(List<string> args)
    {
        if (args.Count != 3) throw new UsageException("usage: drag OBJECT X Y");
        Vector2 end = new Vector2(Float(args, 1, "drag OBJECT X Y"), Float(args, 2, "drag OBJECT X Y"));
        GameObject go = Find(args[0]);
        if (go == null) return;
        Component[] handlers = go.GetComponents<Component>().Where(c => c is IBeginDragHandler || c is IDragHandler || c is IEndDragHandler).ToArray();
        if (handlers.Length == 0) { output.WriteLine($"'{go.name}' has no drag handler"); return; }
        // The start is the object's own screen point. For a start of (100,100) and an end of
        // (600,100), the five steps move the pointer to x = 200, 300, 400, 500 and 600, one frame
        // and one OnDrag each.
        Vector2 start = ScreenPoint(go);
        const int steps = 5;

        // The pointer is placed and pressed, and one frame runs before OnBeginDrag, so scripts
        // reading the mouse already see the press.
        MovePointer(start);
        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        var begin = new PointerEventData(null) { position = start };
        foreach (Component c in handlers) if (c is IBeginDragHandler h) Safe(() => h.OnBeginDrag(begin));
        for (int i = 1; i <= steps; i++)
        {
            Vector2 p = Vector2.Lerp(start, end, i / (float)steps);
            MovePointer(p);
            StandIn.Step();
            var data = new PointerEventData(null) { position = p };
            // The Unity bool conversion skips components destroyed by an earlier handler during
            // the drag.
            foreach (Component c in handlers) if (c && c is IDragHandler h) Safe(() => h.OnDrag(data));
        }
        var last = new PointerEventData(null) { position = end };
        foreach (Component c in handlers) if (c && c is IEndDragHandler h) Safe(() => h.OnEndDrag(last));
        // The button is released and one frame steps only after OnEndDrag, so end-of-drag code
        // still sees it held.
        StandIn.SetMouseButton(0, false);
        StandIn.Step();
        output.WriteLine($"dragged {go.name} from {Pixel(start)} to {Pixel(end)}");
    }

    static void MovePointer(Vector2 p) => StandIn.SetMousePosition(p);

    /// <summary>
    /// With no camera the world position's x and y are returned as the screen point; on the overlay
    /// canvas built here that is the pixel.
    /// </summary>
    static Vector2 ScreenPoint(GameObject go) => RectTransformUtility.WorldToScreenPoint(null, go.transform.position);

    static void Safe(Action a)
    {
        try { a(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    // ---------- show, where, listen ----------
    void Show()
    {
        // Objects are listed parents-first in hierarchy order. Only objects active in the
        // hierarchy, and only enabled text, raw image, image and canvas group components, appear.
        // A group's alpha is printed, but its children are listed whatever that alpha is.
        var lines = new List<string>();
        foreach (GameObject go in Ordered())
        {
            if (!go.activeInHierarchy) continue;
            foreach (Component c in go.GetComponents<Component>())
            {
                string pos = Pixel(go.transform.position);
                switch (c)
                {
                    case TMP_Text t when t.enabled:
                        lines.Add($"text   {go.name} {pos}: \"{Visible(t)}\" color {Col(t.color)}");
                        break;
                    case RawImage r when r.enabled:
                        lines.Add($"raw    {go.name} {pos}: texture {TextureName(r.texture)} color {Col(r.color)}");
                        break;
                    case Image i when i.enabled:
                        lines.Add($"image  {go.name} {pos}: sprite {(i.sprite != null ? i.sprite.name : "none")} color {Col(i.color)}");
                        break;
                    case CanvasGroup g when g.enabled:
                        lines.Add($"group  {go.name}: alpha {F(g.alpha)}{(g.interactable ? "" : " not interactable")}");
                        break;
                }
            }
        }
        output.WriteLine($"screen ({SceneName()}, t={F(Time.time)}s):");
        if (lines.Count == 0) output.WriteLine("  (no UI shown)");
        foreach (string l in lines) output.WriteLine("  " + l);
    }

    /// <summary>
    /// A texture with an empty name is described by its type and size instead.
    /// </summary>
    static string TextureName(Texture t)
        => t == null ? "none" : t.name.Length > 0 ? t.name : $"{t.GetType().Name} {t.width}x{t.height}";

    /// <summary>
    /// The parsed text has its rich-text tags removed and is cut to maxVisibleCharacters, so a
    /// partly revealed line shows only what is visible: "Hello" with 3 visible prints "Hel".
    /// Newlines are escaped to keep one entry per line.
    /// </summary>
    static string Visible(TMP_Text t)
    {
        string shown = t.GetParsedText();
        if (t.maxVisibleCharacters < shown.Length) shown = shown.Substring(0, Math.Max(0, t.maxVisibleCharacters));
        return shown.Replace("\n", "\\n");
    }

    void Where(List<string> args)
    {
        if (args.Count != 1) throw new UsageException("usage: where OBJECT");
        GameObject go = Find(args[0]);
        if (go == null) return;
        Transform t = go.transform;
        // "inactive (a parent is inactive)" means the object itself is active but an ancestor is
        // not.
        string active = go.activeInHierarchy ? "active" : go.activeSelf ? "inactive (a parent is inactive)" : "inactive";
        output.WriteLine($"{Path(t)}: position {V(t.position)} rotation {V(t.eulerAngles)} scale {V(t.lossyScale)} {active}");
    }

    void Listen()
    {
        var lines = new List<string>();
        foreach (GameObject go in Ordered())
        {
            if (!go.activeInHierarchy) continue;
            foreach (AudioSource s in go.GetComponents<AudioSource>())
            {
                if (!s.enabled || !s.isPlaying) continue;
                // One-shots are marked as such; other clips are marked "(loop)" when the source
                // loops. Pitch is printed only when it differs from 1.
                string clips = string.Join(" + ", s.StandInPlaying.Select(p => p.oneShot ? "one-shot " + p.clip.name : p.clip.name + (s.loop ? " (loop)" : "")));
                lines.Add($"source {SourceName(s)}: {clips} volume {F(s.volume)}{(s.pitch != 1f ? $" pitch {F(s.pitch)}" : "")}");
            }
            // Low-pass filters are listed even when disabled, marked "(off)", but only on active
            // objects.
            foreach (AudioLowPassFilter f in go.GetComponents<AudioLowPassFilter>())
                lines.Add($"low-pass {go.name}: cutoff {F(f.cutoffFrequency)} Hz{(f.enabled ? "" : " (off)")}");
        }
        output.WriteLine($"audio ({SceneName()}, t={F(Time.time)}s):");
        if (lines.Count == 0) output.WriteLine("  (silence)");
        foreach (string l in lines) output.WriteLine("  " + l);
    }

    /// <summary>The object's name; the AudioManager's own two sources are told apart.</summary>
    static string SourceName(AudioSource s)
    {
        // The AudioManager's private voiceSource and sfxSource fields are read through StandIn.Get
        // to label its two sources; any other source on that object keeps the plain name.
        AudioManager audio = AudioManager.Instance;
        if (audio != null && s.gameObject == audio.gameObject)
        {
            if (StandIn.Get(audio, "voiceSource") as AudioSource == s) return s.gameObject.name + " (voice)";
            if (StandIn.Get(audio, "sfxSource") as AudioSource == s) return s.gameObject.name + " (sfx)";
        }
        return s.gameObject.name;
    }

    // ---------- finding objects ----------
    /// <summary>Every live object, parents before children, roots in creation order.</summary>
    static IEnumerable<GameObject> Ordered()
    {
        // Takes the roots from StandIn.AllGameObjects in the order that collection gives, then
        // walks each tree depth-first.
        foreach (GameObject root in StandIn.AllGameObjects.Where(g => g.transform.parent == null))
            foreach (GameObject g in Tree(root)) yield return g;
    }

    static IEnumerable<GameObject> Tree(GameObject go)
    {
        yield return go;
        foreach (Transform c in go.transform) foreach (GameObject g in Tree(c.gameObject)) yield return g;
    }

    /// <summary>By name (case-insensitive) or by path "Parent/Child"; an active object before an inactive one.</summary>
    public static GameObject FindObject(string name)
    {
        // A name containing '/' matches a whole path or its end after a '/': "Panel/Title" finds
        // "Canvas/Panel/Title" but not "Canvas/MyPanel/Title". The first active match wins, and an
        // inactive one is used only when no active one exists.
        if (string.IsNullOrEmpty(name)) return null;
        var all = Ordered().ToList();
        Func<GameObject, bool> match = name.Contains('/')
            ? g => Path(g.transform).EndsWith("/" + name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path(g.transform), name, StringComparison.OrdinalIgnoreCase)
            : g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase);
        return all.FirstOrDefault(g => g.activeInHierarchy && match(g)) ?? all.FirstOrDefault(match);
    }

    GameObject Find(string name, bool quiet = false)
    {
        GameObject go = FindObject(name);
        // Prints the miss unless quiet, so callers only need to check for null.
        if (go == null && !quiet) output.WriteLine($"no object named '{name}'");
        return go;
    }

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    // ---------- formatting and parsing ----------
    static string SceneName() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    /// <summary>
    /// Up to two decimals with trailing zeros dropped: 0.5 gives "0.5", 2 gives "2", 1.234 gives
    /// "1.23".
    /// </summary>
    static string F(float v) => v.ToString("0.##", Inv);
    static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";
    /// <summary>
    /// Math.Round here rounds halves to even, so 2.5 prints as 2 and 3.5 as 4.
    /// </summary>
    static string Pixel(Vector3 p) => $"@({Math.Round(p.x)},{Math.Round(p.y)})";
    static string Col(Color c) => $"({F(c.r)}, {F(c.g)}, {F(c.b)}, {F(c.a)})";

    static string Describe(object o)
    {
        switch (o)
        {
            case null: return "null";
            // The string case must come before IEnumerable, which a string also is; otherwise text
            // would print as a list of characters.
            case string s: return "\"" + s + "\"";
            case float f: return F(f);
            case Vector3 v: return V(v);
            // A destroyed Unity object compares equal to null while the reference is still set, so
            // it is reported as destroyed.
            case Object u: return u == null ? "null (destroyed)" : u.name;
            case IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(Describe)) + "]";
            default: return Convert.ToString(o, Inv);
        }
    }

    /// <summary>
    /// Rejects negative counts as well as missing or unparsable ones.
    /// </summary>
    static int Int(List<string> args, int i, string usage)
        => i < args.Count && int.TryParse(args[i], NumberStyles.Integer, Inv, out int v) && v >= 0 ? v : throw new UsageException("usage: " + usage);

    /// <summary>
    /// NaN and infinity parse as floats, so they are refused explicitly.
    /// </summary>
    static float Float(List<string> args, int i, string usage)
        => i < args.Count && float.TryParse(args[i], NumberStyles.Float, Inv, out float v) && !float.IsNaN(v) && !float.IsInfinity(v)
            ? v : throw new UsageException("usage: " + usage);

    /// <summary>Words split on spaces; "double quotes" keep spaces inside a word.</summary>
    static List<string> Split(string line)
    {
        // A quote toggles quoting and is dropped, so a"b c"d gives one word, "ab cd". The any flag
        // keeps "" as an empty word, and an unclosed quote runs to the end of the line.
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char ch in line.Trim())
        {
            if (ch == '"') { quoted = !quoted; any = true; continue; }
            if (char.IsWhiteSpace(ch) && !quoted)
            {
                if (any) { words.Add(word.ToString()); word.Clear(); any = false; }
                continue;
            }
            word.Append(ch);
            any = true;
        }
        if (any) words.Add(word.ToString());
        return words;
    }
}
