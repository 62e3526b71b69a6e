/*
 * Runs a splash screen. Initialize fades in a background, then either plays the configured video
 * clip into a render texture or fades in the configured sprite. It returns four promises for init,
 * shown, animation finished and hidden. Hiding needs two conditions: the wait after showing has
 * elapsed or a key is held, and the caller has called AllowToHide. Update checks these each frame
 * and starts Finish once, which fades out the image and video, then the background, then resolves
 * the hide promise that destroys the form.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using IxvoNo.Extensions;
using IxvoNo.UI.Results;
using IxvoNo.uGUIForms;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityExtensions.Extensions;

namespace IxvoNo.UI.Forms {
    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Forms/WelcomeScreen")]
    public class WelcomeScreen : Base {
        [SerializeField] private RawImage imageControlForTexture;
        [SerializeField] private Image background;
        [SerializeField] private Image imageControlForSprite;
        [SerializeField] private Text waitingForNICText;
        [SerializeField] private Text appShouldBeRestartedText;

        [SerializeField] private float showTime = 0.5f;
        [SerializeField] private float waitTime = 1f;
        [SerializeField] private float hideTime = 1.5f;
        [SerializeField] private float hideBackgroundTime = 0.5f;

        /// <summary>
        /// timeToHide is set after the post-show wait or on any key. Hiding also needs
        /// allowedToHide, and hideProcessStarted makes Finish run just once.
        /// </summary>
        private bool timeToHide = false;
        private bool allowedToHide = false;
        private bool hideProcessStarted = false;

        /// <summary>
        /// Created fresh by each Initialize. PlayVideo and ShowSprite attach handlers to them, so
        /// they must exist before a display path is chosen.
        /// </summary>
        private Deferred onInit;
        private Deferred onShow;
        private Deferred onAnimationCompleted;
        private Deferred onHide;

        public static IPromise<WelcomeScreen> Create() {
            return Create<WelcomeScreen>();
        }

        public override IxvoNo.Data.Enums.UILayers myUILayer { get { return IxvoNo.Data.Enums.UILayers.SplashScreen; } }

        public WelcomeScreenResult Initialize() {
            onInit = new Deferred();
            onShow = new Deferred();
            onAnimationCompleted = new Deferred();
            onHide = new Deferred();

            var clip = Core_old.GetConfiguration().GetSplashScreenAnimation();
            var sprite = Core_old.GetConfiguration().GetSplashScreenSprite();

            waitingForNICText.enabled = false;
            appShouldBeRestartedText.enabled = false;
            background.enabled = true;
            Core_old.GetValueAnimator().AnimateAlpha(background, 1f, 1f, showTime);

            imageControlForSprite.enabled = false;
            imageControlForTexture.enabled = false;
            // Video is used only off WebGL. On WebGL, or with no clip configured, the sprite is
            // shown instead.
            if (clip != null) {
                if (Application.platform != RuntimePlatform.WebGLPlayer) {
                    PlayVideo(clip);
                } else {
                    ShowSprite(sprite);
                }
            } else {
                ShowSprite(sprite);
            }

            // After the display resolves onShow, a wait of waitTime seconds (1 s by default)
            // follows, and only then does timeToHide allow Update to begin hiding.
            onShow
                .Then(() => {
                    return Timers.Wait(waitTime);
                })
                .Done(() => {
                    timeToHide = true;
                });

            onHide.Done(() => {
                DestroyForm();
            });

            onInit.Resolve();

            return new WelcomeScreenResult() { OnInit = onInit, OnShow = onShow, OnAnimationCompleted = onAnimationCompleted, OnHide = onHide };
        }

        public void SetWaitingForNICStatus(bool waitingForNIC) {
            waitingForNICText.enabled = waitingForNIC;
        }

        /// <summary>
        /// Shows the restart text and a restart button anchored lower-left. Pressing the button
        /// asks the updater to close the application and start the installer.
        /// </summary>
        public IPromise ShowApplicationRestartDialog() {
            var promise = new Deferred<Utility.ButtonProcessResultCallbacks>();
           
            appShouldBeRestartedText.enabled = true;

            Controls.ButtonIxvoNo.CreateRestartFloat(transform, Anchor.LowerLeft)
                .Initialize(callbacks => {
                    Core_old.GetApplicationUpdater().CloseApplicationAndStartInstaller();
                    callbacks.ProcessedAndReturnToThisForm();
                });

            return promise;
        }

        public void AllowToHide() {
            allowedToHide = true;
        }

        private void PlayVideo(VideoClip clip) {
            // The render texture matches the clip's pixel size with no depth buffer and is
            // destroyed when the hide promise resolves.
            RenderTexture videoTexture = new RenderTexture((int)clip.width, (int)clip.height, 0);
            imageControlForTexture.texture = videoTexture;

            imageControlForTexture.enabled = true;
            Core_old.GetValueAnimator().AnimateAlpha(imageControlForTexture, 1f, 1f, showTime);

            var videoPlayer = gameObject.AddMissingComponent<VideoPlayer>();

            videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            videoPlayer.targetTexture = videoTexture;

            videoPlayer.source = VideoSource.VideoClip;
            videoPlayer.clip = clip;
            // Prepare does not finish at once, so PlayWhenReady checks once per frame and starts
            // playback when the player is prepared.
            videoPlayer.Prepare();

            StartCoroutine(PlayWhenReady(videoPlayer));

            // Reaching the end of the clip counts as the animation finishing, and the player
            // component is then destroyed.
            videoPlayer.loopPointReached += src => {
                onAnimationCompleted.Resolve();
            };

            onAnimationCompleted.Done(() => {
                Destroy(videoPlayer);
            });

            onHide.Done(() => {
                Destroy(videoTexture);
            });

            // onShow resolves as soon as playback is set up, before the video has been prepared.
            onShow.Resolve();
        }

        private IEnumerator PlayWhenReady(VideoPlayer videoPlayer) {
            while (!videoPlayer.isPrepared) {
                yield return null;
            }

            videoPlayer.Play();
        }

        private void ShowSprite(Sprite sprite) {
            imageControlForSprite.sprite = sprite;

            imageControlForSprite.enabled = true;
            // The sprite fades from 0 to 1 over showTime seconds (0.5 s by default), and the
            // animation counts as complete when that fade ends.
            Core_old.GetValueAnimator().AnimateAlpha(imageControlForSprite, 0f, 1f, showTime).Done(() => {
                onAnimationCompleted.Resolve();
            });

            onShow.Resolve();
        }

        private void Update() {
            // A held key or button cuts the wait short, but hiding still waits for AllowToHide.
            if (Input.anyKey) {
                timeToHide = true;
            }

            if (timeToHide && allowedToHide && !hideProcessStarted) {
                hideProcessStarted = true;

                Finish();
            }
        }

        private void Finish() {
            // Both images fade to 0 together over hideTime, and then the background fades over
            // hideBackgroundTime. With the defaults that is 1.5 s + 0.5 s = 2 s before onHide
            // resolves and the form is destroyed.
            Deferred.All(
                Core_old.GetValueAnimator().AnimateAlpha(imageControlForSprite, null, 0f, hideTime),
                Core_old.GetValueAnimator().AnimateAlpha(imageControlForTexture, null, 0f, hideTime)
                )
                .Then(() => {
                    return Core_old.GetValueAnimator().AnimateAlpha(background, null, 0f, hideBackgroundTime);
                })
                .Done(() => {
                    onHide.Resolve();
                });


        }
    }
}
