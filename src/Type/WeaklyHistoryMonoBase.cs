/*
 * Keeps the transform's starting local position, rotation and scale, captured in Start, and
 * exposes a set of last local values through the History properties. Start and Update are virtual
 * hooks for subclasses.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.Type
{
    public class WeaklyHistoryMonoBase : WeaklyMonoBase
    {
        Vector3 initial_WorldPosition;
        Quaternion initial_WorldRotation;
        Vector3 last_WorldPosition;
        Quaternion last_WorldRotation;

        Vector3 initial_LocalPosition;
        Quaternion initial_LocalRotation;
        Vector3 initial_LocalScale;
        Vector3 last_LocalPosition;
        Quaternion last_LocalRotation;
        Vector3 last_LocalScale;

        bool enableUpdateLastTransform = false;

        public Vector3 HistoryPosition => last_LocalPosition;
        public Quaternion HistoryRotation => last_LocalRotation;
        public Vector3 HistoryScale => last_LocalScale;

        protected virtual void Start()
        {
            // These are captured in Start rather than Awake, so they reflect any placement done by
            // other scripts' Awake.
            initial_LocalPosition = transform.localPosition;
            initial_LocalRotation = transform.localRotation;
            initial_LocalScale = transform.localScale;
        }

        protected virtual void Update()
        {

        }
    }
}
