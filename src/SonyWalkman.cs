/*
 * Drives a portable tape player held in the game: it takes a Tape through a trigger collider while
 * the lid is open, pins it to the slot every frame, and plays, pauses, fast-forwards or rewinds
 * the tape's clip on audioSource. The tape keeps its own position in currentTime, which each
 * transport method and Update copy to or from audioSource.time. Ejecting needs the lid open and
 * goes through pendingEject, set by Stop and consumed in Update. Each FVR call used on the tape
 * (rigidbody, parenting, collider layers) runs inside try/catch, with manual Unity handling as the
 * fallback.
 */
using System.Collections;
using UnityEngine;
using FistVR;     // 引用 FistVR 的命名空间
using System.Runtime.CompilerServices;

namespace quataVex
{
    public class SonyWalkman : FVRPhysicalObject
    {


        /// <summary>
        /// audioSource holds the inserted tape's clip and play position, while sfxSource is shared
        /// by one-shot effects and the looping FF/REW sound, so StopLoopSound also clears
        /// sfxSource.clip.
        /// </summary>
        [Header("Audio System")]
        public AudioSource audioSource;
        public AudioSource sfxSource;
        public AudioClip insertSound;
        public AudioClip ejectSound;

        /// <summary>
        /// tapeSlot is the parent while a tape is inserted, falling back to this object;
        /// tapeInsertPoint gives the pose the tape is snapped to and the point used by the 0.05 m
        /// insert check.
        /// </summary>
        [Header("Tape Slot")]
        public Transform tapeSlot;
        public Transform tapeInsertPoint;

        /// <summary>
        /// When set, this decides both where the ejected tape appears and the direction it is
        /// pushed.
        /// </summary>
        public Transform ejectPoint;

        /// <summary>
        /// Null while the slot is empty; Play, FastForward, Rewind, Stop and EjectTape all return
        /// early in that case.
        /// </summary>
        private Tape insertedTape;

        [Header("Detector")]
        [Tooltip("指定用于检测磁带插入的 trigger Collider（通常是 tapeInsertPoint 上的 Collider）。不要把 Walkman 的握持检测 Collider 拖到这里。")]
        public Collider detectorCollider;

        [Header("Buttons")]
        public SonyWalkmanButton playButton;
        public SonyWalkmanButton stopButton;
        public SonyWalkmanButton ffButton;
        public SonyWalkmanButton rewButton;

        [Header("Button Sounds")]
        public AudioClip buttonClickSound;
        public AudioClip ffSound;
        public AudioClip rewSound;

        [Header("Lid Settings")]
        public Transform lidTransform;

        [Header("Lid Sounds")]
        public AudioClip lidOpenSound;
        public AudioClip lidCloseSound;

        /// <summary>
        /// The lid's goal rotation, changed only by Start and ToggleLid and approached gradually in
        /// Update.
        /// </summary>
        private Quaternion targetRotation;

        [Header("FF/REW Settings")]
        public float ffSpeed = 2f;
        public float rewSpeed = 2f;

        /// <summary>
        /// Local Euler angles for lidTransform; the open pose turns the lid 70 degrees about its
        /// local X axis.
        /// </summary>
        public Vector3 lidClosedEuler = new Vector3(0f, 0f, 0f);
        public Vector3 lidOpenEuler = new Vector3(-70f, 0f, 0f);
        public float lidAnimSpeed = 5f;

        [Header("Debug")]
        [Tooltip("Set to true in the Inspector to toggle the lid (Editor or Play). It will auto-reset to false in Play mode.")]
        public bool DebugLidToggle = false;

