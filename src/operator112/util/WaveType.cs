namespace com.drarezo.operator112.util
{
    /// <summary>
    /// How a tsunami hits: one wave at the impact point, or the parallel waves of its setup one
    /// after another.
    /// </summary>
    public enum WaveType
    {
        OneFarAway,
        DecreasingMultipleWaves
    }
}
