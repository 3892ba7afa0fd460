/*
 * Turns keyboard and mouse input into movement and view rotation for a character, as a
 * serializable movement mode driven by a parent controller. MoveInputUpdate reads input and fills
 * MoveForce and RotateDir. MovePhysicUpdate adds drag and mass to that force, integrates Velocity,
 * moves the body, rotates the rotate target and then zeroes MoveForce and RotateDir. The two
 * methods share those fields, so an input step must run before each physics step that should see
 * the input; a physics step with no input step before it sees zero force. Velocity is never reset,
 * so it carries between steps.
 */
using System;
using DranoBex.Runtime.CustomEditor;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type;
using UnityEngine;


namespace DranoBex.Runtime.PlayerController
{
    /// <summary> 普通移动模式 </summary>
    [Serializable]
    public class NormalMoveMode : MovementMode
    {
        //IK检测
        /// <summary> IK层级 </summary>
        [Rename("Ik层")] public LayerMask IKRayLayerMask = 1;
        /// <summary> IK探测距离 </summary>
        [Rename("Ik探测距离")] public float IkMaxLength = 1f;

        /// <summary>
        /// ExpectSpeed picks one of these: crouch wins over run, so LeftControl plus LeftShift
        /// gives 6, LeftShift alone 20, and neither 10.
        /// </summary>
        [Header("Movement Settings"), Rename("蹲伏速度")] public float CrouchSpeed = 6f;
        [Rename("正常速度")] public float NormalSpeed = 10f;
        [Rename("奔跑速度")] public float RunSpeed = 20f;
        [Rename("跳跃力矩")] public float JumpForce = 10f;
        [Rename("飞行力矩")] public float FlySpeed = 10f;
        [Rename("飞行最小移动速度")] public float MinFlySpeed = 1f;

        //物理设置
        // This mode's default for the inherited GravityDir (重力力矩).
        public NormalMoveMode() => GravityDir = Vector3.down * 0.98f;
        /// <summary>
        /// LimitFallSpeed caps the force component taken along gravity. LimitSpeed caps the rest of
        /// the force; the gravity part is kept and added back.
        /// </summary>
        [Rename("最大坠落速度")] public float LimitFallSpeed = 20f;
        [Rename("钳制自重力")] public bool ClampFallByGravityDir = true;
        [Rename("最大速度")] public float LimitSpeed = 20f;
        /// <summary>
        /// Steady speed is reached when MoveForce equals DragForce times Velocity. With force 10
        /// and drag 1 that is 10, whatever Mass is; Mass only slows the approach.
        /// </summary>
        [Rename("角色质量")] public float Mass = 1f;
        [Rename("拖拽阻力")] public float DragForce = 1f;

        //旋转设置
        [Rename("各轴旋转速度")] public Vector3 RotateSpeed = new Vector3(-200f, 200f, -50f);
        /// <summary>
        /// Passed to the inherited ClampRotateAngle with the euler angles after each rotation step.
        /// </summary>
        [Rename("俯仰角限制")] public Vector2 CameraPitchClamp = new Vector2(-85f, 85f);
        [Rename("锁定视图滚转")] public bool LockViewRoll = false;

        //输入设置
        [Header("Input Settings"), Rename("从拖拽旋转")] public bool RotateFormDrag = false;//为true则只有鼠标右键按下才会启动视口旋转
        [Rename("鼠标光标锁定")] public bool LockMouseCursor = true;//为true则会锁定鼠标光标
        /// <summary> 物理控制绕哪个轴旋转，x俯仰，y偏航，z滚转 </summary>
        [Rename("旋转控制目标的轴向")] public Bool3 TargetRotateControlAxis = new Bool3(true, false, false);
        /// <summary>
        /// Scales the RotateDir step that is added to the rotate target's euler angles in
        /// MovePhysicUpdate.
        /// </summary>
        [Rename("旋转控制刚体的轴向")] public Bool3 RigidBodyRotateControlAxis = new Bool3(true, true, true);
        /// <summary> 额外旋转控制目标 </summary>
        [Rename("额外旋转控制的目标")] public Transform RotateTransformTarget = null;
        /// <summary> 是否使用旋转目标的前向移动 </summary>
        [Rename("使用控制目标的向前矢量")] public bool UseRotateTargetDirMove = true;
        /// <summary>启用调试绘制</summary>
        [Rename("启用调试绘制")] public bool EnbaleDebugDraw = false;

