/*
 * Keeps a skybox brightness in the 0..1 range and applies it as a tint on the camera's skybox
 * material. It also keeps one bound UI slider in sync, with the slider working in percent. Awake
 * applies the serialized default. SetSkyboxBrightness applies a value and pushes it to the bound
 * slider, while slider changes come back through SliderValueChange, which records one undo state
 * per drag. The skybox material is looked up on the first apply and replaced with a copy, so
 * tinting never edits the original material asset.
 */
using IxvoNo;
using IxvoNo.Common;
using IxvoNo.DTS.Localization;
using BelnoMex.Common;
using BelnoMex.UI.Interfaces;
using UnityEngine;

namespace BelnoMex.Scene.Environment
{
    public class Controller : MonoBehaviour
    {
        /// <summary>
        /// The tint colors used at brightness 0 and brightness 1; values in between are
        /// interpolated.
        /// </summary>
        [SerializeField]
        private Color minBrightnessColor = new Color(0.1f, 0.1f, 0.1f, 1f);
        [SerializeField]
        private Color maxBrightnessColor = new Color(0.7f, 0.7f, 0.7f, 1f);
        [SerializeField]
        private float defaultBrightnessNormalized = 1f;

        private Material skyboxMaterial;
        private float skyboxBrightness;
        private IUXManipulator<float> currentBrightnessSlider;
        /// <summary>
        /// Set while a slider drag is in progress, so that only the first change of a drag records
        /// an undo state.
        /// </summary>
        private bool skyboxBrightnessValueChangeInProgress;

        private void Awake()
        {
            SetSkyboxBrightness(defaultBrightnessNormalized);
        }

        public float GetSkyboxBrightness()
        {
            return this.skyboxBrightness;
        }

        public void SetSkyboxBrightness(float skyboxBrightness)
        {
            ApplyBrightness(skyboxBrightness);
            // No slider is bound until SetBrightnessControl runs. The slider works in percent, so
            // a brightness of 0.5 is sent as 50.
            if (currentBrightnessSlider != null)
            {
                currentBrightnessSlider.SetValue(skyboxBrightness * 100);
            }
        }

        private void ApplyBrightness(float skyboxBrightness)
        {
            // Clamped before it is stored: -0.2 stores 0 and 1.3 stores 1.
            this.skyboxBrightness = Mathf.Clamp01(skyboxBrightness);
            // Uses the UnityEngine.Object boolean check, which is also false for a destroyed
            // material, so the lookup runs again in that case.
            if (!skyboxMaterial)
            {
                var camera = IxvoNo.Root.Root.CameraController.GetCamera();
                if (camera != null)
                {
                    var skyboxComponent = camera.GetComponent<Skybox>();
                    if (skyboxComponent != null)
                    {
                        skyboxMaterial = skyboxComponent.material;
                        if(skyboxMaterial != null)
                        {
                            // The copy is assigned back to the Skybox component, so the tint below
                            // changes only this instance.
                            skyboxMaterial = new Material(skyboxMaterial);
                            skyboxComponent.material = skyboxMaterial;
                        }
                        else
                        {
                            // Each failure only logs. skyboxMaterial stays null, so the lookup is
                            // retried on the next apply.
                            LogHelper.Collector.LogError(this, "skybox material attached to camera's skybox component not found");
                        }
                    }
                    else
                    {
                        LogHelper.Collector.LogError(this, "skybox component attached to camera not found");
                    }
                }
                else
                {
                    LogHelper.Collector.LogError(this, "camera not found");
                }
            }
            if (skyboxMaterial != null)
            {
                // Color.Lerp clamps its factor. For example, 0.5 gives (0.4, 0.4, 0.4, 1) from the
                // default colors.
                var tintColor = Color.Lerp(minBrightnessColor, maxBrightnessColor, skyboxBrightness);
                skyboxMaterial.SetColor("_Tint", tintColor);
            }
        }

        /// <summary>
        /// Sets up the slider as 0..100 in steps of 1 and shows the current brightness before
        /// subscribing.
        /// </summary>
        public void SetBrightnessControl(IUXManipulatorRanged<float> slider)
        {
            slider.SetManipulatorName(LocalizationKey.EnvironmentBrightness);
            slider.SetValueName(MeasurementUnits.Percents.GetSymbol());
            slider.SetRange(0f, 100f, 1f);
            slider.SetValue(skyboxBrightness * 100);
            Subscribe(slider);
        }

        /// <summary>
        /// The slider unsubscribes itself when it is released.
        /// </summary>
        private void Subscribe(IUXManipulator<float> slider)
        {
            slider.OnValueChange += SliderValueChange;
            slider.OnManipulatorRelease += Unsubscribe;
            currentBrightnessSlider = slider;
        }

        private void Unsubscribe(IUXManipulator<float> slider)
        {
            slider.OnValueChange -= SliderValueChange;
            slider.OnManipulatorRelease -= Unsubscribe;
            // Clears the field only if this slider is still the current one, so releasing an older
            // slider leaves a newer binding in place.
            if (currentBrightnessSlider == slider)
            {
                currentBrightnessSlider = null;
            }
        }

        /// <summary>
        /// Converts percent to 0..1, so 75 gives 0.75. For a sequence of non-final, non-final,
        /// final changes, only the first records undo; the final change resets the flag, so the
        /// next drag records again.
        /// </summary>
        private void SliderValueChange(float newValue, bool isFinalValue)
        {
            if (!skyboxBrightnessValueChangeInProgress)
            {
                // Runs before the apply, so the remembered state holds the brightness from before
                // the change.
                Core.UndoHistory.RememberState();
            }
            ApplyBrightness(newValue * 0.01f);
            skyboxBrightnessValueChangeInProgress = !isFinalValue;
        }
    }
}