        /// <summary>
        /// The tape gets ejectVelocity along the eject direction, and its drag is raised to
        /// temporaryPostEjectDrag for restoreDragDelay seconds before the original value is
        /// restored.
        /// </summary>
        [Header("Eject Settings")]
        [Tooltip("弹出时施加的速度大小（更小更慢）")]
        public float ejectVelocity = 0.12f;
        [Tooltip("是否直接设置刚体速度而不是 AddForce")]
        public bool setEjectVelocityDirectly = true;
        [Tooltip("弹出后临时设置的线性阻尼（drag），0 表示不改变。用于快速减速，单位为 drag")]
        public float temporaryPostEjectDrag = 1f;
        [Tooltip("弹出后恢复原始阻尼的延迟（秒）。")]
        public float restoreDragDelay = 0.5f;

        /// <summary>
        /// Each flag is cleared by Update before its action runs, so ticking one fires that button
        /// exactly once.
        /// </summary>
        [Header("Inspector Debug Buttons")]
        [Tooltip("在 Inspector 中勾选以模拟 Play 按钮按下")]
        public bool DebugPressPlay = false;
        [Tooltip("在 Inspector 中勾选以模拟 Stop 按钮按下")]
        public bool DebugPressStop = false;
        [Tooltip("在 Inspector 中勾选以模拟 FastForward 按钮按下")]
        public bool DebugPressFF = false;
        [Tooltip("在 Inspector 中勾选以模拟 Rewind 按钮按下")]
        public bool DebugPressREW = false;

        /// <summary>
        /// Insertion, ejection and Stop's eject request all require the lid to be open.
        /// </summary>
        private bool isLidOpen = false;

        /// <summary>
        /// FastForward and Rewind move currentTime by hand in Update while audioSource is paused;
        /// Normal follows the audio source.
        /// </summary>
        private enum TapeMode { Normal, FastForward, Rewind }
        private TapeMode currentMode = TapeMode.Normal;

        /// <summary>
        /// Set by Stop with the lid open and consumed by Update once a tape is present, the lid is
        /// open and no eject is running.
        /// </summary>
        private bool pendingEject = false;
        /// <summary>
        /// Blocks re-entry into EjectTape until it has finished clearing the slot.
        /// </summary>
        private bool isEjecting = false;
        /// <summary>
        /// -1 means no layer is stored; EjectTape restores the stored layer and then resets this to
        /// -1.
        /// </summary>
        private int insertedTapeOriginalLayer = -1;

        /// <summary>
        /// EndTolerance treats playback as finished slightly early: for a 180 s clip, a time of
        /// 179.98 s or more counts as the end.
        /// </summary>
        private const float DetectorReenableDelay = 1.0f;
        private const float EndTolerance = 0.02f;

        /// <summary>
        /// Recorded when FF/REW starts, so StopFFREW resumes playback only if the tape was already
        /// playing.
        /// </summary>
        private bool wasPlayingBeforeFFREW = false;

        /// <summary>
        /// Starts the lid at its closed pose, finds a detector on the insert point if none was
        /// assigned, and empties sfxSource so no looping clip is left on it.
        /// </summary>
        void Start()
        {
            if (lidTransform != null)
                targetRotation = Quaternion.Euler(lidClosedEuler);

            // 如果没有在 Inspector 指定 detectorCollider，则尝试自动从 tapeInsertPoint 上获取一个 Collider
            if (detectorCollider == null)
            {
                if (tapeInsertPoint != null)
                {
                    detectorCollider = tapeInsertPoint.GetComponent<Collider>();
                }
            }

            if (sfxSource != null)
            {
                sfxSource.loop = false;
                sfxSource.clip = null;
            }
        }

