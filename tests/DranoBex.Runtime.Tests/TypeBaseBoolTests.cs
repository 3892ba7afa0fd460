/*
 * Tests the packed bool vectors Bool1, Bool2, Bool3 and the growable Booln. Bool3 masks select
 * axes of vectors and rotations, and conversions between the types keep the axes in x, y, z order.
 * The int casts show x as bit 1, y as bit 2 and z as bit 4.
 */
using System;
using DranoBex.Runtime.Type;
using DranoBex.Runtime.Type.Base;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class TypeBaseBoolTests
    {
        [Fact]
        public void Bool3MasksAndSelectsAxesOfVectorsAndRotations()
        {
            var v = new Vector3(3, 4, 12);
            var zx = Bool3.SelectZX;
            // Multiplying by a mask zeroes the unselected axes, in either operand order.
            Assert.Equal(new Vector3(3, 0, 12), zx * v);
            Assert.Equal(new Vector3(3, 0, 12), v * zx);
            // Dividing a vector by a mask gives the length of the selected axes: sqrt(3² + 4²) =
            // 5.
            Assert.Equal(5f, v / Bool3.SelectXY);
            Assert.Equal(new Vector3(2, 1, 1), Bool3.SelectX + Vector3.one);
            // Subtracting a mask subtracts 1 on each selected axis: y goes from 4 to 3.
            Assert.Equal(new Vector3(3, 3, 12), v - Bool3.SelectY);
            Assert.Equal(new Vector3(0.5f, 0, 0), Bool3.SelectX / new Vector3(2, 4, 8));
            // With x and z selected, the first selected axis, x, is returned; an empty mask gives
            // 0.
            Assert.Equal(3f, zx.GetSelectVector(v));
            Assert.Equal(0f, Bool3.SelectNull.GetSelectVector(v));
            // Every selected axis is set to the value, and the others are kept.
            Assert.Equal(new Vector3(7, 4, 7), zx.SetSelectVector(v, 7));

            var turned = Bool3.SelectY.SetSelectRotation(Quaternion.Euler(10, 20, 30), 45);
            Assert.True(Quaternion.Angle(Quaternion.Euler(10, 45, 30), turned) < 0.01f);
            Assert.Equal(45f, Bool3.SelectY.GetSelectRotation(turned), 3);
            // On a quaternion, SetSelectVector returns Euler angles with the selected axis
            // replaced.
            var euler = Bool3.SelectZ.SetSelectVector(Quaternion.Euler(10, 20, 30), 60);
            Assert.Equal(10f, euler.x, 3);
            Assert.Equal(60f, euler.z, 3);

            var axes = new Bool3(true, true, false);
            axes.y = false;
            axes.z = true;
            // x and z set give 1 + 4 = 5.
            Assert.Equal(5, (int)axes);
            axes.x = false;
            Assert.Equal(Bool3.SelectZ, axes);
        }

        [Fact]
        public void SettersClearBitsAndConversionsKeepTheAxisOrder()
        {
            var one = new Bool1(true);
            one.x = false;
            Assert.False(one.x);
            Assert.False((bool)one);
            // XOR with true inverts each bit.
            Assert.False((bool)(new Bool1(true) ^ true));
            Assert.True((bool)(new Bool1(false) ^ true));

            var two = new Bool2(-1, 5);
            // -1 maps to false and 5 to true, so only the y bit is set, giving 2.
            Assert.Equal(2, (int)two);
            Assert.Equal(new Vector2(0, 4), two * new Vector2(3, 4));
            two.x = true;
            two.y = false;
            Assert.Equal(1, (int)two);
            Assert.Equal(new Vector2(1, 0), (Vector2)two);

            Assert.Equal(new Vector3(0, 1, 1), (Vector3)(Bool3.SelectX ^ true));
            Assert.Equal(new Vector3(0, 1, 1), (Vector3)(true ^ Bool3.SelectX));
            // Narrowing keeps the leading axes; Bool1 from ZX keeps only x.
            var fromThree = (Bool2)Bool3.SelectXYZ;
            Assert.True(fromThree.x && fromThree.y);
            Assert.True(((Bool1)Bool3.SelectZX).x);

            var n = (Booln)Bool3.SelectZX;
            Assert.Equal(new[] { true, false, true }, new[] { n.GetBool(0), n.GetBool(1), n.GetBool(2) });
            Assert.Equal(Bool3.SelectZX, (Bool3)n);
            var pair = (Bool2)n;
            Assert.True(pair.x && !pair.y);
            // A two-bit Booln has no index 2, so converting it to Bool3 throws.
            Assert.Throws<IndexOutOfRangeException>(() => (Bool3)(Booln)new Bool2(true, true));
        }

        [Fact]
        public void BoolnGrowsPastAWordAndReusesRemovedBits()
        {
            var n = new Booln(31);
            n.SetBool(30);
            // Bits 31 and 32 cross the 32-bit word boundary, so the store must grow.
            n.AddBool(true);
            n.AddBool(false);
            Assert.True(n.GetBool(30));
            Assert.True(n.GetBool(31));
            Assert.False(n.GetBool(32));

            n.SetBool(32, true);
            n.RemoveBool();
            Assert.Throws<IndexOutOfRangeException>(() => n.GetBool(32));
            n.AddBool(false);
            // Re-adding bit 32 after removing it reads false, so removal cleared the earlier true.
            Assert.False(n.GetBool(32));
            Assert.True(n.GetBool(31));
            n.ResetBool(30);
            Assert.False(n.GetBool(30));
            Assert.Throws<IndexOutOfRangeException>(() => n.SetBool(-1));
            // A Booln of length 0 has no readable bit.
            Assert.Throws<IndexOutOfRangeException>(() => new Booln(0).GetBool(0));
        }
    }
}
