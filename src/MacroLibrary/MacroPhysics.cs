/*
 * Wraps Unity's overlap checks so that each one also draws the tested shape for a while, green on
 * a hit and red on a miss. It also adds a transform extension that tests a box around the object's
 * collider.
 */
using UnityEngine;
using UnityEngine.Internal;
using DranoBex.Runtime.Debuger;

namespace DranoBex.Runtime.MacroLibrary
{
	public static class MacroPhysics
	{
		public static bool CheckIsCollision(this Transform transform)
		{
			return CheckIsCollision(transform, Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
		}
		public static bool CheckIsCollision(this Transform transform, LayerMask layer, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			// GetComponentInChildren also checks the transform itself. Without any collider, a box
			// with half extents of one, two units per side, is tested at the transform's position.
			var collider = transform.GetComponentInChildren<Collider>();
			Vector3 halfExtents = new Vector3(1, 1, 1);
			if (collider != null) halfExtents = collider.bounds.extents;
			// The box is centred on the collider's bounds centre, or on the transform without one.
			return CheckBox(collider != null ? collider.bounds.center : transform.position, halfExtents, transform.rotation, layer, queryTriggerInteraction);
		}
		/// <summary>
		/// The DefaultValue attributes only record defaults as metadata, so callers must still pass
		/// the orientation, mask and trigger mode. debugDraw defaults to on, with a duration of 5
		/// handed to the drawer.
		/// </summary>
		public static bool CheckBox(Vector3 center, Vector3 halfExtents, [DefaultValue("Quaternion.identity")] Quaternion orientation, [DefaultValue("DefaultRaycastLayers")] int layermask, [DefaultValue("QueryTriggerInteraction.UseGlobal")] QueryTriggerInteraction queryTriggerInteraction, bool debugDraw = true, float duration = 5)
		{
			var hitValid = Physics.CheckBox(center, halfExtents, orientation, layermask, queryTriggerInteraction);
			if (debugDraw) MacroDebugDraw.DrawBoxHF(center, orientation, halfExtents, GetHitResultColor(hitValid), duration);
			return hitValid;
		}
		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, [DefaultValue("DefaultRaycastLayers")] int layerMask, [DefaultValue("QueryTriggerInteraction.UseGlobal")] QueryTriggerInteraction queryTriggerInteraction, bool debugDraw = true, float duration = 5)
		{
			var hitValid = Physics.CheckCapsule(start, end, radius, layerMask, queryTriggerInteraction);
			// Only a sphere at the start point is drawn, not the full capsule up to end.
			if (debugDraw) MacroDebugDraw.DrawSpere(start, Quaternion.identity, radius, GetHitResultColor(hitValid), duration);
			return hitValid;
		}
		public static bool CheckSphere(Vector3 position, float radius, [DefaultValue("DefaultRaycastLayers")] LayerMask layer, [DefaultValue("QueryTriggerInteraction.UseGlobal")] QueryTriggerInteraction queryTriggerInteraction, bool debugDraw = true, float duration = 5)
		{
			// The LayerMask converts implicitly to its int mask for Physics.CheckSphere.
			var hitValid = Physics.CheckSphere(position, radius, layer, queryTriggerInteraction);
			if (debugDraw) MacroDebugDraw.DrawSpere(position, Quaternion.identity, radius, GetHitResultColor(hitValid), duration);
			return hitValid;
		}
		static Color GetHitResultColor(bool hitValid) => hitValid ? Color.green : Color.red;
	}
}
