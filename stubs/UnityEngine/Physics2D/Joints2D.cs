// Stand-in for Unity's 2D joints (Joint2D, AnchoredJoint2D, SliderJoint2D, TargetJoint2D): data holders; no simulation.
using System;

namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 connectedAnchor;
    }

    public class SliderJoint2D : AnchoredJoint2D
    {
    }

    public class TargetJoint2D : Joint2D
    {
        public Vector2 target;
        public bool autoConfigureTarget = true;
    }
}
