/*
 * An orbit-and-drag controller for a camera-carrying character. Each Update raycasts from the
 * mouse into the scene and stores the hit. InteractiveMove turns keys, left-drag, scroll and
 * right-drag into MoveForce and RotateDir, and while the middle button is held it records a pivot
 * on the hit. MovePhysicUpdate applies these through the CharacterController, rotates the rotate
 * target and orbits that pivot, then clears both values. The stored hit is the state every step
 * reads.
 */
using UnityEngine;
using DranoBex.Runtime.CustomEditor;
using DranoBex.Runtime.Debuger;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.PlayerController
{
    /// <summary>
    /// Awake requires a Camera under the rotate target and removes any Rigidbody, so all movement
    /// goes through characterController.
    /// </summary>
    public class RalneviaGodsPlayerController : RalneviaCharactorController
    {
        #region Settings

        /// <summary>
        /// The default mask of 1 has only layer 0 set.
        /// </summary>
        [Header("Interactive Player Partial")]
        [Rename("拖拽射线监测层")]
        public LayerMask dragRayLayer = 1;

        [Rename("鼠标滚动率")]
        public float scrollScaleRate = 10;

        /// <summary>
        /// The clamped click distance is divided by this to give the drag multiplier; at 0 or
        /// below, dragging uses ExpectSpeed instead.
        /// </summary>
        [Rename("拖拽目标距离倍率")]
        public float cursorDistGrabRatio = 1;

        /// <summary>
        /// Scroll moves by the offset to the hit divided by this value. For example, a hit 20 m
        /// away with a ratio of 1 gives a 20-unit step per scroll unit, before scrollScaleRate is
        /// applied.
        /// </summary>
        [Rename("滚轮目标距离倍率")]
        public float cursorDistScrollRatio = 1;

        /// <summary>
        /// While orbiting, x scales vertical mouse motion into pitch, y scales the similarity rate
        /// and z scales horizontal mouse motion into yaw.
        /// </summary>
        [Rename("围绕目标距离倍率")] public Vector3 cursorDistRotateRatio = new(-2, 20, 50);
        [Rename("反转拖拽移动方向")] public bool reverseDragMoveDir = true;
        /// <summary>
        /// Bounds for the grab and scroll distances; the scroll clamp applies only when both bounds
        /// are above zero.
        /// </summary>
        [Rename("目标距离限制")] public Vector2 cursorDistMinMax = new(0.5f, float.MaxValue);

        #endregion

        #region Opertion

        /// <summary>
        /// Edge length of the debug box and plane drawn at the hit.
        /// </summary>
        public float dragBoxSize = 10;

        Vector3 DebugBoxSize => new(dragBoxSize, dragBoxSize, dragBoxSize);
        /// <summary>
        /// Holds the latest ray hit and keeps the previous one when the ray misses; its normal is
        /// overwritten with world up every frame.
        /// </summary>
        RaycastHit _nowHitResult = new RaycastHit();
        public RaycastHit NowHitResult => _nowHitResult;
        RaycastHit _lastHitResult;
        public RaycastHit LastHitResult => _lastHitResult;
        Vector3 _lookAroundPoint = Vector3.zero;
        Vector3 _lookAroundMousePoint = Vector3.zero;
        float _lookAroundPointDistance = 0;
        Vector3 _lookAroundDir = Vector3.forward;
        Vector3 _lastMousePosition = Vector3.zero;
        Vector2 _mouselook = Vector2.zero;
        Vector2 _lastMouselook = Vector2.zero;
        /// <summary>
        /// Lets the first valid hit also seed _lastHitResult.
        /// </summary>
        bool _isFristHit = true;
        bool _hitValid = false;
        Vector3 _dragDelta;
        bool _isLookAroundPoint = false;
        /// <summary>
        /// The drag multiplier is captured when the left button is pressed and reused for the whole
        /// drag.
        /// </summary>
        float _distRatioTemp;

        #endregion

        #region NameSpace

        /// <summary>
        /// Mode name that Awake assigns to CharactorMoveMode.
        /// </summary>
        public string InteractiveMoveMode => "InteractiveMove";

        #endregion

        #region Accessor

        /// <summary>
        /// Looked up on every access with GetComponentInChildren, which also checks the rotate
        /// target itself.
        /// </summary>
        protected virtual Camera GetCamera => GetRotateTarget.GetComponentInChildren<Camera>();

        /// <summary>
        /// The separate rotate target is used only when that option is on and a target is assigned;
        /// otherwise the rigidbody transform is used.
        /// </summary>
        protected override Transform GetRotateTarget =>
            (UseRotateTargetDirMove && RotateTransformTarget != null) ? RotateTransformTarget : RigidbodyTransform;

        protected override bool MouseLeftButton => Input.GetMouseButton(0);

        protected virtual Vector3 ScreenMousePosition => Input.mousePosition;
        protected virtual Ray ScreenPointRay => GetCamera.ScreenPointToRay(ScreenMousePosition);

        /// <summary>
        /// Falls back to the screen centre when the mouse is outside the window; for example,
        /// 1920×1080 gives (960, 540), and integer division rounds odd sizes down.
        /// </summary>
        protected virtual Ray ScreenPointRaySafty
        {
            get
            {
                var pos = ScreenMousePosition;
                if (pos.x >= 0 && pos.x < Screen.width && pos.y >= 0 && pos.y < Screen.height)
                    return GetCamera.ScreenPointToRay(pos);
                return GetCamera.ScreenPointToRay(new Vector2(Screen.width / 2, Screen.height / 2));
            }
        }

        protected virtual Vector3 RotateCenter => _nowHitResult.point;

        #endregion

        #region Unture Life

        protected override void Awake()
        {
            // Forces interactive mode, a free cursor and drag-to-rotate, whatever the Inspector
            // values are.
            CharactorMoveMode = InteractiveMoveMode;
            LockMouseCursor = false;
            RotateFormDrag = true;
            base.Awake();
            // Throws when no Camera exists under the rotate target, since every ray is cast from
            // that camera.
            if (GetCamera == null)
            {
                throw new System.NullReferenceException("互动式鸟瞰角色无法在当前主要控制目标中找到摄像机");
            }

            //防止角色控制器冲突
            var rigidbodyToRemove = gameObject.GetComponent<Rigidbody>();
            // Destroy takes effect at the end of the frame, not immediately.
            Destroy(rigidbodyToRemove);
        }

        protected override void Update()
        {
            var dt = CurrentDeltatime;
            // The raycast runs before base.Update, so anything base.Update runs sees this frame's
            // hit.
            RayCastGrabTarget(dt);
            base.Update();
        }

        #endregion

        #region Actual Move

        protected override void MovePhysicUpdate(float dt)
        {
            //移动部分
            characterController.Move(MoveForce * dt);

            //转动部分
            var rotateVector = Vector3.zero;
            // Orbiting continues only while the middle button stays down after the press that set
            // _isLookAroundPoint; releasing it falls through to the else branch.
            if (_isLookAroundPoint && MouseMiddileButton)
            {
                _lastMouselook = _mouselook;
                // This is the cursor's offset from where the orbit started.
                _mouselook = ScreenMousePosition - _lookAroundMousePoint;
                var mouseDelta = new Vector2(MouseDeltaX, MouseDeltaY);
                var rate =
                    MacroRectTransform.SineAngleSimilarity(_lookAroundMousePoint, ScreenMousePosition,
                        mouseDelta);
                // Vertical mouse motion adds pitch scaled by cursorDistRotateRatio.x, which
                // defaults to -2.
                RotateDir.x += Vector2.Dot(mouseDelta, Vector2.up) * cursorDistRotateRatio.x;
                // The yaw term is skipped while the cursor still sits on its starting point.
                if (_mouselook.sqrMagnitude > float.Epsilon)
                    RotateDir.y += rate * cursorDistRotateRatio.y + Vector2.Dot(mouseDelta, Vector2.right) *
                        cursorDistRotateRatio.z;
                // Added to the current Euler angles, scaled per axis by RigidBodyRotateControlAxis
                // and by dt, then clamped.
                rotateVector = GetRotateTarget.rotation.eulerAngles +
                               RigidBodyRotateControlAxis * (RotateDir * dt);
                rotateVector = ClampRotateAngle(rotateVector);

                // Keeps the fixed offset between the camera and the character body: the body goes
                // to the camera's orbit point less the offset.
                var offsetPos = GetRotateTarget.position - characterController.transform.position;//相机自带一个偏移
                // Example: a hit 10 m straight ahead stores forward as the local direction and 10
                // as the distance. Rotating that direction by the new angles and stepping back 10
                // m from the pivot keeps the camera on a 10 m sphere around the pivot.
                var rotatePivot = Quaternion.Euler(rotateVector) * _lookAroundDir * -_lookAroundPointDistance +
                                  _lookAroundPoint -
                                  offsetPos;
                //相机环绕基于GetRotateTarget的位置，移动时保持角色位置
                characterController.Move(rotatePivot - characterController.transform.position);

                if (EnbaleDebugDraw)
                {
                    MacroDebugDraw.DrawPlane(_lookAroundPoint, Quaternion.identity,DebugBoxSize, Color.red);
                    MacroDebugDraw.DebugDrawLine(_lookAroundPoint,
                        _lookAroundPoint + _nowHitResult.normal.Mul(DebugBoxSize), Color.red);
                    MacroDebugDraw.DebugDrawLine(GetRotateTarget.position, _lookAroundPoint, Color.cyan);
                }
            }
            else
            {
                // Once cleared, orbiting needs a new middle-button press to restart.
                _isLookAroundPoint = false;
                rotateVector = GetRotateTarget.rotation.eulerAngles +
                               RigidBodyRotateControlAxis * (RotateDir * dt);
                rotateVector = ClampRotateAngle(rotateVector);
            }

            // Applied in both branches: the orbit moves the body, while this line turns the rotate
            // target.
            GetRotateTarget.rotation = Quaternion.Euler(rotateVector);
            if (LockViewRoll)
            {
                // Rebuilds the rotation from Euler angles with z set to zero to remove roll.
                var angle = GetRotateTarget.rotation.eulerAngles;
                angle.z = 0;
                GetRotateTarget.rotation = Quaternion.Euler(angle);
            }

            // Cleared so that each physics step uses only input gathered since the previous step.
            RotateDir = Vector3.zero;
            MoveForce = Vector3.zero;
        }

        /// <summary>
        /// 拖拽、滚动移动
        /// </summary>
        /// <param name="dt"></param>
        protected virtual void InteractiveMove(float dt)
        {
            // The key axes form a local direction, normalised so diagonals are not faster, then
            // rotated into the view and flattened against gravity.
            MoveForce = new Vector3(MoveRight, 0, MoveForward);
            MoveForce = GetRotateTarget.rotation * MoveForce.normalized;
            MoveForce = Vector3.ProjectOnPlane(MoveForce, GravityDirection);
            // MoveUp is added against GravityDirection after the flattening, so the flattening
            // does not remove it.
            MoveForce -= GravityDirection * MoveUp;

            // Crouch takes priority over run, and the whole vector is scaled, the vertical part
            // included.
            ExpectSpeed = IsCrouch ? CrouchSpeed : (MoveRun ? RunSpeed : NormalSpeed);
            MoveForce *= ExpectSpeed;

            //开始看视角
            if (MouseMiddileButtonPressed)
            {
                // Snapshot for the orbit: the start cursor, the pivot point, the local direction
                // to the pivot and its distance.
                _lookAroundMousePoint = ScreenMousePosition;
                _lookAroundPoint = _nowHitResult.point;
                _lookAroundDir = _lookAroundPoint - GetRotateTarget.position; //获得相机旋转舍心
                _lookAroundPointDistance = _lookAroundDir.magnitude; //获得相机旋转半径
                // Stored in the target's local frame so that MovePhysicUpdate can rotate it again
                // by the new angles.
                _lookAroundDir =
                    Quaternion.Inverse(GetRotateTarget.rotation) *
                    _lookAroundDir.normalized; //获得相对四元数 相机反方向+
                _mouselook = Vector2.zero;
                _isLookAroundPoint = true;
            }

            //固定移动距离比例
            if (MouseLeftButtonPressed)
            {
                // Example: a hit 30 m away with a ratio of 1 and the default bounds gives
                // _distRatioTemp = 30, so grabbing farther away moves faster.
                var dist = Mathf.Clamp((_nowHitResult.point - GetRotateTarget.position).magnitude, cursorDistMinMax.x,
                    cursorDistMinMax.y);
                _distRatioTemp = dist / cursorDistGrabRatio;
            }

            //鼠标拖拽抓取
            if (MouseLeftButton)
            {
                // Mouse x and y become the x and z of a flat vector before it is turned onto the
                // hit surface.
                _dragDelta = new Vector3(MouseDeltaX, 0, MouseDeltaY);
                if (reverseDragMoveDir) _dragDelta = _dragDelta.Reversal();
                // The normal is always world up here, so this is the view's forward projected onto
                // the horizontal plane.
                var surfaceForward = Vector3.Cross(_nowHitResult.normal, Vector3.Cross(GetRotateTarget.forward, _nowHitResult.normal));
                _dragDelta = Quaternion.LookRotation(surfaceForward, _nowHitResult.normal)*_dragDelta;
                //当拖拽比为0时，使用速度计算拖拽加速
                if (cursorDistGrabRatio > 0)
                {
                    MoveForce += _dragDelta * _distRatioTemp;
                }
                else
                {
                    MoveForce += _dragDelta * ExpectSpeed;
                }
            }
            
            //滚轮缩放 根据相机到目标点的距离按倍率缩放，并受距离限制
            var targetPointWithCameraDist = _nowHitResult.point - GetRotateTarget.position;
            var targetPointWithCameraDistRatio = targetPointWithCameraDist / cursorDistScrollRatio;
            // The default maximum is float.MaxValue, so with the defaults only the 0.5 minimum has
            // any effect.
            if (cursorDistMinMax.x > 0 && cursorDistMinMax.y > 0)
                targetPointWithCameraDistRatio = targetPointWithCameraDistRatio.normalized *
                    Mathf.Clamp(targetPointWithCameraDistRatio.magnitude, cursorDistMinMax.x, cursorDistMinMax.y);
            // Below MinFlySpeed, the scroll step is a fixed MinFlySpeed along the same direction,
            // so zooming does not slow towards zero near the point.
            if (targetPointWithCameraDistRatio.magnitude < MinFlySpeed)
                MoveForce += MouseMiddileScroll * scrollScaleRate * targetPointWithCameraDist.normalized * MinFlySpeed;
            else MoveForce += MouseMiddileScroll * scrollScaleRate * targetPointWithCameraDistRatio;

            //旋转计算
            if (!RotateFormDrag || MouseRightButton)
            {
                // Awake sets RotateFormDrag to true, so rotation comes only from right-drag unless
                // that is changed later. Mouse Y drives pitch and mouse X drives yaw.
                RotateDir = new Vector3(MouseDeltaY * RotateSpeed.x, MouseDeltaX * RotateSpeed.y,
                    RollClockwise * RotateSpeed.z);
            }
        }

        void RayCastGrabTarget(float dt)
        {
            // The previous hit is saved before casting, even when this frame's ray misses.
            _lastHitResult = _nowHitResult;
            // The range is unlimited; on a miss, _nowHitResult keeps its old point.
            _hitValid = Physics.Raycast(ScreenPointRaySafty, out var tempRaycast, Mathf.Infinity,
                dragRayLayer);
            if (_hitValid)
            {
                _nowHitResult = tempRaycast;
                if (_isFristHit)
                {
                    _lastHitResult = _nowHitResult;
                    _isFristHit = false;
                }

                if (EnbaleDebugDraw)
                {
                    MacroDebugDraw.DrawBox(_nowHitResult.point, DebugBoxSize);
                    MacroDebugDraw.DebugDrawLine(_nowHitResult, DebugBoxSize, Color.white);
                }
            }

            // This runs on both hit and miss, so every reader of the normal sees world up rather
            // than the surface normal.
            _nowHitResult.normal = Vector3.up;
        }

        #endregion
    }
}
