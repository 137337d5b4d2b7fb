/*
 * Drives the Danger tab's five tools in a local game and reads their effects from the printed
 * state lines, which Session.Body turns into position and velocity. Every test starts from a new
 * Session, so the crate rests at y 0.4 and gravity and punchForceMul hold the level's starting
 * values unless a test changes them.
 */
using Il2CppGB.Game.Gameplay;
using UnityEngine;
using Xunit;

public class DangerTests
{
    /// <summary>
    /// Passes the warning with Continue and switches to a local game before opening the Danger tab;
    /// opened before "local", the tab would show the lock message instead of the tool buttons.
    /// </summary>
    static Session Danger(params string[] commands)
    {
        Session s = new Session(Session.Open, Session.Continue, "local", Session.DangerTab);
        s.Run(commands);
        return s;
    }

    static float Length(float x, float y, float z)
    {
        return Mathf.Sqrt(x * x + y * y + z * z);
    }

    [Fact]
    public void GravityGunDragsABodyAlongThePointerAndDropsIt()
    {
        // The pointer drags from the crate's screen point (785, 727) up to (785, 500), so after 30
        // frames the crate must be lifted from 0.4 to above 2.
        Session s = Danger(Session.GravityGun, "press " + Session.Crate, "move 785 500", "frames 30", "state");
        Assert.True(s.Body("Crate")[1] > 2f);
        s.Run("up", "frames 60", "state");
        Assert.Equal(0.4f, s.Body("Crate")[1], 3);
    }

    [Fact]
    public void GravityGunSpeedIsCappedAndItsDistanceKeptWithinOneToSixty()
    {
        Session s = Danger(Session.GravityGun, "press " + Session.Crate, "move 785 100", "state");
        float[] c = s.Body("Crate");
        // No frames run between the jump to y 100 and the state, so this reads the speed the tool
        // sets, and 40 ± 0.5 is its cap.
        Assert.InRange(Length(c[3], c[4], c[5]), 39.5f, 40.5f);
        s.Run("move 785 727", "scroll -100000", "frames 60", "state");
        c = s.Body("Crate");
        // One unit from the camera at (0, 2, -8).
        Assert.InRange(Length(c[0], c[1] - 2f, c[2] + 8f), 0.9f, 1.1f);
    }

    [Fact]
    public void GravityGunGrabsNothingThroughTheMenu()
    {
        // The window is dragged over the crate first.
        Session s = Danger(Session.GravityGun, "press 100 70", "move 625 407", "up",
            "press " + Session.Crate, "move 785 400", "frames 30", "state");
        // Moving the title bar from (100, 70) to (625, 407) shifts the window from (60, 60) to
        // (585, 397). Its 380x340 box then covers the crate's point, so the press lands on the
        // menu and the crate stays at rest.
        Assert.Equal(0.4f, s.Body("Crate")[1], 3);
    }

    [Fact]
    public void GrantFlySelectsTheRagdollAndFliesItWithTheKeys()
    {
        Session s = Danger(Session.Fly);
        Assert.Contains("Click your character to select it", s.Run("screen"));
        Assert.Contains("Selected character with 5 bodies.", s.Run("click " + Session.Hips));
        Assert.Contains("Head (1.00, 0.25, 0.00) velocity (0.00, 0.00, 0.00) useGravity False", s.Run("state"));
        s.Run("hold w", "state");
        Assert.Equal(9f, s.Body("Head")[5]);
        Assert.Equal(9f, s.Body("ArmLeft")[5]);
        s.Run("hold shift", "hold space", "state");
        // The expected y velocity of 18/√2, about 12.73, is a doubled speed of 18 split evenly
        // between the space and w directions.
        Assert.Equal(18f / Mathf.Sqrt(2f), s.Body("Hips")[4], 2);
        string released = s.Run("release w", "release shift", "release space", Session.Fly, "state");
        Assert.DoesNotContain("useGravity False", released);
    }

    [Fact]
    public void AClickThatMissesKeepsPicking()
    {
        Session s = Danger(Session.Fly, "click 960 200");
        Assert.DoesNotContain("Selected character", s.Log);
        Assert.Contains("Click your character to select it", s.Run("screen"));
    }

    [Fact]
    public void FlingPunchesSetsTenKeepsItAndRestoresTheGameValue()
    {
        Session s = Danger();
        GameplayModifiers.punchForceMul = 2f;
        GameplayModifiers.ApplyUpdates();
        Assert.Contains("Fling Punches ON (punchForceMul 10)", s.Run(Session.FlingPunches));
        Assert.Contains("punchForceMul 10 ", s.Run("state"));
        // The game applying 3 while the tool is on must not displace 10, and turning it off
        // restores the 2 seen at switch-on, not this 3.
        GameplayModifiers.punchForceMul = 3f;
        GameplayModifiers.ApplyUpdates();
        Assert.Contains("punchForceMul 10 ", s.Run("frames 30", "state"));
        Assert.Contains("Fling Punches OFF (punchForceMul 2)", s.Run(Session.FlingPunches));
        Assert.Contains("punchForceMul 2 ", s.Run("state"));
    }

    [Fact]
    public void GodModeFlingsNearbyBodiesButNeverTheCharacter()
    {
        Session s = Danger(Session.God, "click " + Session.Hips, "state");
        Assert.Contains("Selected character with 5 bodies.", s.Log);
        Assert.True(s.Body("Crate")[3] < -25f);
        Assert.Contains("Hips (0.00, 0.25, 0.00) velocity (0.00, 0.00, 0.00) useGravity False", s.Log);
    }

    [Fact]
    public void LowGravityHoldsMinusThreeAndGivesTheGameGravityBack()
    {
        Session s = Danger(Session.LowGravity);
        Assert.Contains("gravity (0.00, -3.00, 0.00)", s.Run("state"));
        // The game's change to -20 is back to -3 by the next state, and switching off restores
        // -9.81, not -20.
        Physics.gravity = new Vector3(0f, -20f, 0f);
        Assert.Contains("gravity (0.00, -3.00, 0.00)", s.Run("state"));
        Assert.Contains("gravity (0.00, -9.81, 0.00)", s.Run(Session.LowGravity, "state"));
    }

    [Fact]
    public void LeavingTheLocalGameTurnsEveryToolOff()
    {
        Session s = Danger(Session.GravityGun, Session.Fly, "click " + Session.Hips, Session.FlingPunches, Session.LowGravity);
        string state = s.Run("online", "state");
        Assert.Contains("gravity (0.00, -9.81, 0.00)", state);
        Assert.Contains("punchForceMul 1 ", state);
        Assert.DoesNotContain("useGravity False", state);
        Assert.Contains("Local games only.", s.Run("screen"));
        string tools = s.Run("local", "screen");
        foreach (string tool in new string[] { "Gravity Gun: OFF", "Grant Fly: OFF", "Fling Punches: OFF", "God Mode: OFF", "Low Gravity: OFF" })
            Assert.Contains(tool, tools);
    }
}
