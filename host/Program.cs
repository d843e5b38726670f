// The start: does the Unity player's part. It sets the folders, registers the scenes of the build, loads scene 0,
// steps frames and reads the player's typed commands. No game rule lives here.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    private const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "persistent");
        PlayerLoop.RegisterScene(0, "Landing", BuildLandingScene);
        PlayerLoop.RegisterScene(1, "Game", BuildGameScene);
        SceneManager.LoadScene(0);
        Step(3);
        Console.WriteLine("Commands: step [N] | send <GameObject> <Method> [value] | quit");
        string lLine;
        while ((lLine = Console.ReadLine()) != null)
        {
            string[] lWords = lLine.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (lWords.Length == 0)
            {
                continue;
            }
            if (lWords[0] == "quit")
            {
                break;
            }
            if (lWords[0] == "step")
            {
                Step(lWords.Length > 1 ? int.Parse(lWords[1]) : 1);
            }
            else if (lWords[0] == "send" && lWords.Length >= 3)
            {
                GameObject lTarget = GameObject.Find(lWords[1]);
                if (lTarget == null)
                {
                    Console.WriteLine("No active GameObject named " + lWords[1]);
                    continue;
                }
                lTarget.SendMessage(lWords[2], lWords.Length > 3 ? string.Join(" ", lWords, 3, lWords.Length - 3) : null);
                Step(1);
            }
            else
            {
                Console.WriteLine("Unknown command: " + lLine);
            }
        }
        PlayerLoop.Quit();
        return 0;
    }

    private static void Step(int pFrames)
    {
        for (int i = 0; i < pFrames; i++)
        {
            PlayerLoop.Step(FrameTime);
        }
    }

    // Scene 0: the landing screen, with the splash texture that the scene holds.
    private static void BuildLandingScene()
    {
        GameObject lScreen = new GameObject("ScreenTexture");
        GameObject lLanding = new GameObject("LandingSceneController");
        LandingSceneController lController = lLanding.AddComponent<LandingSceneController>();
        Set(lController, "m_ScreenTexture", lScreen.AddComponent<UITexture>());
        Set(lController, "m_WorldScreen", new Texture2D());
        Set(lController, "m_ChinaScreen", new Texture2D());
        Set(lController, "m_PotatoPopup", new GameObject("PotatoPopup"));
    }

    // Scene 1: the game scene.
    private static void BuildGameScene()
    {
    }

    // Sets a serialised field as the scene file would.
    private static void Set(object pTarget, string pField, object pValue)
    {
        pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(pTarget, pValue);
    }
}
