/*
 * Extension helpers for walking Unity scene hierarchies: listing scene roots, enumerating a node's
 * ancestors and descendants, collecting the components found along those walks, resolving a node
 * from a backslash- or slash-separated name path either exactly or by edit distance, and
 * destroying groups of nodes. The walkers are lazy iterators that read childCount and parent as
 * the caller advances, so hierarchy edits made mid-enumeration change what comes out; the Safety
 * variants copy the result into a list up front. The component and path lookups are built on
 * GetChildren, GetParents, GetChildrenRecursion and GetChildrenBFS, and path splitting reads the
 * shared static decollator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace DranoBex.Runtime.MacroLibrary
{
    using Type = System.Type;
    /// <summary>
    /// The class keeps no state apart from the public decollator field. Scene queries go through
    /// SceneManager only when they are enumerated, so they reflect whichever scenes are loaded at
    /// that moment. GetAllSceneComponents walks every loaded scene and takes all matching
    /// components on each object, except the string overload, which takes one per object.
    /// FindComponentInScene covers only the active scene and also takes one per object.
    /// </summary>
    public static class MacroObject
    {
        /// <summary>
        /// 获取当前激活的场景下的所有根游戏对象
        /// 这些根游戏对象是场景层级中最顶层的对象（没有父级）
        /// </summary>
        /// <returns>当前激活场景下的所有根GameObject</returns>
        public static GameObject[] GetActiveSceneRootGameObjects() => SceneManager.GetActiveScene().GetRootGameObjects();

        /// <summary>
        /// 当前场景中，所有的根节点游戏物体
        /// 或者换一种说法！将整个DOM树摊开如链表一般，枚举所有根节点
        /// </summary>
        public static IEnumerable<GameObject> GetAllSceneRootGameObjects() => SceneManager.GetAllScenes().SelectMany(s => s.GetRootGameObjects());

        /// <summary>
        /// 获取当前场景中所有指定类型的组件
        /// </summary>
        /// <typeparam name="T">要查找的组件类型</typeparam>
        /// <returns>场景中所有指定类型的组件集合</returns>
        public static IEnumerable<T> GetAllSceneComponents<T>() => GetAllSceneRootGameObjects()
            .SelectMany(a => a.transform.GetChildrenBFS())
            .SelectMany(a => a.gameObject.GetComponents<T>())
            .Where(a => a != null);

        /// <summary>
        /// 获取当前场景中所有指定类型的组件
        /// </summary>
        /// <param name="type">要查找的组件类型</param>
        /// <returns>场景中所有指定类型的组件集合</returns>
        public static IEnumerable<Component> GetAllSceneComponents(Type type) => GetAllSceneRootGameObjects()
            .SelectMany(a => a.transform.GetChildrenBFS())
            .SelectMany(a => a.gameObject.GetComponents(type))
            .Where(a => a!=null);

        /// <summary>
        /// 获取当前场景中所有指定类型的组件
        /// </summary>
        /// <param name="type">要查找的组件类型</param>
        /// <returns>场景中所有指定类型的组件集合</returns>
        public static IEnumerable<Component> GetAllSceneComponents(string type) => GetAllSceneRootGameObjects()
            .SelectMany(a => a.transform.GetChildrenBFS())
            .Select(a => a.gameObject.GetComponent(type))
            .Where(a => a != null);

        /// <summary>
        /// 获取当前活跃场景中的所有根节点
        /// </summary>
        public static IEnumerable<Transform> GetActiveSceneRootTransforms()
        {
            // Runs lazily: the active scene's root objects are fetched only when enumeration
            // starts, and each root's transform is yielded in the order GetRootGameObjects returns
            // them.
            foreach (var item in GetActiveSceneRootGameObjects())
            {
                yield return item.transform;
            }
        }

        /// <summary>
        /// 获取当前激活场景下指定类型的所有组件
        /// </summary>
        /// <typeparam name="T">要查找的组件类型</typeparam>
        /// <returns>场景中所有指定类型的组件集合</returns>
        public static IEnumerable<T> FindComponentInScene<T>() => GetActiveSceneRootGameObjects()
            .SelectMany(a => a.transform.GetChildrenBFS())
            .Select(a => a.GetComponent<T>())
            .Where(a => a != null);

        /// <summary>
        /// 如果目标对象为null，则通过默认构造函数创建一个新实例
        /// </summary>
        /// <typeparam name="T">必须是引用类型且具有无参构造函数</typeparam>
        /// <param name="obj">目标对象或null引用</param>
        /// <returns>如果原对象为null，返回通过默认构造函数创建的新实例；否则返回原对象</returns>
        public static T GetObjectAnyway<T>(this T obj) where T : class, new()
        {
            // Only the local parameter is replaced, so the caller's variable stays null unless it
            // assigns the return value, as in field = field.GetObjectAnyway().
            if (obj == null) obj = new T();
            return obj;
        }
        
        /// <summary>
        /// 从可遍历集合中选择指定索引位置的元素
        /// </summary>
        /// <typeparam name="T">集合的元素类型</typeparam>
        /// <param name="target">可遍历的目标集合</param>
        /// <param name="index">要选择的元素索引，从0开始计数</param>
        /// <returns>指定索引位置的元素</returns>
        /// <exception cref="IndexOutOfRangeException">当给定索引超出集合范围时抛出异常</exception>
        public static T SelectIndex<T>(this IEnumerable<T> target, int index)
        {
            // Counts elements as they are enumerated and returns the first one whose position
            // equals index; with index 2 over a, b, c the checks compare 0, 1, 2 and return c.
            int i = 0;
            foreach (var value in target)
                if (i++ == index)
                    return value;
            // Reached when the sequence runs out first, which also happens for any negative index,
            // since the counter starts at 0 and never equals it.
            throw new IndexOutOfRangeException("给定的索引超出了枚举器的范围");
        }

        /// <summary>
        /// 从IEnumerable集合中获取指定索引位置的元素
        /// </summary>
        /// <typeparam name="T">集合元素的类型，必须是引用类型（class）</typeparam>
        /// <param name="target">要查询的IEnumerable集合</param>
        /// <param name="index">要获取元素的索引位置，从0开始计数</param>
        /// <returns>
        /// 如果索引在集合范围内，返回对应位置的元素；
        /// 如果索引超出范围，返回null
        /// </returns>
        public static T SelectIndexOrDefault<T>(this IEnumerable<T> target, int index) where T : class
        {
            int i = 0;
            foreach (var value in target)
                if (i++ == index)
                    return value;
            // Same walk as SelectIndex, but an out-of-range or negative index gives null instead
            // of throwing; the class constraint is what makes null a valid result here.
            return null;
        }

        #region GetParents()获取父物体
        /// <summary>
        /// 获取此节点的所有父节点
        /// 可以用NameFliterFamilyTree过滤掉指定节点之上的所有节点
        /// </summary>
        public static IEnumerable<Transform> GetParents(this Transform trans)
        {
            if (trans.parent == null)
                yield break; //不多解释了，这里是为了防止本节点就是根节点，遍历0次而已
            // Parents are produced nearest first, up to and including the scene root; the node
            // itself is never yielded.
            Transform father = trans.parent;
            while (father != null)
            {
                yield return father;
                father = father.parent;
            }
        }

        /// <summary>
        /// 获取列表快照，不会锁住物体对象，可放心使用
        /// 这个方法相较于过去，执行过程增加约10%左右。
        /// 但是请线程安全地处理它
        /// </summary>
        public static IEnumerable<Transform> GetParentsSafety(this Transform trans)
        {
            // ToList runs the whole ancestor walk now, so reparenting afterwards does not change
            // the returned list.
            return GetParents(trans).ToList();
        }
        #endregion

        #region GetChildren()获取子物体
        /// <summary>
        /// 获取下层子级的节点，不会进入递归
        /// </summary>
        public static IEnumerable<Transform> GetChildren(this Transform trans)
        {
            // childCount is re-read on every step, so children added or removed while the caller
            // iterates shift which indices are visited.
            for (int i = 0; i < trans.childCount; i++)
            {
                yield return trans.GetChild(i);
            }
        }

        /// <summary>
        /// 获取列表快照，不会锁住物体对象，可放心使用
        /// 这个方法相较于过去，执行过程增加约10%左右。
        /// 但是请线程安全地处理它
        /// </summary>
        public static IEnumerable<Transform> GetChildrenSafety(this Transform trans)
        {
            // Materialises the direct children immediately, which makes it usable as the source
            // for loops that reparent or destroy those children.
            return GetChildren(trans).ToList();
        }

        /// <summary>
        /// 获取下级子对象，返回游戏物体GameObject不会锁住物体对象，可放心使用
        /// </summary>
        public static IEnumerable<GameObject> GetChildrenGameObject(this Transform trans)
        {
            for (int i = 0; i < trans.childCount; i++)
            {
                // Same index walk as GetChildren, yielding each direct child's GameObject instead
                // of its Transform.
                yield return trans.GetChild(i).gameObject;
            }
        }

        /// <summary>
        /// 获取列表快照，不会锁住物体对象，可放心使用
        /// 这个方法相较于过去，执行过程增加约10%左右。
        /// 但是请线程安全地处理它
        /// </summary>
        public static IEnumerable<GameObject> GetChildrenGameObjectSafety(this Transform trans)
        {
            // Snapshot of GetChildrenGameObject taken at call time, so later hierarchy changes do
            // not alter it.
            return GetChildrenGameObject(trans).ToList();
        }

        /// <summary>
        /// 获取下层子对象与进入递归查找子对象的节点
        /// 输入递归次数，递归次数为1时相当于不进入递归
        /// GetParentsRecursion(depth = 1);
        /// </summary>
        public static IEnumerable<Transform> GetChildrenRecursion(this Transform trans, int recursion)
        {
            // recursion counts levels including the direct children: 1 gives only direct children,
            // 2 adds grandchildren, and 0 or a negative value behaves like 1 because newdepth is
            // then not positive.
            int newdepth = recursion - 1;
            foreach (Transform child in trans.GetChildren())
            {
                if (newdepth > 0)
                {
                    // A child's descendants are yielded before the child itself, so for a child A
                    // with its own child A1 and recursion 2 the order is A1, then A.
                    foreach (var item in child.GetChildrenRecursion(newdepth))
                        yield return item;
                }

                yield return child;
            }
        }

        /// <summary>
        /// 深度优先，不含起点
        /// </summary>
        [Obsolete("建议使用广度优先")]
        public static IEnumerable<Transform> GetChildrenDFS(this Transform trans)
        {
            // node is the walk's cursor and starts on the start node, which is never yielded
            // itself.
            Transform node = trans;
            // parentIndex[d] holds the sibling index, under its parent, of the node currently
            // visited at depth d; depth 0 is the start node, entries are reused when the walk
            // returns to a depth, and the list only ever grows.
            List<int> parentIndex = new List<int>(16) {0}; //您充分理解循环，所以才用了List()
            int depth = 0; //节点父级深度，也是下标
            //我只是懒得再尝试写一遍深度优先搜索递归版本了
            //递归版本对于写序列化表很有用处，但是这玩意天然递归迭代，不需要搜索
            //我亲爱的深度优先搜索终究会工作在二维链表中，即：场景节点中

            while (true) //true罪大恶极
            {
                // Descends through first children down to a leaf, yielding each node on the way,
                // so a parent always comes out before its children.
                while (node.childCount > 0) //方法论： 只要你有，我就把你匹出走到尽头后倒车
                {
                    node = node.GetChild(0);
                    // depth is the cursor's depth below the start. The list grows only the first
                    // time a depth is reached; otherwise the old entry is reset to 0, because the
                    // cursor has just entered the first child.
                    if (parentIndex.Count <= ++depth)
                        parentIndex.Add(0);
                    else
                        parentIndex[depth] = 0; //匹出节点，后移
                    yield return node;
                }

                // Candidate next sibling at the current depth: one past the index recorded for it.
                int index = parentIndex[depth] + 1;
                //匹不出来，自己被自己迫害了！倒车！
                if (node != trans && node.parent != null && node.childCount <= 0 && index < node.parent.childCount)
                {
                    // Moves sideways to that sibling; recording its index lets the next step at
                    // this depth continue from it rather than from the first child.
                    node = node.parent.GetChild(index);
                    parentIndex[depth] = index; //如果兄弟距离第一次被找到发生变化，巩固兄弟序号
                    yield return node;
                }
                else
                {
                    //父不存在，无兄弟可找，更远的兄弟都被转交给父辈，父辈找不到更远的兄弟！
                    //在起点被倒车到此处，意味着线程必须立刻退出
                    if (node == trans || node.parent == null)
                    {
                        // Being back on the start node, or on a node without a parent, ends the
                        // walk.
                        break;
                    }

                    // No sibling is left at this depth, so the cursor climbs one level and depth
                    // is decremented to match.
                    node = node.parent;
                    //父不是起点，就会陷入无限循环
                    if (node == null || node == trans || node.parent == null)
                    {
                        // Stops once the climb lands on the start node or on a scene root.
                        break;
                    }

                    depth--;
                    // Index of the sibling to try next at the parent's level.
                    int parIndex = parentIndex[depth] + 1;
                    // With no next sibling here, climb on until an ancestor below the start has
                    // one, so the children already walked are not entered again.
                    while (parIndex >= node.parent.childCount)
                    {
                        node = node.parent;
                        // Climbing all the way back to the start or to a root ends the iterator.
                        if (node == trans || node.parent == null) yield break;
                        parIndex = parentIndex[--depth] + 1;
                    }
                    // After the climb, the next unvisited sibling of that ancestor is entered and
                    // yielded; the outer loop then descends through its first children.
                    node = node.parent.GetChild(parIndex);
                    parentIndex[depth] = parIndex; //巩固兄弟序号
                    yield return node;
                    //父辈没兄弟可找了，有兄弟也是比父辈的兄弟一个深度的，和我无关
                    //这个时候只能循环到父辈的父辈没有兄弟了才会跳脱还魂方法论
                }
            }
        }

        /// <summary>
        /// 广度优先
        /// </summary>
        public static IEnumerable<Transform> GetChildrenBFS(this Transform root)
        {
            // 使用栈来保存待处理的节点，并初始化为根节点
            var stack = new Stack<Transform>();
            // Seeding the stack with root makes the start node the first item yielded.
            stack.Push(root);
            
            // 循环直到栈中的所有节点都被处理完毕
            while (stack.Count > 0)
            {
                // 从栈顶取出一个节点并处理
                var current = stack.Pop();
                // Children are pushed only after the yield, so they are read when the caller asks
                // for the next item, not before.
                yield return current;
                
                // 将当前节点的子节点压入栈中，从最后一个开始
                for (int i = current.childCount - 1; 0 <= i; i--)
                {
                    // Pushing children from last to first makes the first child pop first, so each
                    // subtree is finished before its next sibling: root R with children A and B,
                    // where A has child A1, yields R, A, A1, B.
                    stack.Push(current.GetChild(i));
                }
            }
        }

        /// <summary>
        /// 广度优先，筛除带有黑名单组件的物体（可选为返回与否）
        /// </summary>
        public static IEnumerable<Transform> GetChildrenBFS<BLACK>(this Transform root, bool includeBlackObj = false)
            where BLACK : Component
        {
            // 使用栈来保存待处理的节点，并初始化为根节点
            var stack = new Stack<Transform>();
            stack.Push(root);
            // Asking for Component returns every component on the child, which the BLACK test then
            // scans.
            Type componentType = typeof(Component);
            // 循环直到栈中的所有节点都被处理完毕
            while (stack.Count > 0)
            {
                // 从栈顶取出一个节点并处理
                var current = stack.Pop();
                // The start node is yielded unconditionally, even if it carries a BLACK component
                // itself.
                yield return current;

                // 将当前节点的子节点压入栈中，从最后一个开始
                for (int i = current.childCount - 1; 0 <= i; i--)
                {
                    var child = current.GetChild(i);
                    // A child carrying any BLACK component, subclasses included through the is
                    // test, is not pushed, so its whole subtree is skipped.
                    if (child.GetComponents(componentType).Any(component => component is BLACK))
                    {
                        // When includeBlackObj is true, the blocked child is yielded right away
                        // during its parent's step. It therefore comes out before its non-blocked
                        // siblings, which are only pushed here.
                        if (includeBlackObj) yield return child;
                    }
                    else
                        stack.Push(current.GetChild(i));
                }
            }
        }
        
        /// <summary>
        /// 广度优先，筛除带有黑名单组件的物体（可选为返回与否），并要求具有白名单组件
        /// </summary>
        public static IEnumerable<Transform> GetChildrenBFS<BLACK, WHITE>(this Transform root, bool includeBlackObj = false)
            where BLACK : Component where WHITE : Component
        {
            // 使用栈来保存待处理的节点，并初始化为根节点
            var stack = new Stack<Transform>();
            stack.Push(root);
            Type componentType = typeof(Component);
            // 循环直到栈中的所有节点都被处理完毕
            while (stack.Count > 0)
            {
                // 从栈顶取出一个节点并处理
                var current = stack.Pop();
                yield return current;

                // 将当前节点的子节点压入栈中，从最后一个开始
                for (int i = current.childCount - 1; 0 <= i; i--)
                {
                    var child = current.GetChild(i);
                    // The component array is fetched once and scanned for both types.
                    var components = child.GetComponents(componentType);
                    // A child is cut off only when it has a BLACK component and no WHITE
                    // component. A child with both, or with neither, is still descended into; for
                    // example, a child holding both a BLACK and a WHITE component is walked
                    // normally.
                    if (components.Any(component => component is BLACK) && !components.Any(component => component is WHITE))
                    {
                        // Same early yield as in the single-type overload, before any pushed
                        // sibling is visited.
                        if (includeBlackObj) yield return child;
                    }
                    else
                        stack.Push(current.GetChild(i));
                }
            }
        }
        #endregion
        
        #region GetParentName() 查找如下名称（名称模糊查找）

        /// <summary>
        /// 以父对象回退n个节点处，根据父节点的子节点均值差异过滤节点，返回节点对象。
        /// 如果父节点到目标的任一父节点子节点数相同还有差异，则返回离目标最近的该数量节点
        /// </summary>
        /// <param name="backStep">父对象回退n个节点</param>
        /// <param name="trans">被扫描的对象</param>
        /// <returns>父对象</returns>
        [Obsolete("未验证的，谨慎使用")]
        public static Transform GetObjectNameInParentsFilterByChildrenMeanDifferen(this Transform trans,
            int backStep = 1)
        {
            //之前执行的方法原理：
            //找到子物体数量，最稳定的值（方差最小）的父物体。也就是着火材料一样的父级系统，往上移动你和着火材料的位置
            //必须接近或者大于这个值，则属于目标父级。
            //这样可以避免Word一样的对象，属于字符的子对象或由其他复合逻辑构成的对象无法命中预定目标的折断问题
            //执行入顺序是（从近到远）：
            //遍历起始节点到目标的每个父节点，找到子物体数量变化最小的父节点。
            //移动S个父节点位置，前方S不接近或大于父节点子物体数量，则属于S的父级
            int fewestChildrenIndex = 0; //合法参考系
            // Step counts parents from 0 for the direct parent; fewestChildrenIndex ends as the index of
            // the nearest parent with the smallest child count, since only a strictly smaller
            // count replaces it.
            int Step = 0; //当前参考系
            // Starting at int.MaxValue makes the first parent always accepted; with no parents
            // fewestChildrenIndex stays 0.
            int LastChildCount = int.MaxValue; //父节点的子物体数量
            //迭代遍查，记录参考系统，此过程用于寻找匹配对象
            foreach (Transform item in trans.GetParents())
            {
                //匹配目标参考系统，如果存在相同的，则取第一个（离目标最近的）
                if (item.childCount < LastChildCount)
                {
                    LastChildCount = item.childCount;
                    // Example: parents whose child counts are 3, 1, 2, 1, nearest first, leave the
                    // index at 1, because the later 1 is not strictly smaller.
                    fewestChildrenIndex = Step;
                }

                // After the loop, the parent at fewestChildrenIndex minus backStep is returned.
                // With the counts above and backStep 1 that is index 0, the direct parent; a
                // negative index yields null through SelectIndexOrDefault.
                Step++;
            }
            //执行此段代码，我们寻找到了要返回的参考系
            //选择性后退
            return trans.GetParents().SelectIndexOrDefault(fewestChildrenIndex - backStep);
        }
        #endregion

        #region GetAllChildrenBFS() 
        /// <summary>
        /// 广度优先递归子节点物体
        /// </summary>
        public static IEnumerable<Transform> GetAllChildrenBFS(this IEnumerable<Transform> trans)
        {
            // Each input is walked with GetChildrenBFS, which yields the input node itself first.
            // If one input is an ancestor of another, the nodes they share are yielded more than
            // once.
            foreach (Transform child in trans)
            {
                //从第一开始继续迭代
                foreach (Transform descendant in GetChildrenBFS(child))
                {
                    yield return descendant;
                }
            }
        }
        #endregion
        
        #region 组件查找拓展方法
        /// <summary>
        /// 该方法是创建兜底的，如果你的生命周期不能确保Awake之类的方法正常工作时
        /// 例如组件的调用在其他组件的“类似Awake的方法”之前被调用时
        /// 切忌——组合大于继承
        /// </summary>
        /// <typeparam name="T"> 组件类型 </typeparam>
        /// <param name="target"> 目标游戏对象 </param>
        /// <returns> 组件实例 </returns>
        public static T GetComponentAnyway<T>(this GameObject target) where T : Component
        {
            T component;
            // TryGetComponent finds an existing T, including a subclass of it; only when none is
            // present is a new T added.
            if (target.TryGetComponent(out component))
            {
                return component;
            }

            return target.AddComponent<T>();
        }
        /// <summary>
        /// 该方法是创建兜底的，如果你的生命周期不能确保Awake之类的方法正常工作时
        /// 例如组件的调用在其他组件的“类似Awake的方法”之前被调用时
        /// 切忌——组合大于继承
        /// </summary>
        /// <typeparam name="T"> 组件类型 </typeparam>
        /// <param name="target"> 目标Transform </param>
        /// <returns> 组件实例 </returns>
        public static T GetComponentAnyway<T>(this Transform target) where T : Component
        {
            // The Transform, MonoBehaviour and RectTransform overloads all resolve to the owning
            // GameObject, so they share the same find-or-add rule.
            return target.gameObject.GetComponentAnyway<T>();
        }
        /// <summary>
        /// 该方法是创建兜底的，如果你的生命周期不能确保Awake之类的方法正常工作时
        /// 例如组件的调用在其他组件的“类似Awake的方法”之前被调用时
        /// 切忌——组合大于继承
        /// </summary>
        /// <typeparam name="T"> 组件类型 </typeparam>
        /// <param name="target"> 目标游戏对象 </param>
        /// <returns> 组件实例 </returns>
        public static T GetComponentAnyway<T>(this MonoBehaviour target) where T : Component
        {
            return target.gameObject.GetComponentAnyway<T>();
        }
        /// <summary>
        /// 该方法是创建兜底的，如果你的生命周期不能确保Awake之类的方法正常工作时
        /// 例如组件的调用在其他组件的“类似Awake的方法”之前被调用时
        /// 切忌——组合大于继承
        /// </summary>
        /// <typeparam name="T"> 组件类型 </typeparam>
        /// <param name="target"> 目标游戏对象 </param>
        /// <returns> 组件实例 </returns>
        public static T GetComponentAnyway<T>(this RectTransform target) where T : Component
        {
            return target.gameObject.GetComponentAnyway<T>();
        }
        /// <summary>
        /// 从序列中获取组件，原来有 GetComponentInChildren ，现在打个GetComponent
        /// </summary>
        /// <typeparam name="T"> 组件类型 </typeparam>
        /// <param name="trans"> 目标游戏对象 </param>
        /// <param name="comp"> 组件实例，不存在为null </param>
        /// <returns> 是否获取到组件实例 </returns>
        public static bool GetComponent<T>(this IEnumerable<Transform> trans, out T comp)
        {
            foreach (var item in trans)
            {
                // T may be an interface, so the result is accepted only when it is a Component
                // that Unity still treats as alive, which UnityEngine.Object's implicit bool
                // conversion checks.
                comp = item.GetComponent<T>();
                // Nodes whose component is missing or destroyed are skipped, and the search moves
                // on in sequence order, so the first live match wins.
                if (comp is Component component && component)
                {
                    return comp != null; //更进一步验证，判断组件实例内容是否还是没有真正地销毁
                }
            }

            // On an empty sequence or with no match, comp is set to default so the out parameter
            // is always assigned.
            comp = default;
            return false;
        }

        /// <summary>
        /// 从序列中获取组件，原来有 GetComponentInChildren ，现在打个GetComponent
        /// </summary>
        /// <typeparam name="T"> 组件类型 </typeparam>
        /// <param name="trans"> 目标游戏对象 </param>
        /// <param name="comp"> 组件实例，不存在为null </param>
        /// <returns> 是否获取到组件实例 </returns>
        public static bool GetComponent<T>(this IEnumerable<GameObject> trans, out T comp)
        {
            foreach (var item in trans)
            {
                // Same first-live-match rule as the Transform overload, applied to GameObjects.
                comp = item.GetComponent<T>();
                if (comp is Component component && component)
                {
                    return comp != null; //更进一步验证，判断组件实例内容是否还是没有真正地销毁
                }
            }

            comp = default;
            return false;
        }

        /// <summary>
        /// 从序列中获取组件，原来有 GetComponentInChildren ，现在打个GetComponent
        /// </summary>
        /// <typeparam name="T"> 组件类型 </typeparam>
        /// <param name="trans"> 目标游戏对象 </param>
        /// <returns> 组件实例，不存在为null </returns>
        public static T GetComponent<T>(this IEnumerable<Transform> trans)
        {
            foreach (var item in trans)
            {
                // Returns the first live component in sequence order, or default when none
                // qualifies; unlike the out overloads, there is no separate success flag to check.
                var comp = item.GetComponent<T>();
                if (comp is Component component && component)
                {
                    return comp;
                }
            }

            return default;
        }

        /// <summary>
        /// 从序列中获取组件，原来有 GetComponentInChildren ，现在打个GetComponent
        /// </summary>
        /// <typeparam name="T"> 组件类型 </typeparam>
        /// <param name="trans"> 目标游戏对象 </param>
        /// <returns> 组件实例，不存在为null </returns>
        public static T GetComponent<T>(this IEnumerable<GameObject> trans)
        {
            foreach (var item in trans)
            {
                var comp = item.GetComponent<T>();
                if (comp is Component component && component)
                {
                    return comp;
                }
            }

            return default;
        }

        /// <summary>
        /// 获取序列中所有组件（一对一模式，不存在时对应元素为空）。适用于序列，枚集合的SelectMany方法
        /// </summary>
        /// <remarks>
        /// typdef MethodReturn = IEnumerable&lt;T&gt;;
        /// </remarks>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="trans">目标序列</param>
        public static IEnumerable<T> GetComponentsOTO<T>(this IEnumerable<Transform> trans)
        {
            // One output per input, in order, so positions line up with the source; nodes without
            // the component give a null entry.
            return trans.Select(t => t.GetComponent<T>());
        }

        /// <summary>
        /// 获取序列中所有组件（一对零或一模式，不强制要求存在）
        /// 自带自动过滤空值功能。适用于序列，枚集合的SelectMany方法
        /// </summary>
        /// <remarks>
        /// typdef MethodReturn = IEnumerable&lt;T&gt;;
        /// </remarks>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="trans">目标序列</param>
        public static IEnumerable<T> GetComponentsOTON<T>(this IEnumerable<Transform> trans)
        {
            // Drops null entries, so output positions no longer match input positions.
            return trans.Select(t => t.GetComponent<T>()).Where(c => c != null);
        }

        /// <summary>
        /// 获取序列中所有组件及其序号，不存在组件的节点会被跳过，适用于乱序集合
        /// </summary>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="trans">目标序列</param>
        public static IEnumerable<(Transform component, int index, T node)> GetComponentsOTOD<T>(
            this IEnumerable<Transform> trans)
            where T : Component
        {
            // mainIndex counts only the nodes that carry T, not every node in the source.
            var enumer = trans.GetEnumerator();
            int mainIndex = 0;
            while (enumer.MoveNext())
            {
                T node = enumer.Current.GetComponent<T>();
                if (node == null) continue;
                // For nodes A without T, then B and C with T, the results are (B, 0, …) and (C, 1,
                // …); the first tuple element holds the Transform and the third holds the
                // component.
                yield return (enumer.Current, mainIndex++, node);
            }

            yield break;
        }

        /// <summary>
        /// 递归获取序列下层直到，指定深度的组件
        /// </summary>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="trans">目标节点</param>
        /// <param name="recursion">递归深度</param>
        public static IEnumerable<T> GetComponentsInRecursionChildren<T>(this Transform trans, int recursion)
            where T : Component
        {
            // 遍历所有子节点，直到达到指定的递归深度
            foreach (var item in trans.GetChildrenRecursion(recursion))
            {
                // 获取子节点中的所有指定类型的组件
                var comps = item.GetComponents<T>();
                // 检查是否找到了组件
                if (comps != null && comps.Length > 0)
                {
                    // 遍历找到的所有组件，并返回它们
                    foreach (var comp in comps)
                        yield return comp;
                }
            }
        }
        /// <summary>
        /// 递归获取序列下层所有组件
        /// </summary>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="trans">目标节点</param>
        public static IEnumerable<T> GetComponentsInRecursionChildren<T>(this Transform trans)
            where T : Component
        {
            // 遍历所有子节点
            foreach (var item in trans.GetChildrenBFS())
            {
                // 获取子节点中的所有指定类型的组件
                var comps = item.GetComponents<T>();
                // 检查是否找到了组件
                if (comps != null && comps.Length > 0)
                {
                    // 遍历找到的所有组件，并返回它们
                    foreach (var comp in comps)
                        yield return comp;
                }
            }
        }


        /// <summary>
        /// 递归获取子下一个最近的组件
        /// </summary>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="trans">目标节点</param>
        /// <param name="depth">递归深度</param>
        public static T GetComponentInRecursionChildren<T>(this Transform trans, int depth = 1) where T : Component
        {
            T target;
            // recursion is the remaining depth below the current children; depth 1 checks only the
            // direct children.
            int recursion = depth - 1;
            foreach (Transform child in trans.GetChildren())
            {
                //获取子物体是否存在组件
                target = child.GetComponent<T>();
                // Each child's subtree is searched before the next child is checked. With depth 2,
                // a component on a grandchild under the first child therefore wins over one on the
                // second child.
                if (target == null && recursion > 0)
                    target = child.GetComponentInRecursionChildren<T>(recursion);
                if (target != null)
                    return target;
            }

            // Returns null when nothing within depth has T, including when trans has no children.
            return null;
        }

        /// <summary>
        /// 当任何一个物体存在具有特定意义的组件时，强制返回
        /// </summary>
        public static IEnumerable<(Component, int)> GetFavoriteComponent(this IEnumerable<Transform> trans,
            params Type[] componentTypes)
        {
            // An empty componentTypes array yields nothing.
            int count = componentTypes.Length;
            if (count <= 0)
                yield break;
            // typeIsFind[i] marks componentTypes[i] as already reported, so later nodes are not
            // queried for it again.
            bool[] typeIsFind = new bool[count];
            // foundCount counts types already found; each type is reported at most once, with its index
            // in componentTypes, from the first node in sequence order that has it.
            int foundCount = 0;
            foreach (var item in trans)
            {
                // Once every type has been reported, the remaining nodes are not visited at all.
                if (!(foundCount < count)) //优化操作，超出数量直接返回
                    break;
                for (int i = 0; i < count; i++)
                {
                    if (typeIsFind[i])
                        continue;
                    // Types are tried in array order on each node. For types {A, B} over node N1
                    // (has B) and node N2 (has A and B), the results are (B on N1, 1), then (A on
                    // N2, 0).
                    Component comp = item.GetComponent(componentTypes[i]);
                    if (comp != null)
                    {
                        foundCount++;
                        typeIsFind[i] = true;
                        yield return (comp, i);
                        // This break only leaves the type loop; the check at the top of the node
                        // loop then ends the outer walk.
                        if (!(foundCount < count)) //优化操作，超出数量直接返回
                            break;
                    }
                }
            }
        }
        #endregion

        #region 按家族名字进行查找物体或组件相关方法

        /// <summary>
        /// Shared, writable separator used by every path split and join in this class; changing it
        /// changes how all later paths are read and built.
        /// </summary>
        public static char decollator = '\\';

        public static IEnumerable<string> ConvertFamilyName(string familyPath)
        {
            StringBuilder sb = new StringBuilder();
            // Forward slashes are rewritten to backslashes before splitting, so with the default
            // separator both kinds of slash separate segments.
            familyPath = familyPath.Replace('/', '\\');
            foreach (char c in familyPath)
            {
                // Every separator ends a segment, even an empty one: "A//B" gives "A", "", "B",
                // and a leading separator gives an empty first segment.
                if (c == decollator)
                {
                    yield return sb.ToString();
                    sb.Clear();
                }
                else
                    sb.Append(c);
            }

            // A trailing separator adds no empty last segment, and an empty path yields nothing;
            // "Root/Panel\Button" gives Root, Panel, Button.
            if (sb.Length > 0)
                yield return sb.ToString();
        }

        public static string ConvertFamilyName(IEnumerable<string> familyPath)
        {
            return familyPath.Join(a => a, "", "", decollator.ToString());
        }

        public static IEnumerable<string> GetFamilyName(this Transform target)
            => target.GetParents().Startup(target).Reverse().Select(t => t.name);

        public static string GetFamilyStaticName(this Transform target) => target.GetFamilyName()
            .Join(a => a, "", "", decollator.ToString());

        /// <summary>
        /// 获取从指定祖先节点到目标的家族名称路径（包含祖先节点本身）
        /// </summary>
        /// <param name="target">目标节点</param>
        /// <param name="elder">指定的祖先节点（作为路径终点）</param>
        /// <returns>从祖先（包含祖先）到目标的节点名称集合</returns>
        public static IEnumerable<string> GetFamilyName(this Transform target, Transform elder)
        {
            // 获取目标节点的所有父节点（从父到根）
            var parents = target.GetParents();
            // 合并父节点和自身，然后截止到指定祖先节点（包含祖先）
            var takeUntilElder = TakeUntilElder(parents.Startup(target));
            // TakeUntilElder keeps the chain only up to elder, and Reverse then puts the last node
            // it kept first.
            return takeUntilElder.Reverse().Select(GetName);

            IEnumerable<Transform> TakeUntilElder(IEnumerable<Transform> list)
            {
                foreach (var item in list)
                {
                    yield return item;
                    // elder is matched by reference after it has been yielded, so elder is part of
                    // the result. If elder is not on the chain, collection runs all the way to the
                    // scene root.
                    if (ReferenceEquals(elder, item))
                        yield break;
                }
            }
        }

        /// <summary>
        /// 返回查找到的目标对象，通过指定家族名称进行精确查找
        /// </summary>
        /// <param name="root">查找的起始节点（根节点）</param>
        /// <param name="familyName">要查找的名称（使用反斜杠'\'分隔层级）</param>
        /// <param name="target">返回查找到的目标对象</param>
        /// <param name="ignoreRootNameDifferent">忽略根节点名称差异</param>
        /// <param name="retouteSource">重路由源（如果指定，则会将路径重定向到reroute）</param>
        /// <param name="reroute">重路由目标（retouteSource对应的替代路径）</param>
        /// <param name="checkLimits">安全循环次数限制。若循环次数大于该值视为“扰动或指定末端错误”若检测到累计达到次数则认为处理目标发生变化强制终止</param>
        /// <returns>如果找到匹配的对象则返回true，否则false</returns>
        /// <exception cref="ArgumentException">当根节点为空且场景中没有根节点时抛出</exception>
        public static bool FindFamilyMember(this Transform root, string familyName, out Transform target,
            bool ignoreRootNameDifferent = true, Transform retouteSource = null, Transform reroute = null,
            int checkLimits = 64)
        {
            // The string path is split with ConvertFamilyName, so both slashes and the current
            // decollator separate levels.
            return FindFamilyMemberExact(root, ConvertFamilyName(familyName), out target, ignoreRootNameDifferent,
                retouteSource, reroute,checkLimits);
        }

        /// <summary>
        /// 精确查找家族成员，支持路径重定向
        /// </summary>
        /// <param name="root">起始根节点</param>
        /// <param name="familyName">家族名称路径（按层级顺序）</param>
        /// <param name="target">输出参数：找到的目标Transform，失败时为null</param>
        /// <param name="ignoreRootNameDifferent">是否忽略根节点名称差异（默认true）</param>
        /// <param name="retouteSource">重定向源Transform（当路径遇到此节点时会跳转到reroute）</param>
        /// <param name="reroute">重定向目标Transform（retouteSource对应的替代节点）</param>
        /// <returns>成功找到返回true，否则返回false</returns>
        public static bool FindFamilyMemberExact(this Transform root, IEnumerable<string> familyName,
            out Transform target, bool ignoreRootNameDifferent = true, Transform retouteSource = null,
            Transform reroute = null, int checkLimits = 64)
        {
            // target is set before any check, so the out parameter is assigned on every return
            // path.
            target = root;

            // 1. 处理根节点为空的情况（尝试使用场景根节点）
            if (target == null)
            {
                var activeScene = SceneManager.GetActiveScene();
                var sceneRoots = activeScene.GetRootGameObjects();
                if (sceneRoots == null || sceneRoots.Length == 0) 
                    throw new ArgumentException("根据家族名查找时，根组件为空，且场景中没有任何一个根组件");
                // Falls back to the first root object of the active scene; the first path segment
                // is then checked against that object's name.
                root = sceneRoots[0].transform;
                target = root;
                Debug.Log("根据家族名查找时，根组件为空，默认使用当前激活场景根组件" + root.name, root);
            }

            // 2. 初始化变量
            var enumer = familyName.GetEnumerator();
            // Rerouting is switched on by retouteSource alone, so a null reroute makes any segment
            // that triggers it end the search as not found. Before the loop, the first segment
            // must equal the start node's name, unless ignoreRootNameDifferent is true and the
            // segment is "..". An empty path skips this check and returns true with target set to
            // root.
            bool hasRetouteSource = retouteSource != null; // 是否启用路径重定向

            // 3. 根节点名称校验（特殊处理".."表示忽略根节点名称比较）
            if (enumer.MoveNext() && (!ignoreRootNameDifferent || enumer.Current != "..") &&
                enumer.Current != GetName(target))
                return false;
            // In the loop, a segment equal to retouteSource's name, compared by name rather than
            // by reference, jumps straight to reroute; any other segment must exactly name a
            // direct child.
            int recursionDepth = 0; //防止扰动与无限循环
            // 4. 遍历路径层级，逐层查找
            while (enumer.MoveNext())
            {
                // 若启用重定向且当前指向retouteSource，则跳转到reroute
                if (hasRetouteSource && enumer.Current == GetName(retouteSource))
                    target = reroute;
                else
                    target = GetTransformInClildren(target, enumer.Current); // 查找直接子节点

                // 找不到时中断（返回null）
                if (target == null) break;
                // The counter is compared before it is incremented, so the error fires on the 66th
                // resolved segment with the default limit of 64. target is non-null at that point,
                // so the method still returns true with the node reached so far.
                if(recursionDepth ++> checkLimits)
                {
                    Debug.LogError(string.Format( "在通过家族名称查找时，遍历深度抵达上限({0})，请检查重路由目标是否发生自引用，或遍历深度极限设定过小",checkLimits), root);
                    break;
                }
            }

            // True when every segment resolved, or when the loop was cut short by the depth limit
            // with a node in hand.
            return target != null;
        }

        /// <summary>
        /// 根据指定的家族名称查找目标Transform，允许一定程度的名称差异
        /// </summary>
        /// <param name="root">查找的起始根节点（不能为null）</param>
        /// <param name="familyName">包含目标层级的家族名称集合</param>
        /// <param name="target">输出参数：找到的目标Transform（未找到则为null）</param>
        /// <param name="ignoreLevel">名称匹配时允许忽略的最大层级差异（默认1）</param>
        /// <returns>成功找到目标返回true，否则返回false</returns>
        /// <exception cref="NullReferenceException">当root为null时抛出异常</exception>
        public static bool FindFamilyMemberFuzzy(this Transform root, IEnumerable<string> familyName,
            out Transform target, int ignoreLevel = 1)
        {
            // 初始化目标Transform为起始根节点
            target = root;

            // 检查根节点是否存在，不存在则抛出异常
            if (target == null)
                throw new NullReferenceException("根据家族名查找时，根组件为空");

            // 获取家族名称枚举器，用于遍历层级
            var enumer = familyName.GetEnumerator();

            // 处理根节点名称匹配（支持模糊匹配）
            if (enumer.MoveNext() && MacroMath.LevenshteinDistance(enumer.Current, GetName(target)) > ignoreLevel)
                return false;

            // 遍历家族名称中的每一层级，逐步向下查找目标节点
            while (enumer.MoveNext() && TryFindClosestChild(target, enumer.Current, out target)) ;

            // 检查是否找到目标
            return target != null;

            // Asks the LevenshteinDistance extension for the closest child name and accepts it
            // only within ignoreLevel edits. On failure target becomes null, which ends the while
            // loop and makes the method return false.
            bool TryFindClosestChild(Transform parent, string name, out Transform newTarget)
            {
                _ = parent.GetChildren().LevenshteinDistance(name, GetName, out int distance, out int index);
                if (distance > ignoreLevel)
                {
                    newTarget = null;
                    return false;
                }
                // The index reported by the extension is used directly as a child index of parent.
                newTarget = parent.GetChild(index);
                return true;
            }
        }
        #endregion

        #region 寻找子物体包换的所有层级必须存在，否则升级核心目标
        /// <summary>
        /// Shared name selector, so the exact and fuzzy lookups both compare against
        /// Transform.name.
        /// </summary>
        private static string GetName(Transform t)=>t.name;
        /// <summary>
        /// 传入所有物体，返回逻辑最好识别的函数
        /// 不能保证所有物体的逻辑是相近的，在将来的更新中会根据参考系统来寻找反复寻找与同类型相近的逻辑
        /// </summary>
        /// <param name="a">数量更小的数据集</param>
        /// <returns></returns>
        public static Transform FuzzyFindNameCloseToLabel(this IEnumerable<Transform> a)
        {
            // The fixed candidate names from EnumTargetNameOrDefault go to the LevenshteinDistance
            // extension, and the Transform it returns is handed back unchanged; the distance and
            // index outputs are discarded.
            return a.LevenshteinDistance(EnumTargetNameOrDefault(),out _,out _);
        }

        /// <summary>
        /// Candidate names, in the order they are offered; adding one here widens which child names
        /// FuzzyFindNameCloseToLabel can pick.
        /// </summary>
        internal static IEnumerable<string> EnumTargetNameOrDefault()
        {
            //要找的很多，不止一个方向
            yield return "label";
            yield return "name";
            yield return "名称";
            yield return "标识名";
        }

        /// <summary>
        /// Searches direct children only, using exact, case-sensitive string equality. With several
        /// same-named children the first in sibling order wins, and no match gives null.
        /// </summary>
        internal static Transform GetTransformInClildren(Transform parent, string name) => parent.GetChildren().FirstOrDefault(t => GetName(t) == name);
        #endregion
        
        #region 析构全部节点，或者析构就是任何使用枚举器的

        //这个方法更安全，如果子是父的必要组件的痕迹，那么子会直接遭殃
        public static void DestroyChildren(this Transform parent)
        {
            // 从后往前删除，确保只删除直接子节点
            int count = parent.childCount;
            while (count-- > 0) Object.Destroy(parent.GetChild(count).gameObject);
        }

        /// <summary>
        /// Copies the sequence into an array first, so a lazy source such as GetChildren is fully
        /// read before any destroy is requested.
        /// </summary>
        public static void DestroyNodes(this IEnumerable<Transform> nodes, Func<Transform, bool> predicate)
        {
            // 获取所有子节点的物体
            Transform[] transArr = nodes.ToArray();
            // Nodes are visited from last to first.
            int count = transArr.Length;
            // 如果满足条件，则销毁该节点对应的 GameObject
            while (count-- > 0)
                if (predicate.Invoke(transArr[count]))
                    Object.Destroy(transArr[count].gameObject);
        }
        /// <summary>
        /// The predicate's int is the node's position in the snapshot array; with three nodes it is
        /// called with 2, 1, 0, in that order.
        /// </summary>
        public static void DestroyNodes(this IEnumerable<Transform> nodes, Func<Transform, int, bool> predicate)
        {
            // 获取所有子节点的物体
            Transform[] transArr = nodes.ToArray();
            int count = transArr.Length;
            // 如果满足条件，则销毁该节点对应的 GameObject
            while (count-- > 0)
                if (predicate.Invoke(transArr[count], count))
                    Object.Destroy(transArr[count].gameObject);
        }
        #endregion

        #region 旧版组件获取方法
        [Obsolete("在高版本中无法正确处理重写类型，同时格式并不便于使用，故而弃用，可以选择使用GetComponentAnyway()")]
        public static T GetIfComponent<T>(this T target, GameObject content) where T : Component
        {
            // Only when target is null, which through Component's equality also covers a destroyed
            // component, does it look on content, and it adds a T there if none exists.
            if (target == null)
                if (!content.TryGetComponent<T>(out target))
                    target = content.AddComponent<T>();
            return target;
        }
        /// <summary>
        /// The RectTransform, Transform and MonoBehaviour overloads pass the owning GameObject to
        /// the GameObject overload, so all of them follow the same rule.
        /// </summary>
        [Obsolete("在高版本中无法正确处理重写类型，同时格式并不便于使用，故而弃用，可以选择使用GetComponentAnyway()")]
        public static T GetIfComponent<T>(this T target, RectTransform content) where T : Component =>
            target.GetIfComponent(content.gameObject);
        [Obsolete("在高版本中无法正确处理重写类型，同时格式并不便于使用，故而弃用，可以选择使用GetComponentAnyway()")]
        public static T GetIfComponent<T>(this T target, Transform content) where T : Component =>
            target.GetIfComponent(content.gameObject);
        [Obsolete("在高版本中无法正确处理重写类型，同时格式并不便于使用，故而弃用，可以选择使用GetComponentAnyway()")]
        public static T GetIfComponent<T>(this T target, MonoBehaviour content) where T : Component =>
            target.GetIfComponent(content.gameObject);
        #endregion
    }
}
