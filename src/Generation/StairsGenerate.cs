/*
 * Declares empty serializable settings types and the generator components that bind BaseGenerate
 * to them: StairsGenerate uses StairsGeneration, and GenMethod accepts any WeaklyObject and adds a
 * node name.
 */
using System;
using UnityEngine;
using DranoBex.Runtime.Type;

namespace DranoBex.Runtime.Generation
{
    [Serializable]
    public class PlaneWithHoleGeneration : WeaklyObject
    {

    }

    [Serializable]
    public class RectangularSurroundWithHoleGeneration : WeaklyObject
    {

    }

    public class GenMethod : BaseGenerate<WeaklyObject>
    {
        public string NewNodeName = "GEN_NODE_METHOD";
    }


    public class StairsGenerate : BaseGenerate<StairsGeneration>
    {

    }

    [Serializable]
    public class StairsGeneration : WeaklyObject
    {

    }
}
