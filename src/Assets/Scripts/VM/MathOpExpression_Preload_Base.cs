using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    /// <summary>
    /// A preload emits code that leaves a value in the given data register and reports through
    /// expansionMode how wide that value is.
    /// </summary>
    public abstract class MathOpExpression_Preload_Base
    {
        /// <summary>
        /// Serializes the result of the expression and uses the result as the data register content.
        /// </summary>
        public abstract void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode);
    }
}
