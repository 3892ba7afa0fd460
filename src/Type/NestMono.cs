/*
 * Declares a MonoBehaviour holding a private set of the empty nested Nesting type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DranoBex.Runtime.Type
{
    public class NestMono : MonoBehaviour
    {
        protected class Nesting
        {

        }
        private HashSet<Nesting> nestings = new HashSet<Nesting>();
    }
}
