/*
 * Represents a line as a normal and an offset, and reports on which side of the line a point lies.
 */
using App.Ipc;

namespace App.Skiing {
  public class SignedLine {
    public float offset;
    public ParameterRange normal;
    public SignedLine(SignedLine p) {
      normal = p.normal;
      offset = p.offset;
    }
    public SignedLine(ParameterRange normal, float dist) {
      this.normal = normal;
      offset = dist;
    }
    /// <summary>
    /// offset is normal · point, so the given point has signed distance 0.
    /// </summary>
    public SignedLine(ParameterRange normal, ParameterRange point) {
      this.normal = normal;
      offset = ParameterRange.Dot(normal, point);
    }
    /// <summary>
    /// Returns normal · point − offset, which is a true distance only for a unit normal. With
    /// normal (0, 1) through (0, 2), the point (3, 5) gives 3 and SideOf returns 1.
    /// </summary>
    public float SignedDistance(ParameterRange point) {
      float num = ParameterRange.Dot(normal, point) - offset;
      return num;
    }
    public int SideOf(ParameterRange point) {
      float num = SignedDistance(point);
      if (num < 0.0)
        return -1;
      if (num > 0.0)
        return 1;
      return 0;
    }
  }
}
