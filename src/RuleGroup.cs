/*
 * Pairs a condition with its own list holding the given disposable nodes; it does nothing else.
 */
using System;
using System.Collections.Generic;

internal sealed class RuleGroup
{
    private Func<bool> condition;
    private readonly List<DisposableNode> nodes = new List<DisposableNode>();

    internal RuleGroup(Func<bool> condition, params DisposableNode[] nodes)
    {
        this.condition = condition;
        this.nodes.AddRange(nodes);
    }
}
