/*
 * Two hand-built boss-fight checks, each driven by PlayerLoop.Step with fixed time steps, so
 * positions follow from speed times elapsed time. The first lets a real run end, borrows a lane of
 * the laid track and walks ElCrocoSplineWalker along it; the second reaches ReturnFireObject only
 * through reflection and flies it along a curve to a target.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The boss fight. El Croco runs down a track's lane and rolls; the troll's return fire flies back at it. Nothing in
    // the game places either: they are built here as a prefab would give them.
    public class BossFightTests : HostGame
    {
        // On the middle lane of the track that a run of the host's scene laid, once the run is over.
        [Fact]
        public void ElCrocoRunsAlongTheLaneThenRollsAndStopsAtItsDistance()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Swipe(-1f);
            Assert.True(StepUntil(() => GameController.Instance.state == GameController.State.Result, 600));
            TrackBase lPiece = GameController.Instance.endlessController.builder.activeTracks[1].trackInstance;
            TrackRefSpline lLane = lPiece.laneSplines[1];
            float lStart = lPiece.transform.position.z;
            // From here, what is added comes with its serialised values filled, as a prefab's do.
            PlayerLoop.AddedComponentsAreSceneContent = true;
            GameObject lBoss = new GameObject("ElCroco");
            ElCrocoSplineWalker lWalker = lBoss.AddComponent<ElCrocoSplineWalker>();
            lWalker.model = new GameObject("Model").transform;
            Animation lAnimation = lWalker.model.gameObject.AddComponent<Animation>();
            foreach (string lClip in new[] { "Elcroco_RunCycle", "Elcroco_RollIn", "Elcroco_RollCycle" })
            {
                lAnimation.AddClip(new AnimationClip(), lClip);
                lAnimation[lClip].wrapMode = lClip.EndsWith("Cycle") ? WrapMode.Loop : WrapMode.Once;
            }
            lWalker.collision = new GameObject("Collision").AddComponent<Rigidbody>();
            lWalker.speed = 10f;
            SplineWalkerController lReached = null;
            // Starts 5 along the lane and goes 40 further; the callback records which walker
            // reached its end.
            lWalker.Initialise(lLane, 5f, 40f, pWalker => lReached = pWalker);
            Assert.True(lAnimation.IsPlaying("Elcroco_RunCycle"));
            Assert.Equal(lStart + 5f, lWalker.collision.transform.position.z, 2);

            // Twelve steps of 0.1 s at speed 10 move it 12, from 5 to 17, still running.
            for (int i = 0; i < 12; i++)
            {
                PlayerLoop.Step(0.1f);
            }
            Assert.True(lAnimation.IsPlaying("Elcroco_RunCycle"));
            Assert.Equal(lStart + 17f, lWalker.model.position.z, 2);

            // Four more seconds at speed 10 would add 40, but it stops at 5 + 40 = 45, hands
            // itself to the callback and has switched to the roll cycle.
            for (int i = 0; i < 40; i++)
            {
                PlayerLoop.Step(0.1f);
            }
            Assert.False(lAnimation.IsPlaying("Elcroco_RunCycle"));
            Assert.True(lAnimation.IsPlaying("Elcroco_RollCycle"));
            Assert.Same(lWalker, lReached);
            Assert.Equal(lStart + 45f, lWalker.model.position.z, 2);
        }

        [Fact]
        public void ReturnFireFliesAlongItsCurveToTheTargetAndExplodes()
        {
            GameObject lShot = new GameObject("ReturnFire");
            lShot.transform.position = new Vector3(0f, 2f, 0f);
            // The type is looked up by name in the assembly that holds ElCrocoSplineWalker, so the
            // test handles it as a Component and reaches its members by reflection.
            Component lFire = lShot.AddComponent(typeof(ElCrocoSplineWalker).Assembly.GetType("ReturnFireObject"));
            foreach (string lSystem in new[] { "m_DustParticleSystem", "m_GroundHitParticleSystem", "m_ExplosionParticleSystem" })
            {
                Set(lFire, lSystem, new GameObject(lSystem).AddComponent<ParticleSystem>());
            }
            Set(lFire, "m_Animation", lShot.AddComponent<Animation>());
            Set(lFire, "m_Mesh", new GameObject("Mesh").transform);
            Set(lFire, "m_CollisionRoot", new GameObject("Collision"));
            Transform lTarget = new GameObject("ElCroco").transform;
            lTarget.position = new Vector3(0f, 2f, 20f);
            int lHits = 0;
            // StartReturnFire takes an Action of the shot's own type; CreateDelegate binds this
            // lambda, whose parameter is the base type Component, to that type.
            System.Action<Component> lOnHit = pShot => lHits++;
            System.Type lType = lFire.GetType();
            System.Type lCallback = typeof(System.Action<>).MakeGenericType(lType);
            // The keys run straight from (0,0) to (1,1) with slope 1, so progress is linear over
            // the 2 second flight.
            lType.GetMethod("StartReturnFire").Invoke(lFire, new object[] { new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)), 2f, lTarget, System.Delegate.CreateDelegate(lCallback, lOnHit.Target, lOnHit.Method) });

            // Two half steps make 1 s, half the flight: z is halfway from 0 to the target's 20, so
            // 10, with no hit yet.
            PlayerLoop.Step(0.5f);
            PlayerLoop.Step(0.5f);
            Assert.Equal(10f, lShot.transform.position.z, 3);
            Assert.Equal(0, lHits);

            PlayerLoop.Step(1f);
            Assert.Equal(lTarget.position, lShot.transform.position);
            Assert.Equal(1, lHits);
            Assert.True(((ParticleSystem)lType.GetField("m_ExplosionParticleSystem").GetValue(lFire)).isPlaying);
        }

        /// <summary>
        /// GetField with only a name finds public fields; an unknown name gives null, and SetValue
        /// then throws.
        /// </summary>
        private static void Set(object pTarget, string pField, object pValue)
        {
            pTarget.GetType().GetField(pField).SetValue(pTarget, pValue);
        }
    }
}
