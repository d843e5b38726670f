using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 3, player control: a finger's swipes and taps, as the engine reports the touches, become the lane changes,
    // jump, duck and skateboard that the troll's controller reads from the input controller.
    public class PlayerControlTests : Player
    {
        [Fact]
        public void SwipesAndTapsSetTheStatesThatTheTrollReads()
        {
            new GameObject("AspectControl").AddComponent<AspectControl>();
            SwipeInterpreter lSwipes = new GameObject("SwipeInterpreter").AddComponent<SwipeInterpreter>();
            PlayerLoop.Step(1f / 30f);
            InputController lInput = lSwipes.InputController;

            Assert.Equal(InputController.State.Left, Swipe(lSwipes, new Vector2(-200f, 10f)));
            Assert.Equal(InputController.State.Right, Swipe(lSwipes, new Vector2(200f, -10f)));
            Assert.Equal(InputController.State.Up, Swipe(lSwipes, new Vector2(20f, 200f)));
            Assert.Equal(InputController.State.Down, Swipe(lSwipes, new Vector2(0f, -200f)));
            // A finger that barely moves is a tap; a second one within a second is a double tap (the skateboard).
            for (int i = 0; i < 40; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
            Assert.Equal(InputController.State.Tap, Swipe(lSwipes, new Vector2(5f, 5f)));
            Assert.Equal(InputController.State.DoubleTap, Swipe(lSwipes, Vector2.zero));
            Assert.True(lInput.WasActivated(InputController.State.DoubleTap));
        }

        // One frame of the input controller with a finger down at the centre, moved by the offset and lifted: the state set.
        private static InputController.State Swipe(SwipeInterpreter pSwipes, Vector2 pOffset)
        {
            InputController lInput = pSwipes.InputController;
            lInput.Update();
            Vector2 lCentre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            pSwipes.ProcessSwipeFromTouch(new Touch { phase = TouchPhase.Began, position = lCentre });
            pSwipes.ProcessSwipeFromTouch(new Touch { phase = TouchPhase.Moved, position = lCentre + pOffset });
            pSwipes.ProcessSwipeFromTouch(new Touch { phase = TouchPhase.Ended, position = lCentre + pOffset });
            for (InputController.State lState = InputController.State.Left; lState < InputController.State._Count; lState++)
            {
                if (lInput.IsActive(lState))
                {
                    return lState;
                }
            }
            return InputController.State._Count;
        }
    }
}