        /// <summary>
        /// Reads the CharacterController held by the parent, so the mode needs a parent before the
        /// first input step.
        /// </summary>
        protected virtual bool IsGrounded => parent.characterController.isGrounded;
        /// <summary> 控制旋转的目标 </summary>
        protected virtual Transform GetRotateTarget => UseRotateTargetDirMove && RotateTransformTarget != null ? RotateTransformTarget : RigidbodyTransform;
        /// <summary> 重力方向安全性（防止出现向量0） </summary>
        protected virtual Vector3 SafetyGravityNormalizedDir => GravityDir == Vector3.zero ? Vector3.zero : GravityDir.normalized;
        /// <summary> 反射控制角色方向 </summary>
        protected virtual Transform RigidbodyTransform => transform;

        //输入事件
        protected bool MouseLeftButtonPressed => Input.GetMouseButtonDown(0);
        protected bool MouseLeftButtonReleased => Input.GetMouseButtonUp(0);
        protected bool MouseLeftButton => Input.GetMouseButton(0);

        protected bool MouseRightButtonPressed => Input.GetMouseButtonDown(1);
        protected bool MouseRightButtonReleased => Input.GetMouseButtonUp(1);
        protected bool MouseRightButton => Input.GetMouseButton(1);

        protected bool MouseMiddileButtonPressed => Input.GetMouseButtonDown(2);
        protected bool MouseMiddileButtonReleased => Input.GetMouseButtonUp(2);
        protected bool MouseMiddileButton => Input.GetMouseButton(2);
        protected float MouseMiddileScroll => Input.GetAxis("Mouse ScrollWheel");

        protected float MoveForward => Input.GetAxis("Vertical");
        protected float MoveRight => Input.GetAxis("Horizontal");
        /// <summary>
        /// Both Space and LeftControl add 1. The value becomes the local y of the input vector
        /// before it is normalized. W plus Space gives (0,1,1)/√2, so with no pitch the horizontal
        /// part left after projection is about 0.707 of full speed.
        /// </summary>
        protected float MoveUp => (Input.GetKey(KeyCode.Space) ? 1 : 0) + (Input.GetKey(KeyCode.LeftControl) ? 1 : 0);
        /// <summary>
        /// LeftControl is also read by MoveUp, so a crouch key press feeds both the speed choice
        /// and the vertical input.
        /// </summary>
        protected bool IsCrouch => Input.GetKey(KeyCode.LeftControl);
        protected float RollClockwise => (Input.GetKey(KeyCode.E) ? 1 : 0) + (Input.GetKey(KeyCode.Q) ? -1 : 0);
        protected bool MoveRun => Input.GetKey(KeyCode.LeftShift);

        protected float MouseDeltaX => Input.GetAxis("Mouse X");
        protected float MouseDeltaY => Input.GetAxis("Mouse Y");

        protected bool MoveJump => Input.GetButtonDown("Jump");

        /// <summary>
        /// MoveForce and RotateDir are written by the input step and zeroed by the physics step.
        /// Acceleration and ExpectSpeed are rewritten on every step.
        /// </summary>
        protected Vector3 MoveForce;
        protected Vector3 Acceleration;
        protected Vector3 RotateDir;
        protected float ExpectSpeed;
        protected Vector3 Velocity;

