/*
 * Drives a free-flying view from mouse and keyboard. MoveInputUpdate casts a ray under the cursor
 * and turns keys, drags and the scroll wheel into MoveForce and RotateDir. MovePhysicUpdate then
 * applies both values and zeroes them. The hit under the cursor is shared state: it gives the
 * surface plane for left-drag panning, the target for scroll flight, and the anchor that the view
 * orbits while the middle button is held. MoveInputUpdate has to run before MovePhysicUpdate in
 * each step, because the physics step consumes the two values and clears them.
 */
using System;
using UnityEngine;
using DranoBex.Runtime.CustomEditor;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type;
using DranoBex.Runtime.Debuger;

namespace DranoBex.Runtime.PlayerController
{
    /// <summary>
    /// Every input property is virtual except ScreenMousePosition and ScreenPointRay, so a subclass
    /// can remap the controls while the movement logic stays the same.
    /// </summary>
    [Serializable]
    public class GodsMoveMode : MovementMode
    {
        /// <summary>
        /// Bit mask for the cursor raycast; the default value 1 sets only bit 0, so only the first
        /// layer can be hit.
        /// </summary>
        [Header("Interactive Player Partial")]
        [Rename("拖拽射线监测层")] public LayerMask dragRayLayer = 1;
        /// <summary>
        /// 配置是否射线了击中了
        /// </summary>
        private bool _hitValid = false;
        /// <summary>
        /// Last successful hit. On a miss only its normal is reset to up, so its point keeps the
        /// previous hit, or zero if nothing has been hit yet.
        /// </summary>
        RaycastHit _nowHitResult = new RaycastHit();
        bool _isFristHit = true;
        bool _isLookAroundPoint = false;
        Vector3 _lookAroundPoint = Vector3.zero;
        /// <summary>
        /// Screen position where the middle button went down; the cursor's offset from it feeds the
        /// yaw term of the orbit.
        /// </summary>
        Vector3 _lookAroundMousePoint= Vector3.zero;
        float _lookAroundPointDistance = 0;
        /// <summary>
        /// Direction from the view to the anchor at press time, kept in the view's local space.
        /// Re-rotating it by each new rotation keeps the anchor along the same local line.
        /// </summary>
        Vector3 _lookAroundDir = Vector3.forward;

        [Header("Movement Settings")]
        [Rename("蹲伏速度")] public float CrouchSpeed = 6f;
        [Rename("正常速度")] public float NormalSpeed = 10f;
        [Rename("奔跑速度")] public float RunSpeed = 20f;
        [Rename("跳跃力矩")] public float JumpForce = 10f;
        [Rename("飞行最小移动速度")] public float MinFlySpeed = 1;

        /// <summary>
        /// Per-axis rates applied to mouse Y for pitch, mouse X for yaw and Q/E for roll. The
        /// negative x means that moving the mouse up gives a negative pitch rate.
        /// </summary>
        [Rename("各轴旋转速度")] public Vector3 RotateSpeed = new Vector3(-200f,200f,-50);
        [Rename("俯仰角限制")] public Vector2 CameraPitchClamp = new Vector2(-85f, 85f);

