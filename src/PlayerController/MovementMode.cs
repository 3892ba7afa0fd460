/*
 * Base ScriptableObject for one movement mode of a character owned by a
 * RalneviaCharactorMovementController held in parent. Its accessors send Position and Rotation to
 * the transform of the parent's characterController, and the Camera properties to the parent's
 * rotateTransform. Subclasses implement MoveInputUpdate and MovePhysicUpdate, and InputUpdate and
 * PhysicUpdate hold the update stages chosen for input and physics. Shared helpers move the
 * character through its CharacterController, limit pitch and lock the cursor.
 */
using UnityEngine;
using DranoBex.Runtime.CustomEditor;
using DranoBex.Runtime.Debuger;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Net;

namespace DranoBex.Runtime.PlayerController
{
    /// <summary>
    /// Every accessor reaches through parent, so none of them can be used until parent has been
    /// assigned.
    /// </summary>
    [System.Serializable]
    public abstract class MovementMode : ScriptableObject
    {
        /// <summary>
        /// 移动名字类型
        /// </summary>
        public string MovementName = string.Empty;

        /// <summary>
        /// 输入更新阶段
        /// </summary>
        [Rename("输入更新阶段")]
        public UpdateState InputUpdate = UpdateState.Update;

        /// <summary>
        /// 物理模拟更新阶段
        /// </summary>
        [Rename("物理模拟计算阶段")] public UpdateState PhysicUpdate = UpdateState.LaterUpdate;

        #region Settings

        /// <summary>
        /// The default gravity is (0, -9.81, 0) in world axes.
        /// </summary>
        [Header("Input Settings")]
        /// <summary>
        /// 施加的重力
        /// </summary>
        [Rename("重力力矩")] public Vector3 GravityDir = Vector3.down * 9.81f;
        
        /// <summary>
        /// 额外Debug绘制显示
        /// </summary>
        [Rename("额外Debug绘制显示")] public bool EnableDebugDraw;

        #endregion

        #region Object

        /// <summary>
        /// 主物体
        /// </summary>
        protected internal RalneviaCharactorMovementController parent;
        
        //是否初始化完成
        internal bool alreadyAwake = false;

        //移动模型是否运行
        internal bool enable = false;

        #endregion

        #region Accessor 帮助访问角色

        /// <summary>
        /// Position, Rotation and the axis properties all go through this, so they move the
        /// character controller's object, not this asset.
        /// </summary>
        protected virtual Transform transform => parent.characterController.transform;
        protected virtual GameObject gameObject => transform.gameObject;

        public Vector3 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion Rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public Vector3 Forward => transform.forward;
        public Vector3 Right => transform.right;
        public Vector3 Up => transform.up;

        /// <summary>
        /// The camera pose comes from parent.rotateTransform, which can be a different object from
        /// the body transform above.
        /// </summary>
        protected virtual Transform CameraTransform => parent.rotateTransform.transform;
        protected virtual GameObject CameraGameObject => parent.rotateTransform.gameObject;

        public Quaternion CameraRotation
        {
            get => CameraTransform.rotation;
            set => CameraTransform.rotation = value;
        }

        public Vector3 CameraPosition
        {
            get => CameraTransform.position;
            set => CameraTransform.position = value;
        }

        public Vector3 CameraForward => CameraTransform.forward;
        public Vector3 CameraRight => CameraTransform.right;
        public Vector3 CameraUp => CameraTransform.up;

        /// <summary>
        /// This always returns the camera transform, and unlike the two properties below it is not
        /// virtual.
        /// </summary>
        public Transform AutoSelectCamera => CameraTransform;

        /// <summary>
        /// Defaults to the body rotation; because it is virtual, a subclass can point it at the
        /// camera instead.
        /// </summary>
        public virtual Quaternion AutoSelectRotation
        {
            get => Rotation;
            set => Rotation = value;
        }

        public virtual Vector3 AutoSelectPosition
        {
            get => Position;
            set => Position = value;
        }

        #endregion

        #region Unity Life

        /// <summary>
        /// Unity calls these by name on the asset (Awake and OnEnable when it is created or loaded,
        /// OnDisable when it is unloaded); the owning controller also calls them when it switches
        /// modes, guarded by alreadyAwake and enable.
        /// </summary>
        internal virtual void Awake()
        {
            // An override that skips base leaves alreadyAwake false.
            alreadyAwake = true;
        }

        internal virtual void OnEnable()
        {
            enable = true;
        }

        internal virtual void OnDisable()
        {
            enable = false;
        }

        /// <summary>
        /// 输入更新
        /// </summary>
        internal virtual void Update()
        {
        }

        /// <summary>
        /// 物理运动更新
        /// </summary>
        /// <param name="dt">内置时间更新规则</param>
        internal abstract void MovePhysicUpdate(float dt);

        /// <summary>
        /// 用于处理输入
        /// </summary>
        /// <param name="dt"></param>
        internal abstract void MoveInputUpdate(float dt);

        #endregion

        #region Macro Function

        /// <summary>
        /// 移动到位置
        /// </summary>
        /// <param name="point">目标点</param>
        public void MoveToPosition(Vector3 point)
        {
            // Moves by the offset from the current position, and CharacterController.Move may stop
            // short of point when it collides.
            parent.characterController.Move(point - Position);
        }

        /// <summary>
        /// 添加一个移动力矩
        /// </summary>
        /// <param name="motion">力矩</param>
        public void MoveFormMotion(Vector3 motion)
        {
            // motion is the displacement for this call and is not scaled by time here.
            parent.characterController.Move(motion);
        }

        /// <summary>
        /// 范围限制一个Quaternion
        /// </summary>
        /// <param name="rotate">待限制值</param>
        /// <param name="pitchClamp">限制范围</param>
        /// <returns>Euler Angle</returns>
        public virtual Quaternion ClampRotateAngle(Quaternion rotate, Vector2 pitchClamp)
        {
            // Unity returns eulerAngles in the range 0–360, so the pitch reaches the clamp in that
            // form; for example, -10° arrives as 350.
            return Quaternion.Euler(ClampRotateAngle(rotate.eulerAngles, pitchClamp));
        }

        /// <summary>
        /// 范围限制一个三维欧拉角
        /// </summary>
        /// <param name="rotateAngle">待限制值</param>
        /// <param name="pitchClamp">限制范围</param>
        /// <returns>自动转换成欧拉角</returns>
        public virtual Vector3 ClampRotateAngle(Vector3 rotateAngle, Vector2 pitchClamp)
        {
            // Only x (pitch) is limited, between pitchClamp.x and pitchClamp.y; yaw and roll pass
            // through unchanged.
            rotateAngle.x = MacroMath.ClampAngle(rotateAngle.x, pitchClamp.x, pitchClamp.y);
            return rotateAngle;
        }
        
        /// <summary>
        /// 设置鼠标状态
        /// </summary>
        /// <param name="state">为真时锁定，为假时解除锁定</param>
        public static void SetLockCursor(bool state)
        {
            // Locking also hides the cursor, and unlocking shows it again.
            if(state)LockCursor();
            else UnlockCursor();
        }

        /// <summary>
        /// 锁定鼠标光标
        /// </summary>
        public static void LockCursor()
        {
            // The cursor state is global to the application, so it outlasts this mode.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        /// <summary>
        /// 解除鼠标光标锁定
        /// </summary>
        public static void UnlockCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        #endregion
    }
}
