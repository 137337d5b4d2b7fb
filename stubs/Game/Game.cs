// Stand-in for the game: the classes the mod reaches only by reflection, in the namespaces the
// interop layer gives them, and a small level built in code in place of the game's scenes.
using System;
using Il2CppCoreNet.Components;
using Il2CppCoreNet.Utils;
using Il2CppGB.Game.Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Il2CppCoreNet.Utils
{
    public static class NetUtils
    {
        // The session the player is in; the game starts online.
        public static bool localSession;

        public static bool IsLocalGame() { return localSession; }
        public static bool IsLocalServerGame() { return localSession; }
    }
}

namespace Il2CppCoreNet.Components
{
    public class NetRoundOrganiser : MonoBehaviour
    {
        public NetRoundOrganiser() { }
        public NetRoundOrganiser(IntPtr pointer) : base(pointer) { }

        public static NetRoundOrganiser Instance { get; set; }
        // Counts the rounds played since the level was built, the first one included.
        public static int RoundNumber { get; set; }

        public void RestartRound() { RoundNumber++; }
    }
}

namespace Il2CppGB.Game.Gameplay
{
    public static class GameplayModifiers
    {
        public static float punchForceMul { get; set; } = 1f;
        // What punches use: punchForceMul as of the last ApplyUpdates.
        public static float appliedPunchForceMul { get; private set; } = 1f;

        public static void ApplyUpdates() { appliedPunchForceMul = punchForceMul; }

        internal static void Reset()
        {
            punchForceMul = 1f;
            ApplyUpdates();
        }
    }
}

namespace Il2CppGB.Game
{
    /// <summary>
    /// One arena: a camera looking along +z, a ragdoll of five jointed bodies lying on the floor
    /// in front of it, a crate beside it, the round organiser, and four inactive prefabs outside
    /// any scene.
    /// </summary>
    public static class Level
    {
        public static void Build()
        {
            StandIn.Reset();
            NetUtils.localSession = false;
            GameplayModifiers.Reset();
            SceneManager.CreateScene("Arena");
            // In play the game keeps the cursor locked and hidden.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            GameObject cam = new GameObject("Main Camera");
            cam.AddComponent<Camera>();
            cam.transform.position = new Vector3(0f, 2f, -8f);

            Transform player = new GameObject("Player").transform;
            Rigidbody hips = Body("Hips", new Vector3(0f, 0.25f, 0f), 0.25f, player);
            Rigidbody chest = Body("Chest", new Vector3(0.5f, 0.25f, 0f), 0.25f, player);
            Join(chest, hips);
            Join(Body("Head", new Vector3(1f, 0.25f, 0f), 0.25f, player), chest);
            Join(Body("ArmLeft", new Vector3(0.5f, 0.2f, 0.5f), 0.2f, player), chest);
            Join(Body("ArmRight", new Vector3(0.5f, 0.2f, -0.5f), 0.2f, player), chest);
            Body("Crate", new Vector3(-1.5f, 0.4f, 0f), 0.4f, null);

            GameObject organiser = new GameObject("RoundOrganiser");
            NetRoundOrganiser.Instance = organiser.AddComponent<NetRoundOrganiser>();
            NetRoundOrganiser.RoundNumber = 1;

            foreach (string prefab in new string[] { "Ball Large", "Ball Small", "TrafficConeFlag", "dumpster" })
            {
                GameObject go = Body(prefab, Vector3.zero, 0.5f, null).gameObject;
                go.SetActive(false);
                go.scene = default(Scene);
            }
        }

        static Rigidbody Body(string name, Vector3 position, float radius, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            go.transform.parent = parent;
            go.AddComponent<Collider>().radius = radius;
            return go.AddComponent<Rigidbody>();
        }

        static void Join(Rigidbody body, Rigidbody connected)
        {
            body.gameObject.AddComponent<Joint>().connectedBody = connected;
        }
    }
}