        /// <summary>
        /// Runs when Inspector values change outside Play mode; it only flips the lid state and
        /// target rotation and does not clear the flag.
        /// </summary>
        void OnValidate()
        {
            if (!Application.isPlaying && DebugLidToggle)
            {
                ToggleLid();
            }
        }
        /// <summary>
        /// Each frame handles debug flags, eases the lid, keeps the tape pinned, moves the tape
        /// position for the current mode, detects the end, and carries out any eject request.
        /// </summary>
        void Update()
        {
            

            // Inspector 调试按钮：逐个播放对应操作（只在 Play 模式下生效）
            if (DebugPressPlay)
            {
                DebugPressPlay = false; // 重置标志
                Play();
            }

            if (DebugPressStop)
            {
                DebugPressStop = false;
                Stop();
            }

            if (DebugPressFF)
            {
                DebugPressFF = false;
                FastForward();
            }

            if (DebugPressREW)
            {
                DebugPressREW = false;
                Rewind();
            }


            // Clearing the flag first keeps later frames from toggling the lid again.
            if (Application.isPlaying && DebugLidToggle)
            {
                DebugLidToggle = false;
                ToggleLid();
            }

            if (lidTransform != null)
            {
                // Lerp with t = deltaTime × lidAnimSpeed covers a fixed share of the remaining
                // angle each frame (about 8% at 60 fps with speed 5), so the lid eases toward its
                // target and slows as it gets close.
                lidTransform.localRotation = Quaternion.Lerp(lidTransform.localRotation, targetRotation, Time.deltaTime * lidAnimSpeed);
            }
            //把磁带粘上walkman
            if (insertedTape != null)
            {
                // The tape is re-parented only if something else has moved it, and its world pose
                // is snapped to the insert point every frame so physics or grabbing cannot shift
                // it.
                Transform parent = tapeSlot != null ? tapeSlot : this.transform;
                if (insertedTape.transform.parent != parent)
                    insertedTape.transform.SetParent(parent, false);

                if (tapeInsertPoint != null)
                {
                    insertedTape.transform.position = tapeInsertPoint.position;
                    insertedTape.transform.rotation = tapeInsertPoint.rotation;
                }
            }

            // 握持的手按下扳机时开关盖子
            if (m_hand != null && m_hand.Input.TriggerDown)
            {
                // m_hand is the hand holding this object, so the trigger toggles the lid only
                // while the player is holding it.
                ToggleLid();
            }
            // Needs a tape and a loaded clip; after an eject the clip is null and this whole block
            // is skipped.
            if (insertedTape != null && audioSource != null && audioSource.clip != null)
            {
                if (currentMode == TapeMode.FastForward)
                {
                    // Clamped to the clip length. audioSource.time is set so the position is
                    // already correct when playback resumes.
                    insertedTape.currentTime = Mathf.Min(audioSource.clip.length, insertedTape.currentTime + ffSpeed * Time.deltaTime);
                    audioSource.time = insertedTape.currentTime;
                }
                else if (currentMode == TapeMode.Rewind)
                {
                    insertedTape.currentTime = Mathf.Max(0f, insertedTape.currentTime - rewSpeed * Time.deltaTime);
                    audioSource.time = insertedTape.currentTime;
                }
                else // Normal 模式：正常播放或暂停
                {
                    if (audioSource.isPlaying)
                    {
                        // Only a playing source updates the tape; while paused, currentTime keeps
                        // the value saved by Stop or FF/REW.
                        insertedTape.currentTime = audioSource.time;
                    }

                    // Compares audioSource.time, not currentTime, with the tolerance, so a paused
                    // source never counts as finished.
                    if ((audioSource.isPlaying) &&
                        audioSource.time >= audioSource.clip.length - EndTolerance)
                    {
                        OnPlaybackReachedEnd();
                    }
                }

                // 检查自然结束
                // Only fast-forward reaches the end here (playback's end is handled above). It stops
                // once, and does not eject as the Stop button does with the lid open.
                if (insertedTape.currentTime >= audioSource.clip.length && currentMode == TapeMode.FastForward)
                {
                    Stop();
                    pendingEject = false;
                }
            }

            // 延迟 eject:如果有请求并且盖子在 Update 期间已经打开,立即执行 eject
            if (pendingEject && insertedTape != null && isLidOpen && !isEjecting)
            {
                // Requiring isLidOpen means a request made by Stop stays pending if the lid is
                // closed and runs when the lid opens again.
                EjectTape();
                pendingEject = false;
            }
        }

