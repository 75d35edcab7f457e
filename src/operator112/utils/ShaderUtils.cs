/*
 * Pushes per-tile grid data and global effect settings into Unity shaders. For tiled grids there
 * are two paths. The float and double overloads write 0/1 occupancy flags for a cell and its eight
 * neighbours straight into a MaterialPropertyBlock, using property name strings. The generic path
 * first gathers nine floats into a caller-owned array, where off-grid cells read as 0. It then
 * copies that array into the block by cached property IDs, either all slots or only those flagged
 * in a change mask. ClampFire maps a fire amount into the shader's range, and the remaining
 * methods set global wind and tutorial-dot properties.
 */
namespace com.drarezo.operator112.utils {
  using com.drarezo.utilities.extensions;
  using System;
  using UnityEngine;
  // This class is stateless
  public class ShaderUtils {

    /// <summary>
    /// Property IDs are computed once, when the class is initialized, so the array-based overloads
    /// avoid hashing a name on every call. These names match the string literals that the float and
    /// double overloads pass.
    /// </summary>
    private static int SetMaterialPropsInTiledShader_V =
        Shader.PropertyToID("_V");
    private static int SetMaterialPropsInTiledShader_V_E =
        Shader.PropertyToID("_V_E");
    private static int SetMaterialPropsInTiledShader_V_N =
        Shader.PropertyToID("_V_N");
    private static int SetMaterialPropsInTiledShader_V_S =
        Shader.PropertyToID("_V_S");
    private static int SetMaterialPropsInTiledShader_V_W =
        Shader.PropertyToID("_V_W");
    private static int SetMaterialPropsInTiledShader_V_NE =
        Shader.PropertyToID("_V_NE");
    private static int SetMaterialPropsInTiledShader_V_NW =
        Shader.PropertyToID("_V_NW");
    private static int SetMaterialPropsInTiledShader_V_SE =
        Shader.PropertyToID("_V_SE");
    private static int SetMaterialPropsInTiledShader_V_SW =
        Shader.PropertyToID("_V_SW");

    /// <summary>
    /// IDs of global shader properties set by SetWindDirection and SetTutorialDot. Each string must
    /// match the shader's property name exactly or the value is silently ignored.
    /// </summary>
    private static int WIND_DIR_PROP = Shader.PropertyToID("_NoiseVector");
    private static int TUTORIAL_DOT_POSITION =
        Shader.PropertyToID("_TutorialDotPosition");
    private static int TUTORIAL_DOT_RADIUS =
        Shader.PropertyToID("_TutorialDotRadius");
    private static int TUTORIAL_DOT_SHAPE =
        Shader.PropertyToID("_TutorialDotShape");
    private static int TUTORIAL_DOT_SCALE_X =
        Shader.PropertyToID("_TurorialDotScaleX");
    private static int TUTORIAL_DOT_SCALE_Y =
        Shader.PropertyToID("_TurorialDotScaleY");
    private static int TUTORIAL_DOT_INTERIOR_X =
        Shader.PropertyToID("_TurorialDotInteriorX");
    private static int TUTORIAL_DOT_INTERIOR_Y =
        Shader.PropertyToID("_TurorialDotInteriorY");
    private static int TUTORIAL_SHOW_PULSE =
        Shader.PropertyToID("_TutorialShowPulse");
    /// <summary>
    /// Bounds used by ClampFire: results are capped at 2.9, and any nonzero result at or below 0.5
    /// is raised by 1.0.
    /// </summary>
    public const float FIRE_SHADER_MAX_VALUE = 2.9f;
    public const float FIRE_SHADER_MIN_VALUE = 0.5f;

