public class HeroAudio : UnityEngine.MonoBehaviour {}
