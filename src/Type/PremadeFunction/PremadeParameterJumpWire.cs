/*
 * Declares fields for a parameter's type, owner, value and getter/setter delegates; the
 * constructor assigns none of them.
 */
using System;

namespace DranoBex.Runtime.Type.PremadeFunction
{
    public class PremadeParameterJumpWire
    {
        System.Type paramType;
        object instance;
        object value;
        Action<object> valueSetter;
        Func<object> valueGetter;
        public PremadeParameterJumpWire() { 
            
        }
    }
}
