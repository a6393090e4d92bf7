using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public class DebugDatabaseLineData
    {
        public string Codeblock;
        public int Line;
        public int Offset;
        public string Description;
    }

    /// <summary>
    /// Where each codeblock line's code starts in the code bank, written out by a debug build.
    /// </summary>
    public class DebugDatabase
    {
        public List<DebugDatabaseLineData> Lines = new List<DebugDatabaseLineData>();

        public DebugDatabaseLineData AddLine(string codeblock, int line, int vmOffset, string description)
        {
            var data = new DebugDatabaseLineData { Codeblock = codeblock, Line = line, Offset = vmOffset, Description = description };
            Lines.Add(data);
            return data;
        }
    }
}
