/*
 * Adds an in-game menu, toggled with F2 or Insert, with speed, FPS and scene-dump tools, plus
 * physics tools that unlock only when a reflected static network check reports a local game. Each
 * frame, OnUpdate reads input, keeps the cursor free while the menu is open, re-applies the chosen
 * time scale, refreshes detection every half second, and samples mouse picks and grabs.
 * OnFixedUpdate then turns those flags and the selected bodies into velocities and gravity. Game
 * types are found by name across loaded assemblies and cached in shared dictionaries. Every path
 * that locks the tools, including any tool exception, ends in DisableAllDanger, which restores
 * gravity, punch force and body gravity.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

[assembly: MelonInfo(typeof(BlobzMod), "Blobz", "0.1.1", "Claude")]

public partial class BlobzMod : MelonMod
{
    /// <summary>
    /// Lines shown one per row on the Credits tab, 30 pixels apart.
    /// </summary>
    readonly string[] credits = new string[]
    {
        "most stuff by Claude.",
        "idea by @sampleuser.",
        "thats all you need to know"
    };

    /// <summary>
    /// Corner radius in pixels of the generated rounded textures and their nine-slice borders, also
    /// reused as the font size of several styles.
    /// </summary>
    const int Radius = 14;
    /// <summary>
    /// Top-left corner of the menu in GUI coordinates (origin at top left); changed by header drags
    /// and clamped to the screen on each draw.
    /// </summary>
    float winX = 60f, winY = 60f;
    /// <summary>
    /// Tab captions, indexed by the tab field; index 2 gets the red danger styles and the array
    /// must stay as long as tabWidths.
    /// </summary>
    readonly string[] tabNames = new string[] { "Credits", "Game", "Danger", "Items (BETA)", "Local-only" };
    /// <summary>
    /// Button captions paired by index with itemObjects, so both arrays must keep the same length
    /// and order.
    /// </summary>
    readonly string[] itemLabels = new string[] { "Ball Large", "Ball Small", "Traffic Cone", "Dumpster" };
    /// <summary>
    /// Exact GameObject names searched case-insensitively by Spawn; they differ from the button
    /// captions where the scene name differs.
    /// </summary>
    readonly string[] itemObjects = new string[] { "Ball Large", "Ball Small", "TrafficConeFlag", "dumpster" };
    /// <summary>
    /// Last speed chosen from the menu; ApplySpeed writes it back if the engine time scale drifts
    /// back to 1.
    /// </summary>
    float timeScale = 1f;
    /// <summary>
    /// Rigidbodies of the selected character, filled by SelectFlyTarget and driven by fly and god
    /// mode each physics step.
    /// </summary>
    readonly List<Rigidbody> flyBodies = new List<Rigidbody>();
    /// <summary>
    /// Instance IDs of flyBodies, so god mode's fling pass can skip the character's own parts in
    /// constant time.
    /// </summary>
    readonly HashSet<int> flyIds = new HashSet<int>();
    /// <summary>
    /// Each selected body's useGravity value before selection, keyed by instance ID, so release can
    /// put it back.
    /// </summary>
    readonly Dictionary<int, bool> origGravity = new Dictionary<int, bool>();
    /// <summary>
    /// Fly speed in units per second; holding Shift multiplies it by FlyBoost, giving 18.
    /// </summary>
    const float FlySpeed = 9f;
    const float FlyBoost = 2f;
    /// <summary>
    /// Grab pull gain and cap: velocity is distance-to-target times 12, limited to 40 units per
    /// second.
    /// </summary>
    const float GrabStrength = 12f, GrabMaxSpeed = 40f;
    /// <summary>
    /// God mode fling sphere radius around the character's centre, its launch speed, and the
    /// per-body seconds before the same body can be flung again.
    /// </summary>
    const float FlingRadius = 2.2f;
    const float FlingSpeed = 30f;
    const float FlingCooldown = 0.5f;
    /// <summary>
    /// Per-body time (Time.time based) before which god mode will not fling that body again, keyed
    /// by instance ID.
    /// </summary>
    readonly Dictionary<int, float> flingCooldown = new Dictionary<int, float>();

    /// <summary>
    /// One detection rule: the text read from a class member is compared with Value, and a match
    /// votes for Result.
    /// </summary>
    struct DetectRule
    {
        public string Class;
        public string Prop;
        public string Value;
        public PlayerDetected Result;
        public DetectRule(string cls, string prop, string value, PlayerDetected result)
        { Class = cls; Prop = prop; Value = value; Result = result; }
    }

    /// <summary>
    /// Rules checked in order by DetectPlayerState; an Online match returns at once, while Local
    /// needs every Local rule to match.
    /// </summary>
    readonly DetectRule[] rules = new DetectRule[]
    {
        new DetectRule("CoreNet.Utils.NetUtils", "IsLocalGame()", "False", PlayerDetected.InOnline),
        new DetectRule("CoreNet.Utils.NetUtils", "IsLocalGame()", "True",  PlayerDetected.InLocal)
    };

    /// <summary>
    /// Raw detection readout shown on the Game tab, rebuilt every half second by RefreshAutoDetect.
    /// </summary>
    string signalText = "";

    /// <summary>
    /// Type lookups by full class name; a failed lookup is stored as null so the assembly scan is
    /// not repeated.
    /// </summary>
    readonly Dictionary<string, Type> wrapCache = new Dictionary<string, Type>();
    /// <summary>
    /// Live wrapper instances found per class for property-based signals, dropped once the engine
    /// object is destroyed.
    /// </summary>
    readonly Dictionary<string, object> instCache = new Dictionary<string, object>();
    /// <summary>
    /// Earliest unscaled time at which a class with no cached instance may be searched for again.
    /// </summary>
    readonly Dictionary<string, float> nextScan = new Dictionary<string, float>();

    bool open;
    /// <summary>
    /// Set once the startup warning's Continue button is pressed; until then the menu shows only
    /// the warning.
    /// </summary>
    bool acknowledged;
    int tab;
    bool dragging;
    Vector2 dragOffset;

    /// <summary>
    /// Styles created lazily by BuildStyles on the first frame that draws anything, guarded by
    /// stylesReady.
    /// </summary>
    GUIStyle sWindow, sButton, sDangerButton, sYellowButton, sTab, sTabOn, sTabDanger, sTabDangerOn;
    GUIStyle sCenter, sSmall, sTitle, sClose, sWarn;
    bool stylesReady;
    /// <summary>
    /// Pixel widths of each tab button, by the same index as tabNames; they sum to 336, which
    /// DrawMain centres.
    /// </summary>
    readonly float[] tabWidths = new float[] { 62f, 48f, 58f, 92f, 76f };

    const float WinW = 380f, WinH = 340f;

    /// <summary>
    /// Set when OnGUI throws; it stops all drawing until the menu key is pressed again.
    /// </summary>
    bool guiFailed;
    bool showFps;
    float fps;
    /// <summary>
    /// One-shot flags so repeated failures in input and tools are logged only the first time.
    /// </summary>
    bool inputErrorLogged, dangerErrorLogged;
    string lastFailMsg;
    bool firstDrawLogged;

    /// <summary>
    /// Tool switches; gravitySaved and punchSaved mark that savedGravity and savedPunchForce hold
    /// values still to be restored.
    /// </summary>
    bool gravGun, flyOn, godOn, picking, lowGrav, gravitySaved;
    bool flingPunch, punchSaved;

    /// <summary>
    /// Punch multiplier read before Fling Punches first turned on, written back when it turns off.
    /// </summary>
    float savedPunchForce;
    /// <summary>
    /// Unscaled time of the next check that the game has not overwritten the boosted punch
    /// multiplier.
    /// </summary>
    float nextPunchCheck;
    const float FlingPunchMul = 10f;
    /// <summary>
    /// Reflected static punchForceMul property and optional ApplyUpdates method, bound once by
    /// BindPunchModifier.
    /// </summary>
    PropertyInfo punchProp;
    MethodInfo applyUpdates;
    static readonly Color BgBlue     = new Color(0.00f, 0.31f, 1.00f, 1f);
    static readonly Color BtnBlue    = new Color(0.20f, 0.46f, 1.00f, 1f);
    static readonly Color BtnHover   = new Color(0.35f, 0.58f, 1.00f, 1f);
    static readonly Color DangerBg    = new Color(0.75f, 0.12f, 0.12f, 1f);
    static readonly Color DangerHover = new Color(0.92f, 0.22f, 0.22f, 1f);
    static readonly Color YellowBtn    = new Color(0.95f, 0.78f, 0.10f, 1f);
    static readonly Color YellowBtnHover = new Color(1.00f, 0.88f, 0.32f, 1f);
    static readonly Color WarnYellow   = new Color(1.00f, 0.80f, 0.15f, 1f);
    static readonly Color TabIdle      = new Color(0.78f, 0.72f, 0.62f);
    static readonly Color TabDangerIdle= new Color(0.95f, 0.45f, 0.42f);
    static readonly Color TabDangerOn  = new Color(1.00f, 0.30f, 0.30f);
    /// <summary>
    /// Gravity vector used by Low Gravity, written into Physics.gravity every physics step while
    /// the tool is on.
    /// </summary>
    static readonly Vector3 LowGravity = new Vector3(0f, -3f, 0f);
    Vector3 savedGravity;

    /// <summary>
    /// Body held by the gravity gun and its distance along the mouse ray; null when nothing is
    /// held.
    /// </summary>
    Rigidbody grabRb;
    float grabDist;

    enum PlayerDetected { Unknown, InOnline, InLocal }
    /// <summary>
    /// Result of the latest detection; only InLocal unlocks the tools, and Unknown is the start
    /// state and the failure state.
    /// </summary>
    PlayerDetected playerDetected = PlayerDetected.Unknown;
    const string LocalHint = "Local games only.\n\nBlobz couldn't confirm this is a local game, so these tools are locked to keep online lobbies fair.";
    /// <summary>
    /// Unscaled time of the next detection pass, so reflection runs at most twice a second.
    /// </summary>
    float nextAutoCheck;
    bool autoErrLogged;

    /// <summary>
    /// Cursor lock and visibility captured when the menu opens, so closing it can put them back.
    /// </summary>
    bool cursorSaved;
    bool savedVisible;
    CursorLockMode savedLock;
    bool cursorErrLogged, clipErrLogged;

    /// <summary>
    /// Win32 call; passing a zero pointer removes any rectangle the cursor is confined to.
    /// </summary>
    [DllImport("user32.dll", SetLastError = false)]
    static extern bool ClipCursor(IntPtr lpRect);

    /// <summary>
    /// True while a speed other than 1 is chosen, which keeps ApplySpeed enforcing it.
    /// </summary>
    bool speedSet;

    public override void OnInitializeMelon()
    {
        LoggerInstance.Msg("Blobz 0.1.1 loaded. Press F2 (or Insert).");
    }

    bool ManualLocal()
    {
        // Dev override currently disabled. Full auto-detect required.
        return false;
    }

    /// <summary>
    /// Single gate for every tool: true when detection says local, or when the override in
    /// ManualLocal reports true.
    /// </summary>
    bool FeaturesUnlocked()
    {
        return playerDetected == PlayerDetected.InLocal || ManualLocal();
    }

    /// <summary>
    /// Name used by all tool code paths; it forwards to FeaturesUnlocked so both stay in agreement.
    /// </summary>
    bool IsLocalGame()
    {
        return FeaturesUnlocked();
    }

    /// <summary>
    /// Text for the Mode line on the Game tab, checked in the same order as the unlock gate so the
    /// label matches the real state.
    /// </summary>
    string LocalSource()
    {
        if (playerDetected == PlayerDetected.InLocal) return "Local (auto-detected) - unlocked";
        if (ManualLocal()) return "Local (dev override) - unlocked";
        if (playerDetected == PlayerDetected.InOnline) return "Online - locked";
        return "Not detected - locked";
    }

    /// <summary>
    /// Evaluates rules in order. With the shown rules, IsLocalGame() reading "False" gives InOnline
    /// at once; reading "True" makes the only Local rule match, so anyLocal and allLocal are both
    /// true and InLocal results. If the class or method is missing the read is null, nothing
    /// matches, and Unknown results. Comparison ignores case because bool.ToString gives "True" and
    /// "False".
    /// </summary>
    PlayerDetected DetectPlayerState()
    {
        bool anyLocal = false;
        bool allLocal = true; // vacuously true if no Local-rules exist
        foreach (DetectRule r in rules)
        {
            // Null means the class, member or instance could not be found; such a read never
            // matches a rule.
            string v = ReadSignal(r.Class, r.Prop);
            bool match = v != null && string.Equals(v, r.Value, StringComparison.OrdinalIgnoreCase);

            if (r.Result == PlayerDetected.InOnline)
            {
                if (match) return PlayerDetected.InOnline;
                continue;
            }
            if (r.Result == PlayerDetected.InLocal)
            {
                anyLocal = true;
                if (!match) allLocal = false;
            }
        }

        // Local needs at least one Local rule and all of them matching; anything else, including
        // no signals at all, stays Unknown and locked.
        if (anyLocal && allLocal) return PlayerDetected.InLocal;
        return PlayerDetected.Unknown;
    }

    /// <summary>
    /// Splits at the last dot into namespace and name, so "CoreNet.Utils.NetUtils" searches
    /// namespace "CoreNet.Utils" for "NetUtils"; a name without dots gets an empty namespace.
    /// </summary>
    Type GetWrapper(string fullClass)
    {
        Type t;
        if (wrapCache.TryGetValue(fullClass, out t)) return t;
        int dot = fullClass.LastIndexOf('.');
        string ns = dot >= 0 ? fullClass.Substring(0, dot) : "";
        string nm = dot >= 0 ? fullClass.Substring(dot + 1) : fullClass;
        t = FindWrapperType(ns, nm);
        // A null result is cached too, so a missing type costs one assembly scan per name, not one
        // per call.
        wrapCache[fullClass] = t;
        return t;
    }

    /// <summary>
    /// Calls a parameterless static method by name and returns its value as text, "null" for a null
    /// return, or null if the type or method is missing.
    /// </summary>
    string CallStatic(string fullClass, string method)
    {
        Type w = GetWrapper(fullClass);
        if (w == null) return null;
        BindingFlags f = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        // Type.EmptyTypes selects only the overload with no parameters, so overloads with
        // arguments are ignored.
        MethodInfo m = w.GetMethod(method, f, null, Type.EmptyTypes, null);
        if (m == null) return null;
        object v = m.Invoke(null, null);
        return v != null ? v.ToString() : "null";
    }

    /// <summary>
    /// A member written with a trailing "()" is treated as a static method call; otherwise it is a
    /// property read from a cached live instance, whose getter may be static or instance.
    /// </summary>
    string ReadSignal(string fullClass, string prop)
    {
        if (prop.EndsWith("()"))
            return CallStatic(fullClass, prop.Substring(0, prop.Length - 2));

        object inst;
        // Reuses the cached instance only while its engine object still exists; otherwise the
        // cache entry is dropped before any rescan.
        if (!(instCache.TryGetValue(fullClass, out inst) && IsAlive(inst)))
        {
            inst = null;
            instCache.Remove(fullClass);
            float next;
            // Rescans at most once every 2 unscaled seconds per class; the next time is set before
            // searching, so a failed search also waits.
            if (!nextScan.TryGetValue(fullClass, out next) || Time.unscaledTime >= next)
            {
                nextScan[fullClass] = Time.unscaledTime + 2f;
                inst = FindFirstInstance(fullClass);
                if (inst != null) instCache[fullClass] = inst;
            }
        }
        if (inst == null) return null;

        BindingFlags f = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        PropertyInfo p = inst.GetType().GetProperty(prop, f);
        if (p == null || !p.CanRead) return null;
        MethodInfo g = p.GetGetMethod(true);
        // Static getters are invoked with a null target, instance getters with the found object.
        object v = p.GetValue((g != null && g.IsStatic) ? null : inst);
        return v != null ? v.ToString() : "null";
    }

    static bool IsAlive(object inst)
    {
        // The engine's own != treats a destroyed object as null, so a stale cache entry fails.
        UnityEngine.Object o = inst as UnityEngine.Object;
        return o != null;
    }

    /// <summary>
    /// Finds any loaded object of the class through the engine, including inactive ones, and wraps
    /// the first one's native pointer in the managed wrapper type.
    /// </summary>
    object FindFirstInstance(string fullClass)
    {
        int dot = fullClass.LastIndexOf('.');
        string ns = dot >= 0 ? fullClass.Substring(0, dot) : "";
        string nm = dot >= 0 ? fullClass.Substring(dot + 1) : fullClass;
        Type w;
        if (!wrapCache.TryGetValue(fullClass, out w))
        {
            w = FindWrapperType(ns, nm);
            wrapCache[fullClass] = w;
        }
        if (w == null) return null;
        // Il2CppType.From turns the managed wrapper type into the engine's runtime type that the
        // search needs.
        Il2CppReferenceArray<UnityEngine.Object> objs = Resources.FindObjectsOfTypeAll(Il2CppType.From(w));
        if (objs == null || objs.Length == 0) return null;
        // The wrapper is built with its pointer constructor, so it refers to the same native
        // object rather than a new one.
        return Activator.CreateInstance(w, objs[0].Pointer);
    }

    /// <summary>
    /// Runs at most every 0.5 unscaled seconds, so the check keeps its pace whatever game speed is
    /// set.
    /// </summary>
    void RefreshAutoDetect()
    {
        if (Time.unscaledTime < nextAutoCheck) return;
        nextAutoCheck = Time.unscaledTime + 0.5f;
        try
        {
            // Text only, for the Game tab; a failure here shows a fixed message and does not
            // affect detection.
            signalText = "IsLocalGame()=" + (ReadSignal("CoreNet.Utils.NetUtils", "IsLocalGame()") ?? "n/a") +
                         "  IsLocalServerGame()=" + (ReadSignal("CoreNet.Utils.NetUtils", "IsLocalServerGame()") ?? "n/a");
        }
        catch { signalText = "signals unavailable"; }

        PlayerDetected s;
        // A throwing detection counts as Unknown, which keeps the tools locked.
        try { s = DetectPlayerState(); }
        catch (Exception e)
        {
            s = PlayerDetected.Unknown;
            if (!autoErrLogged) { autoErrLogged = true; LoggerInstance.Warning("Player detection failed (features stay locked): " + e.Message); }
        }

        // Acts only on a change of state, so logging and shutdown happen once per transition
        // rather than every pass.
        if (s != playerDetected)
        {
            playerDetected = s;
            LoggerInstance.Msg("PlayerDetected = " + s + (FeaturesUnlocked() ? " -> features UNLOCKED" : " -> features LOCKED"));
            // Leaving the local state turns every tool off and restores what they changed.
            if (!FeaturesUnlocked()) DisableAllDanger();
        }
    }

    public override void OnUpdate()
    {
        try
        {
            // Keyboard.current is null when no keyboard is present, so the toggle is skipped that
            // frame.
            Keyboard kb = Keyboard.current;
            if (kb != null)
            {
                if (kb.f2Key.wasPressedThisFrame || kb.insertKey.wasPressedThisFrame)
                {
                    open = !open;
                    // Reopening the menu clears a previous GUI failure, which is how drawing is
                    // retried.
                    guiFailed = false;
                    LoggerInstance.Msg("Menu " + (open ? "opened" : "closed") + " (F2 / Insert)");
                }
            }
        }
        catch (Exception e)
        {
            if (!inputErrorLogged) { inputErrorLogged = true; LoggerInstance.Error("Input read failed: " + e.Message); }
        }

        // Exponential moving average of frame rate: at 60 shown and a 0.02 s frame (50 fps) it
        // becomes 60 + (50 - 60) * 0.1 = 59. The 0.0001 floor stops a zero delta from dividing by
        // zero.
        fps = Mathf.Lerp(fps, 1f / Mathf.Max(Time.unscaledDeltaTime, 0.0001f), 0.1f);
        UpdateCursor();
        ApplySpeed();
        RefreshAutoDetect();
        // Runs inside the guard so any exception in picking or grabbing turns all tools off
        // instead of repeating every frame.
        SafeDanger(HandleMouse);
    }

    /// <summary>
    /// Called from Update, LateUpdate and OnGUI repaint, so while the menu is open any lock or hide
    /// applied elsewhere between those callbacks is undone again.
    /// </summary>
    void UpdateCursor()
    {
        if (open)
        {
            try
            {
                // Captures the game's cursor state only on the first open frame, so later frames
                // do not save the menu's own unlocked state.
                if (!cursorSaved) { savedLock = Cursor.lockState; savedVisible = Cursor.visible; cursorSaved = true; }
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            catch (Exception e) { if (!cursorErrLogged) { cursorErrLogged = true; LoggerInstance.Warning("Cursor.lockState failed: " + e.Message); } }

            try { ClipCursor(IntPtr.Zero); }
            catch (Exception e) { if (!clipErrLogged) { clipErrLogged = true; LoggerInstance.Warning("ClipCursor failed: " + e.Message); } }
        }
        else if (cursorSaved)
        {
            // Restores once on close; cursorSaved going false means the next open captures a fresh
            // state.
            try { Cursor.lockState = savedLock; Cursor.visible = savedVisible; } catch { }
            cursorSaved = false;
        }
    }

    public override void OnLateUpdate()
    {
        UpdateCursor();
        ApplySpeed();
    }

    /// <summary>
    /// Sets both the stored and the engine time scale; speedSet stays true for any value other than
    /// 1.
    /// </summary>
    void SetSpeed(float v)
    {
        try { timeScale = v; Time.timeScale = v; speedSet = (!Mathf.Approximately(v, 1f)); LoggerInstance.Msg("Speed -> " + v + "x (Time.timeScale now reads " + Time.timeScale + ")"); }
        catch (Exception e) { LoggerInstance.Warning("Setting speed failed: " + e.Message); }
    }

    /// <summary>
    /// Puts the chosen speed back only if the engine scale reads 1 while a different speed is
    /// chosen; other values, such as 0, are left untouched.
    /// </summary>
    void ApplySpeed()
    {
        if (!speedSet) return;
        try { if (Mathf.Approximately(Time.timeScale, 1f) && !Mathf.Approximately(timeScale, 1f)) Time.timeScale = timeScale; } catch { }
    }

    /// <summary>
    /// Reads the namespace and class name directly from the native object's class, which names the
    /// game's own class rather than the managed wrapper's.
    /// </summary>
    static string IlClassName(MonoBehaviour o, out string ns)
    {
        IntPtr klass = IL2CPP.il2cpp_object_get_class(o.Pointer);
        ns = Marshal.PtrToStringAnsi(IL2CPP.il2cpp_class_get_namespace(klass)) ?? "";
        return Marshal.PtrToStringAnsi(IL2CPP.il2cpp_class_get_name(klass)) ?? "";
    }

    /// <summary>
    /// Tries the plain full name first, then the same name with an "Il2Cpp" prefix, in each loaded
    /// assembly; the first hit wins and assemblies that throw are skipped.
    /// </summary>
    static Type FindWrapperType(string ns, string name)
    {
        string fq = ns.Length > 0 ? ns + "." + name : name;
        string il2 = "Il2Cpp" + fq;
        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            try
            {
                Type t = asm.GetType(fq, false);
                if (t == null) t = asm.GetType(il2, false);
                if (t != null) return t;
            }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// Logs up to 24 readable bool, int, float, string or enum properties declared on the class,
    /// using the sample object for instance ones.
    /// </summary>
    void DumpProperties(string ns, string name, MonoBehaviour sample)
    {
        try
        {
            Type t = FindWrapperType(ns, name);
            if (t == null) { LoggerInstance.Msg("  (" + name + ": wrapper type not found)"); return; }
            object inst = null;
            // If the wrapper cannot be built from the pointer, only static properties are logged.
            try { inst = Activator.CreateInstance(t, sample.Pointer); } catch { }
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            int shown = 0;
            foreach (PropertyInfo p in t.GetProperties(flags))
            {
                Type pt = p.PropertyType;
                if (pt != typeof(bool) && pt != typeof(int) && pt != typeof(float) && pt != typeof(string) && !pt.IsEnum) continue;
                if (!p.CanRead) continue;
                if (p.GetIndexParameters().Length > 0) continue;
                if (p.Name.IndexOf("drawInspector", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                MethodInfo gm = p.GetGetMethod(true);
                bool isStatic = gm != null && gm.IsStatic;
                if (!isStatic && inst == null) continue;
                object v;
                // A getter that throws skips only that property.
                try { v = isStatic ? p.GetValue(null) : p.GetValue(inst); } catch { continue; }
                LoggerInstance.Msg("  " + (ns.Length > 0 ? ns + "." : "") + name + "." + p.Name + (isStatic ? " (static)" : "") + " = " + (v != null ? v.ToString() : null));
                shown++;
                if (shown >= 24) break;
            }
        }
        catch { }
    }

    /// <summary>
    /// Logs up to 40 methods declared on the class with their parameter counts; property accessors
    /// and other special-name methods are skipped.
    /// </summary>
    void DumpMethods(string ns, string name)
    {
        try
        {
            Type t = FindWrapperType(ns, name);
            if (t == null) return;
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            string fq = (ns.Length > 0 ? ns + "." : "") + name;
            int shown = 0;
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.IsSpecialName) continue;
                LoggerInstance.Msg("  method " + fq + "." + m.Name + "(" + m.GetParameters().Length + ")" + (m.IsStatic ? " (static)" : ""));
                shown++;
                if (shown >= 40) break;
            }
        }
        catch { }
    }

    /// <summary>
    /// Logs scenes, root objects and game classes to the MelonLoader log in three separately
    /// guarded sections, so one failing section does not stop the others.
    /// </summary>
    void DumpInfo()
    {
        LoggerInstance.Msg("=== Blobz dump start ===");
        try
        {
            LoggerInstance.Msg("Scenes loaded: " + SceneManager.sceneCount + ", active: '" + SceneManager.GetActiveScene().name + "'");
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene s = SceneManager.GetSceneAt(i);
                LoggerInstance.Msg("Scene " + i + ": '" + s.name + "' loaded=" + s.isLoaded);
            }
            LoggerInstance.Msg("timeScale=" + Time.timeScale + " fixedDeltaTime=" + Time.fixedDeltaTime);
        }
        catch (Exception e) { LoggerInstance.Warning("Dump (scenes) failed: " + e.Message); }

        try
        {
            // Lists up to 80 objects that belong to a scene and have no parent; prefabs and assets
            // fail the scene check.
            int rootCount = 0;
            GameObject[] all = Resources.FindObjectsOfTypeAll<GameObject>();
            foreach (GameObject go in all)
            {
                if (go == null) continue;
                if (!go.scene.IsValid()) continue;
                if (go.transform.parent != null) continue;
                LoggerInstance.Msg("Root: " + go.name);
                rootCount++;
                if (rootCount >= 80) break;
            }
        }
        catch (Exception e) { LoggerInstance.Warning("Dump (roots) failed: " + e.Message); }

        try
        {
            string[] hot = new string[] { "network", "corenet", "online", "lobby", "steam", "session", "connect", "multi", "match", "mode", "local", "player", "member", "platform", "playing", "client", "server" };
            string[] mgrHints = new string[] { "scenemanager", "levelmanager", "restart", "matchmanager", "gamemanager", "gamemode" };
            SortedDictionary<string, int> counts = new SortedDictionary<string, int>();
            Dictionary<string, MonoBehaviour> sample = new Dictionary<string, MonoBehaviour>();
            int total = 0;
            // Counts game classes by native full name, skipping engine, text, loader, interop and
            // system namespaces, and keeps the first object seen as a sample.
            MonoBehaviour[] all = Resources.FindObjectsOfTypeAll<MonoBehaviour>();
            foreach (MonoBehaviour o in all)
            {
                if (o == null) continue;
                total++;
                string ns;
                string cls;
                try { cls = IlClassName(o, out ns); } catch { continue; }
                if (ns.StartsWith("UnityEngine") || ns.StartsWith("Unity") || ns.StartsWith("TMPro") || ns.StartsWith("MelonLoader") || ns.StartsWith("Il2Cpp") || ns.StartsWith("System")) continue;
                string full = ns.Length > 0 ? ns + "." + cls : cls;
                int c;
                counts.TryGetValue(full, out c);
                counts[full] = c + 1;
                if (!sample.ContainsKey(full)) sample[full] = o;
            }
            LoggerInstance.Msg("MonoBehaviours total=" + total + ", distinct game classes=" + counts.Count);
            int dumped = 0;
            // The sorted dictionary makes the class list alphabetical; it stops after 600 entries.
            foreach (KeyValuePair<string, int> kv in counts)
            {
                LoggerInstance.Msg("Class: " + kv.Key + " x" + kv.Value);
                dumped++;
                if (dumped >= 600) { LoggerInstance.Msg("(class list truncated)"); break; }
            }
            // Class names containing a manager hint get their methods logged; names containing a
            // network or player hint get their simple properties logged. A class can match both
            // lists.
            foreach (KeyValuePair<string, MonoBehaviour> kv in sample)
            {
                string low = kv.Key.ToLowerInvariant();
                int lastDot = kv.Key.LastIndexOf('.');
                string ns = lastDot >= 0 ? kv.Key.Substring(0, lastDot) : "";
                string nm = lastDot >= 0 ? kv.Key.Substring(lastDot + 1) : kv.Key;
                foreach (string hint in mgrHints)
                {
                    if (low.Contains(hint)) { DumpMethods(ns, nm); break; }
                }
                bool isHot = false;
                foreach (string h in hot) if (low.Contains(h)) { isHot = true; break; }
                if (isHot) DumpProperties(ns, nm, kv.Value);
            }
        }
        catch (Exception e) { LoggerInstance.Warning("Dump (classes) failed: " + e.Message); }
        LoggerInstance.Msg("=== Blobz dump end ===");
    }

    /// <summary>
    /// Physics work runs in the fixed step so set velocities and gravity line up with the physics
    /// simulation.
    /// </summary>
    public override void OnFixedUpdate()
    {
        SafeDanger(DangerPhysics);
    }

    void SafeDanger(Action a)
    {
        try { a(); }
        catch (Exception e)
        {
            if (!dangerErrorLogged) { dangerErrorLogged = true; LoggerInstance.Error("Danger tools failed and were turned off: " + e); }
            DisableAllDanger();
        }
    }

    /// <summary>
    /// Mouse positions from the Input System start at the bottom left while GUI rects start at the
    /// top left, so y is flipped: at screen height 1080 a mouse y of 1000 becomes 80, inside a
    /// window spanning 60 to 400.
    /// </summary>
    bool MouseOverMenu(Vector2 mouse)
    {
        if (!open) return false;
        Rect win = new Rect(winX, winY, WinW, WinH);
        return win.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
    }

    /// <summary>
    /// Reads clicks and scroll each frame and only records targets; DangerPhysics applies the
    /// forces in the fixed step.
    /// </summary>
    void HandleMouse()
    {
        if (!IsLocalGame())
        {
            // Locked state turns the tools off; fling punches and low gravity are not checked
            // here, but RefreshAutoDetect's lock transition resets them.
            if (gravGun || flyOn || godOn) DisableAllDanger();
            return;
        }

        Mouse mouse = Mouse.current;
        Camera cam = Camera.main;
        if (mouse == null || cam == null) return;

        Vector2 mp = mouse.position.ReadValue();
        bool overMenu = MouseOverMenu(mp);
        // Ray from the camera through the mouse; z of 0 is enough for ScreenPointToRay's origin on
        // the near plane.
        Ray ray = cam.ScreenPointToRay(new Vector3(mp.x, mp.y, 0f));

        // Picking takes priority: a click on any rigidbody within 500 units selects its character,
        // and the return stops the same click from also grabbing.
        if (picking && mouse.leftButton.wasPressedThisFrame && !overMenu)
        {
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 500f) && hit.rigidbody != null)
            {
                SelectFlyTarget(hit.rigidbody);
                picking = false;
            }
            // A miss keeps picking on, so the user can click again.
            return;
        }

        if (gravGun)
        {
            // A new grab starts only when nothing is held, and clicks over the menu are ignored.
            if (mouse.leftButton.wasPressedThisFrame && !overMenu && grabRb == null)
            {
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 500f) && hit.rigidbody != null)
                {
                    grabRb = hit.rigidbody;
                    grabDist = hit.distance;
                }
            }
            if (grabRb != null)
            {
                // Scroll adjusts the hold distance by 0.01 per scroll unit, kept between 1 and 60
                // units; releasing the button drops the body.
                grabDist = Mathf.Clamp(grabDist + mouse.scroll.ReadValue().y * 0.01f, 1f, 60f);
                if (!mouse.leftButton.isPressed) grabRb = null;
            }
        }
    }

    /// <summary>
    /// Turns tool flags into physics each fixed step: gravity and punch overrides, then the grab,
    /// then fly, then god mode flings.
    /// </summary>
    void DangerPhysics()
    {
        if (!IsLocalGame()) return;

        // Re-applied every step so the game cannot keep its own gravity while Low Gravity is on.
        if (lowGrav) Physics.gravity = LowGravity;
        if (flingPunch) EnforceFlingPunch();

        Camera cam = Camera.main;
        Mouse mouse = Mouse.current;

        if (gravGun && grabRb != null && cam != null && mouse != null)
        {
            Vector2 mp = mouse.position.ReadValue();
            Ray ray = cam.ScreenPointToRay(new Vector3(mp.x, mp.y, 0f));
            // Pulls the held body toward the point grabDist along the mouse ray: 2 units away
            // gives 24 units per second, 5 units gives 60 which is capped to 40.
            Vector3 target = ray.GetPoint(grabDist);
            Vector3 dir = target - grabRb.position;
            grabRb.velocity = Vector3.ClampMagnitude(dir * GrabStrength, GrabMaxSpeed);
        }

        if (flyOn || godOn)
        {
            if (flyBodies.Count > 0)
            {
                // Destroyed bodies are pruned; if none remain, selection state is cleared and
                // picking restarts so the user can choose again.
                flyBodies.RemoveAll(delegate(Rigidbody b) { return b == null; });
                if (flyBodies.Count == 0)
                {
                    flyIds.Clear();
                    origGravity.Clear();
                    picking = true;
                    return;
                }

                Keyboard kb = Keyboard.current;
                if (kb != null && cam != null)
                {
                    // Camera axes are flattened and renormalised so W and S move level even when
                    // the camera tilts.
                    Vector3 fwd = cam.transform.forward; fwd.y = 0f; fwd.Normalize();
                    Vector3 right = cam.transform.right; right.y = 0f; right.Normalize();
                    Vector3 input = Vector3.zero;
                    if (kb.wKey.isPressed) input += fwd;
                    if (kb.sKey.isPressed) input -= fwd;
                    if (kb.dKey.isPressed) input += right;
                    if (kb.aKey.isPressed) input -= right;
                    if (kb.spaceKey.isPressed) input += Vector3.up;
                    if (kb.leftCtrlKey.isPressed) input -= Vector3.up;
                    float mag = FlySpeed * (kb.leftShiftKey.isPressed ? FlyBoost : 1f);
                    // Normalising the combined input keeps diagonals at the same speed; with no
                    // keys held velocity is zero, and since gravity is off the bodies hover.
                    Vector3 vel = input.sqrMagnitude > 0f ? input.normalized * mag : Vector3.zero;
                    // Every body in the character gets the same velocity so the ragdoll moves as
                    // one piece.
                    foreach (Rigidbody b in flyBodies) b.velocity = vel;
                }
            }
        }

        // God mode flings other bodies near the average position of the selected character's
        // parts.
        if (godOn && flyBodies.Count > 0)
        {
            Vector3 center = Vector3.zero;
            foreach (Rigidbody b in flyBodies) center += b.position;
            center /= flyBodies.Count;

            float now = Time.time;
            Il2CppArrayBase<Collider> hits = Physics.OverlapSphere(center, FlingRadius);
            foreach (Collider c in hits)
            {
                Rigidbody rb = c.attachedRigidbody;
                if (rb == null) continue;
                int id = rb.GetInstanceID();
                // The character's own parts are skipped so it does not fling itself.
                if (flyIds.Contains(id)) continue;
                float cd;
                // A body still inside its 0.5 s cooldown is left alone, otherwise it would be
                // relaunched every physics step it stays in range.
                if (flingCooldown.TryGetValue(id, out cd) && now < cd) continue;
                flingCooldown[id] = now + FlingCooldown;

                Vector3 dir = rb.position - center;
                // Adds 0.3 upward before normalising so flings lift targets as well as push them,
                // at a fixed 30 units per second.
                dir.y += 0.3f;
                rb.velocity = dir.normalized * FlingSpeed;
            }
        }
    }

    /// <summary>
    /// Collects the character around a clicked body by treating every active joint as a two-way
    /// link between its body and its connected body, then walking outward breadth-first from the
    /// start, up to 64 bodies.
    /// </summary>
    List<Rigidbody> BuildRagdoll(Rigidbody start)
    {
        Dictionary<int, Rigidbody> bodies = new Dictionary<int, Rigidbody>();
        Dictionary<int, List<int>> adj = new Dictionary<int, List<int>>();

        Joint[] joints = UnityEngine.Object.FindObjectsOfType<Joint>();
        foreach (Joint j in joints)
        {
            Rigidbody a = j.GetComponent<Rigidbody>();
            Rigidbody b = j.connectedBody;
            // Joints without a rigidbody on either end do not connect anything and are skipped.
            if (a == null || b == null) continue;
            int ia = a.GetInstanceID();
            int ib = b.GetInstanceID();
            bodies[ia] = a;
            bodies[ib] = b;
            if (!adj.ContainsKey(ia)) adj[ia] = new List<int>();
            if (!adj.ContainsKey(ib)) adj[ib] = new List<int>();
            adj[ia].Add(ib);
            adj[ib].Add(ia);
        }

        List<Rigidbody> result = new List<Rigidbody>();
        HashSet<int> seen = new HashSet<int>();
        Queue<int> q = new Queue<int>();

        int startId = start.GetInstanceID();
        // Ensures the start body can be looked up even when no joint touches it; then the result
        // is just that one body.
        bodies[startId] = start;
        q.Enqueue(startId);
        seen.Add(startId);

        while (q.Count > 0 && result.Count < 64)
        {
            int id = q.Dequeue();
            result.Add(bodies[id]);
            List<int> nb;
            if (adj.TryGetValue(id, out nb))
            {
                foreach (int n in nb)
                {
                    // HashSet.Add returns false for bodies already seen, so each body is queued
                    // once even with loops in the joint graph.
                    if (seen.Add(n)) q.Enqueue(n);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Releases any earlier selection first so its bodies get their original gravity back before
    /// the new ones are recorded.
    /// </summary>
    void SelectFlyTarget(Rigidbody hit)
    {
        ReleaseFlyTarget();
        flyBodies.AddRange(BuildRagdoll(hit));
        foreach (Rigidbody b in flyBodies)
        {
            int id = b.GetInstanceID();
            flyIds.Add(id);
            // Saves each body's gravity flag before turning it off, so release can restore the
            // exact earlier value.
            origGravity[id] = b.useGravity;
            b.useGravity = false;
        }
        LoggerInstance.Msg("Selected character with " + flyBodies.Count + " bodies.");
    }

    void ReleaseFlyTarget()
    {
        foreach (Rigidbody b in flyBodies)
        {
            if (b == null) continue;
            bool og;
            // Bodies without a saved entry fall back to gravity on.
            b.useGravity = origGravity.TryGetValue(b.GetInstanceID(), out og) ? og : true;
        }
        flyBodies.Clear();
        flyIds.Clear();
        origGravity.Clear();
        flingCooldown.Clear();
    }

    /// <summary>
    /// Binds the static punchForceMul property once and caches it; ApplyUpdates is optional and
    /// only called if found.
    /// </summary>
    bool BindPunchModifier()
    {
        if (punchProp != null) return true;
        Type w = GetWrapper("GB.Game.Gameplay.GameplayModifiers");
        if (w == null) { LoggerInstance.Warning("Fling Punches: GameplayModifiers not found."); return false; }
        BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        punchProp = w.GetProperty("punchForceMul", f);
        applyUpdates = w.GetMethod("ApplyUpdates", f, null, Type.EmptyTypes, null);
        if (punchProp == null) { LoggerInstance.Warning("Fling Punches: punchForceMul not found."); return false; }
        return true;
    }

    void SetFlingPunches(bool on)
    {
        try
        {
            // Turning off with nothing on and nothing saved returns before any reflection, so
            // repeated shutdowns do no lookup and log no warning.
            if (!on && !flingPunch && !punchSaved) return;
            if (!BindPunchModifier()) { flingPunch = false; return; }

            if (on)
            {
                if (!punchSaved)
                {
                    // The original multiplier is saved only the first time, so re-enabling never
                    // records the boosted value as the original.
                    savedPunchForce = (float)punchProp.GetValue(null);
                    punchSaved = true;
                }
                punchProp.SetValue(null, FlingPunchMul);
                flingPunch = true;
            }
            else
            {
                flingPunch = false;
                if (punchSaved)
                {
                    punchProp.SetValue(null, savedPunchForce);
                    punchSaved = false;
                }
            }

            // After changing the multiplier, the game's ApplyUpdates is called when present.
            if (applyUpdates != null) applyUpdates.Invoke(null, null);
            LoggerInstance.Msg("Fling Punches " + (on ? "ON" : "OFF") + " (punchForceMul " + (on ? FlingPunchMul : savedPunchForce) + ")");
        }
        catch (Exception e)
        {
            flingPunch = false;
            LoggerInstance.Warning("Fling Punches failed: " + (e.InnerException != null ? e.InnerException.Message : e.Message));
        }
    }

    /// <summary>
    /// Every 0.5 unscaled seconds, writes the boosted multiplier back if the game has changed it.
    /// </summary>
    void EnforceFlingPunch()
    {
        if (Time.unscaledTime < nextPunchCheck) return;
        nextPunchCheck = Time.unscaledTime + 0.5f;
        if (punchProp == null) return;
        if (!Mathf.Approximately((float)punchProp.GetValue(null), FlingPunchMul))
        {
            punchProp.SetValue(null, FlingPunchMul);
            if (applyUpdates != null) applyUpdates.Invoke(null, null);
        }
    }

    /// <summary>
    /// Saves the game's gravity only on the first enable, and restores it only if a saved value
    /// exists.
    /// </summary>
    void SetLowGravity(bool on)
    {
        try
        {
            if (on)
            {
                if (!gravitySaved) { savedGravity = Physics.gravity; gravitySaved = true; }
                lowGrav = true;
                Physics.gravity = LowGravity;
            }
            else
            {
                lowGrav = false;
                if (gravitySaved) { Physics.gravity = savedGravity; gravitySaved = false; }
            }
        }
        catch (Exception e) { lowGrav = false; LoggerInstance.Warning("Low Gravity failed: " + e.Message); }
    }

    /// <summary>
    /// Turning the gun off also drops any held body.
    /// </summary>
    void SetGravGun(bool on)
    {
        gravGun = on;
        if (!on) grabRb = null;
    }

    void SetFly(bool on)
    {
        flyOn = on;
        AfterFlyToggle();
    }

    void SetGod(bool on)
    {
        godOn = on;
        AfterFlyToggle();
    }

    /// <summary>
    /// Fly and god mode share one selected character; the selection is kept while either is on and
    /// released only when both are off.
    /// </summary>
    void AfterFlyToggle()
    {
        if (flyOn || godOn)
        {
            // Asks for a character only when none is selected, so switching between fly and god
            // mode keeps the current one.
            if (flyBodies.Count == 0) picking = true;
        }
        else
        {
            picking = false;
            ReleaseFlyTarget();
        }
    }

    /// <summary>
    /// Turns every tool off and puts back gravity, punch force and body gravity; called on lock
    /// transitions and after any tool exception.
    /// </summary>
    void DisableAllDanger()
    {
        SetLowGravity(false);
        SetFlingPunches(false);
        gravGun = false; flyOn = false; godOn = false; picking = false;
        grabRb = null;
        ReleaseFlyTarget();
    }

    public override void OnGUI()
    {
        try
        {
            Event trigger = Event.current;
            // Also re-applies the cursor on the repaint event, the last callback of the frame.
            if (open && trigger != null && trigger.type == EventType.Repaint)
                UpdateCursor();
        }
        catch { }

        if (guiFailed) return;
        try
        {
            // The FPS label and picking prompt appear even with the menu closed, so styles are
            // built for them too.
            if (showFps || picking) BuildStyles();

            if (showFps) GUI.Label(new Rect(10, 10, 140, 24), "FPS: " + Mathf.RoundToInt(fps), sTitle);

            if (picking)
                GUI.Label(new Rect(Screen.width / 2f - 200f, 40f, 400f, 30f), "Click your character to select it", sCenter);

            if (!open) return;

            BuildStyles();
            DrawMenu();
            if (!firstDrawLogged) { firstDrawLogged = true; LoggerInstance.Msg("Menu drew successfully."); }
        }
        catch (Exception e)
        {
            // Any drawing exception closes the menu and stops drawing; the error is logged only
            // when its message differs from the last one.
            guiFailed = true; open = false;
            string msg = e.Message;
            if (msg != lastFailMsg) { lastFailMsg = msg; LoggerInstance.Error("Blobz GUI failed (press F2 to retry): " + e); }
        }
    }

    void DrawMenu()
    {
        // Keeps the whole window on screen; Max(0) keeps the range valid when the screen is
        // smaller than the window.
        winX = Mathf.Clamp(winX, 0f, Mathf.Max(0f, Screen.width - WinW));
        winY = Mathf.Clamp(winY, 0f, Mathf.Max(0f, Screen.height - WinH));

        // The drag area is the top 30 pixels minus 36 on the right, so clicks on the close button
        // are not taken as drags.
        Rect header = new Rect(winX, winY, WinW - 36f, 30f);
        Rect closeBtn = new Rect(winX + WinW - 32f, winY + 5f, 24f, 22f);

        Event e = Event.current;
        if (e != null)
        {
            if (e.type == EventType.MouseDown && header.Contains(e.mousePosition))
            {
                dragging = true;
                // Stores where inside the window the press landed, so the window moves without
                // jumping to the cursor.
                dragOffset = new Vector2(e.mousePosition.x - winX, e.mousePosition.y - winY);
                // Using the event stops other controls from also reacting to the same mouse press
                // or drag.
                e.Use();
            }
            else if (dragging && e.type == EventType.MouseDrag)
            {
                winX = e.mousePosition.x - dragOffset.x;
                winY = e.mousePosition.y - dragOffset.y;
                e.Use();
            }
            else if (e.type == EventType.MouseUp)
            {
                // Any mouse-up ends the drag, even outside the header.
                dragging = false;
            }
        }

        GUI.Box(new Rect(winX, winY, WinW, WinH), GUIContent.none, sWindow);
        GUI.Label(new Rect(winX + 12f, winY + 6f, 200f, 20f), "Blobz", sTitle);
        if (GUI.Button(closeBtn, "X", sClose)) open = false;

        float X = winX + 16f;
        float Y = winY + 36f;
        float W = WinW - 32f;

        if (!acknowledged)
        {
            DrawWarning(X, Y, W);
            return;
        }

        DrawMain(X, Y, W);
    }

    void DrawWarning(float X, float Y, float W)
    {
        GUI.Label(new Rect(X, Y + 40f, W, 26f), "<color=#FFD54A>WARNING</color>", sCenter);
        GUI.Label(new Rect(X, Y + 72f, W, 70f), "This version of the mod menu is currently a stub. Please note that most functionality is not yet completed.", sCenter);
        if (GUI.Button(new Rect(X + (W - 140f) / 2f, Y + 160f, 140f, 34f), "Continue", sButton))
        {
            acknowledged = true;
            tab = 0;
        }
    }

    /// <summary>
    /// Centres the tab row: with W of 348 and widths summing to 336, the first tab starts 6 pixels
    /// in.
    /// </summary>
    void DrawMain(float X, float Y, float W)
    {
        float total = 0f;
        foreach (float tw in tabWidths) total += tw;
        float tx = X + (W - total) / 2f;
        for (int i = 0; i < tabNames.Length; i++)
        {
            bool danger = (i == 2);
            bool on = (tab == i);
            GUIStyle style = danger ? (on ? sTabDangerOn : sTabDanger) : (on ? sTabOn : sTab);
            // Tabs are drawn back to back using their own widths, so captions and widths must stay
            // aligned by index.
            if (GUI.Button(new Rect(tx, Y, tabWidths[i], 26f), tabNames[i], style)) tab = i;
            tx += tabWidths[i];
        }
        // Each tab's body is offset differently from the tab row; the gated tabs receive Y
        // unchanged and add their own offset.
        switch (tab)
        {
            case 0: DrawCredits(X, Y + 50f, W); break;
            case 1: DrawGame(X, Y + 36f, W); break;
            case 2: DrawDanger(X, Y, W); break;
            case 3: DrawItems(X, Y, W); break;
            case 4: DrawLocal(X, Y, W); break;
        }
    }

    void DrawCredits(float X, float Y, float W)
    {
        float yy = Y;
        foreach (string line in credits)
        {
            GUI.Label(new Rect(X, yy, W, 26f), line, sCenter);
            yy += 30f;
        }
    }

    /// <summary>
    /// Four speed buttons share the width with 6-pixel gaps: (348 - 18) / 4 gives 82.5 pixels each.
    /// </summary>
    void DrawGame(float X, float Y, float W)
    {
        float yy = Y;
        GUI.Label(new Rect(X, yy, W, 24f), "Game speed: " + timeScale.ToString("0.0#") + "x", sCenter);
        yy += 28f;
        float[] speeds = new float[] { 0.5f, 1f, 1.5f, 2f };
        float gap = 6f;
        float each = (W - gap * 3f) / 4f;
        for (int i = 0; i < speeds.Length; i++)
        {
            if (GUI.Button(new Rect(X + i * (each + gap), yy, each, 28f), speeds[i].ToString() + "x", sButton))
                SetSpeed(speeds[i]);
        }
        yy += 36f;
        if (GUI.Button(new Rect(X, yy, W, 28f), "FPS counter: " + (showFps ? "ON" : "OFF"), sButton))
            showFps = !showFps;
        yy += 36f;
        if (GUI.Button(new Rect(X, yy, W, 28f), "Dump scene info to log", sButton))
            DumpInfo();
        yy += 36f;
        GUI.Label(new Rect(X, yy, W, 24f), "Mode: " + LocalSource(), sSmall);
        GUI.Label(new Rect(X, yy + 22f, W, 34f), signalText, sSmall);
    }

    /// <summary>
    /// Shows the lock hint instead of the tools when not local; the toggle buttons below call the
    /// same setters that DisableAllDanger uses.
    /// </summary>
    void DrawDanger(float X, float Y, float W)
    {
        if (!IsLocalGame())
        {
            GUI.Label(new Rect(X, Y + 50f, W, 100f), LocalHint, sSmall);
            return;
        }

        float yy = Y + 40f;

        if (GUI.Button(new Rect(X, yy, W, 32f), "Gravity Gun: " + (gravGun ? "ON" : "OFF"), sDangerButton))
            SetGravGun(!gravGun);
        yy += 40f;

        if (GUI.Button(new Rect(X, yy, W, 32f), "Grant Fly: " + (flyOn ? "ON" : "OFF"), sDangerButton))
            SetFly(!flyOn);
        yy += 40f;

        if (GUI.Button(new Rect(X, yy, W, 32f), "Fling Punches: " + (flingPunch ? "ON" : "OFF"), sDangerButton))
            SetFlingPunches(!flingPunch);
        yy += 40f;

        if (GUI.Button(new Rect(X, yy, W - 36f, 32f), "God Mode: " + (godOn ? "ON" : "OFF"), sDangerButton))
            SetGod(!godOn);
        GUI.Label(new Rect(X + W - 32f, yy + 1f, 30f, 30f), "!", sWarn);
        yy += 40f;

        if (GUI.Button(new Rect(X, yy, W, 32f), "Low Gravity: " + (lowGrav ? "ON" : "OFF"), sYellowButton))
            SetLowGravity(!lowGrav);
        yy += 44f;

        // Only one hint is shown, in order: picking, then grab with fly, grab alone, fly, then
        // fling punches.
        string help = "";
        if (picking) help = "Click your character to select it.";
        else if (gravGun && (flyOn || godOn)) help = "Hold left mouse to drag. WASD fly, Space up, Ctrl down, Shift boost.";
        else if (gravGun) help = "Hold left mouse on anything to drag it. Scroll = distance.";
        else if (flyOn || godOn) help = "WASD fly, Space up, Ctrl down, Shift boost.";
        else if (flingPunch) help = "Fling Punches is on: punches launch people.";
        if (help.Length > 0) GUI.Label(new Rect(X, yy, W, 40f), help, sSmall);
    }

    /// <summary>
    /// Each button spawns the object named at the same index in itemObjects.
    /// </summary>
    void DrawItems(float X, float Y, float W)
    {
        if (!IsLocalGame())
        {
            GUI.Label(new Rect(X, Y + 50f, W, 100f), LocalHint, sSmall);
            return;
        }

        float yy = Y + 36f;
        GUI.Label(new Rect(X, yy, W, 22f), "Spawns in front of the camera", sCenter);
        yy += 28f;
        for (int i = 0; i < itemLabels.Length; i++)
        {
            if (GUI.Button(new Rect(X, yy, W, 28f), itemLabels[i], sButton))
                Spawn(itemObjects[i]);
            yy += 33f;
        }
    }

    void DrawLocal(float X, float Y, float W)
    {
        if (!IsLocalGame())
        {
            GUI.Label(new Rect(X, Y + 50f, W, 100f), LocalHint, sSmall);
            return;
        }

        if (GUI.Button(new Rect(X, Y + 50f, W, 32f), "Restart round", sButton))
            TryRestartRound();
        GUI.Label(new Rect(X, Y + 90f, W, 50f), "Uses the game's own round restart.", sSmall);
    }

    /// <summary>
    /// Checks the local gate again, then calls RestartRound on the organiser's static Instance
    /// through reflection; each missing piece logs a warning and stops.
    /// </summary>
    void TryRestartRound()
    {
        try
        {
            if (!IsLocalGame()) return;
            Type t = FindWrapperType("CoreNet.Components", "NetRoundOrganiser");
            if (t == null) { LoggerInstance.Warning("Restart: NetRoundOrganiser type not found."); return; }
            BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo inst = t.GetProperty("Instance", f | BindingFlags.Static);
            object obj = inst != null ? inst.GetValue(null) : null;
            if (obj == null) { LoggerInstance.Warning("Restart: no active round organiser (start a match first)."); return; }
            MethodInfo m = t.GetMethod("RestartRound", f | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (m == null) { LoggerInstance.Warning("Restart: RestartRound() not found."); return; }
            m.Invoke(obj, null);
            LoggerInstance.Msg("RestartRound() called.");
        }
        catch (Exception e)
        {
            // Reflection wraps errors thrown inside the called method, so the inner message is the
            // useful one.
            string msg = e.InnerException != null ? e.InnerException.Message : e.Message;
            LoggerInstance.Warning("Restart failed: " + msg);
        }
    }

    /// <summary>
    /// Finds an object by name among all loaded objects, including inactive and non-scene ones. It
    /// stops at the first match with no valid scene, such as a prefab; otherwise the last scene
    /// match is used.
    /// </summary>
    void Spawn(string name)
    {
        GameObject src = null;
        GameObject[] all = Resources.FindObjectsOfTypeAll<GameObject>();
        foreach (GameObject go in all)
        {
            if (go == null) continue;
            if (string.Equals(go.name, name, StringComparison.OrdinalIgnoreCase))
            {
                src = go;
                if (!go.scene.IsValid()) break;
            }
        }
        if (src == null)
        {
            LoggerInstance.Warning("No object named '" + name + "'");
            return;
        }

        Camera cam = Camera.main;
        // Places the clone 5 units in front of the main camera, or at height 3 above the origin
        // when there is no main camera.
        Vector3 pos = cam != null ? cam.transform.position + cam.transform.forward * 5f : Vector3.up * 3f;

        // Instantiate returns a general engine object here, so TryCast is used to get a GameObject
        // back.
        GameObject clone = UnityEngine.Object.Instantiate(src, pos, Quaternion.identity).TryCast<GameObject>();
        // Activating the clone makes it appear even when the source template was inactive.
        if (clone != null) clone.SetActive(true);
    }

    /// <summary>
    /// Builds all styles and their textures once; later calls return at once.
    /// </summary>
    void BuildStyles()
    {
        if (stylesReady) return;

        sWindow = new GUIStyle();
        sWindow.normal.background = Rounded(BgBlue);
        sWindow.border = new RectOffset(Radius, Radius, Radius, Radius);

        sButton = MakeBtn(BtnBlue, BtnHover);
        sDangerButton = MakeBtn(DangerBg, DangerHover);
        sYellowButton = MakeBtn(YellowBtn, YellowBtnHover);
        // Forces white text in every state of the yellow button.
        sYellowButton.hover.textColor = sYellowButton.active.textColor = sYellowButton.normal.textColor = Color.white;

        sTab = MakeTab(TabIdle, Color.white);
        sTabOn = MakeTab(Color.white, Color.white);
        sTabDanger = MakeTab(TabDangerIdle, TabDangerOn);
        sTabDangerOn = MakeTab(TabDangerOn, TabDangerOn);

        sCenter = new GUIStyle();
        sCenter.richText = true; sCenter.wordWrap = true; sCenter.fontSize = Radius;
        sCenter.fontStyle = FontStyle.Bold; sCenter.alignment = TextAnchor.MiddleCenter;
        sCenter.normal.textColor = Color.white;

        sSmall = new GUIStyle();
        sSmall.wordWrap = true; sSmall.fontSize = 12; sSmall.alignment = TextAnchor.MiddleCenter;
        sSmall.normal.textColor = new Color(0.85f, 0.90f, 1f);

        sTitle = new GUIStyle();
        sTitle.fontSize = 13; sTitle.fontStyle = FontStyle.Bold; sTitle.alignment = TextAnchor.MiddleLeft;
        sTitle.normal.textColor = Color.white;

        sClose = new GUIStyle();
        sClose.fontSize = Radius; sClose.fontStyle = FontStyle.Bold; sClose.alignment = TextAnchor.MiddleCenter;
        sClose.normal.textColor = Color.white; sClose.hover.textColor = new Color(1f, 0.6f, 0.6f);

        sWarn = new GUIStyle();
        sWarn.normal.background = Rounded(WarnYellow);
        sWarn.border = new RectOffset(Radius, Radius, Radius, Radius);
        sWarn.fontSize = 18; sWarn.fontStyle = FontStyle.Bold; sWarn.alignment = TextAnchor.MiddleCenter;
        sWarn.normal.textColor = new Color(0.2f, 0.12f, 0f);
        sWarn.margin = new RectOffset(3, 3, 3, 3);

        stylesReady = true;
    }

    /// <summary>
    /// Tabs have no background texture; idle, hover and pressed differ only in text colour.
    /// </summary>
    GUIStyle MakeTab(Color idle, Color hover)
    {
        GUIStyle s = new GUIStyle();
        s.fontSize = 13; s.fontStyle = FontStyle.Bold; s.alignment = TextAnchor.MiddleCenter;
        s.padding = new RectOffset(0, 0, 2, 2); s.margin = new RectOffset(2, 2, 0, 0);
        s.normal.textColor = idle;
        s.hover.textColor = hover;
        s.active.textColor = hover;
        return s;
    }

    /// <summary>
    /// Buttons use the rounded texture with a Radius-wide border, so the corners keep their shape
    /// at any button size while the middle stretches.
    /// </summary>
    GUIStyle MakeBtn(Color normal, Color hover)
    {
        GUIStyle s = new GUIStyle();
        Texture2D tn = Rounded(normal);
        Texture2D th = Rounded(hover);
        s.normal.background = tn;
        s.hover.background = th;
        s.active.background = th;
        s.border = new RectOffset(Radius, Radius, Radius, Radius);
        s.padding = new RectOffset(8, 8, 4, 4);
        s.margin = new RectOffset(3, 3, 3, 3);
        s.fontSize = Radius;
        s.fontStyle = FontStyle.Bold;
        s.alignment = TextAnchor.MiddleCenter;
        s.normal.textColor = Color.white;
        s.hover.textColor = Color.white;
        s.active.textColor = Color.white;
        return s;
    }

    /// <summary>
    /// Builds a 32 by 32 fill texture with rounded corners. Pixels inside a 14-pixel corner square
    /// get alpha from their distance to the corner circle's centre: pixel (0,0) is about 19.1 away,
    /// giving 14 - 19.1 + 0.5, clamped to 0; pixel (10,10) is about 4.9 away, giving 1. Pixels
    /// between the corners stay fully opaque, and the 0.5 terms soften the edge.
    /// </summary>
    static Texture2D Rounded(Color fill)
    {
        int size = 32;
        Texture2D t = new Texture2D(size, size, TextureFormat.RGBA32, false);
        // Hidden and not saved, so the texture does not show in the hierarchy and is not unloaded
        // with scene changes.
        t.hideFlags = HideFlags.HideAndDontSave;
        t.filterMode = FilterMode.Bilinear;

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = x < Radius ? Radius - x - 0.5f : (x >= size - Radius ? x - (size - Radius) + 0.5f : 0f);
                float dy = y < Radius ? Radius - y - 0.5f : (y >= size - Radius ? y - (size - Radius) + 0.5f : 0f);
                float alpha = 1f;
                if (dx > 0f && dy > 0f)
                {
                    alpha = Mathf.Clamp01(Radius - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f);
                }
                t.SetPixel(x, y, new Color(fill.r, fill.g, fill.b, fill.a * alpha));
            }
        }

        // Uploads the set pixels to the GPU; without Apply the texture would not show the new
        // colours.
        t.Apply();
        return t;
    }
}
