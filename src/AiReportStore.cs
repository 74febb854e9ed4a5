/*
 * Collects AI-modding reports on a beatmap's hit objects. The constructor fills the ruleset list
 * in a fixed order: five built-in rulesets, then those the loader supplies. RunAllRules runs them
 * in that order. It files each ruleset's reports under its Type and also merges every report into
 * one list stored under All. CreateReportForm reads only that All list, copying it into a list box
 * when the form is built, so the form stays empty until RunAllRules has run at least once.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.AiMod;

internal sealed partial class AiReportStore
{
    /// <summary>
    /// Rebuilt on each RunAllRules run; rulesets that share a Type add to one shared list.
    /// </summary>
    internal Dictionary<AiModType, List<AiReport>> reportsByType = new Dictionary<AiModType, List<AiReport>>();
    internal List<AiModRuleset> rulesets = new List<AiModRuleset>();
    private RulesetLoader rulesetLoader = new RulesetLoader();

    internal AiReportStore()
    {
        LoadRulesets();
    }
}

internal sealed partial class AiReportStore
{
    /// <summary>
    /// The built-in rulesets, one a kind, then those the plug-ins hold.
    /// </summary>
    private void LoadRulesets()
    {
        rulesets.Add(new AiComposeRuleset());
        rulesets.Add(new DesignAiModRuleset());
        rulesets.Add(new TimingAiMod());
        rulesets.Add(new MetaAiRuleset());
        rulesets.Add(new MapsetAiRuleset());
        rulesets.AddRange(rulesetLoader.LoadedRulesets);
    }

    /// <summary>
    /// Runs every ruleset on the objects; the reports are kept by kind and all together under All.
    /// </summary>
    internal List<AiReport> RunAllRules(fenvivik.GameplayElements.HitObjectManagerBase hitObjectManager)
    {
        // Clearing first stops reports from an earlier run from piling up in the per-type lists.
        reportsByType.Clear();
        List<AiReport> all = new List<AiReport>();
        foreach (AiModRuleset ruleset in rulesets)
        {
            // The ruleset's result is copied into a new list, so the same reports can go into both
            // the per-type list and the merged list.
            List<AiReport> reports = new List<AiReport>(ruleset.Run(hitObjectManager));
            if (!reportsByType.ContainsKey(ruleset.Type))
                reportsByType[ruleset.Type] = new List<AiReport>();
            reportsByType[ruleset.Type].AddRange(reports);
            all.AddRange(reports);
        }
        // The sort runs after every ruleset has finished, so the merged list is ordered by Time
        // across all kinds; the per-type lists keep ruleset order.
        all.Sort((a, b) => a.Time.CompareTo(b.Time));
        // Set after the loop, so it replaces anything a ruleset of Type All added during the loop.
        reportsByType[AiModType.All] = all;
        return all;
    }

    /// <summary>
    /// A list of the last reports; double-clicking one calls onPick with its time.
    /// </summary>
    internal System.Windows.Forms.Form CreateReportForm(System.Action<int> onPick)
    {
        System.Windows.Forms.Form form = new System.Windows.Forms.Form { Width = 500, Height = 300, StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen };
        System.Windows.Forms.ListBox list = new System.Windows.Forms.ListBox { Dock = System.Windows.Forms.DockStyle.Fill };
        List<AiReport> all;
        // Before the first run there is no All entry, and the list box stays empty.
        if (reportsByType.TryGetValue(AiModType.All, out all))
            foreach (AiReport report in all)
                list.Items.Add(report);
        list.DoubleClick += (s, e) =>
        {
            AiReport report = list.SelectedItem as AiReport;
            // Reports with a negative Time do nothing on double-click, as does a click with
            // nothing selected.
            if (report != null && report.Time >= 0)
                onPick(report.Time);
        };
        form.Controls.Add(list);
        return form;
    }
}