    public const float FIRE_SHADER_INCREASE_VALUE = 1.0f;
    /// <summary>
    /// Each slot gets 1 if the cell value is greater than 0, otherwise 0. The first index runs
    /// north to south and the second runs east to west, so ix-1 is N and iy-1 is E. A neighbour
    /// that InBounds rejects is written as 0 without being read. The centre cell is read unchecked,
    /// so ix and iy must be inside the array. For example, at ix=0 the N, NE and NW slots are
    /// always 0.
    /// </summary>
    public static void SetMaterialPropsInTiledShader(float[,] values,
                                                     int ix,
                                                     int iy,
                                                     MaterialPropertyBlock mpb) {
      mpb.SetFloat("_V", values[ix, iy] > 0 ? 1 : 0);
      mpb.SetFloat("_V_E", values.InBounds(ix, iy - 1) && values[ix, iy - 1] > 0
               ? 1 : 0);
      mpb.SetFloat("_V_N", values.InBounds(ix - 1, iy) && values[ix - 1, iy] > 0
               ? 1 : 0);
      mpb.SetFloat("_V_S", values.InBounds(ix + 1, iy) && values[ix + 1, iy] > 0
               ? 1 : 0);
      mpb.SetFloat("_V_W", values.InBounds(ix, iy + 1) && values[ix, iy + 1] > 0
               ? 1 : 0);
      mpb.SetFloat("_V_NE",
              values.InBounds(ix - 1, iy - 1) && values[ix - 1, iy - 1] > 0 ? 1
                                                                            : 0);
      mpb.SetFloat("_V_NW",
              values.InBounds(ix - 1, iy + 1) && values[ix - 1, iy + 1] > 0 ? 1
                                                                            : 0);
      mpb.SetFloat("_V_SE",
              values.InBounds(ix + 1, iy - 1) && values[ix + 1, iy - 1] > 0 ? 1
                                                                            : 0);
      mpb.SetFloat("_V_SW",
              values.InBounds(ix + 1, iy + 1) && values[ix + 1, iy + 1] > 0 ? 1
                                                                            : 0);
    }

    /// <summary>
    /// Same mapping as the float overload, applied to double grids. Zero and negative values both
    /// give 0.
    /// </summary>
    public static void SetMaterialPropsInTiledShader(double[,] values,
                                                     int ix,
                                                     int iy,
                                                     MaterialPropertyBlock mpb) {

      mpb.SetFloat("_V", values[ix, iy] > 0 ? 1 : 0);
      mpb.SetFloat("_V_E", values.InBounds(ix, iy - 1) && values[ix, iy - 1] > 0
               ? 1 : 0);
      mpb.SetFloat("_V_N", values.InBounds(ix - 1, iy) && values[ix - 1, iy] > 0
               ? 1 : 0);
      mpb.SetFloat("_V_S", values.InBounds(ix + 1, iy) && values[ix + 1, iy] > 0
               ? 1 : 0);
      mpb.SetFloat("_V_W", values.InBounds(ix, iy + 1) && values[ix, iy + 1] > 0
               ? 1 : 0);
      mpb.SetFloat("_V_NE",
              values.InBounds(ix - 1, iy - 1) && values[ix - 1, iy - 1] > 0 ? 1
                                                                            : 0);
      mpb.SetFloat("_V_NW",
              values.InBounds(ix - 1, iy + 1) && values[ix - 1, iy + 1] > 0 ? 1
                                                                            : 0);
      mpb.SetFloat("_V_SE",
              values.InBounds(ix + 1, iy - 1) && values[ix + 1, iy - 1] > 0 ? 1
                                                                            : 0);
      mpb.SetFloat("_V_SW",
              values.InBounds(ix + 1, iy + 1) && values[ix + 1, iy + 1] > 0 ? 1
                                                                            : 0);
    }

    /// <summary>
    /// Adds Clamp01(v) to v/10, then caps the sum at 2.9. For v=5: 1+0.5=1.5. For v=30: 1+3=4,
    /// capped to 2.9. For v=0.3: 0.3+0.03=0.33, which is nonzero and at most 0.5, so it becomes
    /// 1.33. For v=-2: 0+(-0.2)=-0.2, which becomes 0.8. Only exactly 0 stays 0.
    /// </summary>
    public static float ClampFire(double v) {
      var fire = Mathf.Min(Mathf.Clamp01((float)v) + (float)(v / 10f),
                           FIRE_SHADER_MAX_VALUE);
      if (fire != 0 && fire <= FIRE_SHADER_MIN_VALUE) {
        fire += FIRE_SHADER_INCREASE_VALUE;
      }
      return fire;
    }

    /// <summary>
    /// Wraps the grid in a getter that returns 0f for positions outside the array, so edge cells
    /// need no special handling. valuesArray must hold at least nine elements.
    /// </summary>
    public static void
    SetMaterialPropsInTiledShader<T>(T[,] values,
                                     Func<T, float> valueGetter,
                                     int ix,
                                     int iy,
                                     float[] valuesArray) {
      SetMaterialPropsInTiledShader((x, y) => values.InBounds(x, y)
                                        ? valueGetter(values[x, y])
                                        : 0f,
                                    ix, iy, valuesArray);
    }

