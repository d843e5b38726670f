using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // A player that starts the game from the host's own scenes (0, the landing scene, then 1, the game scene) to the main
    // menu, and then acts as the host's typed commands do: frames stepped, messages sent to named objects as buttons send
    // them, swipes, text typed into a field.
    public abstract class HostGame : Player
    {
        /// <summary>
        /// Each step advances the clock by a thirtieth of a second, so 30 steps are one second of
        /// game time.
        /// </summary>
        protected const float kFrame = 1f / 30f;

        protected static void StartGame()
        {
            // Both scenes are registered before the load. Scene 0 is loaded and must reach scene
            // 1's main menu on its own.
            PlayerLoop.RegisterScene(0, "Landing", Program.BuildLandingScene);
            PlayerLoop.RegisterScene(1, "Game", Program.BuildGameScene);
            SceneManager.LoadScene(0);
            // Up to 300 frames, ten seconds. The ?. covers the frames before a GameController
            // exists.
            Assert.True(StepUntil(() => GameController.Instance?.state == GameController.State.MainMenu, 300));
            Step(5);
        }

        // The player quits, and the game starts again from the saved file alone.
        protected static void NextStart()
        {
            PlayerLoop.Quit();
            // Only PlayerPrefs.json goes into the fresh folder, so the next start sees the saved
            // settings and nothing else of the last life.
            string lNext = Path.Combine(Application.persistentDataPath, "next");
            Directory.CreateDirectory(lNext);
            File.Copy(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), Path.Combine(lNext, "PlayerPrefs.json"));
            // The loop is reset and the last game forgotten before the data path moves, so nothing
            // from the old life carries into the new one.
            PlayerLoop.Reset();
            ForgetTheLastGame();
            Application.persistentDataPath = lNext;
            StartGame();
        }

        protected static void Step(int pFrames)
        {
            for (int i = 0; i < pFrames; i++)
            {
                PlayerLoop.Step(kFrame);
            }
        }

        protected static bool StepUntil(Func<bool> pDone, int pMaxFrames)
        {
            // pDone is checked before each step, so a condition already met costs no frame.
            for (int i = 0; i < pMaxFrames && !pDone(); i++)
            {
                PlayerLoop.Step(kFrame);
            }
            // Checked again after the last step, so a condition met on the final frame still
            // counts.
            return pDone();
        }

        // A message to an active object of the scene, as its button sends it; a frame passes.
        protected static void Send(string pObject, string pMethod, object pValue = null)
        {
            GameObject lTarget = GameObject.Find(pObject);
            // GameObject.Find only finds active objects, so an inactive or missing target fails
            // here, not inside SendMessage.
            Assert.NotNull(lTarget);
            lTarget.SendMessage(pMethod, pValue);
            Step(1);
        }

        protected static void Type(string pField, string pText)
        {
            GameObject.Find(pField).GetComponent<UIInput>().value = pText;
            Step(1);
        }

        // A finger across a quarter of the screen, a frame each for down, moved and up.
        protected static void Swipe(float pX, float pY = 0f)
        {
            Vector2 lCentre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // pX and pY are in quarters of the screen height from the centre. pX = -1 on a screen
            // 1920 high ends 480 pixels left.
            Vector2 lEnd = lCentre + new Vector2(pX, pY) * (Screen.height / 4f);
            foreach ((TouchPhase lPhase, Vector2 lAt) in new[] { (TouchPhase.Began, lCentre), (TouchPhase.Moved, lEnd), (TouchPhase.Ended, lEnd) })
            {
                Input.SetTouches(new Touch { phase = lPhase, position = lAt });
                PlayerLoop.Step(kFrame);
            }
        }

        protected static bool Shown(string pPanel)
        {
            return UI.Instance.GetPanel(pPanel).gameObject.activeInHierarchy;
        }
    }
}