        /// <summary>
        /// Stops the audio at the very end, marks the tape finished so Play will not call
        /// OnPlayStart again, clears FF/REW state, then hands off to the tape's end handling.
        /// </summary>
        private void OnPlaybackReachedEnd()
        {
            if (insertedTape == null || audioSource == null || audioSource.clip == null)
            {
                return;
            }

            // Errors from stopping or seeking are ignored so the tape state below is still
            // updated.
            try
            {
                audioSource.Stop();
                audioSource.time = audioSource.clip.length;
            }
            catch (System.Exception)
            {
            }

            // Aligns the tape with the clip end so a later Play starts from the end and is not
            // taken back to an earlier point.
            insertedTape.currentTime = audioSource.clip.length;
            insertedTape.isFinished = true; // 标记本次已完整播放完成，不再触发 OnPlayStart()
            StopLoopSound(); // 停止 FF/REW/播放音效，防止磁带播完后声音继续
            currentMode = TapeMode.Normal;
            wasPlayingBeforeFFREW = false;

            // 执行结尾逻辑（回到开头并播放 ending prefab）
            try
            {
                insertedTape.HandleEndPrefabs();
            }
            catch (System.Exception)
            {
            }
        }

        // 开关盖子的代码
        [ContextMenu("Toggle Lid")]
        public void ToggleLid()
        {
            // 反转盖子状态
            isLidOpen = !isLidOpen;

            // 打开时使用 lidOpenEuler，关闭时使用 lidClosedEuler
            targetRotation = isLidOpen ? Quaternion.Euler(lidOpenEuler) : Quaternion.Euler(lidClosedEuler);

            // 播放声音
            if (sfxSource != null)
            {
                // The lid sound is chosen from the state after the flip, so opening plays
                // lidOpenSound and closing plays lidCloseSound.
                if (isLidOpen && lidOpenSound != null) sfxSource.PlayOneShot(lidOpenSound);
                else if (!isLidOpen && lidCloseSound != null) sfxSource.PlayOneShot(lidCloseSound);
            }

            
        }

        public bool IsLidOpen()
        {
            return isLidOpen;
        }

