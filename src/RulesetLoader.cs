internal sealed partial class RulesetLoader : System.IDisposable
{
	internal System.Collections.Generic.List<fenvivik.GameModes.Edit.AiMod.AiModRuleset> LoadedRulesets = new System.Collections.Generic.List<fenvivik.GameModes.Edit.AiMod.AiModRuleset>();
	/// <summary>
	/// Each loaded plug-in keeps its load context and assembly, keyed by its attribute, so
	/// UnloadRulesets can dispose every context.
	/// </summary>
	private System.Collections.Generic.Dictionary<fenvivik.GameModes.Edit.AiMod.AiModRulesetAttribute, (PluginLoadContext, System.Reflection.Assembly)> loadContexts = new System.Collections.Generic.Dictionary<fenvivik.GameModes.Edit.AiMod.AiModRulesetAttribute, (PluginLoadContext, System.Reflection.Assembly)>();
	public RulesetLoader()
	{
		LoadRulesets();
	}

	public void Dispose()
	{
		// Dispose delegates all teardown to UnloadRulesets; the constructor filled state through LoadRulesets.
		UnloadRulesets();
	}
}
internal sealed partial class RulesetLoader
{
	/// <summary>
	/// The folder beside the game that plug-in rulesets are read from.
	/// </summary>
	internal static string PluginFolder => System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"Rulesets");

	/// <summary>
	/// Loads every assembly of the plug-in folder that carries an AiModRulesetAttribute and
	/// creates each concrete ruleset it holds.
	/// </summary>
	private void LoadRulesets()
	{
		// Without the folder, nothing is loaded and both collections stay empty.
		if (!System.IO.Directory.Exists(PluginFolder))
			return;
		foreach (string file in System.IO.Directory.GetFiles(PluginFolder, @"*.dll"))
		{
			// Each file gets its own load context, so each plug-in can be disposed on its own.
			PluginLoadContext context = new PluginLoadContext(file);
			try
			{
				System.Reflection.Assembly assembly = context.LoadFromAssemblyPath(file);
				fenvivik.GameModes.Edit.AiMod.AiModRulesetAttribute attribute = (fenvivik.GameModes.Edit.AiMod.AiModRulesetAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(fenvivik.GameModes.Edit.AiMod.AiModRulesetAttribute));
				// Assemblies without the attribute are skipped, and so is a second assembly whose
				// attribute equals one already loaded (Attribute.Equals compares field values).
				// The context of a skipped assembly is disposed.
				if (attribute == null || loadContexts.ContainsKey(attribute))
				{
					context.Dispose();
					continue;
				}
				loadContexts.Add(attribute, (context, assembly));
				foreach (System.Type type in assembly.GetExportedTypes())
				{
					// A type qualifies only if it is concrete, derives from AiModRuleset and has a
					// public parameterless constructor.
					if (!type.IsAbstract && typeof(fenvivik.GameModes.Edit.AiMod.AiModRuleset).IsAssignableFrom(type) && type.GetConstructor(System.Type.EmptyTypes) != null)
						LoadedRulesets.Add((fenvivik.GameModes.Edit.AiMod.AiModRuleset)System.Activator.CreateInstance(type));
				}
			}
			catch (System.Exception e) when (e is System.BadImageFormatException || e is System.IO.FileLoadException || e is System.Reflection.ReflectionTypeLoadException || e is System.Reflection.TargetInvocationException)
			{
				context.Dispose();
				fenvivik_common.Helpers.Logger.Log(file + @": " + e.Message, fenvivik_common.Helpers.LoggingTarget.Runtime, fenvivik_common.Helpers.LogLevel.Error);
			}
		}
	}

	private void UnloadRulesets()
	{
		// Every context is disposed before both collections are cleared.
		foreach ((PluginLoadContext context, System.Reflection.Assembly assembly) in loadContexts.Values)
			context.Dispose();
		loadContexts.Clear();
		LoadedRulesets.Clear();
	}
}
