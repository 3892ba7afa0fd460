/*
 * Turns this object's transform toward a target on each physics step, at a capped angular speed.
 * The target can be assigned directly or found by name in Awake. targetValid is set from the
 * target whenever it is assigned or the component is enabled.
 */
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type;

namespace DranoBex
{
    public class LookAtSomething : WeaklyMonoBase
    {
        public string lookAtTargetName = "";

        [SerializeField]
        private Transform lookAtTarget = null;

        public bool ReversLookVector = false;

        public Vector3 LookAtVector = Vector3.up;

        public Vector3 UseableRotateVector = Vector3.one;
        public Vector3 AppedRotateAngle = Vector3.zero;

        public float RotateSpeed = 1;

        private bool targetValid = true;
        public Transform LookAtTarget { get => lookAtTarget; set { lookAtTarget = value; targetValid = lookAtTarget != null; } }


        void Awake()
        {
            // A target assigned in the inspector wins; a name lookup happens only when that is
            // empty and a name is given.
            if (lookAtTarget == null && lookAtTargetName != null && lookAtTargetName != "")
            {
                // If no object has that name, Find returns null and the ?. keeps the target null.
                lookAtTarget = GameObject.Find(lookAtTargetName)?.transform;
            }
        }

        public void OnEnable()
        {
            // Awake runs before the first OnEnable, so this also picks up a target found by name.
            targetValid = lookAtTarget != null;
        }
        
        public void FixedUpdate()
        {
            // The flag is set by the LookAtTarget setter and OnEnable; a target destroyed since
            // then reads as null and is skipped too.
            if (!targetValid || lookAtTarget == null) return;

            Vector3 direction = ReversLookVector ?
                transform.position - lookAtTarget.position :
                lookAtTarget.position - transform.position;

            // The rotation that looks along direction with LookAtVector as up is taken as Euler
            // angles, then adjusted by UseableRotateVector and AppedRotateAngle.
            Vector3 targetEuler = Quaternion.LookRotation(direction, LookAtVector).eulerAngles.Mul(UseableRotateVector).Add(AppedRotateAngle);

            // RotateTowards takes the step in degrees, so RotateSpeed is degrees per second; at 90
            // and a 0.02 s fixed step, each call turns at most 1.8 degrees.
            float step = RotateSpeed * Time.deltaTime;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(targetEuler), step);
        }
    }
}
