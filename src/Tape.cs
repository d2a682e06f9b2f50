/*
 * Tracks a cassette's playback position and the scene changes tied to it, but plays no audio
 * itself. currentTime is set from outside or through FastForward, Rewind and ResetTape. Update
 * watches it, and when it reaches the clip length, it marks the tape finished and spawns the end
 * prefabs. OnPlayStart spawns the play prefabs, and both stages run once until ResetTape destroys
 * what they spawned and rearms them. AttachToSlot and DetachFromSlot parent the tape and stop its
 * rigidbody, and DisableAssignedColliders saves collider state that RestoreAssignedColliders
 * writes back.
 */
using UnityEngine;
using FistVR;

namespace quataVex
{
    public class Tape : FVRPhysicalObject
    {
        [Header("Tape Settings")]
        public AudioClip tapeAudio;

        [Header("Prefab Actions - Play Start")]
        public GameObject[] prefabsOnPlay;
        public Transform[] playSpawnPoints;
        public GameObject[] prefabsToDestroyOnPlay;

        [Header("Prefab Actions - Play End")]
        public GameObject[] prefabsOnEnd;
        public Transform[] endSpawnPoints;
        public GameObject[] prefabsToDestroyOnEnd;

        [Header("Collision Control")]
        public Collider[] collidersToDisable;

        /// <summary>
        /// Instances created by the play and end stages, kept so the Clear methods can destroy
        /// them; null until that stage first runs.
        /// </summary>
        private GameObject[] spawnedPlayPrefabs;
        private GameObject[] spawnedEndPrefabs;

        // 存放禁用前的碰撞体状态，以便恢复
        private bool[] _prevColliderEnabled;
        private int[] _prevColliderLayer;
        private bool[] _prevGameObjectActive;

        [HideInInspector]
        public float currentTime = 0f;

        [Header("State")]
        public bool isInserted = false;
        public bool isFinished = false;

        [Header("Debug")]
        public bool debugResetTime = false;

        // 禁用碰撞的默认模式（你可以在 inspector 中改）
        public bool preferDisableGameObject = true; // true = SetActive(false)，false = enabled = false 或者用 NoCol 层
        /// <summary>
        /// Read only when preferDisableGameObject is false.
        /// </summary>
        public bool preferLayerNoCol = true; // 如果不禁用 GameObject，先尝试把 layer 切成 NoCol（若存在）

        /// <summary>
        /// One-shot guards for each stage. Only ResetTape clears them, so a rewind by itself does
        /// not spawn either set again.
        /// </summary>
        private bool playPrefabsSpawned = false;
        private bool endPrefabsSpawned = false;

        void Update()
        {
            // 调试重置
            if (debugResetTime)
            {
                // Cleared first so the reset happens once, like a button press.
                debugResetTime = false;
                ResetTape();
            }

            // 当 currentTime 达到曲目长度且尚未结束时，触发一次性的 End 处理（生成 end prefabs）
            if (tapeAudio != null && currentTime >= tapeAudio.length && !isFinished)
            {
                // After a Rewind below the length clears isFinished, reaching the end again sets
                // it, but HandleEndPrefabs returns early until ResetTape.
                isFinished = true;
                HandleEndPrefabs();
            }
        }

        public void FastForward(float seconds)
        {
            if (tapeAudio == null) return;
            // Capped at the clip length; for example 170 s of a 180 s clip plus 30 s gives 180,
            // marks the tape finished and handles the end prefabs, as Update would.
            currentTime = Mathf.Min(tapeAudio.length, currentTime + seconds);
            if (currentTime >= tapeAudio.length)
            {
                isFinished = true;
                HandleEndPrefabs();
            }
        }

        public void Rewind(float seconds)
        {
            if (tapeAudio == null) return;
            // Floors at zero; e.g. 10 s minus 30 s gives 0. Any position below the length clears
            // isFinished, which lets OnPlayStart pass its first check again.
            currentTime = Mathf.Max(0f, currentTime - seconds);
            if (currentTime < tapeAudio.length) isFinished = false;
        }

        public void ResetTape()
        {
            currentTime = 0f;
            isFinished = false;

            // 重置时也清理已生成的 prefabs（以免残留）
            ClearPlayPrefabs();
            ClearEndPrefabs();

            // Rearms both one-shot stages now that their instances are gone.
            playPrefabsSpawned = false;
            endPrefabsSpawned = false;
        }

        public float GetProgress()
        {
            // No clip or a zero length returns 0 instead of dividing by zero; e.g. 45 s of a 180 s
            // clip gives 0.25.
            if (tapeAudio == null || tapeAudio.length <= 0) return 0f;
            return Mathf.Clamp01(currentTime / tapeAudio.length);
        }

