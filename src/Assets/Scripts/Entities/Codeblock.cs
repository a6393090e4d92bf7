using System.Collections.Generic;
using System.Linq;
using Scorpion.Entities;

namespace Assets.Scripts.Entities
{
    public interface IConditional
    {
        List<CodeblockCommandCondition> Conditions { get; }

        IEnumerable<CodeblockCommandCondition> FilteredConditions();
    }

    /// <summary>
    /// One comparison of a command's condition chain, e.g. "score &gt;= 10", joined to the next by
    /// ComparisonNext.
    /// </summary>
    public class CodeblockCommandCondition
    {
        public string LeftSide;
        public string Comparison;
        public string RightSide;
        public ComparisonNext ComparisonNext;

        public override string ToString()
        {
            string text = $"{LeftSide} {Comparison} {RightSide}";
            return ComparisonNext == ComparisonNext.End ? text : $"{text} {ComparisonNext.ToString().ToLowerInvariant()} ";
        }
    }

    /// <summary>
    /// One line of a codeblock: its command type, named parameters and conditions.
    /// </summary>
    public class CodeblockCommand : IConditional
    {
        public string Type;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public List<CodeblockCommandCondition> Conditions { get; set; } = new List<CodeblockCommandCondition>();

        public string GetParameter(string name, string defaultValue = "")
        {
            return Parameters != null && Parameters.TryGetValue(name, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// The chain up to and including the first condition that ends it.
        /// </summary>
        public IEnumerable<CodeblockCommandCondition> FilteredConditions()
        {
            int end = Conditions.FindIndex(c => c.ComparisonNext == ComparisonNext.End);
            return end == -1 ? Conditions : Conditions.Take(end + 1);
        }
    }

    public class Codeblock
    {
        public string Name;
        public List<CodeblockCommand> Commands = new List<CodeblockCommand>();
    }
}
