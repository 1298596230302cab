/*
 * Holds three-level tuning arrays and a tolerance with defaults, and can overwrite them with a
 * linear blend of two other instances.
 */
using UnityEngine;

namespace App.Skiing {
  public class PhysicTuning {
    public float[] Thresholds = new float[3]
    {
      30f, 100f, 150f
    };
    public float Tolerance = 0.01f;
    public float[] Strengths = new float[3]
    {
      0.4f, 1f, 3f
    };
    public float[] Weights = new float[3]
    {
      100f, 10f, 1f
    };

    /// <summary>
    /// Each of the three entries and Tolerance becomes weight * first + (1 - weight) * second.
    /// Weight 1 copies first, weight 0 copies second, and 0.25 with thresholds 30 and 100 gives
    /// 82.5. Every array needs at least three entries.
    /// </summary>
    public void Blend(PhysicTuning first, PhysicTuning second, float weight) {
      for (int i = 0; i < 3; i++) {
        Thresholds[i] = weight * first.Thresholds[i] + (1f - weight) * second.Thresholds[i];
        Weights[i] = weight * first.Weights[i] + (1f - weight) * second.Weights[i];
        Strengths[i] = weight * first.Strengths[i] + (1f - weight) * second.Strengths[i];
      }
      Tolerance = weight * first.Tolerance + (1f - weight) * second.Tolerance;
    }
  }
}
