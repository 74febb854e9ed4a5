using System;

namespace fenvivik.GameModes.Edit.AiMod
{
    /// <summary>
    /// Marks a plug-in assembly that holds rulesets; its name tells plug-ins apart.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AiModRulesetAttribute : Attribute
    {
        public readonly string Name;

        public AiModRulesetAttribute(string name)
        {
            Name = name;
        }
    }
}
