/*
 * Base for emitted VM commands: subclasses report their byte length and append their bytes, and
 * may add redirect addresses, which by default adds none.
 */
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public abstract class VM_Command
    {
        abstract public int GetLength { get; }
        abstract public void GetBytes(List<byte> output);

        public int Length { get { return GetLength; } }
        
        public void Serialize(List<byte> output)
        {
            GetBytes(output);
        }

        public virtual void AddRedirects(List<int> redirects)
        {

        }
    }
}
