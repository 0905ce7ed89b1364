// Stand-in for FMOD's low-level types (RESULT, VECTOR, ATTRIBUTES_3D): plain data, no audio.
namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
    }
}
