using UnityEngine;

namespace DranoBex.Runtime.CollisionLOD
{
    public class LodBoxCollider : LodColliderBase
    {

        private static bool CheckCollision(LodBoxCollider box1, LodBoxCollider box2)
        {
            // Axis-aligned overlap test on the BoundSize boxes; touching faces count as
            // overlapping because the checks use >=.
            var max1 = box1.BoundSize.max;
            var min1 = box1.BoundSize.min;
            var max2 = box2.BoundSize.max;
            var min2 = box2.BoundSize.min;

            bool overlapX = max1.x >= min2.x && max2.x >= min1.x;
            bool overlapY = max1.y >= min2.y && max2.y >= min1.y;
            bool overlapZ = max1.z >= min2.z && max2.z >= min1.z;

            // With every axis enabled on both boxes this is the plain overlap test; otherwise the
            // disabled-axis rules below decide (the default Bool3(1,0,1) disables y).
            bool enableAllAxis = box1.EnableCollisionAxis.x
                              && box2.EnableCollisionAxis.x
                              && box1.EnableCollisionAxis.y
                              && box2.EnableCollisionAxis.y
                              && box1.EnableCollisionAxis.z
                              && box2.EnableCollisionAxis.z;
            if (enableAllAxis)
                return overlapX && overlapY && overlapZ;

            // 确定 X 轴的重叠条件：
            // 如果 X 轴未启用，只要 Y 轴 或 Z 轴重叠即可计为碰撞
            // 如果 X 轴已启用，则进行正常重叠条件判断
            bool passXAxis = (!box1.EnableCollisionAxis.x || !box2.EnableCollisionAxis.x) ? (overlapY || overlapZ) : overlapX;

            // 确定 Y 轴的重叠条件：
            // 如果 Y 轴未启用，只要 X 轴或 Z 轴重叠即可计为碰撞
            // 如果 Y 轴已启用，则进行正常重叠条件判断
            bool passYAxis = (!box1.EnableCollisionAxis.y || !box2.EnableCollisionAxis.y) ? (overlapX || overlapZ) : overlapY;

            // 确定 Z 轴的重叠条件：
            // 如果 Z 轴未启用，只要 X 轴或 Y 轴重叠即可计为碰撞
            // 如果 Z 轴已启用，则进行正常重叠条件判断
            bool passZAxis = (!box1.EnableCollisionAxis.z || !box2.EnableCollisionAxis.z) ? (overlapX || overlapY) : overlapZ;

            // 最终碰撞成立需要所有的轴都满足条件
            // 这意味着：
            //  - 如果某个轴被禁用，其它轴中只要有一个是部分重叠，就算该轴也算通过。
            //  - 如果某个轴被启用，则其条件为 min/max 对应相交。
            return passXAxis && passYAxis && passZAxis;
        }

        
    }
}
