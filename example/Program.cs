// The example host: does the loader's part (loads Blobz.dll by its MelonInfo attribute) and the
// game's part (builds the level and runs frames), one command a line from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Il2CppCoreNet.Components;
using Il2CppCoreNet.Utils;
using Il2CppGB.Game;
using Il2CppGB.Game.Gameplay;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class Host
{
    /// <summary>
    /// Each frame advances the clocks by a fixed 1/60 s rather than by wall time, so the same
    /// commands always give the same run.
    /// </summary>
    const float FrameTime = 1f / 60f;

    readonly MelonMod mod;
    readonly Dictionary<string, KeyControl> keys;
    /// <summary>
    /// Mouse events queued by press, move and up; the next Frame replays each in its own OnGUI pass
    /// and then empties the list.
    /// </summary>
    readonly List<UnityEngine.Event> events = new List<UnityEngine.Event>();
    /// <summary>
    /// Last mouse position in top-left pixels; the Repaint event carries it too, so every pass of a
    /// frame sees the same pointer.
    /// </summary>
    Vector2 guiMouse;
    /// <summary>
    /// Scaled time not yet used up by fixed steps, carried over from frame to frame.
    /// </summary>
    float fixedBehind;

    public Host()
    {
        // The level is built before the mod is loaded, so OnInitializeMelon already runs with it
        // in place.
        Level.Build();
        keys = Keys(Keyboard.current);
        mod = Load(Path.Combine(AppContext.BaseDirectory, "Blobz.dll"));
    }

    /// <summary>
    /// As the loader does: the attribute names the mod's type, which gets its logger first.
    /// </summary>
    static MelonMod Load(string path)
    {
        // An assembly without the attribute leaves info null, and the next line throws.
        MelonInfoAttribute info = Assembly.LoadFrom(path).GetCustomAttribute<MelonInfoAttribute>();
        MelonMod loaded = (MelonMod)Activator.CreateInstance(info.SystemType);
        // The logger is set before OnInitializeMelon, so the mod can log while it initialises.
        loaded.LoggerInstance = new MelonLogger.Instance(info.Name);
        loaded.OnInitializeMelon();
        return loaded;
    }

    public void Frame()
    {
        // Unscaled clocks always advance a full frame; Time.time follows timeScale, so a timeScale
        // of 0 freezes it and the fixed steps below.
        Time.unscaledDeltaTime = FrameTime;
        Time.unscaledTime += FrameTime;
        Time.time += FrameTime * Time.timeScale;
        mod.OnUpdate();
        // Example: with fixedDeltaTime 0.02 and timeScale 1, the backlog goes 0.0167 (no step),
        // then 0.0333 (one step, 0.0133 left), then 0.03 (one step), so five frames give four
        // fixed steps.
        fixedBehind += FrameTime * Time.timeScale;
        while (fixedBehind >= Time.fixedDeltaTime)
        {
            fixedBehind -= Time.fixedDeltaTime;
            // The mod runs before each physics step, so velocities it sets in OnFixedUpdate move
            // bodies in that same step.
            mod.OnFixedUpdate();
            Physics.Simulate(Time.fixedDeltaTime);
        }
        mod.OnLateUpdate();

        // One GUI pass for each mouse event, then the Repaint that is recorded.
        foreach (UnityEngine.Event e in events)
        {
            UnityEngine.Event.current = e;
            mod.OnGUI();
        }
        events.Clear();
        // Only Repaint passes record, so clearing here leaves just this frame's draw list.
        GUI.drawn.Clear();
        UnityEngine.Event.current = new UnityEngine.Event { type = EventType.Repaint, mousePosition = guiMouse };
        mod.OnGUI();
        UnityEngine.Event.current = null;

        // Press edges last one frame, while isPressed stays until a release command clears it;
        // scroll likewise counts for one frame only.
        foreach (KeyControl k in keys.Values) k.wasPressedThisFrame = false;
        Mouse.current.leftButton.wasPressedThisFrame = false;
        Mouse.current.scroll.value = new Vector2(0f, 0f);
    }

    public void Run(string line)
    {
        // Commands are chosen by word and word count, e.g. "click 100 200" becomes "click/3"; a
        // known word with the wrong count gets the help text.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        ButtonControl left = Mouse.current.leftButton;
        switch (w[0] + "/" + w.Length)
        {
            // A count of zero or less runs no frame; a count that is not a number makes int.Parse
            // throw.
            case "frames/2": for (int i = int.Parse(w[1]); i > 0; i--) Frame(); break;
            // The release only sets state; the next frame run is the first to see the key up.
            case "key/2": Key(w[1], true); Frame(); Key(w[1], false); break;
            case "hold/2": Key(w[1], true); Frame(); break;
            case "release/2": Key(w[1], false); Frame(); break;
            // Two frames: a MouseDown pass, then a MouseUp pass at the same point, since a button
            // clicks on release over the rect it was pressed on.
            case "click/3": Run("press " + w[1] + " " + w[2]); Run("up"); break;
            case "press/3":
                MoveMouse(w);
                left.isPressed = left.wasPressedThisFrame = true;
                MouseEvent(EventType.MouseDown);
                break;
            case "move/3":
                MoveMouse(w);
                // A move with the button up queues no event, so a plain frame runs instead.
                if (left.isPressed) MouseEvent(EventType.MouseDrag);
                else Frame();
                break;
            // Releases at the last position; up takes no coordinates.
            case "up/1": left.isPressed = false; MouseEvent(EventType.MouseUp); break;
            case "scroll/2": Mouse.current.scroll.value = new Vector2(0f, float.Parse(w[1], CultureInfo.InvariantCulture)); Frame(); break;
            // The mod polls the session every half second, so half a second runs.
            case "local/1": NetUtils.localSession = true; Run("frames 31"); break;
            // 31 frames at 1/60 s make about 0.517 s, just past the half second.
            case "online/1": NetUtils.localSession = false; Run("frames 31"); break;
            case "screen/1":
                // A frame runs first so the list holds a fresh Repaint.
                Frame();
                if (GUI.drawn.Count == 0) Console.WriteLine("(nothing drawn)");
                foreach (string d in GUI.drawn) Console.WriteLine(d);
                break;
            case "state/1": Frame(); PrintState(); break;
            default:
                Console.WriteLine("Commands: frames N | key, hold, release NAME | click, press, move X Y | up | scroll N | local | online | screen | state");
                break;
        }
    }

    void Key(string name, bool down)
    {
        KeyControl k;
        // An unknown name prints the known ones and changes nothing; the calling command still
        // runs its frame.
        if (!keys.TryGetValue(name, out k)) { Console.WriteLine("Keys: " + string.Join(", ", keys.Keys)); return; }
        k.isPressed = down;
        k.wasPressedThisFrame = down;
    }

    static Dictionary<string, KeyControl> Keys(Keyboard kb)
    {
        // Lookups are case-sensitive, so only these lower-case names match.
        return new Dictionary<string, KeyControl>
        {
            { "f2", kb.f2Key }, { "insert", kb.insertKey }, { "w", kb.wKey }, { "a", kb.aKey }, { "s", kb.sKey },
            { "d", kb.dKey }, { "space", kb.spaceKey }, { "ctrl", kb.leftCtrlKey }, { "shift", kb.leftShiftKey }
        };
    }

    // Screen pixels count from the top-left, as IMGUI takes them; the Input System counts y from the bottom.
    void MoveMouse(string[] w)
    {
        guiMouse = new Vector2(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
        // Example: on the 1080-pixel-high screen, GUI point (100, 200) becomes Input System
        // position (100, 880).
        Mouse.current.position.value = new Vector2(guiMouse.x, Screen.height - guiMouse.y);
    }

    void MouseEvent(EventType type)
    {
        // The event keeps the position from queuing time; Frame replays it before the Repaint.
        events.Add(new UnityEngine.Event { type = type, mousePosition = guiMouse });
        Frame();
    }

    void PrintState()
    {
        Console.WriteLine("timeScale " + Num(Time.timeScale) + "  gravity " + Physics.gravity + "  cursor " + Cursor.lockState + " visible " + Cursor.visible);
        Console.WriteLine("punchForceMul " + Num(GameplayModifiers.appliedPunchForceMul) + "  round " + NetRoundOrganiser.RoundNumber);
        // Lists only bodies on active objects in a loaded scene.
        foreach (Rigidbody rb in UnityEngine.Object.FindObjectsOfType<Rigidbody>())
            Console.WriteLine(rb.gameObject.name + " " + rb.position + " velocity " + rb.velocity + " useGravity " + rb.useGravity);
    }

    static string Num(float f)
    {
        // Up to three decimals with trailing zeros dropped: 0.5 prints "0.5", 2 prints "2",
        // 1.23456 prints "1.235".
        return f.ToString("0.###", CultureInfo.InvariantCulture);
    }
}

static class Program
{
    static void Main()
    {
        Host host = new Host();
        // Runs commands until standard input ends, when ReadLine returns null.
        string line;
        while ((line = Console.ReadLine()) != null) host.Run(line);
    }
}
