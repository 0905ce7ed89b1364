// Stand-in for Rewired's controller extensions (DualShock 4 / PS4 pads): they keep the light colour they are given; no hardware.
using UnityEngine;

namespace Rewired.ControllerExtensions
{
    public abstract class ControllerExtension
    {
    }

    public class DualShock4Extension : ControllerExtension
    {
        Color _lightColor;
        public void SetLightColor(Color color) { _lightColor = color; }
    }
}

namespace Rewired.Platforms.PS4
{
    public class PS4GamepadExtension : Rewired.ControllerExtensions.ControllerExtension
    {
        Color _lightColor;
        public void SetLightColor(Color color) { _lightColor = color; }
    }
}
