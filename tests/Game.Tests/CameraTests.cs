using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 4: the camera follows the troll through its behaviours and wears the outfit's filter.
    public class CameraTests : Player
    {
        [Fact]
        public void TheCameraStartsOnItsDefaultBehaviourAndBlendsIntoTheNextOne()
        {
            CameraController lCamera = Rig();
            CameraBehaviourFollowBoss lBoss = lCamera.transform.Find("Camera_Boss").GetComponent<CameraBehaviourFollowBoss>();
            lBoss.fieldOfView = 40f;
            lBoss.zOffset = 2f;
            lBoss.distance = 5f;
            PlayerLoop.Step(0.1f);

            // The follow camera stands above and behind the troll, 3 units scaled by the aspect.
            Assert.Equal(new Vector3(0f, 1f, -4.5f), lCamera.mainCameraTransform.localPosition);
            Assert.Equal(60f, lCamera.mainCamera.fieldOfView);

            lCamera.BeginUse("Boss");
            PlayerLoop.Step(0.5f);
            Assert.True(lCamera.InTransition);
            Assert.Equal(50f, lCamera.mainCamera.fieldOfView, 3);

            PlayerLoop.Step(0.6f);
            Assert.False(lCamera.InTransition);
            Assert.Same(lBoss, lCamera.CurrentBehaviour);
            // The boss camera looks back at the troll from ahead of it.
            Assert.Equal(new Vector3(0f, 0f, 7f), lCamera.mainCameraTransform.localPosition);
            Assert.Equal(180f, lCamera.mainCameraTransform.localRotation.eulerAngles.y, 3);
            Assert.Equal(40f, lCamera.mainCamera.fieldOfView);
        }

        [Fact]
        public void AnOutfitFilterIsAddedToTheMainCameraByNameAndRemovedByTheNext()
        {
            CameraController lCamera = Rig();
            new GameObject("PerformanceDetector").AddComponent<PerformanceDetector>().calculatePerformanceLevel();
            CameraFilterManager lFilters = new GameObject("CameraFilterManager").AddComponent<CameraFilterManager>();
            lFilters.AllFilters.Add(new CameraFilterManager.FilterType { FilterName = "Red", filterType = lFilters.AvailableFilterList[1], filterColor = Color.red, performance = PerformanceDetector.PerformanceLevel.LOW });
            lFilters.AllFilters.Add(new CameraFilterManager.FilterType { FilterName = "Plain", filterType = lFilters.AvailableFilterList[0], performance = PerformanceDetector.PerformanceLevel.LOW });
            PlayerLoop.Step(0.1f);

            lFilters.AttachFilter("Red");
            CameraFilterPack_Color_RGB lFilter = lCamera.mainCamera.GetComponent<CameraFilterPack_Color_RGB>();
            Assert.NotNull(lFilter);
            Assert.Equal(Color.red, lFilter.ColorRGB);

            lFilters.AttachFilter("Plain");
            PlayerLoop.Step(0.1f);
            Assert.Null(lCamera.mainCamera.GetComponent<CameraFilterPack_Color_RGB>());
        }

        // The camera rig of the game scene: the controller, its main camera and a behaviour per child named Camera_<name>;
        // the troll stands still at the origin.
        internal static CameraController Rig()
        {
            GameObject lTroll = new GameObject("Miderel");
            lTroll.AddComponent<MiderelController>().enabled = false;
            GameObject lRoot = new GameObject("CameraController");
            lRoot.SetActive(false);
            lRoot.AddComponent<MiderelCurvedWorldController>();
            CameraController lCamera = lRoot.AddComponent<CameraController>();
            lCamera.defaultBehaviour = "Follow";
            GameObject lMain = new GameObject("Main Camera");
            lMain.transform.SetParent(lRoot.transform);
            lCamera.mainCamera = lMain.AddComponent<Camera>();
            lCamera.mainCameraTransform = lMain.transform;
            lMain.AddComponent(typeof(CameraController).Assembly.GetType("CameraCullController"));
            lCamera.mainCameraSkyQuad = new GameObject("Sky").AddComponent<MeshRenderer>();
            GameObject lFollow = new GameObject("Camera_Follow");
            lFollow.transform.SetParent(lRoot.transform);
            lFollow.AddComponent<CameraBehaviourFollow>();
            GameObject lBoss = new GameObject("Camera_Boss");
            lBoss.transform.SetParent(lRoot.transform);
            lBoss.AddComponent<CameraBehaviourFollowBoss>();
            lRoot.SetActive(true);
            return lCamera;
        }
    }
}
