/*
 * Turns a per-frame boolean key or mouse-button state into gesture events: press, release, double
 * click, long press and its release, and, when a pointer position is also supplied, drag begin,
 * drag and drop. Callers get a KfsStyle for a key from AsKfsStyle and call one of the
 * InsertKeyState extensions every frame. The style selects a shared KeyFlippingStampSheet from a
 * static dictionary. That sheet keeps a list of timestamped down and up entries, sets this frame's
 * Is* flags, fires the matching events and clears its history once a gesture ends. The class also
 * holds IMGUI event checks and RectTransform point helpers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace DranoBex.Runtime.MacroLibrary
{
    using Coroutine = UnityEngine.Coroutine;
    /// <summary>
    /// 按键操作映射库
    /// </summary>
    public static class MacroKey
    {
        #region DictionaryContent
        /// <summary>
        /// Keyed by style instance with reference equality, since KfsStyle overrides neither Equals
        /// nor GetHashCode, so two styles with identical settings still get separate sheets.
        /// </summary>
        internal static Dictionary<KfsStyle, KeyFlippingStampSheet> keyDictionaryContent = new Dictionary<KfsStyle, KeyFlippingStampSheet>();
        /// <summary>
        /// Caches one KfsStyle per key, keyed by the key object's hash code, so repeated AsKfsStyle
        /// calls for the same key return the same style and therefore reach the same sheet.
        /// </summary>
        internal static Dictionary<int, KfsStyle> keyCodeStyleDictionartContent = new Dictionary<int, KfsStyle>();

        /// <summary>
        /// Creates the sheet lazily on first lookup, so any non-null style yields a sheet; the
        /// style still has to be stored on it, which GetInsertKeySheet does.
        /// </summary>
        internal static KeyFlippingStampSheet GetRecordKey(KfsStyle style)
        {
            // A null style cannot be a dictionary key, so it is rejected before the lookup.
            if (style == null) throw new ArgumentNullException("传入的按键状态设定不可为空");
            if (!keyDictionaryContent.TryGetValue(style, out var KfsSheet))
            {
                KfsSheet = new KeyFlippingStampSheet();
                keyDictionaryContent.Add(style, KfsSheet);
            }
            return KfsSheet;
        }
        #endregion

        #region Methods
        /// <summary>
        /// 按键状态映射结构类型对按键状态结构体进行封装（仅按键状态记录）
        /// </summary>
        public static KfsStyle AsKfsStyle(this System.Object keyCode)
        {
            // The lookup uses keyCode.GetHashCode(), so key objects that hash alike share one
            // style, and a null keyCode throws here.
            if (keyCodeStyleDictionartContent.TryGetValue(keyCode.GetHashCode(), out KfsStyle style))
                return style;
            else
            {
                style = new KfsStyle();
                // KeyCode values get their enum member name as the debug label; any other object
                // uses its ToString().
                if (keyCode is KeyCode key)
                    style.DebugMessageName = Enum.GetName(typeof(KeyCode), keyCode);
                else
                    style.DebugMessageName = keyCode.ToString();

                keyCodeStyleDictionartContent.Add(keyCode.GetHashCode(), style);
                return style;
            }
        }
        /// <summary>
        /// Every InsertKeyState path passes through here, so the sheet's style is set before
        /// AppendKeyState_* reads kfsStyle for its timing checks.
        /// </summary>
        static KeyFlippingStampSheet GetInsertKeySheet(KfsStyle style)
        {
            var KfsSheet = GetRecordKey(style);
            KfsSheet.SetKfsStyle(style);
            return KfsSheet;
        }
        //---------------old
        [Obsolete("名称过时，请使用 InsertKeyStateByCrossMotionExtraTime")]
        public static KeyFlippingStampSheet InsertKeyStateCmet(this bool keyState, KfsStyle style) =>
            InsertKeyStateByCrossMotionExtraTime(keyState, style);
        [Obsolete("名称过时，请使用 InsertKeyStateByCrossMotionWithPositionTriggle")]
        public static KeyFlippingStampSheet InsertKeyStatePt(this bool keyState, KfsStyle style, Vector3 mousePosition, float threshold = 1.0f) =>
             InsertKeyStateByCrossMotionWithPositionTriggle(keyState, style, mousePosition, threshold);
        //----------------
        /// <summary>
        /// 按键状态映射结构将当前帧的按键状态 注入映射结构中
        /// </summary>
        /// <param name="keyState">当前的按键状态</param>
        /// <param name="style">按键状态设定</param>
        /// <returns></returns>
        public static KeyFlippingStampSheet InsertKeyStateByCrossMotionExtraTime(this bool keyState, KfsStyle style)
        {
            // Call once per frame with the current key state, including frames where the key is
            // up; both the long-press test and the idle history cleanup depend on these repeated
            // calls.
            var KfsSheet = GetInsertKeySheet(style);
            KfsSheet.AppendKeyState_CrossMotionExtraTime(keyState);
            return KfsSheet;
        }
        /// <summary>
        /// 按键状态映射结构将当前帧的按键状态及坐标状态 注入映射结构中
        /// </summary>
        /// <param name="keyState">当前的按键状态</param>
        /// <param name="style">按键状态设定</param>
        /// <param name="mousePosition"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        public static KeyFlippingStampSheet InsertKeyStateByCrossMotionWithPositionTriggle(this bool keyState,KfsStyle style, Vector3 mousePosition, float threshold = 1.0f)
        {
            // Absolute variant: mousePosition is a point, and moving at least threshold units away
            // from the press point turns a hold into a drag.
            var KfsSheet = GetInsertKeySheet(style);
            KfsSheet.AppendKeyState_PositionTriggle(keyState, mousePosition, false, threshold);
            return KfsSheet;
        }
        /// <summary>
        /// 按键状态映射结构将当前帧的按键状态及坐标偏移量 注入映射结构中
        /// </summary>
        /// <param name="keyState">当前的按键状态</param>
        /// <param name="style">按键状态设定</param>
        /// <param name="mouseOffset"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        public static KeyFlippingStampSheet InsertKeyStateByCrossMotionWithOffsetTriggle(this bool keyState,KfsStyle style, Vector3 mouseOffset, float threshold = 0.23f)
        {
            // Offset variant: mouseOffset is this frame's movement delta; the sheet sums the
            // deltas into its tracked point and measures the drag threshold from the summed point
            // at the press.
            var KfsSheet = GetInsertKeySheet(style);
            KfsSheet.AppendKeyState_PositionTriggle(keyState, mouseOffset, true, threshold);
            return KfsSheet;
        }

        /// <summary>
        /// 按键设定
        /// </summary>
        public class KfsStyle
        {
            /// <summary> 按键状态名称 </summary>
            public string DebugMessageName = "";
            /// <summary>  开启调式消息 </summary>
            public bool EnableDebugMessage = false;

            /// <summary>
            /// 执行下次检查的间隔时间
            /// </summary>
            public float MinCheckTime { get => Mathf.Min(LongPressedTime, DoubleClickTime); }
            /// <summary>
            /// 长按执行时间
            /// </summary>
            public float LongPressedTime = 0.35f;
            /// <summary>
            /// 双击的有效时间
            /// </summary>
            public float DoubleClickTime = 0.25888f;

            /// <summary>
            /// 获取对象为文本
            /// </summary>
            public override string ToString()
            {
                // For a style made from KeyCode.Space this gives "Space : ".
                return DebugMessageName + " : ";
            }
        }
        /// <summary>
        /// 状态检查器
        /// </summary>
        public static bool GetMouseDown(int key = 0) => Event.current.type == EventType.MouseDown && Event.current.button == key;
        /// <summary>
        /// Like GetMouseDown, each check reads Event.current, which Unity sets only while
        /// dispatching IMGUI events such as inside OnGUI; elsewhere it is null and these calls
        /// throw. Button 0 is the left mouse button, 1 the right and 2 the middle.
        /// </summary>
        public static bool GetMouseUp(int key = 0) => Event.current.type == EventType.MouseUp && Event.current.button == key;
        public static bool GetMouseDrag(int key = 0) => Event.current.type == EventType.MouseDrag && Event.current.button == key;
        public static bool GetKeyDown(KeyCode keyCode) => Event.current.type == EventType.KeyDown && Event.current.keyCode == keyCode;
        public static bool GetKeyUp(KeyCode keyCode) => Event.current.type == EventType.KeyUp && Event.current.keyCode == keyCode;

        #region TinyTransformMethods
        /// <summary>
        /// 获取传入坐标在矩形中的相对坐标
        /// </summary>
        public static bool GetRectangleRelativelyPoint(this RectTransform transform, Vector3 currentPosition, out Vector2 localPosition)
        {
            // A null camera is what RectTransformUtility expects for a Screen Space - Overlay
            // canvas. The result is relative to the rect's pivot, and true means the rect's plane
            // was hit, whether or not the point lies inside the rect.
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(transform, (Vector2)currentPosition, null, out localPosition);
        }
        /// <summary>
        /// 获取传入坐标在矩形中的相对坐标
        /// </summary>
        public static bool GetRectangleRelativelyPoint(this RectTransform transform, Vector3 currentPosition, Camera cam, out Vector2 localPosition)
        {
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(transform, (Vector2)currentPosition, cam, out localPosition);
        }
        /// <summary>
        /// 获取传入坐标在矩形中的相对坐标_左下角为零点
        /// </summary>
        public static bool GetRectangleRelativelyPointOnZero(this RectTransform transform, Vector3 currentPosition, Camera cam, out Vector2 position)
        {
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(transform, (Vector2)currentPosition, cam, out Vector2 localPosition))
            {
                // Shifts the local point by the rect's bottom-left corner. Example: pivot (0.5,0.5),
                // size (200,100), local (-50,20) gives (50,70).
                position = localPosition - transform.rect.position;
                return true;
            }
            // Zero is also a valid in-rect result, so callers must check the return value, not the
            // out value.
            position = Vector2.zero;
            return false;
        }
        /// <summary>
        /// 获取传入坐标在矩形中的相对坐标的归一化
        /// </summary>
        public static bool GetRectangleRelativelyPointNormalized(this RectTransform transform, Vector3 currentPosition, out Vector2 localNormalizedVector)
        {
            // Uses the null-camera overload, so the result only fits Screen Space - Overlay
            // canvases.
            if (GetRectangleRelativelyPoint(transform, currentPosition, out Vector2 point))
            {
                // Divides the pivot-relative point by sizeDelta component by component; e.g.
                // centred pivot, sizeDelta (200,100) and local point (50,-25) give (0.25,-0.25),
                // so a centred rect spans -0.5 to 0.5. sizeDelta equals the rect's size only when
                // the anchors coincide, and a zero component yields infinity or NaN.
                localNormalizedVector = point / transform.sizeDelta;
                return true;
            }
            localNormalizedVector = Vector2.zero;
            return false;
        }
        #endregion

        /// <summary>
        /// 鼠标状态结构
        /// </summary>
        public class KeyFlippingStampSheet
        {
            //-----------------------------------------流程状态事件
            public event Action OnKeyPressed;
            public event Action OnKeyReleased;
            public event Action OnKeyLongReleased;

            /// <summary>
            /// FirstLongPressed fires on the first held frame past LongPressedTime; LongPressed
            /// then fires on every later held frame of that press.
            /// </summary>
            public event Action OnKeyFirstLongPressed;
            public event Action OnKeyLongPressed;

            public event Action OnKeyDoubleClick;

            public event Action OnKeyChangeDraggingFromLongPressed;
            /// <summary>
            /// Drag events are raised only by AppendKeyState_PositionTriggle; the timing-only
            /// variant never reports drags.
            /// </summary>
            public event Action OnKeyBeginDragging;
            public event Action OnKeyDragging;
            public event Action OnKeyDropping;
            //------------------------------------------- 流程状态
            public bool IsPressed;
            public bool IsReleased;

            public bool IsLongReleased;
            public bool IsLongPressedState;
            public bool IsFirstLongPressed;

            public bool IsDoubleClick;

            public bool IsChangeDraggingFromLongPressed;
            public bool IsBeginDragging;
            public bool IsDragging;
            public bool IsDropping;
            //-------------------------------------------
            private bool keyPressedState;

            /// <summary>
            /// Set on the first press of a gesture; drag thresholds are measured from here.
            /// </summary>
            private Vector3 initKeyPoint;
            private Vector3 lastKeyPoint;
            /// <summary>
            /// Each position append moves lastKeyPoint into lastLastKeyPoint before storing the new
            /// point, so PointPosition is this call's point and LastPointPosition the previous
            /// call's.
            /// </summary>
            private Vector3 lastLastKeyPoint;
            /// <summary>
            /// The raw delta in offset mode, or the difference from the previous point in absolute
            /// mode; on the very first absolute call the previous point is zero, so the offset
            /// equals the position.
            /// </summary>
            private Vector3 keyOffset;
            /// <summary>
            /// 传入状态帧的坐标 
            /// </summary>
            public Vector3 LastPointPosition { get => lastLastKeyPoint; }
            /// <summary>
            /// 传入当前帧的坐标
            /// </summary>
            public Vector3 PointPosition { get => lastKeyPoint; }
            /// <summary>
            /// 传入当前帧坐标于状态帧的相对坐标减 
            /// </summary>
            public Vector3 PointOffset { get => keyOffset; }
            //-------------------------------------------
            private KfsStyle kfsStyle;

            private Coroutine WaitForLongPressedCoroutine;


            //按键设定
            internal void SetKfsStyle(KfsStyle style)
            {
                // Passing the same instance again does nothing; a different instance replaces the
                // timing settings for all later appends.
                if (kfsStyle == style) return;
                kfsStyle = style;
            }
            public KfsStyle GetKfsStyle()
            {
                return kfsStyle;
            }
            /// <summary>
            /// LastKeyStatestamp and FristKeyStatestamp index the list directly and throw on an
            /// empty history, so callers test HasHistoryKeyStatestamp first, as both append methods
            /// do.
            /// </summary>
            internal bool HasHistoryKeyStatestamp => keySheet.Count > 0;//判断是否存在按键状态
            internal KeyStatestamp LastKeyStatestamp => keySheet[keySheet.Count - 1];//获取最后状态结构
            internal KeyStatestamp FristKeyStatestamp => keySheet[0];//获取最先状态结构
            /// <summary>
            /// Returns the second-to-last stamp, or the only stamp while the history holds one. An
            /// empty history gives a zero-time stamp, whose age is the whole current time in ticks,
            /// so it always reads as older than any threshold.
            /// </summary>
            private KeyStatestamp LastSameKeyStatestamp//获取最后一个与当前按键状态相同的结构
            {
                get
                {
                    if (GetLastSameKeyState(out var state))
                    {
                        return state;
                    }
                    else return KeyStatestamp.ZeroKeyStatestamp();
                }
            }
            /// <summary>
            /// 清理状态flag
            /// </summary>
            void ClearIsState()
            {
                IsPressed = false;
                IsReleased = false;

                IsLongReleased = false;
                IsLongPressedState = false;
                IsFirstLongPressed = false;

                IsDoubleClick = false;
                IsChangeDraggingFromLongPressed = false;
                IsBeginDragging = false;
                IsDragging = false;
                IsDropping = false;
            }
            /// <summary>
            /// 计算判断当前键与上一个相同状态键的时间差是否比输入指定的时间短
            /// </summary>
            /// <param name="time"></param>
            /// <returns></returns>
            private bool LastSameKeyInnerOfDoubleClickTime(float time)
            {
                // ArgueTossTime gives the age in ticks, and the float operator scales seconds by
                // 1e7, so the default 0.25888 s is compared as 2,588,800 ticks.
                return LastSameKeyStatestamp.ArgueTossTime() < time;
            }
            /// <summary>
            /// 计算判断当前键与上一个相同状态键的时间差是否比输入指定的时间长
            /// </summary>
            /// <param name="time"></param>
            /// <returns></returns>
            private bool LastSameKeyOutOfDoubleClickTime(float time)
            {
                return LastSameKeyStatestamp.ArgueTossTime() > time;
            }

            /// <summary>
            /// 检查传入的鼠标位置与当前按下后的相对坐标 是否使得其大于指定阈值
            /// </summary>
            /// <param name="point"></param>
            /// <param name="threshold"></param>
            /// <returns></returns>
            private bool MousePointOutOfThresholdRange(Vector3 point, float threshold)
            {
                // Measured from initKeyPoint, not the previous frame, so slow movement still adds
                // up toward the threshold; with >= a move of exactly threshold counts.
                return Vector3.Distance(initKeyPoint, point) >= threshold;
            }

            /// <summary>
            /// 通过超时模式来进行按键的判断流程执行
            /// </summary>
            /// <param name="keyState"></param>
            public void AppendKeyState_CrossMotionExtraTime(bool keyState)
            {
                var context = new CrossMotionKeyContext { keyState = keyState, sheet = this };
                // Captured before ClearIsState wipes it, so the long-press branch can tell a first
                // long-press frame from a continuing one.
                bool _LongPressState = IsLongPressedState;
                ClearIsState();

                keyPressedState = keyState;
                // Worked sequence with defaults: a press at 0 s records [down]; held frames return
                // quietly until past 0.35 s, then FirstLongPressed fires once and LongPressed each
                // later frame; releasing after that clears the history and fires LongReleased.
                if (keyState)
                {
                    // Empty history means a fresh gesture, so the press is recorded and reported
                    // as a plain press.
                    if (!HasHistoryKeyStatestamp)
                    {
                        if (kfsStyle.EnableDebugMessage) Debug.Log("单击");

                        RecordCrossMotionKeyState(ref context);

                        IsPressed = true;
                        OnKeyPressed?.Invoke();
                        return;
                    }
                    // With history [down, up] the reference stamp is the earlier down, so a new
                    // press is a double click when it comes within DoubleClickTime of the first
                    // press; e.g. down at 0 s, up at 0.1 s and down at 0.2 s gives 0.2 < 0.25888.
                    if (!LastKeyStatestamp.KeyState && LastSameKeyInnerOfDoubleClickTime(kfsStyle.DoubleClickTime))
                    {
                        if (kfsStyle.EnableDebugMessage) Debug.Log("双击");

                        RecordCrossMotionKeyState(ref context);

                        IsDoubleClick = true;
                        OnKeyDoubleClick?.Invoke();
                        return;
                    }
                    // Long-press frames record nothing, so with history [down] the reference stays
                    // the press time; e.g. held from 0 s, a frame at 0.4 s has age 0.4 > 0.35.
                    // After a double click the history is [down, up, down] and the reference is
                    // the up stamp instead.
                    if (LastKeyStatestamp.KeyState && LastSameKeyOutOfDoubleClickTime(kfsStyle.LongPressedTime))
                    {
                        if (!_LongPressState)
                        {
                            if (kfsStyle.EnableDebugMessage) Debug.Log("长按");

                            IsFirstLongPressed = true;
                            IsLongPressedState = true;
                            OnKeyFirstLongPressed?.Invoke();
                        }
                        else
                        {
                            IsLongPressedState = true;
                            OnKeyLongPressed?.Invoke();
                        }
                        IsLongPressedState = true;
                        return;
                    }
                    // Held but not yet long: nothing is recorded or reported.
                    if (LastKeyStatestamp.KeyState) return;
                }
                else
                {
                    // An up state with no history, e.g. after a clear, is ignored.
                    if (!HasHistoryKeyStatestamp) return;

                    // Clearing here makes the next press start a fresh gesture, so a long press
                    // can never lead into a double click.
                    if (LastKeyStatestamp.KeyState && LastSameKeyOutOfDoubleClickTime(kfsStyle.LongPressedTime))
                    {
                        ClearKeyState();

                        if (kfsStyle.EnableDebugMessage) Debug.Log("长按释放");

                        IsLongReleased = true;
                        OnKeyLongReleased?.Invoke();
                        return;
                    }
                    // Short release: the up stamp is recorded so the next press can be tested for
                    // a double click.
                    if (LastKeyStatestamp.KeyState)
                    {
                        if (kfsStyle.EnableDebugMessage) Debug.Log("单击释放");

                        RecordCrossMotionKeyState(ref context);

                        IsReleased = true;
                        OnKeyReleased?.Invoke();
                        return;
                    }
                    // Idle frames after a release: once more than MinCheckTime has passed since
                    // the reference stamp, which is the latest down, the history is dropped so a
                    // later press is a new single press. With defaults MinCheckTime is min(0.35,
                    // 0.25888) = 0.25888.
                    if (!LastKeyStatestamp.KeyState && LastSameKeyOutOfDoubleClickTime(kfsStyle.MinCheckTime))
                    {
                        ClearKeyState();
                        return;
                    }
                    // Still inside the window, so the sheet keeps waiting for a possible second
                    // press.
                    if (!LastKeyStatestamp.KeyState) return;
                }
                // Reached only when no branch above returned, such as a press after a short
                // release that is outside DoubleClickTime before the idle clear has run; such a
                // frame records nothing.
                if (kfsStyle.EnableDebugMessage) Debug.LogError("超出预制判断状态，但不影响使用");
            }
            /// <summary>
            /// 通过坐标触发判断的模式来进行按键的判断流程执行
            /// </summary>
            /// <param name="keyState"> 按键状态 </param>
            /// <param name="mousePosition"> 位置 </param>
            /// <param name="InputOffset"> 坐标是否为偏移向量 </param>
            /// <param name="threshold"> 移动触发阈值 </param>
            public void AppendKeyState_PositionTriggle(bool keyState, Vector3 mousePosition, bool InputOffset, float threshold)
            {
                var context = new PositionKeyContext { keyState = keyState, sheet = this };
                // The drag flags are saved alongside the long-press flag because they decide which
                // held-frame branch runs next.
                bool _LongPressState = IsLongPressedState;
                bool _IsDragging = IsDragging;
                bool _IsChangeDraggingFromLongPressed = IsChangeDraggingFromLongPressed;
                ClearIsState();

                keyPressedState = keyState;
                // Position bookkeeping runs on every call, pressed or not, so the tracked point
                // stays current between gestures; in offset mode lastKeyPoint (5,0) plus offset
                // (0.1,0) becomes (5.1,0).
                if (InputOffset)
                {
                    keyOffset = mousePosition;
                    lastLastKeyPoint = lastKeyPoint;
                    lastKeyPoint += mousePosition;
                }
                else
                {
                    keyOffset = mousePosition - lastKeyPoint;
                    lastLastKeyPoint = lastKeyPoint;
                    lastKeyPoint = mousePosition;

                }

                if (keyState)
                {
                    if (!HasHistoryKeyStatestamp)
                    {
                        if (kfsStyle.EnableDebugMessage) Debug.Log("单击");

                        RecordPositionKeyState(ref context);

                        IsPressed = true;
                        // The drag origin is set only on the first press of a gesture; a
                        // double-click press keeps the earlier origin.
                        initKeyPoint = lastKeyPoint;
                        OnKeyPressed?.Invoke();
                        return;
                    }
                    if (!LastKeyStatestamp.KeyState && LastSameKeyInnerOfDoubleClickTime(kfsStyle.DoubleClickTime))
                    {
                        if (kfsStyle.EnableDebugMessage) Debug.Log("双击");

                        RecordPositionKeyState(ref context);

                        IsDoubleClick = true;
                        OnKeyDoubleClick?.Invoke();
                        return;
                    }
                    // Once long press has turned into dragging, or a drag is running, this branch is
                    // skipped so the drag branch below handles every later held frame.
                    if (LastKeyStatestamp.KeyState && LastSameKeyOutOfDoubleClickTime(kfsStyle.LongPressedTime) && !_IsChangeDraggingFromLongPressed && !_IsDragging)
                    {
                        if (!_LongPressState)
                        {
                            if (kfsStyle.EnableDebugMessage) Debug.Log("长按");

                            IsFirstLongPressed = true;
                            IsLongPressedState = true;
                            OnKeyFirstLongPressed?.Invoke();
                        }
                        else
                        {
                            IsLongPressedState = true;
                            // While long pressing, moving threshold or more from the press point
                            // sets IsChangeDraggingFromLongPressed; the next held frame then skips
                            // this branch and begins a drag that remembers it came from a long
                            // press.
                            IsChangeDraggingFromLongPressed = MousePointOutOfThresholdRange(lastKeyPoint, threshold);
                            OnKeyLongPressed?.Invoke();
                        }
                        IsLongPressedState = true;
                        return;
                    }
                    // Taken by held frames before LongPressedTime that move past threshold, and by
                    // every held frame once dragging or the long-to-drag switch has started; e.g.
                    // press at (10,10), threshold 1 and point (10.6,10.8) is distance 1.0, so a
                    // drag begins.
                    if (LastKeyStatestamp.KeyState && (_IsChangeDraggingFromLongPressed || _IsDragging || MousePointOutOfThresholdRange(lastKeyPoint, threshold)))
                    {
                        // The long-to-drag marker is restored after ClearIsState, because the
                        // release branch uses it to add a long release to the drop.
                        IsChangeDraggingFromLongPressed = _IsChangeDraggingFromLongPressed;
                        if (!_IsDragging)
                        {
                            if (kfsStyle.EnableDebugMessage) Debug.Log("拖拽" + (_IsChangeDraggingFromLongPressed ? "+ 长按" : ""));

                            IsLongPressedState = _IsChangeDraggingFromLongPressed;
                            IsBeginDragging = true;
                            OnKeyBeginDragging?.Invoke();
                        }
                        else
                        {
                            IsLongPressedState = _IsChangeDraggingFromLongPressed;
                            IsDragging = true;
                            OnKeyDragging?.Invoke();
                        }
                        // After this block IsDragging is true, so the next held frame takes the
                        // continuing-drag path and a release takes the drop path.
                        IsLongPressedState = true;
                        IsDragging = true;
                        return;
                    }
                    if (LastKeyStatestamp.KeyState) return;
                }
                else
                {
                    if (!HasHistoryKeyStatestamp) return;

                    // A hold longer than LongPressedTime or active dragging ends here: a drag drops,
                    // a long press is long-released.
                    if (LastKeyStatestamp.KeyState && (LastSameKeyOutOfDoubleClickTime(kfsStyle.LongPressedTime) || _IsDragging))
                    {
                        // History is cleared before the events fire, so handlers see an empty
                        // history and the next press starts a new gesture.
                        ClearKeyState();

                        if (kfsStyle.EnableDebugMessage) Debug.Log(_IsDragging ? "拖拽释放" : "长按释放");
                        if (_IsDragging)
                        {
                            IsDropping = true;
                            OnKeyDropping?.Invoke();
                            //如果是从长按状态转档过去的，在释放的时候额外释放长按状态
                            if (_IsChangeDraggingFromLongPressed)
                            {
                                IsLongReleased = true;
                                OnKeyLongReleased?.Invoke();
                            }
                        }
                        else
                        {
                            IsLongReleased = true;
                            OnKeyLongReleased?.Invoke();
                        }
                        return;
                    }
                    // Short, still release: the up stamp is recorded so a following press may
                    // become a double click.
                    if (LastKeyStatestamp.KeyState)
                    {
                        if (kfsStyle.EnableDebugMessage) Debug.Log("单击释放");

                        RecordPositionKeyState(ref context);

                        OnKeyReleased?.Invoke();
                        IsReleased = true;
                        return;
                    }
                    if (!LastKeyStatestamp.KeyState && LastSameKeyOutOfDoubleClickTime(kfsStyle.MinCheckTime))
                    {
                        ClearKeyState();
                        return;
                    }
                    if (!LastKeyStatestamp.KeyState) return;
                }
                if (kfsStyle.EnableDebugMessage) Debug.LogError("超出预制判断状态，但不影响使用");
            }
            /// <summary>
            /// 清理按键状态
            /// </summary>
            public void ClearKeyState()
            {
                // Dropping all stamps makes the next down call a fresh single press and the next
                // up call a no-op; Is* flags and tracked positions are left unchanged.
                keySheet.Clear();
            }
            /// <summary>
            /// 获取上一个与当前按键状态相同的结构
            /// </summary>
            /// <param name="lastState"></param>
            /// <returns></returns>
            private bool GetLastSameKeyState(out KeyStatestamp lastState)
            {
                if (keySheet.Count >= 1)
                {
                    // The entry just before the last one, i.e. the previous stamp of the same
                    // press or release kind, since entries alternate between the two; a lone
                    // first press is its own reference, so its age is the hold time.
                    lastState = keySheet[Math.Max(0, keySheet.Count - 2)];
                    return true;
                }
                lastState = default;
                return false;
            }
            //按键状态保存
            internal List<KeyStatestamp> keySheet = new List<KeyStatestamp>();

            private void RecordCrossMotionKeyState(ref CrossMotionKeyContext context)
            {
                // Stamps hold the wall-clock time of the call, so all timing depends on when the
                // caller appends, not on Unity frame time.
                var state = new KeyStatestamp
                {
                    Timestamp = StateTimestamp.Now(),
                    KeyState = context.keyState
                };
                keySheet.Add(state);
            }

            private void RecordPositionKeyState(ref PositionKeyContext context)
            {
                var state = new KeyStatestamp
                {
                    Timestamp = StateTimestamp.Now(),
                    KeyState = context.keyState
                };
                keySheet.Add(state);
            }

            internal struct CrossMotionKeyContext
            {
                public bool keyState;
                public KeyFlippingStampSheet sheet;
            }
            internal struct PositionKeyContext
            {
                public bool keyState;
                public KeyFlippingStampSheet sheet;
            }

        }
        /// <summary>
        /// 按键状态结构
        /// </summary>
        internal struct KeyStatestamp
        {
            /// <summary>
            /// 此帧的时间戳
            /// </summary>
            public StateTimestamp Timestamp;
            /// <summary>
            /// 此帧的按键状态
            /// </summary>
            public bool KeyState;

            public static KeyStatestamp ZeroKeyStatestamp()
            {
                return new KeyStatestamp { Timestamp = StateTimestamp.Zero() };
            }
            /// <summary>
            /// 计算当前时间戳与当前实例化的时间戳相差的时间
            /// </summary>
            /// <returns></returns>
            public StateTimestamp ArgueTossTime()
            {
                // The age of this stamp in ticks; compare it with seconds through the float
                // operators.
                return StateTimestamp.Now() - Timestamp;
            }
        }
        /// <summary>
        ///  状态时间戳
        /// </summary>
        internal struct StateTimestamp
        {
            /// <summary>
            /// 当前时间戳的时间
            /// </summary>
            public TimeSpan time;
            /// <summary>
            /// 另起一个时间戳读取当前时间
            /// </summary>
            /// <returns></returns>
            public static StateTimestamp Now()
            {
                // Wraps DateTime.Now.Ticks, 100 ns units counted from DateTime.MinValue, in a
                // TimeSpan, so subtracting two stamps gives the elapsed ticks.
                return new StateTimestamp { time = new TimeSpan(DateTime.Now.Ticks) };
            }

            public static StateTimestamp Zero()
            {
                return new StateTimestamp { time = TimeSpan.Zero };
            }

            public static StateTimestamp operator +(StateTimestamp lhs, StateTimestamp rhs)  //overload + operator
            {
                return new StateTimestamp { time = lhs.time + rhs.time };
            }

            public static StateTimestamp operator -(StateTimestamp lhs, StateTimestamp rhs) //overload - operator
            {
                return new StateTimestamp { time = lhs.time - rhs.time };
            }

            public static bool operator >(StateTimestamp lhs, float rhs)
            {
                // Seconds are scaled by 1e7 ticks per second in single precision; e.g. 0.35f
                // becomes 3,500,000, and the tick count is compared against that.
                return lhs.time.Ticks > rhs * 1e7f;
            }

            public static bool operator <(StateTimestamp lhs, float rhs)
            {
                return lhs.time.Ticks < rhs * 1e7f;
            }

            public static bool operator >(float lhs, StateTimestamp rhs)
            {
                // Mirror overloads allow the float seconds value on the left of the comparison.
                return lhs * 1e7f > rhs.time.Ticks;
            }

            public static bool operator <(float lhs, StateTimestamp rhs)
            {
                return lhs * 1e7f < rhs.time.Ticks;
            }
        }
        #endregion
    }
}
