using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The engine and the game are one static world, as in a real process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example host with its console captured: a fresh level, the mod loaded by the host's own
/// loader, commands in and printed text out.
/// </summary>
sealed class Session
{
    // Screen pixels of the menu at its first place and of the level's bodies.
    public const string Open = "key f2", Continue = "click 250 273";
    public const string GameTab = "click 168 109", DangerTab = "click 221 109", ItemsTab = "click 296 109", LocalTab = "click 380 109";
    public const string GravityGun = "click 250 152", Fly = "click 250 192", FlingPunches = "click 250 232", God = "click 230 272", LowGravity = "click 250 312";
    public const string Hips = "960 745", Crate = "785 727";

    readonly StringWriter output = new StringWriter();
    readonly Host host;

    public Session(params string[] commands)
    {
        Console.SetOut(output);
        host = new Host();
        Run(commands);
    }

    public string Log { get { return output.ToString(); } }

    // Answers only what these commands printed.
    public string Run(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string c in commands) host.Run(c);
        return output.ToString().Substring(start);
    }

    // A body's position and velocity from the last "state": x, y, z, vx, vy, vz.
    public float[] Body(string name)
    {
        MatchCollection m = Regex.Matches(Log, "^" + Regex.Escape(name) + " \\((.*), (.*), (.*)\\) velocity \\((.*), (.*), (.*)\\)", RegexOptions.Multiline);
        Assert.NotEmpty(m);
        float[] v = new float[6];
        for (int i = 0; i < 6; i++) v[i] = float.Parse(m[m.Count - 1].Groups[i + 1].Value, CultureInfo.InvariantCulture);
        return v;
    }
}
