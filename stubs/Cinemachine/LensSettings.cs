// Stand-in for Cinemachine's LensSettings: a virtual camera's lens.
namespace Cinemachine
{
    public struct LensSettings
    {
        public static LensSettings Default => new LensSettings { FieldOfView = 40f };

        public float FieldOfView;
    }
}