        public bool HasInsertedTape()
        {
            return insertedTape != null;
        }
        /// <summary>
        /// Accepts a tape only when the lid is open, the slot is empty and the tape is not marked
        /// inserted, so a duplicate call changes nothing.
        /// </summary>
        public void InsertTape(Tape tape)
        {
            if (tape == null) return;
            if (!isLidOpen) return;
            if (insertedTape != null) return;
            if (tape.isInserted) return;

            insertedTape = tape;

            // 将磁带的 AudioClip 交给 audioSource，但不要启动播放
            audioSource.clip = tape.tapeAudio;
            // Loads the clip and seeks to the tape's saved position without starting playback.
            audioSource.time = tape.currentTime;

            // Stored before any layer changes so EjectTape can restore it.
            insertedTapeOriginalLayer = tape.gameObject.layer;

            // 尝试通过 FVR API 来正确接管 FVRPhysicalObject 的 rigidbody/collider 生命周期
            bool usedFVR = false;
            // The FVR call is tried first; if it throws, the rigidbody found below is made
            // kinematic so the script can position the tape.
            try
            {
                if (insertedTape != null)
                {
                    insertedTape.StoreAndDestroyRigidbody();
                    usedFVR = true;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("FVR StoreAndDestroyRigidbody failed, falling back to manual rigidbody handling: " + ex);
            }

            // 未使用 FVR API 时，确保 rigidbody 被关闭物理影响并设为 kinematic，
            // 以便脚本控制磁带位置。
            Rigidbody rb = tape.GetComponent<Rigidbody>();
            Collider tapeCol = tape.GetComponent<Collider>();
            if (!usedFVR)
            {
                if (rb != null)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                    rb.isKinematic = true;
                    rb.interpolation = RigidbodyInterpolation.Interpolate;
                    rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
                }
            }

            // 父化到卡槽（如果可用）
            bool usedFVRParent = false;
            // FVR parentage is used only when tapeSlot exists; otherwise, or if it throws, plain
            // transform parenting to the slot or to this object is used, keeping the local values.
            try
            {
                if (insertedTape != null && tapeSlot != null)
                {
                    insertedTape.SetParentage(tapeSlot);
                    usedFVRParent = true;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("FVR SetParentage failed, falling back to transform parenting: " + ex);
                usedFVRParent = false;
            }

            if (!usedFVRParent)
            {
                if (tapeSlot != null)
                    tape.transform.SetParent(tapeSlot, false);
                else
                    tape.transform.SetParent(this.transform, false);
            }

            if (tapeInsertPoint != null)
            {
                tape.transform.position = tapeInsertPoint.position;
                tape.transform.rotation = tapeInsertPoint.rotation;
            }
            else
            {
                tape.transform.localPosition = Vector3.zero;
                tape.transform.localRotation = Quaternion.identity;
            }

            // 在解析为一帧后禁用磁带的碰撞体 / 设置层，以防在插入的关键帧出现抖动
            try
            {
                // Colliders are disabled one frame later to avoid a jolt during the insert frame;
                // if the coroutine cannot start and the FVR path was not used, the main collider
                // is disabled at once instead.
                StartCoroutine(DisableCollidersNextFrame(tape));
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("failed to start disable coroutine due to " + ex + " switch to insstant disable");
                if (!usedFVR && tapeCol != null) tapeCol.enabled = false;
            }

            // 让磁带本身的所有 collider layer 设为不碰撞（如果可用）
            bool usedSetAll = false;
            try
            {
                if (insertedTape != null)
                {
                    insertedTape.SetAllCollidersToLayer(false, "NoCol");
                    usedSetAll = true;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("SetAllCollidersToLayer failed, will fallback to setting GameObject layer: " + ex);
            }

            // The GameObject layer is used as a fallback only when the "NoCol" layer exists
            // (NameToLayer returns -1 otherwise) and the tape lists no colliders of its own to
            // disable.
            if (!usedSetAll)
            {
                int noColLayer = LayerMask.NameToLayer("NoCol");
                if (noColLayer != -1)
                {
                    // 仅在未配置 collidersToDisable 的情况下改变 GameObject layer
                    if (tape.collidersToDisable == null || tape.collidersToDisable.Length == 0)
                    {
                        tape.gameObject.layer = noColLayer;
                    }
                }
            }

            // Marked after setup so OnTriggerEnter and later InsertTape calls reject this tape
            // while it sits in the slot.
            tape.isInserted = true;

            if (insertSound != null && sfxSource != null)
                sfxSource.PlayOneShot(insertSound);

            // 自动关闭检测器
            if (detectorCollider != null)
            {
                detectorCollider.enabled = false;
            }

            // ReEnableDetector keeps re-checking every 0.5 s while the tape stays in, so the
            // detector remains off until an eject.
            Invoke(nameof(ReEnableDetector), DetectorReenableDelay);
        }

        /// <summary>
        /// The null check after the wait covers a tape destroyed during that frame.
        /// </summary>
        private System.Collections.IEnumerator DisableCollidersNextFrame(Tape tape)
        {
            yield return null;
            if (tape != null)
            {
                try
                {
                    tape.DisableAssignedColliders();
                }
                catch (System.Exception)
                {
                }
            }
        }

        // =========================
        // 弹出磁带
        // =========================
        public void EjectTape()
        {
            // Works only with a tape present and the lid open.
            if (insertedTape == null) return;
            if (!isLidOpen) return;
            // 防止重复调用
            if (isEjecting) return;
            // Progress is written back before the clip is removed, so reinserting the tape resumes
            // at the same point.
            isEjecting = true;

            // 保存当前进度回磁带
            if (audioSource != null)
                insertedTape.currentTime = audioSource.time;

            audioSource.Stop();
            audioSource.clip = null;
            StopLoopSound();



            // 优先使用 FVRPhysicalObject 的恢复/解除父化 API（更符合 FVR 预期）
            try
            {
                // Colliders are restored first, in their own try/catch, so a failure here does not
                // stop the detach below.
                insertedTape.RestoreAssignedColliders();
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("RestoreAssignedColliders failed: " + ex);
            }

            bool usedFVR = false;
            // A throw at any step in this block sends control to the manual path, which re-parents
            // to the scene while keeping the world pose and makes the rigidbody non-kinematic.
            try
            {
                if (insertedTape != null)
                {
                    insertedTape.SetParentage(null);
                    insertedTape.RecoverRigidbody();
                    insertedTape.SetAllCollidersToLayer(false, "Default");
                    usedFVR = true;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("FVR SetParentage/RecoverRigidbody failed, falling back to manual detach: " + ex);
            }

            if (!usedFVR)
            {
                insertedTape.transform.SetParent(null, true);
                // 恢复 rigidbody 与 collider 的交互
                Rigidbody rb = insertedTape.GetComponent<Rigidbody>();
                Collider col = insertedTape.GetComponent<Collider>();
                if (col != null) col.enabled = true;
                if (rb != null)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                    rb.isKinematic = false;
                    rb.interpolation = RigidbodyInterpolation.Interpolate;
                    rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
                }
            }

            // 设置弹出位置：若存在指定的 ejectPoint，则优先使用它（点位通常面朝向外，因此 forward 更自然）。
            // 否则沿 tapeInsertPoint 的 forward 或 this.transform 的 up 方向弹出。
            if (ejectPoint != null)
            {
                // Without ejectPoint, the tape is placed 0.05 m along the insert point's forward,
                // or along this object's up from the tape's current position.
                insertedTape.transform.position = ejectPoint.position;
                insertedTape.transform.rotation = ejectPoint.rotation;
            }
            else
            {
                Vector3 ejectAxis = tapeInsertPoint != null ? tapeInsertPoint.forward : this.transform.up;
                Vector3 ejectPos = tapeInsertPoint != null ? (tapeInsertPoint.position + ejectAxis * 0.05f) : (insertedTape.transform.position + ejectAxis * 0.05f);
                insertedTape.transform.position = ejectPos;
            }

            // 推出动力与临时减速（优先使用 ejectPoint 的朝向）
            Rigidbody tapeRb = insertedTape.GetComponent<Rigidbody>();
            if (tapeRb != null)
            {
                // The direction is normalised and the speed clamped at 0, so a negative
                // ejectVelocity leaves the tape at rest; with 0.12 the tape leaves at 0.12 m/s.
                // VelocityChange ignores mass, so both branches give the same speed.
                Vector3 ejectForward = ejectPoint != null ? ejectPoint.forward : (tapeInsertPoint != null ? tapeInsertPoint.forward : this.transform.up);
                Vector3 dir = ejectForward.normalized;
                Vector3 vel = dir * Mathf.Max(0f, ejectVelocity);

                // 防止之前的速度累积
                tapeRb.velocity = Vector3.zero;
                tapeRb.angularVelocity = Vector3.zero;

                if (setEjectVelocityDirectly)
                {
                    tapeRb.velocity = vel;
                }
                else
                {
                    tapeRb.AddForce(vel, ForceMode.VelocityChange);
                }

                // 临时增加线性阻尼以减速（短时间内）
                if (temporaryPostEjectDrag > 0f)
                {
                    // The drag read here is the one the rigidbody has after recovery, and
                    // RestoreDrag sets it back after the delay.
                    float origDrag = tapeRb.drag;
                    tapeRb.drag = temporaryPostEjectDrag;
                    StartCoroutine(RestoreDrag(tapeRb, origDrag, restoreDragDelay));
                }
            }

            // 恢复 layer（如果原先有）
            if (insertedTapeOriginalLayer >= 0)
            {
                // Applied after the FVR layer reset so the tape's own layer is restored.
                insertedTape.gameObject.layer = insertedTapeOriginalLayer;
                insertedTapeOriginalLayer = -1;
            }

            if (ejectSound != null && sfxSource != null)
                sfxSource.PlayOneShot(ejectSound);

            // 临时禁用检测器防止立即被另一个磁带（或刚弹出的磁带）插入
            if (detectorCollider != null)
            {
                detectorCollider.enabled = false;
            }
            // insertedTape is cleared later in this method, so when this fires after 1 s the
            // detector is re-enabled rather than re-polled. The insert's polls are cancelled first.
            CancelInvoke(nameof(ReEnableDetector));
            Invoke(nameof(ReEnableDetector), DetectorReenableDelay);

            // 取消强制禁用，使磁带可被重新插入
            insertedTape.isInserted = false;

            insertedTape = null;

            // 清除正在弹出的标识
            isEjecting = false;
        }

        // 恢复初始的线性阻尼
        private System.Collections.IEnumerator RestoreDrag(Rigidbody rb, float originalDrag, float delay)
        {
            // Checks again after the wait, since the rigidbody may have been destroyed in the
            // meantime.
            if (rb == null) yield break;
            yield return new WaitForSeconds(delay);
            try
            {
                if (rb != null)
                    rb.drag = originalDrag;
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// While a tape is still inserted this re-polls every 0.5 s, so after an insert the
        /// detector stays off until the tape is ejected; EjectTape then cancels the polls and
        /// turns it back on 1 s later.
        /// </summary>
        private void ReEnableDetector()
        {
            // Does nothing if no detector exists, which also ends any chain of re-checks.
            if (detectorCollider == null) return;
            // 仍有磁带插入时不重新启用检测器，防止播放阶段物理上再发生碰撞
            if (insertedTape != null)
            {
                // 稍后再次检查
                Invoke(nameof(ReEnableDetector), 0.5f);
            }
            else
                detectorCollider.enabled = true;
        }

        // =========================
        // 所有的按钮
        // =========================
        public void Play()
        {
            // Playback restarts from the tape's saved currentTime, not from the audio source's own
            // position.
            if (insertedTape == null || audioSource == null || audioSource.clip == null) return;

            currentMode = TapeMode.Normal;
            StopLoopSound();

            // 清除 FF/REW 临时状态，避免影响普通播放
            audioSource.loop = false;
            audioSource.time = insertedTape.currentTime;
            audioSource.Play();
            PlayButtonClick();
            // OnPlayStart runs only for a tape that has not finished and is still before its clip
            // end.
            if (!insertedTape.isFinished && insertedTape.tapeAudio != null && insertedTape.currentTime < insertedTape.tapeAudio.length)
                insertedTape.OnPlayStart(); // Play 不会跟 FF/REW 混在一起，防止录音状态丢失
            // Runs after Play, so it only clears FF/REW state here.
            StopFFREW();
        }

        /// <summary>
        /// Pauses rather than stops, keeping the clip and position loaded; with the lid open it
        /// also requests an eject that Update performs.
        /// </summary>
        public void Stop()
        {
            if (insertedTape == null) return;

            // Clearing wasPlayingBeforeFFREW afterwards keeps the next FF/REW from using this
            // value.
            StopFFREW();
            wasPlayingBeforeFFREW = false;

            if (audioSource != null)
                insertedTape.currentTime = audioSource.time;

            // 停止时只暂停音频，保留剪辑和当前位置，避免状态不一致
            if (audioSource != null)
                audioSource.Pause();

            currentMode = TapeMode.Normal;
            StopLoopSound();
            PlayButtonClick();

            // 按 stop 键弹出磁带（仅在盖子打开时生效）
            if (isLidOpen)
                pendingEject = true;
        }

        /// <summary>
        /// Saves the position and whether audio was playing, pauses, and leaves Update to advance
        /// currentTime.
        /// </summary>
        public void FastForward()
        {
            if (insertedTape == null || audioSource == null || audioSource.clip == null) return;

            insertedTape.currentTime = audioSource.time;
            wasPlayingBeforeFFREW = audioSource.isPlaying;
            currentMode = TapeMode.FastForward;
            audioSource.Pause();
            PlayLoopSound(ffSound);
            PlayButtonClick();
            
        }

        /// <summary>
        /// Mirrors FastForward; Update moves currentTime back and clamps it at 0.
        /// </summary>
        public void Rewind()
        {
            if (insertedTape == null || audioSource == null || audioSource.clip == null) return;

            insertedTape.currentTime = audioSource.time;
            wasPlayingBeforeFFREW = audioSource.isPlaying;
            currentMode = TapeMode.Rewind;
            audioSource.Pause();
            PlayLoopSound(rewSound);
            PlayButtonClick();
        }

        /// <summary>
        /// Returns to Normal and resumes from currentTime only if audio was playing when FF/REW
        /// began; otherwise the tape stays paused at the new position.
        /// </summary>
        public void StopFFREW()
        {
            currentMode = TapeMode.Normal;
            StopLoopSound();

            if (insertedTape != null && audioSource != null && audioSource.clip != null && wasPlayingBeforeFFREW)
            {
                // 仅当 FF/REW 之前正在播放时才从当前位置恢复播放
                audioSource.time = insertedTape.currentTime;
                audioSource.Play();
            }

            wasPlayingBeforeFFREW = false;
        }

        public void PlayButtonClick()
        {
            if (buttonClickSound != null && sfxSource != null)
                sfxSource.PlayOneShot(buttonClickSound);
        }

        private void PlayLoopSound(AudioClip clip)
        {
            if (sfxSource == null || clip == null) return;
            // Returns early if the same clip is already looping, so repeated FF presses do not
            // restart the sound.
            if (sfxSource.isPlaying && sfxSource.clip == clip && sfxSource.loop) return;

            sfxSource.clip = clip;
            sfxSource.loop = true;
            sfxSource.Play();
        }

        private void StopLoopSound()
        {
            if (sfxSource == null) return;
            sfxSource.Stop();
            sfxSource.loop = false;
            sfxSource.clip = null;
        }

        public void ResetAllButtons(SonyWalkmanButton except)
        {
            // Calls ResetButton on every assigned button except the one passed in; passing null
            // resets all four.
            SonyWalkmanButton[] buttons = { playButton, stopButton, ffButton, rewButton };
            foreach (var btn in buttons)
            {
                if (btn != null && btn != except)
                    btn.ResetButton();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // Only a Tape component on the collider's own GameObject counts.
            Tape tape = other.GetComponent<Tape>();
            if (tape != null && isLidOpen)
            {
                // 只有当 detectorCollider 未指定（向后兼容）或其已启用时才处理
                if (detectorCollider == null || detectorCollider.enabled)
                {
                    if (!tape.isInserted && insertedTape == null)
                    {
                        // 如果指定了 insert point，则只在磁带靠近 insert point 时插入；否则直接插入（向后兼容）
                        if (tapeInsertPoint != null)
                        {
                            // Enter fires once per contact, so a tape that enters 0.06 m away is
                            // not taken in until it leaves and enters again within 0.05 m.
                            float matchDist = 0.05f; // tweakable threshold in world metres
                            if (Vector3.Distance(other.transform.position, tapeInsertPoint.position) <= matchDist)
                            {
                                InsertTape(tape);
                            }
                        }
                        else
                        {
                            InsertTape(tape);
                        }
                    }
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
          
        }

    }
}
