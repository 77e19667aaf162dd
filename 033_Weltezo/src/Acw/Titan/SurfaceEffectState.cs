/*
 * A value triple of surface id, effect id and stack position, with field-by-field equality and a
 * matching hash. Empty is all zeros.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
   [DataContract]
   public struct SurfaceEffectState
   {
      [DataMember]
      public int SurfaceId    { get; set; }
      [DataMember]
      public int EffectId     { get; set; }
      [DataMember]
      public int StackPosition { get; set; }

      public SurfaceEffectState(int surfaceId, int effectId, int stackPosition)
      {
         SurfaceId    = surfaceId;
         EffectId     = effectId;
         StackPosition = stackPosition;
      }

      public static readonly SurfaceEffectState Empty = new SurfaceEffectState(0, 0, 0);

      /// <summary>
      /// Any state whose three values are all 0 counts as empty, including one built explicitly.
      /// </summary>
      public bool IsEmpty => Equals(Empty);

      public override int GetHashCode()
      {
         // Folds the three values in order into a running hash, multiplying by -1521134295 before
         // each addition. Equal states therefore always hash equally.
         return ((unchecked(-735967682 * -1521134295) + SurfaceId.GetHashCode()) * -1521134295 + EffectId.GetHashCode()) * -1521134295 + StackPosition.GetHashCode();
      }

      public override bool Equals(object obj)
      {
         // Null or any other type gives false.
         return obj is SurfaceEffectState && Equals((SurfaceEffectState)obj);
      }

      public bool Equals(SurfaceEffectState state)
      {
         return SurfaceId == state.SurfaceId && EffectId == state.EffectId && StackPosition == state.StackPosition;
      }
   }
}
