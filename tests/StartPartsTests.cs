/*
 * Checks start-up pieces one by one, each on fresh GameObjects. These cover a form prefab and a
 * placed instance from LocalResources, and the order ControlsContainer matches types in. They also
 * cover settings assets loaded through AssetLoader, Configuration defaults once Root holds a
 * multi-server config, and InputManager reading simulated key taps over frames.
 */
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Configuration;
using IxvoNo.LocalResources;
using IxvoNo.uGUIForms;
using IxvoNo.uGUIForms.Controls;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the start's parts that need no server: prefabs built in code, settings from Resources/, the input manager's keys
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class StartPartsTests
    {
        /// <summary>
        /// Every call builds a new LocalResources on its own GameObject, so tests do not share one.
        /// </summary>
        private static LocalResources.LocalResources NewLocalResources() =>
            new GameObject("LocalResources").AddComponent<LocalResources.LocalResources>();

        [Fact]
        public void FormPrefabHasItsCanvasAndPartsAndWaitsInactive()
        {
            var prefab = NewLocalResources().GetPrefab<MainMenu>();

            // The prefab itself stays inactive; the next test checks that instances made from it
            // come out active.
            Assert.False(prefab.gameObject.activeInHierarchy);
            Assert.NotNull(prefab.GetComponent<Canvas>());
            // the abstract RoundButton field holds a concrete ReportBug with its own button
            var reportBug = prefab.GetComponentInChildren<uGUIForms.Controls.ReportBug>(true);
            Assert.NotNull(reportBug);
            Assert.NotNull(reportBug.GetComponentInChildren<UnityEngine.UI.Button>(true));
        }

        [Fact]
        public void InstanceIsActiveAndRefersToItsOwnParts()
        {
            var localResources = NewLocalResources();
            // The parent gets a RectTransform, as a UI object's parent would have.
            var parent = new GameObject("Parent", typeof(RectTransform)).transform;
            var instance = localResources.GetInstance<ServerStatus>(parent);

            Assert.True(instance.gameObject.activeInHierarchy);
            Assert.Same(parent, instance.transform.parent);
            // Each text must sit directly under the instance, which shows the copy points at its
            // own children and not at the prefab's.
            foreach (var text in instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true))
                Assert.Same(instance.transform, text.transform.parent);
            Object.DestroyImmediate(parent.gameObject);
        }

        [Fact]
        public void ControlsContainerGivesTheBaseTypeBeforeItsSubtypes()
        {
            var container = NewLocalResources().GetPrefab<ControlsContainer>();

            // Each lookup must return exactly the asked type, not a subtype that would also match.
            Assert.Equal(typeof(TitledInput), container.GetControl<TitledInput>().GetType());
            Assert.Equal(typeof(SimpleButton), container.GetControl<SimpleButton>().GetType());
            Assert.Equal(typeof(Header), container.GetControl<Header>().GetType());
        }

        [Fact]
        public void SettingsFollowTheirReferencesToOtherAssets()
        {
            var globalConfig = AssetLoader.Load<GlobalConfig>("IxvoNo/Configuration/GlobalConfig");
            var clientConfig = AssetLoader.Load<BuildConfig>("IxvoNo/Common/BuildConfig");

            Assert.NotEmpty(globalConfig.input.keyCommands);
            // The first socket server's external name is the loopback address, so this build
            // config aims at a local server.
            Assert.Equal("127.0.0.1", clientConfig.GetServerConfig().socketServers[0].extName);
            Assert.NotNull(clientConfig.screenshotConfig.renderBuffers);
            Assert.NotNull(NewLocalResources().GetScriptableObject<Common.Configuration>());
        }

        [Fact]
        public void TheMultiServerClientConfigGivesTheBuildSettings()
        {
            var rootObject = new GameObject("Root");
            rootObject.AddComponent<Root.Factory.Factory>();
            var root = rootObject.AddComponent<Root.Root>();
            // clientConfig is private, so reflection puts a fresh BuildConfigMultiServer into it
            // before Configuration is asked for its defaults.
            typeof(Root.Root).GetField("clientConfig", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(root, ScriptableObject.CreateInstance<BuildConfigMultiServer>());

            var configuration = ScriptableObject.CreateInstance<Common.Configuration>();
            // With that config the default document size is 5 on each axis and doc viewer mode is
            // off.
            Assert.Equal(new Vector3(5, 5, 5), configuration.GetDefaultDocumentDimensions());
            Assert.False(configuration.DocViewerMode);
            Object.DestroyImmediate(rootObject);
        }

        [Fact]
        public void InputManagerReportsCommandsModesAndAxes()
        {
            var input = new GameObject("InputManager").AddComponent<InputManager.InputManager>();
            // Only the input section of the global config is passed; the two other arguments are
            // null.
            input.Init(AssetLoader.Load<GlobalConfig>("IxvoNo/Configuration/GlobalConfig").input, null, null);
            var commands = new List<InputConfig.Command>();
            input.OnCommand += commands.Add;

            // All three taps come before one RunFrame, so that frame sees them together: Control
            // with Z yields a single Undo.
            HostInput.TapKey(KeyCode.LeftControl);
            HostInput.TapKey(KeyCode.Z);
            HostInput.TapKey(KeyCode.RightArrow);
            PlayerLoop.RunFrame();

            Assert.Equal(new[] { InputConfig.Command.Undo }, commands);
            // In the same frame SelectAdditive reads true and the right arrow sets NavigateX to 1.
            Assert.True(input.GetMode(InputConfig.Mode.SelectAdditive).Value);
            Assert.Equal(1, input.GetAxis(InputConfig.Axis.NavigateX).Value);
            // After a second frame with no new taps, the Control mode reads false again.
            PlayerLoop.RunFrame();
            Assert.False(input.GetMode(InputConfig.Mode.Control).Value);
            Object.DestroyImmediate(input.gameObject);
        }
    }
}
