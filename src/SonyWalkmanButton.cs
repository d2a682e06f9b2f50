/*
 * Handles one press control on a walkman. Each interaction runs the action picked by buttonType on
 * the linked SonyWalkman when one is set, moves the button between its up and down transforms,
 * passes itself to walkman.ResetAllButtons, and plays the click. Play, Stop and Volume move the
 * button down on every press. FF and REW latch through isPressed, so a second press stops the seek
 * and raises the button. The Volume button also fades an AudioSource between lowVolume and
 * highVolume in a coroutine held in _volCoroutine, so starting a new fade stops the old one.
 */
using System.Collections;
using UnityEngine;
using FistVR;

namespace quataVex
{
    public class SonyWalkmanButton : FVRInteractiveObject
    {
        public ButtonType buttonType;
        public SonyWalkman walkman;

        [Header("Button Animation Points")]
        public Transform buttonUpPoint;
        public Transform buttonDownPoint;

        [Header("Volume (optional)")]
        [Tooltip("优先使用此 AudioSource；若为空会尝试从 walkman 上获取 audioSource。")]
        public AudioSource targetAudioSource;
        /// <summary>
        /// Handle of the running fade, kept so ToggleVolume or SetVolumeHigh can stop it;
        /// SmoothVolume sets it back to null when it finishes.
        /// </summary>
        Coroutine _volCoroutine;

        [Range(0f, 1f)] public float highVolume = 1f;
        [Range(0f, 1f)] public float lowVolume = 0.1f;
        [Tooltip("切换时的过渡时长（秒）。")]
        public float transitionDuration = 0.5f;
        [Tooltip("是否在 Start 时把音量设为 High（否则设为 Low）。")]
        public bool startHigh = true;

        /// <summary>
        /// Latch used by FF and REW only; each of their presses flips it, and ResetButton clears
        /// it.
        /// </summary>
        private bool isPressed = false;

        [Header("Volume State (read-only)")]
        public bool isHigh = true;

        public enum ButtonType
        {
            Play, Stop, FF, REW, Volume
        }

        public override void Awake()
        {
            base.Awake();
            // Every button starts in the raised pose; without buttonUpPoint it keeps the transform
            // it was placed with.
            if (buttonUpPoint != null)
            {
                transform.position = buttonUpPoint.position;
                transform.rotation = buttonUpPoint.rotation;
            }
        }

        void Start()
        {
            // 自动绑定 AudioSource（优先 walkman，然后尝试自身或父级）
            if (targetAudioSource == null)
            {
                // Lookup order: the walkman's source, then one on this object, then the first
                // found under the parent, which may belong to a sibling or to this object.
                if (walkman != null && walkman.audioSource != null)
                    targetAudioSource = walkman.audioSource;
                else
                {
                    targetAudioSource = GetComponent<AudioSource>();
                    if (targetAudioSource == null && transform.parent != null)
                        targetAudioSource = transform.parent.GetComponentInChildren<AudioSource>();
                }
            }

            // With no source found, isHigh keeps its serialized value and no volume is set.
            if (targetAudioSource != null)
            {
                isHigh = startHigh;
                targetAudioSource.volume = isHigh ? highVolume : lowVolume;
            }
        }

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);

            switch (buttonType)
            {
                case ButtonType.Play:
                    if (walkman != null) walkman.Play();
                    MoveToDownPoint();
                    if (walkman != null) walkman.ResetAllButtons(this);
                    break;
                case ButtonType.Stop:
                    if (walkman != null) walkman.Stop();
                    MoveToDownPoint();
                    if (walkman != null) walkman.ResetAllButtons(this);
                    break;
                // FF and REW move the button inside ToggleFFREW, because whether it goes up or
                // down depends on the latch.
                case ButtonType.FF:
                    ToggleFFREW(true);
                    if (walkman != null) walkman.ResetAllButtons(this);
                    break;
                case ButtonType.REW:
                    ToggleFFREW(false);
                    if (walkman != null) walkman.ResetAllButtons(this);
                    break;
                case ButtonType.Volume:
                    ToggleVolume();
                    MoveToDownPoint();
                    if (walkman != null) walkman.ResetAllButtons(this);
                    break;
            }

            if (walkman != null)
                walkman.PlayButtonClick();
        }

        void ToggleFFREW(bool isFF)
        {
            // First press turns the latch on, starts seeking and lowers the button; the next press
            // turns it off, calls StopFFREW and raises the button.
            isPressed = !isPressed;
            if (isPressed)
            {
                if (walkman != null)
                {
                    if (isFF) walkman.FastForward();
                    else walkman.Rewind();
                }
                MoveToDownPoint();
            }
            else
            {
                if (walkman != null) walkman.StopFFREW();
                MoveToUpPoint();
            }
        }

        void ToggleVolume()
        {
            if (targetAudioSource == null)
            {
                Debug.LogWarning("[SonyWalkmanButton] No target AudioSource for volume toggle.");
                return;
            }

            // Starting from the current volume lets an interrupted fade carry on smoothly; e.g. at
            // 0.55 partway down toward 0.1, a new toggle fades from 0.55 up to highVolume.
            float from = targetAudioSource.volume;
            float to = isHigh ? lowVolume : highVolume;
            // 反转状态
            isHigh = !isHigh;

            // 停止可能存在的旧淡变
            if (_volCoroutine != null) StopCoroutine(_volCoroutine);
            _volCoroutine = StartCoroutine(SmoothVolume(from, to, transitionDuration));
        }

        /// <summary>
        /// 直接设置为高或低（不走淡变）
        /// </summary>
        public void SetVolumeHigh(bool high)
        {
            if (targetAudioSource == null) return;
            // Stops any running fade first so its next frame cannot overwrite the level set here.
            if (_volCoroutine != null) StopCoroutine(_volCoroutine);
            isHigh = high;
            targetAudioSource.volume = isHigh ? highVolume : lowVolume;
        }

        IEnumerator SmoothVolume(float from, float to, float duration)
        {
            if (targetAudioSource == null)
            {
                _volCoroutine = null;
                yield break;
            }
            // A zero or negative duration jumps straight to the target instead of dividing by it.
            if (duration <= 0f)
            {
                targetAudioSource.volume = to;
                _volCoroutine = null;
                yield break;
            }

            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                // The clamp stops the last frame from overshooting; e.g. with duration 0.5 and t
                // reaching 0.52, k is 1. The final assignment after the loop lands exactly on the
                // target.
                float k = Mathf.Clamp01(t / duration);
                float v = Mathf.Lerp(from, to, k);
                targetAudioSource.volume = v;
                yield return null;
            }
            targetAudioSource.volume = to;
            _volCoroutine = null;
        }

        /// <summary>
        /// Raises the button and clears the FF/REW latch, so the next FF or REW press starts a seek
        /// instead of stopping one.
        /// </summary>
        public void ResetButton()
        {
            isPressed = false;
            MoveToUpPoint();
        }

        void MoveToDownPoint()
        {
            if (buttonDownPoint != null)
            {
                transform.position = buttonDownPoint.position;
                transform.rotation = buttonDownPoint.rotation;
            }
        }

        void MoveToUpPoint()
        {
            if (buttonUpPoint != null)
            {
                transform.position = buttonUpPoint.position;
                transform.rotation = buttonUpPoint.rotation;
            }
        }
    }
}