        public void AttachToSlot(Transform slot)
        {
            if (slot != null)
            {
                // Passing false and then zeroing the local pose snaps the tape onto the slot's
                // origin and orientation.
                transform.SetParent(slot, false);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
            else
            {
                // A null slot only unparents, keeping the world pose, and the tape is still marked
                // inserted.
                transform.SetParent(null);
            }

            isInserted = true;

            // Zeroing the velocities keeps a thrown tape from carrying its motion into the slot.
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }

        public void DetachFromSlot()
        {
            // Keeps the world pose on release so the tape does not jump.
            transform.SetParent(null, true);
            isInserted = false;

            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }

        // ===== 碰撞管理 =====

        /// <summary>
        /// 禁用指定碰撞体（以及相关的 GameObject）
        /// 两种方式之一：禁用整个 GameObject（更安全，但会影响子对象的视觉），或切换碰撞体所在层为 NoCol（如果存在）。
        /// 可以通过 inspector 调整策略（preferDisableGameObject / preferLayerNoCol）。
        /// </summary>
        public void DisableAssignedColliders()
        {
            // Returns with nothing assigned, leaving any earlier saved state untouched.
            if (collidersToDisable == null || collidersToDisable.Length == 0) return;

            int n = collidersToDisable.Length;
            // These arrays are rebuilt on every call, so a second call before
            // RestoreAssignedColliders saves the already changed state as the original.
            _prevColliderEnabled = new bool[n];
            _prevColliderLayer = new int[n];
            _prevGameObjectActive = new bool[n];

            // NameToLayer returns -1 when no layer has that name. In that case the path that keeps
            // the object active disables the collider component instead.
            int noColLayer = LayerMask.NameToLayer("NoCol");

            for (int i = 0; i < n; i++)
            {
                Collider col = collidersToDisable[i];
                if (col == null)
                {
                    // An empty entry records layer -1, which the restore's prevLayer >= 0 check
                    // treats as nothing to write back.
                    _prevColliderEnabled[i] = false;
                    _prevColliderLayer[i] = -1;
                    _prevGameObjectActive[i] = false;
                    continue;
                }

                // 记录原始状态
                _prevColliderEnabled[i] = col.enabled;
                _prevColliderLayer[i] = col.gameObject.layer;
                _prevGameObjectActive[i] = col.gameObject.activeSelf;

                // Each collider gets exactly one change: its object is deactivated, its object
                // moves to NoCol, or the component is disabled.
                if (preferDisableGameObject)
                {
                    // 优先禁用整个 GameObject（会影响其所有子组件/视觉）
                    try
                    {
                        col.gameObject.SetActive(false);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                else
                {
                    // 尝试把层改为 NoCol（若存在），否则禁用碰撞器组件本身
                    if (preferLayerNoCol && noColLayer != -1)
                    {
                        try
                        {
                            // 注意：改变层可能会影响碰撞矩阵，但不会影响子视觉
                            col.gameObject.layer = noColLayer;
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    else
                    {
                        // 仅禁用碰撞体组件
                        try
                        {
                            col.enabled = false;
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 恢复之前通过 DisableAssignedColliders() 的更改。
        /// </summary>
        public void RestoreAssignedColliders()
        {
            if (collidersToDisable == null || collidersToDisable.Length == 0) return;
            // Without state saved by DisableAssignedColliders there is nothing to put back.
            if (_prevColliderEnabled == null || _prevColliderLayer == null || _prevGameObjectActive == null)
            {
                return;
            }

            // Indexes match the saved arrays only if collidersToDisable is unchanged since the
            // last disable.
            int n = collidersToDisable.Length;
            for (int i = 0; i < n; i++)
            {
                Collider col = collidersToDisable[i];
                if (col == null) continue;

                // 先恢复 GameObject 状态（如果之前被禁用）
                bool prevGOActive = _prevGameObjectActive[i];
                // All three saved values are written back whatever strategy was used; the two that
                // were never changed get their own values again. Nulling the arrays afterwards
                // turns a second restore into a no-op.
                try
                {
                    col.gameObject.SetActive(prevGOActive);
                }
                catch (System.Exception)
                {
                }

                // 恢复层（如果原始层不同则尝试切回）
                int prevLayer = _prevColliderLayer[i];
                if (prevLayer >= 0)
                {
                    try
                    {
                        col.gameObject.layer = prevLayer;
                    }
                    catch (System.Exception)
                    {
                    }
                }

                // 最后恢复碰撞器组件的 enabled 状态（可能在 layer 切回后仍然禁用，需要显式设回）
                bool prevEnabled = _prevColliderEnabled[i];
                try
                {
                    col.enabled = prevEnabled;
                }
                catch (System.Exception)
                {
                }
            }

            // 清除保存的状态，表示已恢复
            _prevColliderEnabled = null;
            _prevColliderLayer = null;
            _prevGameObjectActive = null;
        }

        // ===== Prefab 生成管理 =====

        /// <summary>
        /// 播放开始时生成 prefabsOnPlay。
        /// 内部使用 playPrefabsSpawned 标志确保每次插入只生成一次。
        /// </summary>
        public void OnPlayStart()
        {
            // A finished tape spawns nothing on play, and playPrefabsSpawned keeps this to one run
            // until ResetTape.
            if (isFinished) return;
            if (playPrefabsSpawned) return; // 已生成则不重复

            // 播放前销毁指定对象（一般放在插槽处的已存在对象）
            if (prefabsToDestroyOnPlay != null)
            {
                foreach (var prefab in prefabsToDestroyOnPlay)
                {
                    // Objects listed here are destroyed outright and not tracked, so ResetTape
                    // does not bring them back.
                    if (prefab != null) Destroy(prefab);
                }
            }

            // 生成 prefabsOnPlay
            if (prefabsOnPlay != null && playSpawnPoints != null)
            {
                // Prefabs and points pair by index, up to the shorter array; e.g. 3 prefabs and 2
                // points spawn 2. A null prefab or point leaves a null entry, which the Clear
                // methods skip.
                int count = Mathf.Min(prefabsOnPlay.Length, playSpawnPoints.Length);
                spawnedPlayPrefabs = new GameObject[count];
                for (int i = 0; i < count; i++)
                {
                    if (prefabsOnPlay[i] != null && playSpawnPoints[i] != null)
                    {
                        spawnedPlayPrefabs[i] = Instantiate(prefabsOnPlay[i], playSpawnPoints[i].position, playSpawnPoints[i].rotation);
                    }
                }
            }

            // Set even when nothing was spawned, so later calls still return early.
            playPrefabsSpawned = true;
        }

        /// <summary>
        /// 在 Update() 中检测到 currentTime >= tapeAudio.length 时调用，生成 prefabsOnEnd。
        /// 内部使用 endPrefabsSpawned 标志确保只生成一次。
        /// </summary>
        public void HandleEndPrefabs()
        {
            // Reached from Update or FastForward when the clip end is hit, and callable from
            // outside; the guard limits it to one run until ResetTape.
            if (endPrefabsSpawned) return; // 已生成则不重复

            // 播放结束前销毁指定对象（如果需要）
            if (prefabsToDestroyOnEnd != null)
            {
                foreach (var prefab in prefabsToDestroyOnEnd)
                {
                    if (prefab != null) Destroy(prefab);
                }
            }

            // 生成 prefabsOnEnd
            if (prefabsOnEnd != null && endSpawnPoints != null)
            {
                // Same pairing as the play stage: the shorter of the two arrays sets the count.
                int count = Mathf.Min(prefabsOnEnd.Length, endSpawnPoints.Length);
                spawnedEndPrefabs = new GameObject[count];
                for (int i = 0; i < count; i++)
                {
                    if (prefabsOnEnd[i] != null && endSpawnPoints[i] != null)
                    {
                        spawnedEndPrefabs[i] = Instantiate(prefabsOnEnd[i], endSpawnPoints[i].position, endSpawnPoints[i].rotation);
                    }
                }
            }

            endPrefabsSpawned = true;
        }

        /// <summary>
        /// Destroys the spawned instances and nulls their entries, so a second call finds only
        /// nulls; the array stays until the stage runs again.
        /// </summary>
        public void ClearPlayPrefabs()
        {
            if (spawnedPlayPrefabs == null) return;
            for (int i = 0; i < spawnedPlayPrefabs.Length; i++)
            {
                if (spawnedPlayPrefabs[i] != null)
                {
                    Destroy(spawnedPlayPrefabs[i]);
                    spawnedPlayPrefabs[i] = null;
                }
            }
        }

        public void ClearEndPrefabs()
        {
            if (spawnedEndPrefabs == null) return;
            for (int i = 0; i < spawnedEndPrefabs.Length; i++)
            {
                if (spawnedEndPrefabs[i] != null)
                {
                    Destroy(spawnedEndPrefabs[i]);
                    spawnedEndPrefabs[i] = null;
                }
            }
        }
    }
}
