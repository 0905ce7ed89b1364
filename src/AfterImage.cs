public class AfterImage : UnityEngine.MonoBehaviour {}
