using System.Collections.Generic;
using UnityEngine;

// Composite of subtrap items, used by trap systems and similar
//      e.g. Triple Dragon Fire, groups of Caltrops

public class BuildableComposite : Buildable
{
    public List<Buildable> subItems;


    /// <summary>
    /// The base Initialize is not called, so the composite itself gets no level HP improvement;
    /// sub-items get the level instead.
    /// </summary>
    public override void Initialize(Hero hero, short skillID, int level)
    {
        GUIDebugMenuManager.LogColor("cyan", $"{name} Initialize {hero}, id {skillID}, level {level}");
        heroOwner = hero;
        this.skillID = skillID;

        foreach (Buildable subItem in subItems) {
            // Sub-items get skillID 0 so they never register or count as placed items; only the
            // composite does.
            subItem.Initialize(hero, 0, level);
            subItem.SetCompositeParent(this);
            subItem.StateChangedEvent += OnSubtrapStateChanged;
        }
    }

    protected override void OnDestroy()
    {
        foreach (Buildable subItem in subItems) {
            if (subItem != null) {
                Destroy(subItem.gameObject);
            }
        }
        subItems.Clear();
        // Sub-items are destroyed before the base decrements the placed count.
        base.OnDestroy();
    }

    public override void SetState(BuildableState newState)
    {
        if (_state == newState) {
            return;
        }
        GUIDebugMenuManager.LogColor("cyan", name + " SetState " + newState);
        _state = newState;

        // The cast to Trap means every entry in subItems must be a Trap.
        foreach (Trap subItem in subItems) {
            if (subItem != null) {
                subItem.SetState(newState);
            }
        }

        // Unlike the base class, the composite registers only when Built, not when Broken.
        if (!_isRegistered && _state == BuildableState.Built) {
            if (skillID == InventoryItem.noID) {
                Debug.LogWarning($"{name}: skillID not set, item will not be recyclable/fusable");
            } else {
                DestructWaitingList.S.RegisterObject(gameObject);
                _isRegistered = true;
            }
        }
    }

    private void OnSubtrapStateChanged( Buildable subItem )
    {
        // Subcomponents can only enter Fusion state via individual clicks...
        // If the currently passed in subItem enters Fusion state,
        //      we must set remaining subitems to Fusion also, so they all fuse at same time.
        if (subItem.state == BuildableState.Fusion) {
            GUIDebugMenuManager.LogColor("cyan", $"{name} OnSubtrapStateChanged {subItem}");
            foreach (Buildable sub in subItems) {
                if (sub == null) {
                    continue;
                }
                // Every sub-item unsubscribes before its state is set, so the Fusion changes made
                // below do not re-enter this handler.
                sub.StateChangedEvent -= OnSubtrapStateChanged;
                if (sub != subItem) {
                    sub.SetState(BuildableState.Fusion);
                }
            }
        }
    }

    public override void OnFusionStart()
    {
        GUIDebugMenuManager.LogColor("cyan", name + " OnFusionStart ");
        // Since BuildJobsManager already called each subcomponent, including the one that just set to Fusion state,
        //      do not disable: just calling disable once is sufficient.
        foreach (Buildable subItem in subItems) {
            if (subItem != null) {
                subItem.enabled = false;
            }
        }
        base.OnFusionStart();       // calls disable on own script, not subtraps'
    }

    public override void OnFusionEnd(GameObject newItem)
    {
        int i = 0;
        foreach (Buildable subItem in subItems) {
            if (subItem == null) {
                continue;
            }
            GameObject instance;
            // The first live sub-item reuses newItem itself; each further one gets a copy, one
            // result per sub-item.
            if (i == 0) {
                instance = newItem;
            } else {
                // instantiate the fusion prefab X - 1 extra times, X = subitem count
                instance = Instantiate(newItem);
                instance.name = newItem.name + i;
            }

            instance.transform.position = subItem.transform.position;
            instance.SetActive(true);

            Buildable subBuildable = instance.GetComponent<Buildable>();
            subBuildable.SetParent(transform.parent);
            // Fused results start Built, so they are not left in the Unknown state that marks a
            // pre-placed item.
            subBuildable.SetState(BuildableState.Built);       // fusion sets subitems to built, saves setting each individually

            ++i;
        }
        GUIDebugMenuManager.LogColor("cyan", $"{name} OnFusionEnd, replaced {i} of {subItems.Count}");
    }

}
