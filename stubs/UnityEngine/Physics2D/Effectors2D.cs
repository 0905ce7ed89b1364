// Stand-in for Unity's 2D effectors (Effector2D, PlatformEffector2D, SurfaceEffector2D): data holders; no simulation.
using System;

namespace UnityEngine
{
    public class Effector2D : Behaviour
    {
    }

    public class PlatformEffector2D : Effector2D
    {
        public bool useOneWay = true;
    }

    public class SurfaceEffector2D : Effector2D
    {
        public float speed;
    }
}