        /// <summary>
        /// When true, mouse look runs only while the right button is held; when false, it runs on
        /// every input step.
        /// </summary>
        [Rename("从拖拽旋转")] public bool RotateFormDrag = true;
        [Rename("锁定视图滚转")] public bool LockViewRoll = true;
        [Rename("旋转控制刚体的轴向")] public Bool3 RotateControlAxis = new Bool3(true, true, true);
        [Rename("鼠标滚动率")] public float scrollScaleRate = 50;
        /// <summary>
        /// Divisor for the grab distance. A point 12 units away with 0.6 gives a drag gain of 20;
        /// at zero or below, dragging uses ExpectSpeed instead.
        /// </summary>
        [Rename("拖拽目标距离倍率")] public float cursorDistGrabRatio = 0.6f;
        [Rename("滚轮目标距离倍率")] public float cursorDistScrollRatio = 10;
        /// <summary>
        /// While orbiting, x scales vertical mouse motion into pitch, y scales the orbit similarity
        /// into yaw, and z scales horizontal mouse motion into yaw.
        /// </summary>
        [Rename("围绕目标距离倍率")] public Vector3 cursorDistRotateRatio = new Vector3(-2f,20,5);
        [Rename("反转拖拽移动方向")] public bool reverseDragMoveDir = true;
        /// <summary>
        /// Clamp range for the scaled scroll vector, applied only when both bounds are above zero.
        /// </summary>
        [Rename("目标距离限制")] public Vector2 cursorDistMinMax = new Vector2(0.5f, 100);
        public float dragBoxSize = 10;
        Vector2 _mouselook = Vector2.zero;
        Vector2 _lastMouselook = Vector2.zero;
        Vector3 _dragDelta;
        Vector3 DebugBoxSize => new Vector3(dragBoxSize, dragBoxSize, dragBoxSize);

        protected virtual bool DragMove => Input.GetMouseButton(0);

        protected virtual bool DragMoveDown => Input.GetMouseButtonDown(0);

        protected virtual bool DragRotate => Input.GetMouseButton(1);

        protected virtual bool DragAroundDown => Input.GetMouseButtonDown(2);
        protected virtual bool DragAroundUp => Input.GetMouseButtonUp(2);
        protected virtual bool DragAround => Input.GetMouseButton(2);
        protected virtual float MouseMiddileScroll => Input.GetAxis("Mouse ScrollWheel");

        protected virtual float MoveForward => Input.GetAxis("Vertical");

        protected virtual float MoveRight => Input.GetAxis("Horizontal");

        /// <summary>
        /// Space adds +1 and left Control -1; Control also selects crouch speed.
        /// </summary>
        protected virtual float MoveUp => (Input.GetKey(KeyCode.Space) ? 1 : 0) + (Input.GetKey(KeyCode.LeftControl) ? -1 : 0);
        /// <summary>
        /// Shares left Control with MoveUp, so holding it both descends and selects CrouchSpeed.
        /// </summary>
        protected virtual bool IsCrouch => Input.GetKey(KeyCode.LeftControl);

        protected virtual float RollClockwise => (Input.GetKey(KeyCode.E) ? 1 : 0) + (Input.GetKey(KeyCode.Q) ? -1 : 0);


        protected virtual bool MoveRun => Input.GetKey(KeyCode.LeftShift);

        protected virtual float MouseDeltaX => Input.GetAxis("Mouse X");
        protected virtual float MouseDeltaY => Input.GetAxis("Mouse Y");

        protected virtual bool MoveJump => Input.GetButtonDown("Jump"); 
        protected Vector3 ScreenMousePosition => Input.mousePosition;
        /// <summary>
        /// Needs parent.characterCamera to be set before any input step runs.
        /// </summary>
        protected Ray ScreenPointRay => parent.characterCamera.ScreenPointToRay(ScreenMousePosition);

        private Vector3 _lastMousePosition = Vector3.zero;
        /// <summary>
        /// 强行移动用力
        /// </summary>
        protected Vector3 MoveForce = Vector3.zero;
        /// <summary>
        /// 加速度
        /// </summary>
        protected Vector3 Acceleration = Vector3.zero;
        /// <summary>
        /// 旋转用力
        /// </summary>
        protected Vector3 RotateDir = Vector3.zero;

        /// <summary>
        /// 期待移动， 会被重定义
        /// </summary>
        protected float ExpectSpeed = 0;

        /// <summary>
        /// 实际移动速度
        /// </summary>
        protected Vector3 Velocity = Vector3.zero;
        /// <summary>
        /// Drag gain captured when the left button goes down and kept for the rest of the drag.
        /// </summary>
        private float _distRatioTemp = 0;


        /// <summary>
        /// Rotation that orients keyboard movement and the stored orbit direction.
        /// </summary>
        public virtual Quaternion AutoSelectRotation { get => Rotation; set => Rotation =value; }

