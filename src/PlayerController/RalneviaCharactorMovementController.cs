/*
 * Hosts a swappable MovementMode and drives it from Unity's frame callbacks. Update calls the
 * mode's own Update, then Update, LateUpdate and FixedUpdate each run the mode's input step and/or
 * physics step when the mode's InputUpdate or PhysicUpdate names that callback. Assigning Movement
 * goes through EnableMovement: the new mode is woken once, the old mode is disabled, the new mode
 * is enabled and this controller becomes its parent, which it uses to reach the
 * CharacterController.
 */
using UnityEngine;
using DranoBex.Runtime.CustomEditor;

namespace DranoBex.Runtime.PlayerController
{
    /// <summary>角色控制器</summary>
    [RequireComponent(typeof(CharacterController))]
    public class RalneviaCharactorMovementController : Runtime.Type.WeaklyMonoBase
    {
        /// <summary>更新模式切换时忽略时间膨胀</summary>
        [SerializeField] public bool IgnoreTimeScale = true;

        /// <summary>移动模式</summary>
        [Rename("更新模式")] [SerializeField] private MovementMode movement;
        /// <summary>
        /// Setting this property runs the full enable and disable sequence rather than a plain
        /// field store.
        /// </summary>
        public MovementMode Movement { get => movement; set => EnableMovement(value); }

        /// <summary>角色控制器</summary>
        [Rename("角色控制器")][SerializeField] internal CharacterController characterController;
        /// <summary>角色视角视口</summary>
        [Rename("头部摄像机")][SerializeField] internal Camera characterCamera;
        /// <summary>用于控制头部的旋转</summary>
        [Rename("头部控制")][SerializeField] internal Transform rotateTransform;//用于控制头部旋转，
        /// <summary>
        /// The opposite sense to UseTimeScale: true means unscaled time, so movement ignores
        /// Time.timeScale.
        /// </summary>
        protected float CurrentDeltatime => IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        protected float CurrentFixedDeltatime => IgnoreTimeScale ? Time.fixedUnscaledDeltaTime : Time.fixedDeltaTime;

        #region 载入和卸载
        /// <summary>
        /// characterController is always replaced by the attached component. The line that assigns
        /// Movement to itself sends the serialized mode through EnableMovement, so it gets its
        /// Awake and OnEnable and its parent.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //获取相关组件
            characterController = GetComponent<CharacterController>();
            // A camera assigned in the inspector is kept; otherwise one is looked up in the
            // children.
            if (characterCamera == null) characterCamera = GetComponentInChildren<Camera>();

            // When no head transform is set, the camera's transform is used, if a camera was
            // found.
            if (rotateTransform == null && characterCamera != null) rotateTransform = characterCamera.transform;

            //赋予初始模式(手动用Movement切换)
            if (Movement != null) Movement = Movement;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }
        protected override void OnDisable()
        {
            base.OnDisable();
        }
        #endregion

        #region 更新逻辑
        /// <summary>
        /// With no mode set, an error is logged on every frame and the other callbacks do nothing.
        /// </summary>
        protected virtual void Update()
        {
            if (Movement == null)
            {
                Debug.LogError("不存在一个有效的移动组件", this);
                return;
            }

            Movement.Update();
            UpdateMovement(UpdateState.Update, CurrentDeltatime);

        }
        protected virtual void LateUpdate() => UpdateMovement(UpdateState.LaterUpdate, CurrentDeltatime);

        protected virtual void FixedUpdate() => UpdateMovement(UpdateState.FixedUpdate, CurrentFixedDeltatime);

        /// <summary>
        /// When both steps match the same callback, input runs before physics, so the force the
        /// input step sets is used in that same call.
        /// </summary>
        protected virtual void UpdateMovement(UpdateState updateState, float dt)
        {
            if (Movement == null) return;
            if (Movement.InputUpdate == updateState) Movement.MoveInputUpdate(dt);
            if (Movement.PhysicUpdate == updateState) Movement.MovePhysicUpdate(dt);
        }
        #endregion



        /// <summary>设置移动模式</summary>
        /// <param name="newMovement"></param>
        protected virtual void EnableMovement(MovementMode newMovement)
        {
            //运行编辑器状态下为了更好的展示数据而不调用
            if (Application.isEditor && !Application.isPlaying)
            {
                // In the editor out of play mode the mode is only assigned and parented, so Awake,
                // OnEnable and OnDisable are not called there.
                movement = newMovement;
                // Parenting is done even in edit mode so the mode can reach this controller.
                if (movement != null) movement.parent = this;

                return;
            }


            // Setting null disables the current mode only if it is enabled, then clears it.
            if (newMovement == null)
            {
                //卸载移动模式
                if (movement != null && movement.enable) movement.OnDisable();
                movement = null;
                return;
            }

            //新模式单次唤醒
            if (!newMovement.alreadyAwake) newMovement.Awake();

            //老模式禁用出栈
            if (movement != null && movement.enable) movement.OnDisable();

            //新模式入栈
            if (!newMovement.enable) newMovement.OnEnable();

            // Assigning the mode that is already active disables it and then enables it again.
            movement = newMovement;
            movement.parent = this;

            //二次安全性检查
            if (!movement.enable) movement.OnEnable();
        }
    }
}