        //方法Start
        internal override void MoveInputUpdate(float dt)
        {
            // The cursor lock is applied again on each input call, not only once.
            if (LockMouseCursor) LockCursor();

            // Worked case for W held with no rotation and dt 0.02: the direction (0,0,1) stays the
            // same after projection, becomes (0,0,10) at normal speed, and then (0,-0.0196,10)
            // once gravity times dt is added.
            MoveForce = new Vector3(MoveRight, MoveUp, MoveForward);
            MoveForce = GetRotateTarget.rotation * MoveForce.normalized; //方向规范化
            MoveForce = Vector3.ProjectOnPlane(MoveForce, GravityDir); //矢量平面投影 


            // Crouch wins over run; see the speed fields.
            ExpectSpeed = IsCrouch ? CrouchSpeed : (MoveRun ? RunSpeed : NormalSpeed);
            MoveForce *= ExpectSpeed; //计算速度
            MoveForce += GravityDir * dt; //加上重力



            //计算着陆落速并钳制
            Vector3 extracMove = MoveForce.Mul(GravityDir.Abs().normalized); //提取重力影响
            // Algebraically this equals extracMove, so the test below measures the gravity-axis
            // part of the force.
            Vector3 noGravityMoveForce = MoveForce - (MoveForce - extracMove); //非重力化移动力量
            // With ClampFallByGravityDir, only a part pointing along gravity is capped, so an
            // upward jump force is never cut here. Subtracting the excess leaves that part at
            // exactly LimitFallSpeed: a length of 25 loses 5.
            if (noGravityMoveForce.magnitude > LimitFallSpeed && (!ClampFallByGravityDir || Vector3.Dot(noGravityMoveForce.normalized, GravityDir.normalized) > 0))
                MoveForce -= extracMove - (extracMove.normalized * LimitFallSpeed);

            //计算整体速度并钳制
            extracMove = MoveForce.Mul(GravityDir.Abs().normalized); //提取重力影响
            // The gravity part is extracted again because the fall clamp above may have changed
            // it.
            if ((MoveForce - extracMove).magnitude > LimitSpeed)
                MoveForce = (MoveForce - extracMove).normalized * LimitSpeed + extracMove;

            // Takes effect only on the frame the jump button goes down while grounded. The
            // -|JumpForce| factor makes a negative setting act like its positive value.
            if (IsGrounded && MoveJump)
                MoveForce += GravityDir.SqrtSafety() * -Mathf.Abs(JumpForce);

            //计算旋转速度
            if (!RotateFormDrag || MouseRightButton)
            {
                // Mouse Y drives x (pitch), Mouse X drives y (yaw), and E/Q drive z (roll). When
                // drag rotation is on and the right button is up, RotateDir keeps the zero left by
                // the last physics step.
                RotateDir = new Vector3(MouseDeltaY * RotateSpeed.x, MouseDeltaX * RotateSpeed.y, RollClockwise * RotateSpeed.z);
            }
        }

        /// <summary>
        /// Worked case from rest with Mass 1, drag 1, dt 0.02 and MoveForce (0,0,10): Acceleration
        /// becomes (0,0,0.2), Velocity becomes 0.2, and the body moves 0.004.
        /// </summary>
        internal override void MovePhysicUpdate(float dt)
        {
            //物理解算
            Acceleration = MoveForce + -Velocity.normalized * DragForce * Velocity.magnitude;
            // Because -Velocity.normalized times magnitude is just -Velocity, drag is linear in
            // speed. At zero velocity the drag term is zero.
            Acceleration = Acceleration / Mass * dt;
            // Acceleration is already scaled by dt, so it is the step's change of velocity; the
            // velocity times dt is the step's displacement.
            Velocity = Acceleration + Velocity;
            MoveFormMotion(Velocity * dt);

            //额外旋转(GetRotateTarget 同步旋转)
            Vector3 euler = GetRotateTarget.rotation.eulerAngles + RigidBodyRotateControlAxis * (RotateDir * dt);
            // The clamp runs after the rotation is added, so a large mouse step cannot push pitch
            // past CameraPitchClamp.
            euler = ClampRotateAngle(euler, CameraPitchClamp);
            GetRotateTarget.rotation = Quaternion.Euler(euler);

            //锁定滚转
            if (LockViewRoll)
            {
                // Roll is zeroed after the clamp and after the rotation is applied, so E/Q input
                // has no lasting effect while LockViewRoll is set.
                Vector3 t_rotate = GetRotateTarget.rotation.eulerAngles;
                t_rotate.z = 0;
                GetRotateTarget.rotation = Quaternion.Euler(t_rotate);
            }

            //重置状态
            RotateDir = Vector3.zero;
            // Zeroing here means the force and rotation are used by one physics step only; the
            // next input step must fill them again.
            MoveForce = Vector3.zero;
        }
    }
}