        public GodsMoveMode() : base()
        {
        }

        /// <summary>
        /// Applies the force built by MoveInputUpdate, then turns the view, either freely or by
        /// orbiting the stored anchor while the middle button is held.
        /// </summary>
        internal override void MovePhysicUpdate(float dt)
        {
            MoveFormMotion(MoveForce * dt);
            Vector3 curRot = Vector3.zero;
            if (DragAround)
            {
                

                _lastMouselook = _mouselook;
                _mouselook = ScreenMousePosition - _lookAroundMousePoint;
                var mouseDelta = new Vector2(MouseDeltaX, MouseDeltaY);
                //角度相似性 
                float orbitRate = MacroRectTransform.SineAngleSimilarity(_lookAroundMousePoint, ScreenMousePosition, mouseDelta);
                // Orbiting adds to whatever mouse-look rate is already in RotateDir; vertical
                // mouse motion feeds pitch.
                RotateDir.x += Vector2.Dot(mouseDelta, Vector2.up) * cursorDistRotateRatio.x;
                // The similarity-based yaw is added only once the cursor has moved away from the
                // point where the button was pressed.
                if (_mouselook.sqrMagnitude > float.Epsilon)
                    RotateDir.y += orbitRate * cursorDistRotateRatio.y + Vector2.Dot(mouseDelta, Vector2.right) * cursorDistRotateRatio.z;
                // RotateControlAxis masks which axes change, and the result is then pitch-clamped.
                curRot = Rotation.eulerAngles + RotateControlAxis * (RotateDir * dt);
                curRot = ClampRotateAngle(curRot, CameraPitchClamp);

                // Places the view at the stored distance back from the anchor, along the newly
                // rotated local direction. With the anchor 10 units straight ahead, a 90° yaw puts
                // the view at the anchor minus 10 along world +x.
                Vector3 newPos = Quaternion.Euler(curRot) * _lookAroundDir * -_lookAroundPointDistance + _lookAroundPoint;
                MoveToPosition(newPos);
                if(EnableDebugDraw)
                {
                    MacroDebugDraw.DrawPlane(_lookAroundPoint, Quaternion.identity, DebugBoxSize, Color.red);
                    MacroDebugDraw.DebugDrawLine(_lookAroundPoint, _lookAroundPoint + _nowHitResult.normal.Mul(DebugBoxSize), Color.red);
                    MacroDebugDraw.DebugDrawLine(Position, _lookAroundPoint, Color.cyan);
                }
            }
            else
            {
                curRot = Rotation.eulerAngles + RotateControlAxis * (RotateDir * dt);
                curRot = ClampRotateAngle(curRot, CameraPitchClamp);
            }

            Rotation = Quaternion.Euler(curRot);
            // Zeroing z after the clamp drops Q/E roll as well as any roll that comes out of the
            // Euler conversion.
            if (LockViewRoll)
            {
                var euler = Rotation.eulerAngles;
                euler.z = 0;
                Rotation = Quaternion.Euler(euler);
            }

            // RotateDir is reassigned only while mouse look is active, so without this reset the
            // last turn rate would carry on into later steps.
            RotateDir = Vector3.zero;
            MoveForce = Vector3.zero;
        }

