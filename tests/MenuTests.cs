/*
 * Checks the menu through a Session. It covers opening and closing with F2 or Insert and the
 * cursor state that goes with it, dragging the window and the tabs. It also covers the Game tab's
 * speed, FPS and dump buttons, the lock on the other tabs outside a local game, item spawning and
 * round restarts. Clicks use screen pixels of the window at its first place, a 380x340 box at (60,
 * 60).
 */
using Il2CppCoreNet.Components;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void LoadsAndF2OpensTheWarning()
    {
        Session s = new Session(Session.Open, "screen");
        Assert.Contains("[Blobz] Blobz 0.1.1 loaded. Press F2 (or Insert).", s.Log);
        Assert.Contains("Menu opened (F2 / Insert)", s.Log);
        Assert.Contains("WARNING", s.Log);
        // Session.Continue clicks (250, 273), inside this button's span of x 180 to 320 and y 256
        // to 290.
        Assert.Contains("button (180, 256) 140x34 Continue", s.Log);
    }

    [Fact]
    public void F2InsertAndCloseButtonToggleTheMenuAndGiveTheCursorBack()
    {
        Session s = new Session("state");
        // Before the menu opens, the cursor is as Level.Build leaves it, locked and hidden;
        // opening frees it and closing locks it again.
        Assert.Contains("cursor Locked visible False", s.Log);
        Assert.Contains("cursor None visible True", s.Run(Session.Open, "state"));
        string closed = s.Run("key insert", "state");
        Assert.Contains("Menu closed (F2 / Insert)", closed);
        Assert.Contains("cursor Locked visible False", closed);
        Assert.Contains("Menu opened (F2 / Insert)", s.Run("key insert"));
        // (420, 76) lies at the right end of the title bar; this click closes the menu, so nothing
        // is drawn, and it must also relock the cursor.
        Assert.Contains("(nothing drawn)", s.Run("click 420 76", "screen"));
        Assert.Contains("cursor Locked visible False", s.Run("state"));
    }

    [Fact]
    public void DraggingTheTitleBarMovesTheWindowAndKeepsItOnScreen()
    {
        Session s = new Session(Session.Open, "press 100 70", "move 300 200");
        // Pressing the title bar at (100, 70) and moving by (200, 130) carries the box from (60,
        // 60) to (260, 190).
        Assert.Contains("box (260, 190) 380x340", s.Run("screen"));
        // A move far off screen clamps the box to (1540, 740), so its right and bottom edges stop
        // at 1920 and 1080.
        Assert.Contains("box (1540, 740) 380x340", s.Run("move 5000 5000", "up", "screen"));
    }

    [Fact]
    public void ContinueShowsTheCreditsAndTheTabButtonsSwitch()
    {
        Session s = new Session(Session.Open);
        string credits = s.Run(Session.Continue, "screen");
        Assert.DoesNotContain("WARNING", credits);
        Assert.Contains("most stuff by Claude.", credits);
        Assert.Contains("idea by @sampleuser.", credits);
        Assert.Contains("thats all you need to know", credits);
        Assert.Contains("Game speed: 1.0x", s.Run(Session.GameTab, "screen"));
        Assert.Contains("Local games only.", s.Run(Session.DangerTab, "screen"));
        Assert.Contains("most stuff by Claude.", s.Run("click 113 109", "screen"));
    }

    [Fact]
    public void SpeedButtonsHoldTheirScaleAgainstAResetButNotAPause()
    {
        Session s = new Session(Session.Open, Session.Continue, Session.GameTab, "click 382 174");
        Assert.Contains("Game speed: 2.0x", s.Run("screen"));
        Assert.Contains("timeScale 2 ", s.Run("state"));
        // The 2x speed is put back over the game's reset to 1, while a pause to 0 is left alone
        // until a speed button replaces it.
        Time.timeScale = 1f;
        Assert.Contains("timeScale 2 ", s.Run("state"));
        Time.timeScale = 0f;
        Assert.Contains("timeScale 0 ", s.Run("state"));
        Assert.Contains("Game speed: 0.5x", s.Run("click 117 174", "screen"));
        Assert.Contains("timeScale 0.5 ", s.Run("state"));
    }

    [Fact]
    public void FpsCounterShowsWhileTheMenuIsClosed()
    {
        Session s = new Session(Session.Open, Session.Continue, Session.GameTab, "click 250 210", Session.Open, "frames 60");
        // The click at (250, 210) turns the counter on, and with the menu closed and 60 frames run
        // it reads FPS: 60.
        Assert.Contains("label (10, 10) 140x24 FPS: 60", s.Run("screen"));
        Assert.Contains("(nothing drawn)", s.Run(Session.Open, "click 250 210", Session.Open, "screen"));
    }

    [Fact]
    public void DumpLogsScenesRootsAndTheGameClasses()
    {
        string log = new Session(Session.Open, Session.Continue, Session.GameTab, "click 250 246").Log;
        Assert.Contains("=== Blobz dump start ===", log);
        Assert.Contains("Scene 0: 'Arena' loaded=True", log);
        Assert.Contains("Root: Player", log);
        // Children and prefabs are not roots of a scene.
        Assert.DoesNotContain("Root: Hips", log);
        Assert.DoesNotContain("Root: Ball Large", log);
        // The class is named without the Il2Cpp prefix of its namespace, and x1 matches the one
        // organiser the level builds.
        Assert.Contains("Class: CoreNet.Components.NetRoundOrganiser x1", log);
        Assert.Contains("CoreNet.Components.NetRoundOrganiser.RoundNumber (static) = 1", log);
        Assert.Contains("=== Blobz dump end ===", log);
    }

    [Fact]
    public void LocalGameUnlocksTheToolsAndOnlineLocksThem()
    {
        Session s = new Session(Session.Open, Session.Continue, Session.GameTab);
        string game = s.Run("screen");
        // A new level starts online, so both session checks read False and every tool tab shows
        // the lock message.
        Assert.Contains("Mode: Online - locked", game);
        Assert.Contains("IsLocalGame()=False  IsLocalServerGame()=False", game);
        foreach (string tab in new string[] { Session.DangerTab, Session.ItemsTab, Session.LocalTab })
            Assert.Contains("Local games only.", s.Run(tab, "screen"));

        Assert.Contains("PlayerDetected = InLocal -> features UNLOCKED", s.Run("local"));
        Assert.Contains("Restart round", s.Run("screen"));
        Assert.Contains("button (76, 160) 348x28 Ball Large", s.Run(Session.ItemsTab, "screen"));
        Assert.Contains("Gravity Gun: OFF", s.Run(Session.DangerTab, "screen"));
        game = s.Run(Session.GameTab, "screen");
        Assert.Contains("Mode: Local (auto-detected) - unlocked", game);
        Assert.Contains("IsLocalGame()=True  IsLocalServerGame()=True", game);

        Assert.Contains("PlayerDetected = InOnline -> features LOCKED", s.Run("online"));
        Assert.Contains("Local games only.", s.Run(Session.DangerTab, "screen"));
    }

    [Fact]
    public void EachItemButtonClonesItsPrefabAheadOfTheCamera()
    {
        Session s = new Session(Session.Open, Session.Continue, "local", Session.ItemsTab,
            "click 250 174", "click 250 207", "click 250 240", "click 250 273", "state");
        foreach (string prefab in new string[] { "Ball Large", "Ball Small", "TrafficConeFlag", "dumpster" })
        {
            float[] clone = s.Body(prefab + "(Clone)");
            // With the camera at (0, 2, -8), x 0 and z -3 place each clone five units ahead of it
            // along +z; the clicks step 33 pixels down the 28-high item buttons.
            Assert.Equal(0f, clone[0]);
            Assert.Equal(-3f, clone[2]);
        }
    }

    [Fact]
    public void RestartRoundCountsARoundAndWarnsWithoutAnOrganiser()
    {
        Session s = new Session(Session.Open, Session.Continue, "local", Session.LocalTab, "click 250 162");
        Assert.Contains("RestartRound() called.", s.Log);
        // Level.Build sets the round to 1, so one restart gives round 2.
        Assert.Contains("round 2", s.Run("state"));
        NetRoundOrganiser.Instance = null;
        Assert.Contains("Restart: no active round organiser (start a match first).", s.Run("click 250 162"));
    }
}
