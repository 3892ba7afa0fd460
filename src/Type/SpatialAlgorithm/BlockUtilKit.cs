/*
 * Builds rich-text markup as a tree of agents that is later turned into pooled TextBlockBuilder
 * objects. Factory methods such as B, Color or Size fetch a BlockBuilderAgent<T> from a per-type
 * pool and initialize it with a TextBlockParam and child agents. Leaves are PureValueAgent structs
 * holding a string, a formatted number or a prebuilt builder. The + and * operators either wrap
 * two nodes in a new plain container or splice one into the other's parent. BuildBlockByAgent
 * turns the tree recursively into builders taken from TextBlockPool<T>, and DisposeAgent hands the
 * agents back. Both pools pass arguments to their OnPoolGet hooks through fields on a shared
 * static instance, so each staging assignment must come right before its Get call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using DranoBex.Runtime.MacroLibrary.MacroMath;
using DranoBex.Runtime.MacroLibrary.MacroPool;
using DranoBex.Runtime.Type.Base;
namespace DranoBex.Runtime.Type.SpatialAlgorithm


{
    /// <summary>
    /// 用于设置富文本枚举
    /// </summary>
    public static class BlockUtilKit
    {
        /// <summary>
        /// 特化的block枚举
        /// </summary>
        public enum TextBlockEnumType
        {
            /// <summary>
            /// Values are implicit, so Align is 0 and Width is 28. The order matches the tag
            /// factory methods near the end of the class, from Align through Width. Inserting a
            /// member shifts the number of every later one.
            /// </summary>
            Align,
            Color,
            B,
            I,
            Cspace,
            Font,
            LineHeight,
            LineIndent,
            ID,
            Lowercase,
            Uppercase,
            Smallcaps,
            Margin,
            Mark,
            Mspace,
            Noparse,
            Nobr,
            Page,
            Pos,
            Size,
            Space,
            Sprite,
            S,
            U,
            Style,
            Sup,
            Sub,
            Voffset,
            Width,
        }


        /// <summary>
        /// Pool of builders of type T. Each closed generic type, such as
        /// TextBlockPool&lt;BBlock&gt; or TextBlockPool&lt;IBlock&gt;, has its own static Instance
        /// and its own staged CurrentParams. The constructor also stores itself in the base's
        /// instance field, so the static helpers here and the inherited Get act on the same object.
        /// </summary>
        public class TextBlockPool<T> : UnionSymbol<T> where T : TextBlockBuilder, new()
        {
            /// <summary>
            /// Created when the closed generic type is first initialized, which runs the
            /// constructor below and registers the object as the base's instance.
            /// </summary>
            public static TextBlockPool<T> Instance = new TextBlockPool<T>();

            /// <summary>
            /// Staging slot read by OnPoolGet. It holds whatever param the most recent Get overload
            /// here assigned, so the builder being handed out is configured with that value.
            /// </summary>
            public TextBlockParam CurrentParams = TextBlockParam.Default;


            public TextBlockPool()
            {
                instance = this;
            }

            /// <summary>
            /// The assignment has to come before Get(), because OnPoolGet reads CurrentParams to
            /// configure the builder being handed out.
            /// </summary>
            public static T Get(TextBlockParam param)
            {
                Instance.CurrentParams = param;
                return Get();
            }

            /// <summary>
            /// Same staging, but also returns the pool handle.
            /// BlockBuilderAgent&lt;T&gt;.GetPooledTextBlockBuilder keeps that handle in the
            /// builder's pooledSelf, so disposing it later sends the builder back to this pool.
            /// </summary>
            public static PooledObject<T> Get(TextBlockParam param, out T value)
            {
                Instance.CurrentParams = param;
                return Get(out value);
            }

            /// <summary>
            /// Only used for a fresh instance, and relies on the public parameterless constructor
            /// guaranteed by the new() constraint on T.
            /// </summary>
            protected override T OnPoolCreat()
            {
                return new T();
            }

            /// <summary>
            /// The staged param is applied on every get, so a recycled builder takes the settings
            /// of its new use instead of keeping those of its last one.
            /// </summary>
            protected override void OnPoolGet(T obj)
            {
                obj.SetBlockParam(CurrentParams);
            }

            /// <summary>
            /// Clearing on release leaves stored builders empty, so content from one build does not
            /// carry into the next user.
            /// </summary>
            protected override void OnPoolRelease(T l)
            {
                l.Clear();
            }
        }


        /// <summary>
        /// Pools agents typed by T. It has no release hook, so a reused agent is reset by InitAgent
        /// when it is handed out again, not when it comes back.
        /// </summary>
        public class BlockBuilderAgentPool<T> : UnionSymbol<BlockBuilderAgent<T>> where T : TextBlockBuilder, new()
        {
            /// <summary>
            /// One per closed type, like TextBlockPool&lt;T&gt;.Instance. Every factory that names
            /// the same block type shares this object and its two staging fields.
            /// </summary>
            public static BlockBuilderAgentPool<T> Instance = new BlockBuilderAgentPool<T>();

            /// <summary>
            /// Staging slot for the param handed to InitAgent in OnPoolGet. It is overwritten by
            /// each Get overload below.
            /// </summary>
            TextBlockParam textBlockParam;

            /// <summary>
            /// Holds the caller's array until the next Get. InitAgent copies the elements into the
            /// agent's own child list, so the agent does not keep this array.
            /// </summary>
            IBlockAgentBase[] textBlockContent;


            /// <summary>
            /// Both staging fields must be set before Get() runs OnPoolGet. Calls with no content
            /// stage an empty params array.
            /// </summary>
            public static BlockBuilderAgent<T> Get(TextBlockParam param, params IBlockAgentBase[] content)
            {
                Instance.textBlockParam = param;
                Instance.textBlockContent = content;
                return Get();
            }

            /// <summary>
            /// Used by BlockBuilderAgent.GetAgent. The content follows the out parameter, so
            /// positional callers pass children last.
            /// </summary>
            public static PooledObject<BlockBuilderAgent<T>> Get(TextBlockParam param, out BlockBuilderAgent<T> value, params IBlockAgentBase[] content)
            {
                Instance.textBlockParam = param;
                Instance.textBlockContent = content;
                return Get(out value);
            }

            public BlockBuilderAgentPool()
            {
                instance = this;
            }

            /// <summary>
            /// A new agent starts with an empty child list, a null Parent and no pool handle. The
            /// handle is attached afterwards by GetAgent.
            /// </summary>
            protected override BlockBuilderAgent<T> OnPoolCreat()
            {
                return new BlockBuilderAgent<T>();
            }

            /// <summary>
            /// InitAgent sets the param, detaches the agent from any former parent, empties its old
            /// child list and adds the staged children. A reused agent therefore starts from a
            /// fresh tree position.
            /// </summary>
            protected override void OnPoolGet(BlockBuilderAgent<T> obj)
            {
                obj.InitAgent(textBlockParam, textBlockContent);
            }
        }


        /// <summary>
        /// Leaf node of the agent tree. Once stored through IBlockAgentBase it is boxed, so a
        /// Parent set through the interface lands on the boxed copy held in the parent's list, not
        /// on the caller's local variable.
        /// </summary>
        public struct PureValueAgent : IBlockAgentBase
        {
            private IBlockAgentBase blockParent;

            /// <summary>
            /// Typed object because it may hold a string or a TextBlockBuilder. BuildBlockByAgent
            /// hands it back unchanged.
            /// </summary>
            public object simpleValue;

            public IBlockAgentBase Parent { get => blockParent; set => blockParent = value; }

            /// <summary>
            /// Formats at construction with the current culture. With the default "0", 1234567
            /// becomes "1234567" with no group separators, and -5 becomes "-5".
            /// </summary>
            public PureValueAgent(long value, string format = "0")
            {
                this.blockParent = null;
                simpleValue = value.ToString(format);
            }

            /// <summary>
            /// "0.##" keeps at most two decimals, rounds and drops trailing zeros: 3.14159 gives
            /// "3.14", 2.5 gives "2.5" and 2.0 gives "2". The decimal separator comes from the
            /// current culture.
            /// </summary>
            public PureValueAgent(double value, string format = "0.##")
            {
                this.blockParent = null;
                simpleValue = value.ToString(format);
            }

            public PureValueAgent(string value)
            {
                this.blockParent = null;
                simpleValue = value;
            }

            /// <summary>
            /// Keeps the builder object itself rather than its text, so the same builder instance
            /// is placed into the parent builder when the tree is built.
            /// </summary>
            public PureValueAgent(TextBlockBuilder value)
            {
                this.blockParent = null;
                simpleValue = value;
            }

            /// <summary>
            /// Calls with a string, long, double or TextBlockBuilder bind to the more specific
            /// overloads above, and an int selects the long one. This overload is reached only for
            /// other static types.
            /// </summary>
            public PureValueAgent(object value)
            {
                this.blockParent = null;
                simpleValue = value;
            }

            /// <summary>
            /// No formatting happens here. A default(PureValueAgent), as returned by Empty, yields
            /// null.
            /// </summary>
            public object BuildBlockByAgent() => simpleValue;
        }

        /// <summary>
        /// Minimal contract for any tree node: a parent link, and a method that produces the node's
        /// built value. Leaves return a raw value; agents return a TextBlockBuilder.
        /// </summary>
        public interface IBlockAgentBase
        {
            IBlockAgentBase Parent { get; set; }

            object BuildBlockByAgent();
        }

        /// <summary>
        /// 此类作为文本内容记录的抽象类
        /// </summary>
        public abstract class BlockBuilderAgent : IBlockLinkAgent, IDisposable
        {
            /// <summary>
            /// Child nodes in output order. BuildBlockByAgent reads them front to back, and
            /// InsertAbove or the indexer are the only ways to place a node other than at the end.
            /// </summary>
            private List<IBlockAgentBase> blockAgents = new();

            private IBlockAgentBase blockParent;

            /// <summary>
            /// A negative value turns parameterization off. BuildBlockByAgent passes (count &gt;=
            /// 0, count) to the builder, so the default -1 gives (false, -1) and
            /// SetParameterization() with its default argument gives (true, 0).
            /// </summary>
            public int parameterizateOccupyCount = -1;

            public IBlockAgentBase Parent { get => blockParent; set => blockParent = value; }

            /// <summary>
            /// Replaces a child in place without touching either node's Parent and without the
            /// merge that Add performs.
            /// </summary>
            public IBlockAgentBase this[int index] { get => blockAgents[index]; set => blockAgents[index] = value; }

            public IEnumerable<IBlockAgentBase> Children => blockAgents;

            public int ChildrenCount => blockAgents.Count;

            /// <summary>
            /// Handle from the agent pool, assigned only by GetAgent. Agents made with new keep it
            /// null, so their Dispose does nothing.
            /// </summary>
            protected internal IDisposable pooledSelf;

            public BlockBuilderAgent()
            {
            }

            /// <summary>
            /// Direct construction runs the same InitAgent reset as a pooled get, but pooledSelf
            /// stays null, so this agent is never returned to a pool.
            /// </summary>
            public BlockBuilderAgent(TextBlockParam param, params IBlockAgentBase[] children)
            {
                InitAgent(param, children);
            }

            /// <summary>
            /// Used at build time: BlockBuilderAgent&lt;T&gt; stages it into TextBlockPool&lt;T&gt;
            /// to configure this agent's builder.
            /// </summary>
            public TextBlockParam blockBuilderParam;


            internal BlockBuilderAgent InitAgent(TextBlockParam param, params IBlockAgentBase[] children)
            {
                // Stored first so that the whole setup finishes before the method returns the
                // agent.
                blockBuilderParam = param;
                // Must run before Add. It drops leftover children from a previous use of this
                // pooled instance and clears Parent, and the children added next then point to
                // this agent.
                Clear();
                Add(children);
                return this;
            }

            /// <summary>
            /// 获得该树的根节点
            /// </summary>
            /// <returns></returns>
            public BlockBuilderAgent GetRoot()
            {
                BlockBuilderAgent temp = this;
                // Climbs only while the parent is another BlockBuilderAgent. A parent of any other
                // IBlockAgentBase type stops the walk, so the agent returned can still have a
                // non-null Parent, and IsRoot is then false for it.
                while (temp.Parent != null)
                {
                    if (temp.Parent is BlockBuilderAgent a)
                    {
                        // 继续自下往上找上级
                        temp = a;
                        continue;
                    }
                    break;
                }
                return temp;
            }

            /// <summary>
            /// 是否为该树的根节点
            /// </summary>
            /// <returns></returns>
            public bool IsRoot()
            {
                // Checks only the direct link, unlike GetRoot, which treats a non-agent parent as
                // the top.
                return Parent == null;
            }

            /// <summary>
            /// Adds one node, with a merge rule for nodes that already belong to another container.
            /// Every path to adding a child, including InitAgent and the operators, comes through
            /// here.
            /// </summary>
            void IBlockLinkAgent.Add(IBlockAgentBase agent)
            {
                // Null children are dropped silently. This is also why a SpreadBlocker called with
                // a null content yields a wrapper with no children.
                if (agent == null) return;
                // 此节点存在过，需要把所有信息全部拷贝到第一个然后返回第三种
                if (agent.Parent != null && agent.Parent != this)
                {
                    // Merge case: the node's former container hands over its whole child list, not
                    // just the node. Example: if P holds [X, Y] and A.Add(X) runs, A gains X and
                    // then Y, both now point to A, and P is disposed. X is not appended a second
                    // time because it was one of P's children. P's own list is not emptied here.
                    if (agent.Parent is IBlockLinkAgent parentAgent)
                    {
                        // 拷贝
                        foreach (var temp in parentAgent.Children)
                        {
                            blockAgents.Add(temp);
                            // Only the Parent link changes during the loop, so the list being
                            // enumerated is not modified.
                            temp.Parent = this;
                        }

                        // 释放
                        if (agent.Parent is BlockBuilderAgent pooParent)
                        {
                            // Sends the former container back to its pool if it came from one. Its
                            // child list still names the moved nodes until its next InitAgent or
                            // Clear.
                            pooParent.Dispose();
                        }

                        // Skips the plain append below. If the former parent is not an
                        // IBlockLinkAgent, execution falls through and only the node itself is
                        // appended.
                        return;
                    }
                }

                // 保持既有逻辑
                blockAgents.Add(agent);
                // Reached for detached nodes and for nodes whose Parent is already this agent. In
                // the latter case the node is appended again and appears twice.
                agent.Parent = this;
            }

            /// <summary>
            /// 添加到池
            /// </summary>
            /// <param name="agent"></param>
            /// <returns></returns>
            public BlockBuilderAgent Add(IBlockAgentBase[] agent)
            {
                // A null array is a no-op. Elements go through the single-node Add, so null
                // entries are skipped and attached entries follow the merge rule.
                if (agent == null) return this;
                foreach (var temp in agent) { Add(temp); }
                return this;
            }

            /// <summary>
            /// Public, chainable route to the explicit interface method, for example
            /// agent.Add(x).Add(y).
            /// </summary>
            public BlockBuilderAgent Add(IBlockAgentBase agent)
            {
                ((IBlockLinkAgent)this).Add(agent);
                return this;
            }

            public void InsertAbove(IBlockAgentBase above, IBlockAgentBase insert)
            {
                // Puts insert directly before above, shifting above and later children right. If
                // above is not a child, IndexOf gives -1 and List.Insert throws
                // ArgumentOutOfRangeException. Unlike Add, this leaves insert.Parent as it was and
                // does no merge.
                var index = blockAgents.IndexOf(above);
                blockAgents.Insert(index, insert);
            }

            /// <summary>
            /// Factory behind every helper in this class. It fetches a BlockBuilderAgent&lt;T&gt;
            /// already initialized with param and content, then stores the pool handle so that
            /// Dispose and DisposeAgent can return the agent.
            /// </summary>
            public static BlockBuilderAgent GetAgent<T>(TextBlockParam param, params IBlockAgentBase[] content) where T : TextBlockBuilder, new()
            {
                var pool = BlockBuilderAgentPool<T>.Get(param, out var value, content);
                value.pooledSelf = pool;
                return value;
            }

            /// <summary>
            /// Returns this so it can be chained after a factory call, for example
            /// Value(3).SetParameterization(2).
            /// </summary>
            public BlockBuilderAgent SetParameterization(int count = 0)
            {
                parameterizateOccupyCount = count;
                return this;
            }

            /// <summary>
            /// Joins two agents. If either is detached, both go into a new plain container. If both
            /// are attached, b joins a's parent, or else a is inserted before b in b's parent.
            /// Example: a inside P=[a, c] plus a detached b gives a new container [a, c, b],
            /// because adding a moves all of P's children and disposes P.
            /// </summary>
            public static IBlockLinkAgent operator +(BlockBuilderAgent a, BlockBuilderAgent b)
            {
                // The new container's InitAgent adds a and then b through Add, so an attached
                // operand brings its former siblings along.
                if (a.Parent == null || b.Parent == null)
                {
                    return GetAgent<TextBlockBuilder>(TextBlockParam.Empty, a, b);
                }

                if (a.Parent is BlockBuilderAgent linka)
                {
                    // b is attached here. If it lives in another container, that container's
                    // children all move into linka; if it already lives in linka, it is appended
                    // again.
                    linka.Add(b);
                    return linka;
                }
                if (b.Parent is BlockBuilderAgent linkb)
                {
                    // Reached when a's parent is not a BlockBuilderAgent. a goes directly before
                    // b, and its Parent link is left unchanged.
                    linkb.InsertAbove(b, a);
                    return linkb;
                }
                // Thrown only when both operands are attached and neither parent is a
                // BlockBuilderAgent.
                throw new NotImplementedException($"包裹器代理拼接时遇到问题：待拼接的两者均没有可以有效转换的父级 ({a.ToString()}:blocker + {b.ToString()}:blocker)");
            }

            /// <summary>
            /// Same rules as the agent + agent operator, widened to any IBlockLinkAgent on the
            /// left. Parents are checked against IBlockLinkAgent, so any link container qualifies
            /// as a splice target.
            /// </summary>
            public static IBlockLinkAgent operator +(IBlockLinkAgent a, BlockBuilderAgent b)
            {
                if (a.Parent == null || b.Parent == null)
                {
                    return GetAgent<TextBlockBuilder>(TextBlockParam.Empty, a, b);
                }

                if (a.Parent is IBlockLinkAgent linka)
                {
                    linka.Add(b);
                    return linka;
                }
                if (b.Parent is IBlockLinkAgent linkb)
                {
                    linkb.InsertAbove(b, a);
                    return linkb;
                }
                throw new NotImplementedException($"包裹器代理拼接时遇到问题：待拼接的两者均没有可以有效转换的父级 ({a.ToString()}:blocker + {b.ToString()}:blocker)");
            }

            /// <summary>
            /// Mirror of the previous operator, with the IBlockLinkAgent on the right. The cases
            /// are checked in the same order: a detached operand first, then a's parent, then b's
            /// parent.
            /// </summary>
            public static IBlockLinkAgent operator +(BlockBuilderAgent a, IBlockLinkAgent b)
            {
                if (a.Parent == null || b.Parent == null)
                {
                    return GetAgent<TextBlockBuilder>(TextBlockParam.Empty, a, b);
                }

                if (a.Parent is IBlockLinkAgent linka)
                {
                    linka.Add(b);
                    return linka;
                }
                if (b.Parent is IBlockLinkAgent linkb)
                {
                    linkb.InsertAbove(b, a);
                    return linkb;
                }
                throw new NotImplementedException($"包裹器代理拼接时遇到问题：待拼接的两者均没有可以有效转换的父级 ({a.ToString()}:blocker + {b.ToString()}:blocker)");
            }

            /// <summary>
            /// Same steps as + on two agents, but typed to return BlockBuilderAgent. The result can
            /// go straight into members such as SetParameterization or BuildBlockByAgentOnce, which
            /// IBlockLinkAgent lacks.
            /// </summary>
            public static BlockBuilderAgent operator *(BlockBuilderAgent a, BlockBuilderAgent b)
            {
                if (a.Parent == null || b.Parent == null)
                {
                    return GetAgent<TextBlockBuilder>(TextBlockParam.Empty, a, b);
                }

                if (a.Parent is BlockBuilderAgent linka)
                {
                    linka.Add(b);
                    return linka;
                }
                if (b.Parent is BlockBuilderAgent linkb)
                {
                    linkb.InsertAbove(b, a);
                    return linkb;
                }
                throw new NotImplementedException($"包裹器代理拼接时遇到问题：待拼接的两者均没有可以有效转换的父级 ({a.ToString()}:blocker + {b.ToString()}:blocker)");
            }

            /// <summary>
            /// The string becomes a detached label, so adding it never triggers the merge. When a
            /// is attached, the label goes to the end of a's parent, not directly after a: a parent
            /// [a, c] becomes [a, c, "x"].
            /// </summary>
            public static IBlockLinkAgent operator +(BlockBuilderAgent a, string b)
            {
                var bAgent = Label(b);
                if (a.Parent == null)
                {
                    return GetAgent<TextBlockBuilder>(TextBlockParam.Empty, a, bAgent);
                }

                if (a.Parent is IBlockLinkAgent linka)
                {
                    linka.Add(bAgent);
                    return linka;
                }

                throw new NotImplementedException($"包裹器代理拼接时遇到问题：待拼接的目标没有可以有效转换的父级与 ({a.ToString()}:blocker + {b}:string)");
            }

            /// <summary>
            /// The label is placed directly before b in b's parent, so [c, b] becomes [c, "x", b].
            /// The label's Parent stays null because InsertAbove does not set it.
            /// </summary>
            public static IBlockLinkAgent operator +(string a, BlockBuilderAgent b)
            {
                var aAgent = Label(a);
                if (b.Parent == null)
                {
                    return GetAgent<TextBlockBuilder>(TextBlockParam.Empty, aAgent, b);
                }

                if (b.Parent is IBlockLinkAgent linkb)
                {
                    linkb.InsertAbove(b, aAgent);
                    return linkb;
                }

                throw new NotImplementedException($"包裹器代理拼接时遇到问题：待拼接的目标没有可以有效转换的父级与 ({a}:string + {b.ToString()}:blocker)");
            }


            /// <summary>
            /// Like agent + string, but a's parent must be a BlockBuilderAgent, and the result is
            /// typed for further chaining.
            /// </summary>
            public static BlockBuilderAgent operator *(BlockBuilderAgent a, string b)
            {
                var bAgent = Label(b);
                if (a.Parent == null)
                {
                    return GetAgent<TextBlockBuilder>(TextBlockParam.Empty, a, bAgent);
                }

                if (a.Parent is BlockBuilderAgent linka)
                {
                    linka.Add(bAgent);
                    return linka;
                }

                throw new NotImplementedException($"包裹器代理拼接时遇到问题：待拼接的目标没有可以有效转换的父级与 ({a.ToString()}:blocker + {b}:string)");
            }

            /// <summary>
            /// Like string + agent, but b's parent must be a BlockBuilderAgent, otherwise the
            /// exception below is thrown.
            /// </summary>
            public static BlockBuilderAgent operator *(string a, BlockBuilderAgent b)
            {
                var aAgent = Label(a);
                if (b.Parent == null)
                {
                    return GetAgent<TextBlockBuilder>(TextBlockParam.Empty, aAgent, b);
                }

                if (b.Parent is BlockBuilderAgent linkb)
                {
                    linkb.InsertAbove(b, aAgent);
                    return linkb;
                }

                throw new NotImplementedException($"包裹器代理拼接时遇到问题：待拼接的目标没有可以有效转换的父级与 ({a}:string + {b.ToString()}:blocker)");
            }

            /// <inheritdoc/>
            public abstract TextBlockBuilder GetPooledTextBlockBuilder();
            /// <summary>
            /// 构造一个该树下的最简异化文本
            /// <para><inheritdoc cref="TextBlockBuilder.Build"/></para>
            /// </summary>
            /// <returns></returns>
            public virtual object BuildBlockByAgent()
            {
                // Each call fetches a new builder, so building the same tree twice gives two
                // separate builders. The agents themselves are not changed.
                var block = GetPooledTextBlockBuilder();
                // Translates the stored count into the builder's on/off flag and value, as
                // described at parameterizateOccupyCount.
                block.SetParameterization(parameterizateOccupyCount >= 0, parameterizateOccupyCount);
                // Children build recursively in list order. Leaves add their raw value and nested
                // agents add their own pooled builders, so the builder tree mirrors the agent
                // tree.
                block.AddRange(Children.Select(a => a.BuildBlockByAgent()));
                return block;
            }

            /// <summary>
            /// 释放代理管理池
            /// </summary>
            public void DisposeAgent()
            {
                // Child agents are released first, while the child list is still intact. Leaves
                // are skipped because PureValueAgent values are not pooled.
                Children.OfType<BlockBuilderAgent>().ForEachDo(a => a.DisposeAgent());
                Dispose();
                // Runs after Dispose and detaches this agent and empties its list, so the released
                // agent keeps no references into the old tree.
                Clear();
            }

            /// <summary>
            /// 生成该树下的所有文本代理并且返回到总池，总会返回一个什么都没有的文本代理
            /// </summary>
            /// <returns></returns>
            public TextBlockBuilder BuildBlockByAgentOnce()
            {
                // The builder is produced before the agents are released. The returned builder is
                // separate from the agent tree and is not released by this call. The cast yields
                // null only if an override of BuildBlockByAgent returns something other than a
                // TextBlockBuilder.
                var result = BuildBlockByAgent() as TextBlockBuilder;
                DisposeAgent();
                return result;
            }

            /// <summary>
            /// 清除该树
            /// </summary>
            public void Clear()
            {
                // Resets only this side of the links. Removed children still point to this agent
                // through their Parent.
                Parent = null;
                blockAgents.Clear();
            }

            public IEnumerator<IBlockAgentBase> GetEnumerator()
            {
                // Iterates the live list, so changing the children during enumeration makes the
                // List enumerator throw InvalidOperationException.
                foreach (var entry in blockAgents) yield return entry;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Dispose()
            {
                // The handle is disposed at most once and then dropped, so repeated Dispose or
                // DisposeAgent calls do not return the agent twice.
                pooledSelf?.Dispose();
                pooledSelf = null;
            }
        }

        /// <summary>
        /// Concrete agent whose T chooses the builder type made at build time. The factories obtain
        /// these through BlockBuilderAgentPool&lt;T&gt;.
        /// </summary>
        public class BlockBuilderAgent<T> : BlockBuilderAgent where T : TextBlockBuilder, new()
        {
            public BlockBuilderAgent()
            {
            }

            public BlockBuilderAgent(TextBlockParam param, params IBlockAgentBase[] children) : base(param, children)
            {
            }

            public override TextBlockBuilder GetPooledTextBlockBuilder()
            {
                // Stages blockBuilderParam in TextBlockPool<T>, then stores the handle in the
                // builder's pooledSelf so the builder can later go back to the pool of its own
                // type.
                var pool = TextBlockPool<T>.Get(blockBuilderParam, out var value);
                value.pooledSelf = pool;
                return value;
            }
        }

        /// <summary>
        /// Container contract that lets Add's merge rule and the + operators treat any container
        /// alike. It is also enumerable over its children.
        /// </summary>
        public interface IBlockLinkAgent : IBlockAgentBase, IEnumerable<IBlockAgentBase>
        {
            IEnumerable<IBlockAgentBase> Children { get; }

            int ChildrenCount { get; }

            new IBlockAgentBase this[int index] { get; set; }

            void Add(IBlockAgentBase agent);

            void InsertAbove(IBlockAgentBase above, IBlockAgentBase insert);
        }

        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT1"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent Blocker<BlockT1>(TextBlockParam param, params IBlockAgentBase[] content) where BlockT1 : TextBlockBuilder, new()
        {
            // Single-level counterpart of NestBlocker: one agent of BlockT1 wrapping content
            // directly.
            return BlockBuilderAgent.GetAgent<BlockT1>(param, content);
        }

        public static IBlockAgentBase Blocker(TextBlockBuilder value)
        {
            // Wraps an already built builder as a leaf. That builder object is inserted as is when
            // the tree is built.
            return new PureValueAgent(value);
        }

        public static IBlockAgentBase Empty()
        {
            // Leaf with a null value and a null Parent. It builds to null.
            return default(PureValueAgent);
        }

        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
        {
            // BlockT1 is outermost and the last type wraps content: NestBlocker<BBlock, IBlock>(p,
            // x) gives BBlock[IBlock[x]], and both levels receive p. Arguments are evaluated
            // first, so the inner agent is fully fetched and initialized before the outer Get
            // stages its own values. Even if both types are equal, one pool's staging fields are
            // not overwritten mid-call.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                    GetAgent<BlockT2>(param, content)
                );
        }

        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2, BlockT3>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
        {
            // Three levels with the same ordering: the BlockT1 agent outside, and the BlockT3
            // agent directly around content.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                GetAgent<BlockT2>(param, BlockBuilderAgent.
                GetAgent<BlockT3>(param, content)
                ));
        }

        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2, BlockT3, BlockT4>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
        {
            // Four levels. Each level is a separate pooled agent, so DisposeAgent on the returned
            // outermost agent releases all four.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                GetAgent<BlockT2>(param, BlockBuilderAgent.
                GetAgent<BlockT3>(param, BlockBuilderAgent.
                GetAgent<BlockT4>(param, content)
                )));
        }

        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
        {
            // Five levels sharing one param value. Tags that need different settings at different
            // levels have to be built with separate factory calls.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                GetAgent<BlockT2>(param, BlockBuilderAgent.
                GetAgent<BlockT3>(param, BlockBuilderAgent.
                GetAgent<BlockT4>(param, BlockBuilderAgent.
                GetAgent<BlockT5>(param, content)
                ))));
        }

        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
        {
            // Six levels. Argument evaluation fetches the agents innermost first, BlockT6 before
            // BlockT1.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                GetAgent<BlockT2>(param, BlockBuilderAgent.
                GetAgent<BlockT3>(param, BlockBuilderAgent.
                GetAgent<BlockT4>(param, BlockBuilderAgent.
                GetAgent<BlockT5>(param, BlockBuilderAgent.
                GetAgent<BlockT6>(param, content)
                )))));
        }

        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6, BlockT7>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
            where BlockT7 : TextBlockBuilder, new()

        {
            // Seven levels. Only the returned outermost agent has a null Parent; each inner
            // agent's Parent is the agent enclosing it.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                GetAgent<BlockT2>(param, BlockBuilderAgent.
                GetAgent<BlockT3>(param, BlockBuilderAgent.
                GetAgent<BlockT4>(param, BlockBuilderAgent.
                GetAgent<BlockT5>(param, BlockBuilderAgent.
                GetAgent<BlockT6>(param, BlockBuilderAgent.
                GetAgent<BlockT7>(param, content)
                ))))));
        }


        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6, BlockT7, BlockT8>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
            where BlockT7 : TextBlockBuilder, new()
            where BlockT8 : TextBlockBuilder, new()
        {
            // Eight levels. Content attaches to the BlockT8 agent, so an attached content node
            // brings its former siblings along under the Add merge rule.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                GetAgent<BlockT2>(param, BlockBuilderAgent.
                GetAgent<BlockT3>(param, BlockBuilderAgent.
                GetAgent<BlockT4>(param, BlockBuilderAgent.
                GetAgent<BlockT5>(param, BlockBuilderAgent.
                GetAgent<BlockT6>(param, BlockBuilderAgent.
                GetAgent<BlockT7>(param, BlockBuilderAgent.
                GetAgent<BlockT8>(param, content)
                )))))));
        }


        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6, BlockT7, BlockT8, BlockT9>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
            where BlockT7 : TextBlockBuilder, new()
            where BlockT8 : TextBlockBuilder, new()
            where BlockT9 : TextBlockBuilder, new()
        {
            // Nine levels. GetRoot on the BlockT9 agent walks up eight parents to reach the
            // BlockT1 agent.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                GetAgent<BlockT2>(param, BlockBuilderAgent.
                GetAgent<BlockT3>(param, BlockBuilderAgent.
                GetAgent<BlockT4>(param, BlockBuilderAgent.
                GetAgent<BlockT5>(param, BlockBuilderAgent.
                GetAgent<BlockT6>(param, BlockBuilderAgent.
                GetAgent<BlockT7>(param, BlockBuilderAgent.
                GetAgent<BlockT8>(param, BlockBuilderAgent.
                GetAgent<BlockT9>(param, content)
                ))))))));
        }

        /// <summary>
        /// 构建文本块
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent NestBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6, BlockT7, BlockT8, BlockT9, BlockT10>(TextBlockParam param, params IBlockAgentBase[] content)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
            where BlockT7 : TextBlockBuilder, new()
            where BlockT8 : TextBlockBuilder, new()
            where BlockT9 : TextBlockBuilder, new()
            where BlockT10 : TextBlockBuilder, new()
        {
            // Ten levels, the largest arity here. Deeper nesting can be had by passing a
            // NestBlocker result as content to another one.
            return BlockBuilderAgent.
                GetAgent<BlockT1>(param, BlockBuilderAgent.
                GetAgent<BlockT2>(param, BlockBuilderAgent.
                GetAgent<BlockT3>(param, BlockBuilderAgent.
                GetAgent<BlockT4>(param, BlockBuilderAgent.
                GetAgent<BlockT5>(param, BlockBuilderAgent.
                GetAgent<BlockT6>(param, BlockBuilderAgent.
                GetAgent<BlockT7>(param, BlockBuilderAgent.
                GetAgent<BlockT8>(param, BlockBuilderAgent.
                GetAgent<BlockT9>(param, BlockBuilderAgent.
                GetAgent<BlockT10>(param, content)
                )))))))));
        }

        /// <summary>
        /// 不特殊处理任何标签的文本块合并
        /// </summary>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent Pure(params IBlockAgentBase[] content)
        {
            // Plain container of the base TextBlockBuilder type with TextBlockParam.Empty. It is
            // the same kind of container the operators create for detached operands. Passing no
            // content gives an empty container.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
        {
            // Makes siblings instead of a nest: contentK is wrapped by BlockTK, and the wrappers
            // sit side by side in a plain container. For example, SpreadBlocker<BBlock, IBlock>(p,
            // x, y) gives [BBlock[x], IBlock[y]]. The wrappers share p, while the container uses
            // TextBlockParam.Empty.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2)
                );
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2, BlockT3>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2,
            IBlockAgentBase content3)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
        {
            // Three siblings. The wrappers are fetched left to right, content1 first, and keep
            // that order in the container.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2),
                BlockBuilderAgent.GetAgent<BlockT3>(param, content3)
                );
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2, BlockT3, BlockT4>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2,
            IBlockAgentBase content3,
            IBlockAgentBase content4)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
        {
            // Four siblings. Every wrapper is its own pooled agent, so DisposeAgent on the result
            // releases the container and all four wrappers.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2),
                BlockBuilderAgent.GetAgent<BlockT3>(param, content3),
                BlockBuilderAgent.GetAgent<BlockT4>(param, content4)
                );
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2,
            IBlockAgentBase content3,
            IBlockAgentBase content4,
            IBlockAgentBase content5)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
        {
            // Five siblings. Each wrapper's Parent is the returned container, so GetRoot from a
            // content agent reaches the container in two steps.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2),
                BlockBuilderAgent.GetAgent<BlockT3>(param, content3),
                BlockBuilderAgent.GetAgent<BlockT4>(param, content4),
                BlockBuilderAgent.GetAgent<BlockT5>(param, content5)
                );
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2,
            IBlockAgentBase content3,
            IBlockAgentBase content4,
            IBlockAgentBase content5,
            IBlockAgentBase content6)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
        {
            // Six siblings. The container is the same base-type agent that Pure builds, holding
            // the wrappers as its only children.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2),
                BlockBuilderAgent.GetAgent<BlockT3>(param, content3),
                BlockBuilderAgent.GetAgent<BlockT4>(param, content4),
                BlockBuilderAgent.GetAgent<BlockT5>(param, content5),
                BlockBuilderAgent.GetAgent<BlockT6>(param, content6)
                );
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6, BlockT7>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2,
            IBlockAgentBase content3,
            IBlockAgentBase content4,
            IBlockAgentBase content5,
            IBlockAgentBase content6,
            IBlockAgentBase content7)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
            where BlockT7 : TextBlockBuilder, new()

        {
            // Seven siblings. All seven wrappers are taken from their pools before the container
            // itself is fetched and initialized.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2),
                BlockBuilderAgent.GetAgent<BlockT3>(param, content3),
                BlockBuilderAgent.GetAgent<BlockT4>(param, content4),
                BlockBuilderAgent.GetAgent<BlockT5>(param, content5),
                BlockBuilderAgent.GetAgent<BlockT6>(param, content6),
                BlockBuilderAgent.GetAgent<BlockT7>(param, content7)
                );
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6, BlockT7, BlockT8>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2,
            IBlockAgentBase content3,
            IBlockAgentBase content4,
            IBlockAgentBase content5,
            IBlockAgentBase content6,
            IBlockAgentBase content7,
            IBlockAgentBase content8)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
            where BlockT7 : TextBlockBuilder, new()
            where BlockT8 : TextBlockBuilder, new()
        {
            // Eight siblings. A content passed as a PureValueAgent value is boxed at the call, and
            // Add sets Parent on that box.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2),
                BlockBuilderAgent.GetAgent<BlockT3>(param, content3),
                BlockBuilderAgent.GetAgent<BlockT4>(param, content4),
                BlockBuilderAgent.GetAgent<BlockT5>(param, content5),
                BlockBuilderAgent.GetAgent<BlockT6>(param, content6),
                BlockBuilderAgent.GetAgent<BlockT7>(param, content7),
                BlockBuilderAgent.GetAgent<BlockT8>(param, content8)
                );
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6, BlockT7, BlockT8, BlockT9>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2,
            IBlockAgentBase content3,
            IBlockAgentBase content4,
            IBlockAgentBase content5,
            IBlockAgentBase content6,
            IBlockAgentBase content7,
            IBlockAgentBase content8,
            IBlockAgentBase content9)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
            where BlockT7 : TextBlockBuilder, new()
            where BlockT8 : TextBlockBuilder, new()
            where BlockT9 : TextBlockBuilder, new()
        {
            // Nine siblings. Contents may be any IBlockAgentBase, including the result of another
            // SpreadBlocker or NestBlocker call.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2),
                BlockBuilderAgent.GetAgent<BlockT3>(param, content3),
                BlockBuilderAgent.GetAgent<BlockT4>(param, content4),
                BlockBuilderAgent.GetAgent<BlockT5>(param, content5),
                BlockBuilderAgent.GetAgent<BlockT6>(param, content6),
                BlockBuilderAgent.GetAgent<BlockT7>(param, content7),
                BlockBuilderAgent.GetAgent<BlockT8>(param, content8),
                BlockBuilderAgent.GetAgent<BlockT9>(param, content9)
                );
        }

        /// <summary>
        /// 拼接
        /// </summary>
        /// <typeparam name="BlockT2"></typeparam>
        /// <param name="param"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BlockBuilderAgent SpreadBlocker<BlockT1, BlockT2, BlockT3, BlockT4, BlockT5, BlockT6, BlockT7, BlockT8, BlockT9, BlockT10>(TextBlockParam param,
            IBlockAgentBase content1,
            IBlockAgentBase content2,
            IBlockAgentBase content3,
            IBlockAgentBase content4,
            IBlockAgentBase content5,
            IBlockAgentBase content6,
            IBlockAgentBase content7,
            IBlockAgentBase content8,
            IBlockAgentBase content9,
            IBlockAgentBase content10)
            where BlockT1 : TextBlockBuilder, new()
            where BlockT2 : TextBlockBuilder, new()
            where BlockT3 : TextBlockBuilder, new()
            where BlockT4 : TextBlockBuilder, new()
            where BlockT5 : TextBlockBuilder, new()
            where BlockT6 : TextBlockBuilder, new()
            where BlockT7 : TextBlockBuilder, new()
            where BlockT8 : TextBlockBuilder, new()
            where BlockT9 : TextBlockBuilder, new()
            where BlockT10 : TextBlockBuilder, new()
        {
            // Ten siblings, the largest arity here. Longer rows can be formed by passing a
            // SpreadBlocker result as one of the contents.
            return BlockBuilderAgent.GetAgent<TextBlockBuilder>(TextBlockParam.Empty,
                BlockBuilderAgent.GetAgent<BlockT1>(param, content1),
                BlockBuilderAgent.GetAgent<BlockT2>(param, content2),
                BlockBuilderAgent.GetAgent<BlockT3>(param, content3),
                BlockBuilderAgent.GetAgent<BlockT4>(param, content4),
                BlockBuilderAgent.GetAgent<BlockT5>(param, content5),
                BlockBuilderAgent.GetAgent<BlockT6>(param, content6),
                BlockBuilderAgent.GetAgent<BlockT7>(param, content7),
                BlockBuilderAgent.GetAgent<BlockT8>(param, content8),
                BlockBuilderAgent.GetAgent<BlockT9>(param, content9),
                BlockBuilderAgent.GetAgent<BlockT10>(param, content10)
                );
        }


        /// <summary>
        /// 构建文本标签
        /// </summary>
        /// <param name="value">文本内容</param>
        /// <returns></returns>
        public static IBlockAgentBase Label(string value)
        {
            // The text is kept verbatim, with no escaping or formatting, and becomes a detached
            // leaf ready to be added anywhere.
            return new PureValueAgent(value);
        }

        /// <summary>
        /// 构建文本标签
        /// <para>此方法会以"0"进行long的格式化</para>
        /// </summary>
        /// <param name="value">长整型数值</param>
        /// <returns></returns>
        public static IBlockAgentBase Label(long value)
        {
            // An int argument selects this overload rather than the double one. The fixed "0"
            // format writes 1234567 as "1234567" with no grouping.
            return new PureValueAgent(value, "0");
        }

        /// <summary>
        /// 构建文本标签
        /// <para>此方法会以"0.##"进行double的格式化</para>
        /// </summary>
        /// <param name="value">浮点型数值</param>
        /// <returns></returns>
        public static IBlockAgentBase Label(double value)
        {
            // A float argument also lands here, since only this overload accepts it without an
            // explicit cast. For example, 0.5 shows "0.5" and 10.0 shows "10".
            return new PureValueAgent(value, "0.##");
        }

        /// <summary>
        /// 构建文本换行标签
        /// </summary>
        /// <returns></returns>
        public static IBlockAgentBase NL()
        {
            // Adds a raw line feed character as text rather than a markup tag.
            return new PureValueAgent("\n");
        }

        /// <summary>
        /// 通过指定数量构建空格
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static IBlockAgentBase Space(int count)
        {
            // Space(3) binds here rather than to Space(float, params ...), because int is an exact
            // match. Space(3f) produces a SpaceBlock instead. A count of zero gives an empty
            // string, and a negative count throws ArgumentOutOfRangeException.
            return new PureValueAgent(new string(' ', count));
        }

        /// <summary>
        /// 构建一个富文本变量代理
        /// <para><inheritdoc cref="DelegateBlock"/></para> 
        /// <para><inheritdoc cref="ValueBlock"/></para> 
        /// </summary>
        /// <param name="value">变量,使用TextBlockBuilder.ToString()方法进行求值</param>
        /// <param name="name">变量名,该值只会让富文本显示出来而并不影响轮转和状态</param>
        /// <returns></returns>
        public static BlockBuilderAgent Value(string value, String name = "")
        {
            // An agent with no children. The value and name travel in the param, which
            // TextBlockPool applies to the ValueBlock when the tree is built.
            return BlockBuilderAgent.GetAgent<ValueBlock>(new TextBlockParam { Name = name, StringValue = value });
        }

        /// <summary>
        /// 构建一个富文本变量代理
        /// <para><inheritdoc cref="DelegateBlock"/></para> 
        /// <para><inheritdoc cref="ValueBlock"/></para> 
        /// <para><inheritdoc cref="TextBlockParam"/></para> 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="name"></param>
        /// <param name="minValid"></param>
        /// <param name="maxValid"></param>
        /// <param name="format"></param>
        /// <param name="enableInvalidValue"></param>
        /// <param name="invalidString"></param>
        /// <returns></returns>
        public static BlockBuilderAgent Value(int value, int minValid = int.MinValue, int maxValid = int.MaxValue, String name = "", string format = "N0", bool enableInvalidValue = true, string invalidString = null)
        {
            // Stores "N0" as the default format, where the float and double overloads store
            // "0.##". The bounds default to the full int range, so unless the caller narrows them
            // every int lies inside.
            return BlockBuilderAgent.GetAgent<NumberValueBlock>(new TextBlockParam { Name = name, NumberValue = value, NumberMinValid = minValid, NumberMaxValid = maxValid, ValueFormate = format, enableInvalidValue = enableInvalidValue, InvalidString = invalidString });

        }

        /// <summary>
        /// 构建一个富文本变量代理
        /// <para><inheritdoc cref="DelegateBlock"/></para> 
        /// <para><inheritdoc cref="ValueBlock"/></para> 
        /// <para><inheritdoc cref="TextBlockParam"/></para> 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="name"></param>
        /// <param name="minValid"></param>
        /// <param name="maxValid"></param>
        /// <param name="format"></param>
        /// <param name="enableInvalidValue"></param>
        /// <param name="invalidString"></param>
        /// <returns></returns>
        public static BlockBuilderAgent Value(float value, float minValid = float.MinValue, float maxValid = float.MaxValue, String name = "", string format = "0.##", bool enableInvalidValue = true, string invalidString = null)
        {
            // float.MinValue is the most negative finite float, not the smallest positive one, so
            // the default bounds span every finite value.
            return BlockBuilderAgent.GetAgent<NumberValueBlock>(new TextBlockParam { Name = name, NumberValue = value, NumberMinValid = minValid, NumberMaxValid = maxValid, ValueFormate = format, enableInvalidValue = enableInvalidValue, InvalidString = invalidString });
        }

        /// <summary>
        /// 构建一个富文本变量代理
        /// <para><inheritdoc cref="DelegateBlock"/></para> 
        /// <para><inheritdoc cref="ValueBlock"/></para> 
        /// <para><inheritdoc cref="TextBlockParam"/></para> 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="name"></param>
        /// <param name="minValid"></param>
        /// <param name="maxValid"></param>
        /// <param name="format"></param>
        /// <param name="enableInvalidValue"></param>
        /// <param name="invalidString"></param>
        /// <returns></returns>
        public static BlockBuilderAgent Value(double value, double minValid = double.MinValue, double maxValid = double.MaxValue, String name = "", string format = "0.##", bool enableInvalidValue = true, string invalidString = null)
        {
            // Same fields as the float overload, with the bounds defaulting to the double
            // extremes.
            return BlockBuilderAgent.GetAgent<NumberValueBlock>(new TextBlockParam { Name = name, NumberValue = value, NumberMinValid = minValid, NumberMaxValid = maxValid, ValueFormate = format, enableInvalidValue = enableInvalidValue, InvalidString = invalidString });
        }

        /// <summary>
        /// 构建一个富文本变量代理
        /// <para><inheritdoc cref="DelegateBlock"/></para> 
        /// <para><inheritdoc cref="ValueBlock"/></para> 
        /// </summary>
        /// <param name="value">变量,使用TextBlockBuilder.ToString()方法进行求值</param>
        /// <param name="name">变量名,该值只会让富文本显示出来而并不影响轮转和状态</param>
        /// <returns></returns>
        public static BlockBuilderAgent Value(TimingStamp value, String name = "")
        {
            // Childless DateTimeValueBlock agent whose param carries the stamp and the name.
            return BlockBuilderAgent.GetAgent<DateTimeValueBlock>(new TextBlockParam { Name = name, TimeValue = value });
        }

        /// <summary>
        /// 构建一个富文本判别标签
        /// </summary>
        /// <param name="condition">判别条件,使用TextBlockBuilder.ToString()方法进行求值</param>
        /// <param name="caseTrue">判别TRUE时</param>
        /// <param name="caseFalse">判别FALSE时</param>
        /// <returns></returns>
        public static BlockBuilderAgent Condition(Func<bool> condition, TextBlockBuilder caseTrue, TextBlockBuilder caseFalse)
        {
            // Both branches are builders stored in the param, not child agents, so DisposeAgent on
            // this agent does not release them.
            return BlockBuilderAgent.GetAgent<ConditionBlock>(new TextBlockParam { ConditionAction = condition, TrueBlock = caseTrue, FlaseBlock = caseFalse });
        }

        /// <summary>
        /// 构建一个符文本委托标签
        /// <para>此方法会初始化一个新的对象,此对象尽量作为初始函数或者无状态函数使用</para>
        /// </summary>
        /// <param name="getString">返回的函数</param>
        /// <returns></returns>
        public static BlockBuilderAgent Delegate(Func<string> getString)
        {
            // Stores getString without invoking it. The agent has no children.
            return BlockBuilderAgent.GetAgent<DelegateBlock>(new TextBlockParam { GetString = getString });

        }

        /// <summary>
        /// 对齐
        /// </summary>
        /// <param name="align">对齐方式</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Align(AlignBlock.Align align, params IBlockAgentBase[] content)
        {
            // The alignment travels in the param and the wrapped content becomes the agent's
            // children.
            return BlockBuilderAgent.GetAgent<AlignBlock>(new TextBlockParam { Align = align }, content);
        }


        /// <summary>
        /// 颜色
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Color(Color color, params IBlockAgentBase[] content)
        {
            // Fills Color and sets ColorString to string.Empty. The string overload below does the
            // reverse, so each call leaves exactly one of the two fields carrying a value.
            return BlockBuilderAgent.GetAgent<ColorBlock>(new TextBlockParam { Color = color, ColorString = string.Empty }, content);
        }

        /// <summary>
        /// 颜色
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Color(string color, params IBlockAgentBase[] content)
        {
            // Fully qualified because the method name Color hides the UnityEngine.Color type
            // inside this class. Color.clear fills the unused field.
            return BlockBuilderAgent.GetAgent<ColorBlock>(new TextBlockParam { Color = UnityEngine.Color.clear, ColorString = color }, content);
        }


        /// <summary>
        /// 粗体
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent B(params IBlockAgentBase[] content)
        {
            // Tag-only factories such as this one pass TextBlockParam.Empty, since they take no
            // settings.
            return BlockBuilderAgent.GetAgent<BBlock>(TextBlockParam.Empty, content);
        }


        /// <summary>
        /// 斜体
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent I(params IBlockAgentBase[] content)
        {
            // Same shape as B, with only the builder type IBlock differing.
            return BlockBuilderAgent.GetAgent<IBlock>(TextBlockParam.Empty, content);

        }


        /// <summary>
        /// 行内等宽
        /// </summary>
        /// <param name="cspace">文字的间距</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Cspace(float cspace, params IBlockAgentBase[] content)
        {
            // Writes CharacterPitchSpace, the same field Mspace uses. The builder type alone tells
            // the two tags apart.
            return BlockBuilderAgent.GetAgent<CspaceBlock>(new TextBlockParam { CharacterPitchSpace = cspace }, content);
        }

        /// <summary>
        /// 字体
        /// </summary>
        /// <param name="font">字体库路径 -- 字体名 </param>
        /// <param name="material">材质或者直接为字体名</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Font(string font, string material, params IBlockAgentBase[] content)
        {
            // Both strings are stored unchanged in the param. No path or name check happens here.
            return BlockBuilderAgent.GetAgent<FontBlock>(new TextBlockParam { Font = font, FontMaterial = material }, content);
        }

        /// <summary>
        /// 行间距
        /// </summary>
        /// <param name="height">行间距</param>
        /// <param name="units">单位类型</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent LineHeight(float height, RichTextUnits units, params IBlockAgentBase[] content)
        {
            // The explicit-units form of LineHeight. The overload below fixes the units to pixel.
            return BlockBuilderAgent.GetAgent<LineHeightBlock>(new TextBlockParam { LineHeight = height, Units = units }, content);
        }

        /// <summary>
        /// 行间距
        /// </summary>
        /// <param name="height">行间距</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent LineHeight(float height, params IBlockAgentBase[] content)
        {
            // Chosen when the second argument is not a RichTextUnits. A content agent passed
            // second is taken into the params array.
            return BlockBuilderAgent.GetAgent<LineHeightBlock>(new TextBlockParam { LineHeight = height, Units = RichTextUnits.pixel }, content);
        }

        /// <summary>
        /// 行首缩进(段落首行缩进标签)
        /// </summary>
        /// <param name="indent">首行缩进值</param>
        /// <param name="units">单位类型</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent LineIndent(float indent, RichTextUnits units, params IBlockAgentBase[] content)
        {
            // Same pattern as LineHeight, writing LineIndent plus the units.
            return BlockBuilderAgent.GetAgent<LineIndentBlock>(new TextBlockParam { LineIndent = indent, Units = units }, content);
        }

        /// <summary>
        /// 行首缩进(段落首行缩进标签)
        /// </summary>
        /// <param name="indent">首行缩进值</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent LineIndent(float indent, params IBlockAgentBase[] content)
        {
            // Units default to RichTextUnits.pixel, as in every unit-less overload in this class.
            return BlockBuilderAgent.GetAgent<LineIndentBlock>(new TextBlockParam { LineIndent = indent, Units = RichTextUnits.pixel }, content);
        }

        /// <summary>
        /// 文本标记响应接口标签
        /// <para>使用大写U和数字3分工构建此编号,他将会产生超链接元素,围绕输入内容产生可悬浮超链接元素</para>
        /// </summary>
        /// <param name="id">响应长ID,文本标记长度不得超过15位</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent ID(string id, params IBlockAgentBase[] content)
        {
            // The id string is stored unchanged. No length check happens here despite the limit
            // named in the doc comment.
            return BlockBuilderAgent.GetAgent<IDBlock>(new TextBlockParam { ID = id }, content);
        }

        /// <summary>
        /// 小写显示标签(全部字母以小写进行呈现,大写将保持大写,不支持特俗字母)
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Lowercase(params IBlockAgentBase[] content)
        {
            // Case-transform tags take no settings. Only the builder type differs between
            // Lowercase, Uppercase and Smallcaps.
            return BlockBuilderAgent.GetAgent<LowercaseBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 大写显示标签(全部字母以大写进行呈现)
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Uppercase(params IBlockAgentBase[] content)
        {
            // Same shape as Lowercase, with the UppercaseBlock builder type.
            return BlockBuilderAgent.GetAgent<UppercaseBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 以小号大写字母显示(全部字母以大写字母进行呈现,但小写字母会更小)
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Smallcaps(params IBlockAgentBase[] content)
        {
            // Same shape as Lowercase, with the SmallcapsBlock builder type.
            return BlockBuilderAgent.GetAgent<SmallcapsBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 整体外边距
        /// </summary>
        /// <param name="value">数值</param>
        /// <param name="left">元素左侧边距</param>
        /// <param name="right">元素右侧边距</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Margin(float margin, float left, float right, params IBlockAgentBase[] content)
        {
            // All three values are stored side by side in the param. No single-value overload
            // exists for Margin.
            return BlockBuilderAgent.GetAgent<MarginBlock>(new TextBlockParam { Margin = margin, MarginLeft = left, MarginRight = right }, content);
        }


        /// <summary>
        /// 文本标记标签
        /// </summary>
        /// <param name="color">标记颜色</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Mark(Color color, params IBlockAgentBase[] content)
        {
            // Sets only Color. ColorString is left at whatever a fresh TextBlockParam holds.
            return BlockBuilderAgent.GetAgent<MarkBlock>(new TextBlockParam { Color = color }, content);
        }

        /// <summary>
        /// 行外等宽标签
        /// </summary>
        /// <param name="mspace">行外等宽</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Mspace(float mspace, params IBlockAgentBase[] content)
        {
            // Writes CharacterPitchSpace, shared with Cspace. MspaceBlock is the only difference.
            return BlockBuilderAgent.GetAgent<MspaceBlock>(new TextBlockParam { CharacterPitchSpace = mspace }, content);
        }

        /// <summary>
        /// 折叠合并标签
        /// </summary>
        /// <param name="content">包裹的内容</param>
        /// <returns></returns>
        public static BlockBuilderAgent Noparse(params IBlockAgentBase[] content)
        {
            // Parameterless wrapper. Like every factory, it returns a detached agent that can be
            // given further children with Add.
            return BlockBuilderAgent.GetAgent<NoparseBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 无换行折叠标签
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Nobr(params IBlockAgentBase[] content)
        {
            // Parameterless wrapper with the NobrBlock builder type.
            return BlockBuilderAgent.GetAgent<NobrBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 换页标签
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Page(params IBlockAgentBase[] content)
        {
            // Parameterless wrapper with the PageBlock builder type.
            return BlockBuilderAgent.GetAgent<PageBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 位置标签
        /// </summary>
        /// <param name="pos">行间距</param>
        /// <param name="units">单位类型</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Pos(float pos, RichTextUnits units, params IBlockAgentBase[] content)
        {
            // Explicit-units form. Pos, Size, Space, Voffset and Width each pair a value field
            // with the shared Units field.
            return BlockBuilderAgent.GetAgent<PosBlock>(new TextBlockParam { Pos = pos, Units = units }, content);
        }

        /// <summary>
        /// 位置标签
        /// </summary>
        /// <param name="pos">位置</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Pos(float pos, params IBlockAgentBase[] content)
        {
            // Unit-less form of Pos, which stores RichTextUnits.pixel.
            return BlockBuilderAgent.GetAgent<PosBlock>(new TextBlockParam { Pos = pos, Units = RichTextUnits.pixel }, content);
        }

        /// <summary>
        /// 文本大小
        /// </summary>
        /// <param name="size">行间距</param>
        /// <param name="units">单位类型</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Size(float size, RichTextUnits units, params IBlockAgentBase[] content)
        {
            // Writes TextSize and Units. The unit-less overload below picks pixel.
            return BlockBuilderAgent.GetAgent<SizeBlock>(new TextBlockParam { TextSize = size, Units = units }, content);
        }

        /// <summary>
        /// 文本大小
        /// </summary>
        /// <param name="size">文本大小</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Size(float size, params IBlockAgentBase[] content)
        {
            // Unit-less Size. A RichTextUnits second argument would select the overload above
            // instead.
            return BlockBuilderAgent.GetAgent<SizeBlock>(new TextBlockParam { TextSize = size, Units = RichTextUnits.pixel }, content);
        }

        /// <summary>
        /// 文本占位
        /// </summary>
        /// <param name="space">行间距</param>
        /// <param name="units">单位类型</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Space(float space, RichTextUnits units, params IBlockAgentBase[] content)
        {
            // Tag form of Space, unlike Space(int), which returns a plain run of space characters.
            return BlockBuilderAgent.GetAgent<SpaceBlock>(new TextBlockParam { Space = space, Units = units }, content);
        }

        /// <summary>
        /// 文本占位
        /// </summary>
        /// <param name="space">文本占位</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Space(float space, params IBlockAgentBase[] content)
        {
            // Space(2.5f) resolves here. An int literal such as Space(2) goes to Space(int)
            // instead.
            return BlockBuilderAgent.GetAgent<SpaceBlock>(new TextBlockParam { Space = space, Units = RichTextUnits.pixel }, content);
        }

        /// <summary>
        /// 精灵标签
        /// </summary>
        /// <param name="sprite">精灵名</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Sprite(string sprite, params IBlockAgentBase[] content)
        {
            // Simplest sprite form: index 0, no sub-name and a white color are filled in
            // explicitly.
            return BlockBuilderAgent.GetAgent<SpriteBlock>(new TextBlockParam { Sprite = sprite, SpriteIndex = 0, SpriteSubName = null, SpriteColor = UnityEngine.Color.white }, content);
        }

        /// <summary>
        /// 精灵标签
        /// </summary>
        /// <param name="sprite">精灵名</param>
        /// <param name="index">精灵绘图顺序下的序号</param>
        /// <param name="color">颜色</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Sprite(string sprite, int index, Color color, params IBlockAgentBase[] content)
        {
            // Index and color are given, and SpriteSubName is set to null.
            return BlockBuilderAgent.GetAgent<SpriteBlock>(new TextBlockParam { Sprite = sprite, SpriteIndex = index, SpriteSubName = null, SpriteColor = color }, content);
        }

        /// <summary>
        /// 精灵标签
        /// </summary>
        /// <param name="sprite">精灵名</param>
        /// <param name="subSprite">精灵名内的子精灵名</param>
        /// <param name="color">颜色</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Sprite(string sprite, string subSprite, Color color, params IBlockAgentBase[] content)
        {
            // SpriteIndex is not assigned here, so it keeps whatever a fresh TextBlockParam holds.
            return BlockBuilderAgent.GetAgent<SpriteBlock>(new TextBlockParam { Sprite = sprite, SpriteSubName = subSprite, SpriteColor = color }, content);
        }

        /// <summary>
        /// 删除符标签
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent S(params IBlockAgentBase[] content)
        {
            // Parameterless wrapper with the SBlock builder type.
            return BlockBuilderAgent.GetAgent<SBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 下划线标签
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent U(params IBlockAgentBase[] content)
        {
            // Parameterless wrapper with the UBlock builder type.
            return BlockBuilderAgent.GetAgent<UBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 样式
        /// </summary>
        /// <param name="styleName">样式名</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Style(string style, params IBlockAgentBase[] content)
        {
            // The style name is stored unchanged in the param's Style field.
            return BlockBuilderAgent.GetAgent<StyleBlock>(new TextBlockParam { Style = style }, content);
        }

        /// <summary>
        /// 上标
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Sup(params IBlockAgentBase[] content)
        {
            // Parameterless wrapper with the SupBlock builder type.
            return BlockBuilderAgent.GetAgent<SupBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 下标
        /// </summary>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Sub(params IBlockAgentBase[] content)
        {
            // Parameterless wrapper with the SubBlock builder type.
            return BlockBuilderAgent.GetAgent<SubBlock>(TextBlockParam.Empty, content);
        }

        /// <summary>
        /// 垂直位置偏移
        /// </summary>
        /// <param name="voffset">垂直位置偏移</param>
        /// <param name="units">现行画中像素单位转换率,建议使用RichTextUnits.rate枚举类进行描述</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Voffset(float voffset, RichTextUnits units, params IBlockAgentBase[] content)
        {
            // Writes Voffset together with the chosen units.
            return BlockBuilderAgent.GetAgent<VoffsetBlock>(new TextBlockParam { Voffset = voffset, Units = units }, content);
        }

        /// <summary>
        /// 垂直位置偏移
        /// </summary>
        /// <param name="voffset">垂直位置偏移</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Voffset(float voffset, params IBlockAgentBase[] content)
        {
            // Unit-less Voffset, which stores RichTextUnits.pixel.
            return BlockBuilderAgent.GetAgent<VoffsetBlock>(new TextBlockParam { Voffset = voffset, Units = RichTextUnits.pixel }, content);
        }

        /// <summary>
        /// 包围盒宽度
        /// </summary>
        /// <param name="value">包围盒宽度</param>
        /// <param name="units">现行画中像素单位转换率,建议使用RichTextUnits.rate枚举类进行描述</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Width(float value, RichTextUnits units, params IBlockAgentBase[] content)
        {
            // Writes Width together with the chosen units.
            return BlockBuilderAgent.GetAgent<WidthBlock>(new TextBlockParam { Width = value, Units = units }, content);
        }

        /// <summary>
        /// 包围盒宽度
        /// </summary>
        /// <param name="value">包围盒宽度</param>
        /// <param name="content">包裹的内容</param>
        public static BlockBuilderAgent Width(float value, params IBlockAgentBase[] content)
        {
            // Unit-less Width, the last of the tag factories, which stores RichTextUnits.pixel.
            return BlockBuilderAgent.GetAgent<WidthBlock>(new TextBlockParam { Width = value, Units = RichTextUnits.pixel }, content);
        }
    }
}