        /// <summary>
        /// Rebuilds MoveForce and RotateDir for the next physics step. The raycast comes first
        /// because drag, orbit and scroll all read its result.
        /// </summary>
        internal override void MoveInputUpdate(float dt)
        {
            RayCastGrabTarget();
            MoveForce = new Vector3(MoveRight, 0, MoveForward);
            // Normalizing keeps diagonal input at unit length: W with D gives (1,0,1)/√2 before
            // the rotation is applied.
            MoveForce = AutoSelectRotation * MoveForce.normalized;
            // Horizontal input is flattened against gravity; vertical input then moves against
            // GravityDir.
            MoveForce = Vector3.ProjectOnPlane(MoveForce, GravityDir);
            MoveForce -= GravityDir * MoveUp;

            // Control takes priority over Shift; W with only Shift held gives a horizontal force
            // of length 20.
            ExpectSpeed = IsCrouch ? CrouchSpeed : MoveRun ? RunSpeed : NormalSpeed;
            MoveForce *= ExpectSpeed;

            // Takes the orbit anchor from the current hit; on a miss this is the last point that
            // was hit.
            if (DragAroundDown) 
            {
                _lookAroundMousePoint = ScreenMousePosition;
                _lookAroundPoint = _nowHitResult.point;
                _lookAroundDir = _lookAroundPoint - AutoSelectPosition;
                _lookAroundPointDistance = _lookAroundDir.magnitude;
                _lookAroundDir = Quaternion.Inverse(AutoSelectRotation) * _lookAroundDir.normalized;
                _mouselook =new Vector2(0, 0);
            }

            if (DragMoveDown)
            {
                _distRatioTemp = (_nowHitResult.point - AutoSelectPosition).magnitude / cursorDistGrabRatio;
            }
            if (DragMove)
            {
                // Mouse motion is mapped onto the x/z plane before being turned onto the hit
                // surface.
                _dragDelta = new Vector3(MouseDeltaX, 0, MouseDeltaY);
                if(reverseDragMoveDir) _dragDelta = _dragDelta.Reversal();

                // Gives the camera forward with its component along the hit normal removed, so it
                // lies in the surface plane. LookRotation then aligns the drag's z with that
                // forward and its y with the normal.
                var forward = Vector3.Cross(_nowHitResult.normal, Vector3.Cross(AutoSelectCamera.forward, _nowHitResult.normal));
                _dragDelta = Quaternion.LookRotation(forward, _nowHitResult.normal) * _dragDelta;

                if (cursorDistGrabRatio > 0)
                {
                    MoveForce += _dragDelta * _distRatioTemp;
                    
                }
                else
                {
                    MoveForce += _dragDelta * ExpectSpeed;
                }
            }

            // Offset to the hit point. The scaled copy is used for distant targets and the raw
            // direction for close ones.
            var targetHitRelativeRaw = _nowHitResult.point - AutoSelectPosition;
            var targetHitRelative = targetHitRelativeRaw / cursorDistScrollRatio;

            if (cursorDistMinMax.x > 0 && cursorDistMinMax.y > 0)
                targetHitRelative = targetHitRelative.normalized * Mathf.Clamp(targetHitRelative.magnitude, cursorDistMinMax.x, cursorDistMinMax.y);

            // With a ratio of 10, a hit 5 units away scales to 0.5, which is below MinFlySpeed 1,
            // so scroll moves along the raw direction at length MinFlySpeed. A hit 40 units away
            // scales to 4, and that vector is used as it is.
            if (targetHitRelative.magnitude < MinFlySpeed)
                MoveForce += (MouseMiddileScroll * scrollScaleRate) * targetHitRelativeRaw.normalized * MinFlySpeed;
            else
                MoveForce += (MouseMiddileScroll * scrollScaleRate) * targetHitRelative;

            if (!RotateFormDrag || DragRotate)
            {
                RotateDir = new Vector3(MouseDeltaY * RotateSpeed.x, MouseDeltaX * RotateSpeed.y, RollClockwise * RotateSpeed.z);
            }
        }

        void RayCastGrabTarget()
        {
            RaycastHit hitTemp;
            // The cursor ray has unlimited range and is tested only against dragRayLayer.
            _hitValid = Physics.Raycast(ScreenPointRay, out hitTemp, float.PositiveInfinity, dragRayLayer);
            if (_hitValid)
            {
                _nowHitResult = hitTemp;
                if (EnableDebugDraw)
                {
                    MacroDebugDraw.DrawBox(_nowHitResult.point, DebugBoxSize);
                    MacroDebugDraw.DebugDrawLine(_nowHitResult, DebugBoxSize);
                }
            }
            else
            {
                // Keeps a defined up normal for the drag frame when nothing is under the cursor.
                _nowHitResult.normal = Vector3.up;
            }
        }
    }
}
