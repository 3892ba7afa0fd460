/*
 * Moves a character through its CharacterController from keyboard and mouse input, with mode-based
 * dispatch. Each Update runs the current mode by name: first a method on this object with that
 * name, if there is one, then any UnityAction registered under that name. The default mode is
 * NormalWalk, which fills MoveForce and RotateDir. MovePhysicUpdate then runs in Update,
 * FixedUpdate or LateUpdate according to UpdateStateMode. It integrates Velocity with drag and
 * mass, moves the CharacterController, applies the view rotation and zeroes the per-frame fields.
 * A gravity raycast for ground checks and static cursor lock helpers sit beside this loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DranoBex.Runtime.Type;
using DranoBex.Runtime.Debuger;
using DranoBex.Runtime.CustomEditor;
using UnityEngine.Events;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.PlayerController
{

    /// <summary>角色控制器</summary>
    [Serializable]
    [RequireComponent(typeof(CharacterController))]
    public class RalneviaCharactorController : WeaklyMonoBase
    {
        //IK检测
        /// <summary> IK层级 </summary>
        [Rename("Ik层")] public LayerMask IKRayLayerMask = 1;
        /// <summary> IK探测距离 </summary>
        [Rename("Ik探测距离")] public float IkMaxLength = 1f;
        /// <summary> IK检测目标 </summary>
        protected Collider GroundTarget;
        /// <summary>
        /// Filled by IsTouchingGround; it holds the last ray hit, and is left unchanged when the
        /// ray misses.
        /// </summary>
        protected RaycastHit GroundHit;

        /// <summary>
        /// The default value of CharactorMoveMode; ExcuteAction matches it against method names.
        /// </summary>
        public static string NormalWalkMode => "NormalWalk";

        [Header("Movement Settings")]
        [Rename("蹲伏速度")] public float CrouchSpeed = 6f;
        [Rename("正常速度")] public float NormalSpeed = 10f;
        [Rename("奔跑速度")] public float RunSpeed = 20f;
        [Rename("跳跃力矩")] public float JumpForce = 10f;
        [Rename("飞行力矩")] public float FlySpeed = 10f;
        [Rename("飞行最小移动速度")] public float MinFlySpeed = 1f;

        //物理设置
        [Rename("重力力矩")] public Vector3 GravityDirection = Vector3.down * 0.981f;
        /// <summary>
        /// These limits are used by NormalWalk in the same way as in the movement mode version: a
        /// fall cap on the gravity-axis part, then a cap on the rest.
        /// </summary>
        [Rename("最大坠落速度")] public float LimitFallSpeed = 20f;
        [Rename("钳制自重力方向")] public bool ClampFallByGravityDir = true;
        [Rename("最大速度")] public float LimitSpeed = 20f;
        [Rename("角色质量")] public float Mass = 1f;
        [Rename("拖拽阻力")] public float DragForce = 1f;

        //旋转设置
        [Rename("各轴旋转速度")] public Vector3 RotateSpeed = new Vector3(-200f, 200f, -50f);
        [Rename("俯仰角限制")] public Vector2 CameraPitchClamp = new Vector2(-85f, 85f);
        [Rename("锁定视图滚转")] public bool LockViewRoll = false;

        //输入设置
        [Header("Input Settings")]
        [Rename("行动模式")] public string CharactorMoveMode = NormalWalkMode;
        /// <summary>
        /// The default LaterUpdate runs physics after every Update, so it sees the force that this
        /// frame's ExcuteAction produced. In FixedUpdate mode the first fixed step of a frame uses
        /// the force and zeroes it, so any later fixed steps in that frame see none.
        /// </summary>
        [Rename("更新模式")] public UpdateState UpdateStateMode = UpdateState.LaterUpdate;
        /// <summary>
        /// When false, unscaled delta times are used, so movement keeps running while
        /// Time.timeScale is 0.
        /// </summary>
        [Rename("允许时间膨胀")] public bool UseTimeScale = true;
        [Rename("从拖拽旋转")] public bool RotateFormDrag = false;//为true则只有鼠标右键按下才会启动视口旋转
        [Rename("鼠标光标锁定")] public bool LockMouseCursor = true;//为true则会锁定鼠标光标
        /// <summary> 物理控制绕哪个轴旋转，x俯仰，y偏航，z滚转 </summary>
        [Rename("旋转控制目标的轴向")] public Bool3 TargetRotateControlAxis = new Bool3(true, false, false);
        [Rename("旋转控制刚体的轴向")] public Bool3 RigidBodyRotateControlAxis = new Bool3(true, true, true);
        /// <summary> 额外旋转控制目标 </summary>
        [Rename("额外旋转控制的目标")] public Transform RotateTransformTarget = null;
        /// <summary> 是否使用旋转目标的前向移动 </summary>
        [Rename("使用控制目标的向前矢量")] public bool UseRotateTargetDirMove = true;
        /// <summary>启用调试绘制</summary>
        [Rename("启用调试绘制")] public bool EnbaleDebugDraw = false;

        /// <summary>切换行动模式</summary>
        public void EnterModeMode(string modeName) => CharactorMoveMode = modeName;
        /// <summary>添加成员函数委托</summary>
        public UnityAction AddMoveModeAction(string modeName, UnityAction action)
        {
            // Returns the delegate now stored, which for an existing mode is the combined chain.
            if (!unityActions.ContainsKey(modeName))
            {
                // A new mode stores the action; an existing mode appends it to the stored delegate.
                unityActions.Add(modeName, action);
                return action;
            }
            else return unityActions[modeName] += action;
        }
        /// <summary>读取行动模式下的成员函数委托</summary>
        public bool GetMoveModeAction(string modeName, out UnityAction action)
        {
            // On a miss, action is null and the result is false, so callers must check the return
            // value before invoking.
            if (unityActions.ContainsKey(modeName))
            {
                action = unityActions[modeName];
                return true;
            }
            else
            {
                action = null;
                return false;
            }
        }
        /// <summary>执行行动模式下的成员函数</summary>
        private void ExcuteAction(float dt)
        {
            // LastCharactorMoveMode starts empty, so a non-empty default such as NormalWalk raises
            // OnMoveModeChange on the first Update. Switching to an empty mode still raises it
            // before the early return.
            if (LastCharactorMoveMode != CharactorMoveMode)
            {
                LastCharactorMoveMode = CharactorMoveMode;
                OnMoveModeChange?.Invoke(this);
            }
            // A name can match both a method and a registered action; the method runs first and
            // then the action. The method lookup uses reflection on each Update.
            if (string.IsNullOrEmpty(CharactorMoveMode)) return;//操作权重模式空直接return

            // The mode name is used as a method name on this object when one exists, so renaming
            // NormalWalk breaks the default mode; a name with no method runs only its action.
            if (Array.Exists(GetType().GetMethods(MacroReflection.RuntimeFlags), m => m.Name == CharactorMoveMode))
                MacroReflection.OverridingInvoke(CharactorMoveMode, this, dt);//尝试投手操作权

            //尝试获取并执行成员方法
            if (GetMoveModeAction(CharactorMoveMode, out var t_action))
                t_action.Invoke();
        }

        /// <summary>成员函数执行列表</summary>
        protected readonly Dictionary<string, UnityAction> unityActions = new Dictionary<string, UnityAction>();
        /// <summary>移动模式切换事件</summary>
        public event Action<RalneviaCharactorController> OnMoveModeChange;

        protected bool IsOnTheGround = false;
        /// <summary>
        /// Starts empty so that the first non-empty mode counts as a change.
        /// </summary>
        protected string LastCharactorMoveMode = string.Empty;

        private CharacterController _characterController;
        private Collider _collider;
        /// <summary>
        /// Depends on _characterController, which is set in Awake.
        /// </summary>
        protected virtual bool IsGrounded => _characterController.isGrounded;

        protected virtual Transform GetRotateTarget => UseRotateTargetDirMove && RotateTransformTarget != null ? RotateTransformTarget : RigidbodyTransform;
        /// <summary>
        /// Guards against normalizing a zero vector; the ground ray uses this direction.
        /// </summary>
        protected virtual Vector3 SafetyGravityNormalizedDir => GravityDirection == Vector3.zero ? Vector3.zero : GravityDirection.normalized;
        protected virtual Transform RigidbodyTransform => transform;

        /// <summary>
        /// The centre of the body's CharacterController, assigned in Awake.
        /// </summary>
        protected virtual Vector3 OriginPoint => _collider.bounds.center;

        /// <summary>
        /// Used for both the mode dispatch and the Update/LateUpdate physics steps.
        /// </summary>
        protected float CurrentDeltatime => UseTimeScale ? Time.deltaTime : Time.unscaledDeltaTime;
        protected float CurrentFixedDeltatime => UseTimeScale ? Time.fixedDeltaTime : Time.fixedUnscaledDeltaTime;

        //输入事件
        protected virtual bool MouseLeftButtonPressed => Input.GetMouseButtonDown(0);
        protected virtual bool MouseLeftButtonReleased => Input.GetMouseButtonUp(0);
        protected virtual bool MouseLeftButton => Input.GetMouseButton(0);

        protected virtual bool MouseRightButtonPressed => Input.GetMouseButtonDown(1);
        protected virtual bool MouseRightButtonReleased => Input.GetMouseButtonUp(1);
        protected virtual bool MouseRightButton => Input.GetMouseButton(1);

        protected virtual bool MouseMiddileButtonPressed => Input.GetMouseButtonDown(2);
        protected virtual bool MouseMiddileButtonReleased => Input.GetMouseButtonUp(2);
        protected virtual bool MouseMiddileButton => Input.GetMouseButton(2);
        protected virtual float MouseMiddileScroll => Input.GetAxis("Mouse ScrollWheel");

        protected virtual float MoveForward => Input.GetAxis("Vertical");
        protected virtual float MoveRight => Input.GetAxis("Horizontal");
        /// <summary>
        /// Space gives +1 and LeftControl -1, so holding both gives 0.
        /// </summary>
        protected virtual float MoveUp => (Input.GetKey(KeyCode.Space) ? 1 : 0) + (Input.GetKey(KeyCode.LeftControl) ? -1 : 0);
        /// <summary>
        /// Shares LeftControl with MoveUp, so crouching both slows movement and makes the character
        /// sink.
        /// </summary>
        protected virtual bool IsCrouch => Input.GetKey(KeyCode.LeftControl);
        protected virtual float RollClockwise => (Input.GetKey(KeyCode.E) ? 1 : 0) + (Input.GetKey(KeyCode.Q) ? -1 : 0);
        protected virtual bool MoveRun => Input.GetKey(KeyCode.LeftShift);

        protected virtual float MouseDeltaX => Input.GetAxis("Mouse X");
        protected virtual float MouseDeltaY => Input.GetAxis("Mouse Y");

        protected virtual bool MoveJump => Input.GetButtonDown("Jump");


        protected Vector3 MoveForce;
        protected Vector3 Acceleration;
        protected Vector3 RotateDir;
        protected float ExpectSpeed;
        protected Vector3 Velocity;


        /// <summary>
        /// Exposes the CharacterController found in Awake to subclasses.
        /// </summary>
        protected CharacterController characterController => _characterController;

        #region 载入和卸载
        /// <summary>
        /// _collider points at the same CharacterController, so OriginPoint is that controller's
        /// bounds centre. HideAndDontSave keeps the component out of the inspector and out of saved
        /// scenes. The starting cursor state comes from LockMouseCursor.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _characterController = transform.GetComponent<CharacterController>();
            _collider = _characterController;
            _characterController.hideFlags = HideFlags.HideAndDontSave;
            SetLockCursor(LockMouseCursor);
        }

        /// <summary>
        /// The quit handler is added in OnEnable and removed in OnDisable, so the cursor is
        /// unlocked on quit only if this component is enabled then.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Application.quitting += GameQuitting;
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            Application.quitting -= GameQuitting;
        }
        #endregion

        #region 更新逻辑
        /// <summary>
        /// The mode step runs before the physics step so that, in Update mode, physics uses this
        /// frame's force.
        /// </summary>
        protected virtual void Update()
        {
            if (LockMouseCursor) LockCursor();

            float t_dt = CurrentDeltatime;
            ExcuteAction(t_dt);

            if (UpdateStateMode == UpdateState.Update)
                MovePhysicUpdate(t_dt);
        }
        /// <summary>
        /// Only moves the body; no input is read here.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            float t_dt = CurrentFixedDeltatime;

            if (UpdateStateMode == UpdateState.FixedUpdate) MovePhysicUpdate(t_dt);
        }

        /// <summary>
        /// This is the default path for physics.
        /// </summary>
        protected virtual void LateUpdate()
        {
            float t_dt = CurrentDeltatime;

            if (UpdateStateMode == UpdateState.LaterUpdate) MovePhysicUpdate(t_dt);
        }
        #endregion

        #region 碰撞
        protected void OnCollisionEnter(Collision other) { }
        protected void OnCollisionExit(Collision other) { }
        #endregion

        #region 退出
        /// <summary>游戏退出事件</summary>
        protected virtual void GameQuitting() => UnlockCursor();
        #endregion
        /// <summary>
        /// Worked case with Mass 1, drag 1, dt 0.016 and MoveForce 10 forward from rest: Velocity
        /// becomes 0.16 and the move is 0.00256. Speed then approaches 10, where force and drag
        /// cancel.
        /// </summary>
        protected virtual void MovePhysicUpdate(float dt)
        {
            //物理解算
            Acceleration = MoveForce + -Velocity.normalized * DragForce * Velocity.magnitude;
            Acceleration = Acceleration / Mass * dt;
            Velocity = Acceleration + Velocity;
            // Acceleration is already scaled by dt, so it is the frame's change of velocity; the
            // velocity times dt is the frame's displacement.
            _characterController.Move(Velocity * dt);

            //额外旋转(GetRotateTarget 同步旋转)
            Vector3 euler = GetRotateTarget.rotation.eulerAngles + RigidBodyRotateControlAxis * (RotateDir * dt);
            // Only the pitch (x) is clamped; yaw and roll pass through.
            euler = ClampRotateAngle(euler);
            GetRotateTarget.rotation = Quaternion.Euler(euler);

            //锁定滚转
            if (LockViewRoll)
            {
                Vector3 t_rotate = GetRotateTarget.rotation.eulerAngles;
                t_rotate.z = 0;
                GetRotateTarget.rotation = Quaternion.Euler(t_rotate);
            }

            //重置状态
            RotateDir = Vector3.zero;
            MoveForce = Vector3.zero;
        }
        #region 移动模式
        /// <summary>普通行走模式</summary>
        protected virtual void NormalWalk(float dt)
        {
            // Local y is 0 here, so jumping up and down does not shrink horizontal speed through
            // normalization. Vertical input is added after projection instead.
            MoveForce = new Vector3(MoveRight, 0, MoveForward);
            MoveForce = GetRotateTarget.rotation * MoveForce.normalized; //方向规范化
            MoveForce = Vector3.ProjectOnPlane(MoveForce, GravityDirection); //矢量平面投影 
            // MoveUp is positive for Space and moves against gravity, so Space rises and
            // LeftControl sinks.
            MoveForce -= GravityDirection * MoveUp;

            // Crouch wins over run, so LeftControl with LeftShift moves at CrouchSpeed.
            ExpectSpeed = IsCrouch ? CrouchSpeed : (MoveRun ? RunSpeed : NormalSpeed);
            MoveForce *= ExpectSpeed; //计算速度
            // Worked case for W plus Space at normal speed with the default gravity: (0,0,1)
            // becomes (0,0.981,1) and then (0,9.81,10). Gravity times dt is then added.
            MoveForce += GravityDirection * dt; //加上重力



            //计算着陆落速并钳制
            Vector3 extracMove = MoveForce.Mul(GravityDirection.Abs().normalized); //提取重力影响
            // This equals extracMove, so the fall check below looks at the gravity-axis part of
            // the force.
            Vector3 noGravityMoveForce = MoveForce - (MoveForce - extracMove); //非重力化移动力量
            // With ClampFallByGravityDir, upward parts are not capped. The excess is removed so
            // the part keeps its direction at length LimitFallSpeed.
            if (noGravityMoveForce.magnitude > LimitFallSpeed && (!ClampFallByGravityDir || Vector3.Dot(noGravityMoveForce.normalized, GravityDirection.normalized) > 0))
                MoveForce -= extracMove - (extracMove.normalized * LimitFallSpeed);

            //计算整体速度并钳制
            extracMove = MoveForce.Mul(GravityDirection.Abs().normalized); //提取重力影响
            // The gravity part is extracted again because the fall clamp may have changed it; only
            // the rest is capped at LimitSpeed.
            if ((MoveForce - extracMove).magnitude > LimitSpeed)
                MoveForce = (MoveForce - extracMove).normalized * LimitSpeed + extracMove;

            // A jump is added only on the frame the button goes down while the controller reports
            // grounded.
            if (IsGrounded && MoveJump)
                MoveForce += GravityDirection.SqrtSafety() * -Mathf.Abs(JumpForce);

            //计算旋转速度
            if (!RotateFormDrag || MouseRightButton)
            {
                // Outside drag mode, or while the right button is held, mouse and E/Q set the
                // rotation rate; otherwise RotateDir stays zero from the last physics step.
                RotateDir = new Vector3(MouseDeltaY * RotateSpeed.x, MouseDeltaX * RotateSpeed.y, RollClockwise * RotateSpeed.z);
            }
        }
        #endregion

        #region 修正仰角
        /// <summary>获取钳制后的旋转数据(只允许绕X轴旋转)</summary>
        public virtual Quaternion ClampRotateAngle(Quaternion rotate) => Quaternion.Euler(ClampRotateAngle(rotate.eulerAngles));
        /// <summary>获取钳制后的欧拉角(只允许绕X轴旋转)</summary>
        public virtual Vector3 ClampRotateAngle(Vector3 rotateAngle)
        {
            // CameraPitchClamp.x is passed as the lower bound and .y as the upper bound.
            rotateAngle.x = MacroMath.ClampAngle(rotateAngle.x, CameraPitchClamp.x, CameraPitchClamp.y);
            return rotateAngle;
        }
        #endregion

        #region 脚下地面检查
        /// <summary>
        /// Casts from the collider centre along normalized gravity, up to IkMaxLength, against
        /// IKRayLayerMask. colliderChange is true on a hit with a different collider than last
        /// time, and on a miss after a previous hit. GroundTarget keeps the last hit collider for
        /// the next comparison.
        /// </summary>
        public virtual bool IsTouchingGround(out bool colliderChange)
        {
            Ray ray = new Ray(OriginPoint, SafetyGravityNormalizedDir);
            if (Physics.Raycast(ray, out GroundHit, IkMaxLength, IKRayLayerMask))
            {
                //碰撞体发生变化
                colliderChange = GroundTarget != GroundHit.collider;
                GroundTarget = GroundHit.collider;
                if (EnbaleDebugDraw)
                {
                    MacroDebugDraw.DebugDrawLine(OriginPoint, GroundHit.point, Color.green);
                    MacroDebugDraw.DrawCircleUp(GroundHit.point, Color.green, 0.5f);

                    Debug.Log(GroundHit.point);
                }
                return true;
            }
            else
            {
                if (EnbaleDebugDraw)
                {
                    MacroDebugDraw.DebugDrawLine(OriginPoint, RigidbodyTransform.position + SafetyGravityNormalizedDir, Color.red);
                }
                // A miss with no earlier target reports no change.
                colliderChange = GroundTarget != null;
                GroundTarget = null;
                return false;
            }
        }
        #endregion

        #region 鼠标锁定
        /// <summary>鼠标状态</summary>
        public static void SetLockCursor(bool state)
        {
            // The cursor helpers are static and set global Cursor state, so any instance's
            // settings affect the whole application.
            if (state) LockCursor();
            else UnlockCursor();
        }
        /// <summary>锁定鼠标到屏幕中央</summary>
        public static void LockCursor()
        {
            // Locked keeps the pointer at the screen centre and hidden.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        /// <summary>解锁鼠标</summary>
        public static void UnlockCursor()
        {
            // Returns the cursor to free and visible; this is called on quit.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        #endregion
    }
}