    /// <summary>
    /// Slot layout shared with the two overloads below: 0 centre, 1 N, 2 E, 3 W, 4 S, 5 NE, 6 NW, 7
    /// SE, 8 SW. Each slot is written once, so the order of these calls does not matter.
    /// </summary>
    public static void
    SetMaterialPropsInTiledShader(Func<int, int, float> valueGetter,
                                  int ix,
                                  int iy,
                                  float[] valuesArray) {
      valuesArray[0] = valueGetter(ix, iy);
      valuesArray[2] = valueGetter(ix, iy - 1);
      valuesArray[1] = valueGetter(ix - 1, iy);
      valuesArray[4] = valueGetter(ix + 1, iy);
      valuesArray[3] = valueGetter(ix, iy + 1);
      valuesArray[5] = valueGetter(ix - 1, iy - 1);
      valuesArray[6] = valueGetter(ix - 1, iy + 1);
      valuesArray[7] = valueGetter(ix + 1, iy - 1);
      valuesArray[8] = valueGetter(ix + 1, iy + 1);
    }

    /// <summary>
    /// Copies all nine slots into the block. The slot-to-property mapping must stay in step with
    /// the layout filled above.
    /// </summary>
    public static void SetMaterialPropsInTiledShader(float[] valuesArray,
                                                     MaterialPropertyBlock mpb) {
      mpb.SetFloat(SetMaterialPropsInTiledShader_V, valuesArray[0]);
      mpb.SetFloat(SetMaterialPropsInTiledShader_V_E, valuesArray[2]);
      mpb.SetFloat(SetMaterialPropsInTiledShader_V_N, valuesArray[1]);
      mpb.SetFloat(SetMaterialPropsInTiledShader_V_S, valuesArray[4]);
      mpb.SetFloat(SetMaterialPropsInTiledShader_V_W, valuesArray[3]);
      mpb.SetFloat(SetMaterialPropsInTiledShader_V_NE, valuesArray[5]);
      mpb.SetFloat(SetMaterialPropsInTiledShader_V_NW, valuesArray[6]);
      mpb.SetFloat(SetMaterialPropsInTiledShader_V_SE, valuesArray[7]);
      mpb.SetFloat(SetMaterialPropsInTiledShader_V_SW, valuesArray[8]);
    }

    /// <summary>
    /// Writes only the slots whose change flag is true. Properties already in the block keep their
    /// earlier values. change must hold at least nine entries.
    /// </summary>
    public static void SetMaterialPropsInTiledShader(float[] valuesArray,
                                                     MaterialPropertyBlock mpb,
                                                     bool[] change) {

      if (change[0])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V, valuesArray[0]);
      if (change[2])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V_E, valuesArray[2]);
      if (change[1])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V_N, valuesArray[1]);
      if (change[4])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V_S, valuesArray[4]);
      if (change[3])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V_W, valuesArray[3]);
      if (change[5])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V_NE, valuesArray[5]);
      if (change[6])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V_NW, valuesArray[6]);
      if (change[7])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V_SE, valuesArray[7]);
      if (change[8])
        mpb.SetFloat(SetMaterialPropsInTiledShader_V_SW, valuesArray[8]);
    }

    public static void SetWindDirection(Vector3 d) {
      // The w component is fixed at 0, and the value is visible to every shader that reads the
      // global.
      Shader.SetGlobalVector(WIND_DIR_PROP, new Vector4(d.x, d.y, d.z, 0));
    }

    /// <summary>
    /// Sets globals, so every material reading these properties sees the same dot. The pulse flag
    /// is passed as 1 or 0, and the z and w components of the position are 0.
    /// </summary>
    public static void SetTutorialDot(Vector2 pos, float r, float shp,
                                      float intX, float intY,
                                      bool pulse = false) {
      Shader.SetGlobalVector(TUTORIAL_DOT_POSITION,
                             new Vector4(pos.x, pos.y, 0f, 0f));
      Shader.SetGlobalFloat(TUTORIAL_DOT_RADIUS, r);
      Shader.SetGlobalFloat(TUTORIAL_DOT_SHAPE, shp);
      Shader.SetGlobalFloat(TUTORIAL_DOT_INTERIOR_X, intX);
      Shader.SetGlobalFloat(TUTORIAL_DOT_INTERIOR_Y, intY);
      Shader.SetGlobalFloat(TUTORIAL_SHOW_PULSE, pulse ? 1f : 0f);
    }
  }
}
