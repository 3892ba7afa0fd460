/*
 * A component base class for level-of-detail colliders, carrying bounds and per-axis collision
 * flags for subclasses to test against. Whenever the editor validates one of these components,
 * every LodColliderBase on the same GameObject is sorted by SeqLevels and renumbered 1 to n.
 * CompareTo supplies that ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DranoBex.Runtime.Type;

namespace DranoBex.Runtime.CollisionLOD
{
    /// <summary>
    /// 优化碰撞器抽象类，用于添加在带有碰撞箱的物体上 <br/>
    /// 
    /// 此类会剔除隐藏状态的物体不进行碰撞检测 <br/>
    /// 可以自定义添加体积小的碰撞器到物体上，靠近目标时检测碰撞 <br/>
    /// 理论上可以添加多个体积逐渐增大的碰撞箱到物体上，但最好不要超过3个
    /// </summary>
    public  abstract class LodColliderBase :Type.WeaklyMonoBase, IComparable
    {
        protected static ProgramFlowLinear ProgramFlow;

        /// <summary>
        /// A negative value is replaced in OnValidate by the component count before renumbering, so
        /// a new component sorts after the existing levels.
        /// </summary>
        public int SeqLevels = -1;
        /// <summary>
        /// By default x and z take part in collision tests and y does not.
        /// </summary>
        public Bool3 EnableCollisionAxis = new Bool3(1, 0, 1);
        [SerializeField]
        bool noInitializationRequired = false;
        List<LodColliderBase> allLodColliderList = null;
        public Bounds BoundSize;

        private void OnValidate()
        {
            noInitializationRequired = true;
            LodColliderBase[] colliders = transform.GetComponents<LodColliderBase>();
            if (SeqLevels < 0)
                SeqLevels = colliders.Length;
            List<LodColliderBase> colliderList = colliders.ToList();
            // For example, levels 5, 2 and 7 become 2, 1 and 3. List.Sort is not stable, so
            // components with equal levels may be numbered in either order.
            MakeLevelLinearArray(colliderList);
        }

        private void Start()
        {
            if (noInitializationRequired)
            {

            }
        }
        void MakeLevelLinearArray(List<LodColliderBase> colliderList)
        {
            colliderList.Sort();
            int level = 1;
            foreach (LodColliderBase item in colliderList)
                item.SeqLevels = level++;
        }
        public int CompareTo(object obj)
        {
            // Any other argument goes to int.CompareTo: null sorts first, an int is compared with
            // the level, anything else throws.
            if (obj is LodColliderBase other)
                return SeqLevels.CompareTo(other.SeqLevels);
            else
                return SeqLevels.CompareTo(obj);
        }
    }

}
