internal sealed partial class RulesetLoader : System.IDisposable
{
	internal System.Collections.Generic.List<fenvivik.GameModes.Edit.AiMod.AiModRuleset> LoadedRulesets = new System.Collections.Generic.List<fenvivik.GameModes.Edit.AiMod.AiModRuleset>();
	/// <summary>
	/// Keyed by attribute, so two rulesets with equal attributes cannot both be held.
	/// </summary>
	private System.Collections.Generic.Dictionary<fenvivik.GameModes.Edit.AiMod.AiModRulesetAttribute, (PluginLoadContext, System.Reflection.Assembly)> loadContexts = new System.Collections.Generic.Dictionary<fenvivik.GameModes.Edit.AiMod.AiModRulesetAttribute, (PluginLoadContext, System.Reflection.Assembly)>();
	public RulesetLoader()
	{
		enb();
	}

	public void Dispose()
	{
		// Dispose delegates all teardown to enc; the constructor filled state through enb.
		enc();
	}
}
