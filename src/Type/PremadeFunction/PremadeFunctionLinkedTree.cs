/*
 * Declares a class whose only state is a private linked list of PremadeFunctionJumpWire values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DranoBex.Runtime.Type.PremadeFunction
{
    public class PremadeFunctionLinkedTree
    {

        LinkedList<PremadeFunctionJumpWire> linkFunc;

    }
}
