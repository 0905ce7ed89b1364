public class HeroMiddlePoint : UnityEngine.MonoBehaviour {}
