// Stand-in for the BevTree behaviour-tree library: nodes, preconditions and the factory the game uses; the tree evaluates and ticks its nodes for real.
using System.Collections.Generic;

public enum BevRunningStatus {
    k_BRS_Executing = 0,
    k_BRS_Finish = 1,
}

/// <summary>A test on the tree's input data that gates a node.</summary>
public abstract class BevNodePrecondition {
    public abstract bool ExternalCondition<T>(T input);
}

public class BevNodePreconditionAND : BevNodePrecondition {
    readonly BevNodePrecondition[] _preconditions;

    public BevNodePreconditionAND(params BevNodePrecondition[] preconditions) { _preconditions = preconditions; }

    public override bool ExternalCondition<T>(T input) {
        foreach (BevNodePrecondition p in _preconditions) {
            if (!p.ExternalCondition(input)) return false;
        }
        return true;
    }
}

public class BevNodePreconditionNOT : BevNodePrecondition {
    readonly BevNodePrecondition _precondition;

    public BevNodePreconditionNOT(BevNodePrecondition precondition) { _precondition = precondition; }

    public override bool ExternalCondition<T>(T input) { return !_precondition.ExternalCondition(input); }
}

public abstract class BehaviorNode {
    protected const int k_InvalidChildIndex = -1;
    protected readonly List<BehaviorNode> m_Children = new List<BehaviorNode>();
    protected BehaviorNode m_ParentNode;
    protected BevNodePrecondition m_NodePrecondition;
    protected string m_Name;

    protected BehaviorNode(BehaviorNode parentNode) { m_ParentNode = parentNode; }

    public BehaviorNode SetNodePrecondition(BevNodePrecondition precondition) {
        m_NodePrecondition = precondition;
        return this;
    }

    /// <summary>True when the node's precondition (if any) holds and the node itself has something to run.</summary>
    public bool Evaluate<T>(T input) {
        return (m_NodePrecondition == null || m_NodePrecondition.ExternalCondition(input)) && _DoEvaluate(input);
    }

    public BevRunningStatus Tick<TIn, TOut>(TIn input, TOut output) { return _DoTick(input, output); }

    /// <summary>Leaves the node because another branch was chosen.</summary>
    internal void Transition<T>(T input) { _DoTransition(input); }

    internal void AddChild(BehaviorNode child, string name) {
        child.m_ParentNode = this;
        child.m_Name = name;
        m_Children.Add(child);
    }

    internal void SetName(string name) { m_Name = name; }

    protected virtual bool _DoEvaluate<T>(T input) { return true; }
    protected virtual void _DoTransition<T>(T input) { }
    protected abstract BevRunningStatus _DoTick<TIn, TOut>(TIn input, TOut output);
}

/// <summary>Runs the first child, in order, whose Evaluate succeeds; a child left for another is transitioned out.</summary>
public class BevNodePrioritySelector : BehaviorNode {
    int m_CurrentSelectedIndex = k_InvalidChildIndex;
    int m_LastSelectedIndex = k_InvalidChildIndex;

    public BevNodePrioritySelector(BehaviorNode parentNode) : base(parentNode) { }

    protected override bool _DoEvaluate<T>(T input) {
        m_CurrentSelectedIndex = k_InvalidChildIndex;
        for (int i = 0; i < m_Children.Count; i++) {
            if (m_Children[i].Evaluate(input)) {
                m_CurrentSelectedIndex = i;
                return true;
            }
        }
        return false;
    }

    protected override void _DoTransition<T>(T input) {
        if (m_LastSelectedIndex != k_InvalidChildIndex) m_Children[m_LastSelectedIndex].Transition(input);
        m_LastSelectedIndex = k_InvalidChildIndex;
    }

    protected override BevRunningStatus _DoTick<TIn, TOut>(TIn input, TOut output) {
        if (m_CurrentSelectedIndex == k_InvalidChildIndex) return BevRunningStatus.k_BRS_Finish;
        if (m_LastSelectedIndex != k_InvalidChildIndex && m_LastSelectedIndex != m_CurrentSelectedIndex) {
            m_Children[m_LastSelectedIndex].Transition(input);
        }
        m_LastSelectedIndex = m_CurrentSelectedIndex;
        BevRunningStatus status = m_Children[m_CurrentSelectedIndex].Tick(input, output);
        if (status == BevRunningStatus.k_BRS_Finish) m_LastSelectedIndex = k_InvalidChildIndex;
        return status;
    }
}

/// <summary>A leaf: entered on its first tick, executed each tick while it reports Executing, exited when it finishes or is left.</summary>
public abstract class BevNodeTerminal : BehaviorNode {
    enum State { Ready, Running }
    State m_State = State.Ready;

    protected BevNodeTerminal(BehaviorNode parentNode) : base(parentNode) { }

    protected override void _DoTransition<T>(T input) {
        if (m_State == State.Running) _DoExit(input, BevRunningStatus.k_BRS_Executing);
        m_State = State.Ready;
    }

    protected override BevRunningStatus _DoTick<TIn, TOut>(TIn input, TOut output) {
        if (m_State == State.Ready) {
            _DoEnter(input);
            m_State = State.Running;
        }
        BevRunningStatus status = _DoExecute(input, output);
        if (status == BevRunningStatus.k_BRS_Finish) {
            _DoExit(input, status);
            m_State = State.Ready;
        }
        return status;
    }

    protected virtual void _DoEnter<T>(T input) { }
    protected virtual BevRunningStatus _DoExecute<TIn, TOut>(TIn input, TOut output) { return BevRunningStatus.k_BRS_Finish; }
    protected virtual void _DoExit<T>(T input, BevRunningStatus exitStatus) { }
}

public static class BevNodeFactory {
    public static BehaviorNode oCreatePrioritySelectorNode(BehaviorNode parent, string name) {
        BevNodePrioritySelector node = new BevNodePrioritySelector(parent);
        Attach(node, parent, name);
        return node;
    }

    public static T oCreateTeminalNode<T>(T node, BehaviorNode parent, string name) where T : BevNodeTerminal {
        Attach(node, parent, name);
        return node;
    }

    static void Attach(BehaviorNode node, BehaviorNode parent, string name) {
        if (parent != null) parent.AddChild(node, name);
        else node.SetName(name);
    }
}
