/*
 * Declares an empty class, NullPhysics, with no members.
 */
namespace App.Skiing {
  public class NullPhysics {
  }
}
