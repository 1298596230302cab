/*
 * Records input key events and state vectors by frame number and plays them back, with separate
 * read cursors for keys and states. AddKey and AddState append events and store each event's
 * distance from the previous one. ReadKey and ReadState consume the event whose frame equals the
 * current frame, and the Advance and Rewind methods move the cursors when seeking. Playback
 * assumes events were appended in ascending frame order. Lists, offsets and the format version are
 * serialized as protobuf fields; the cursors are not, so a deserialized stream reads from index 0.
 */
namespace App.Services
{
	using System.Reflection;
	using System;
	using System.Collections.Generic;
	using ProtoBuf;
	using AppCore;
	using App.Ipc;
	[ProtoContract()]
	[DefaultMemberAttribute("Item")]
	public class KeyEventStream
	{
	   private const int CurrentFormatVersion = 2;
	
	   private const char EndMarker = '\xFF';
	
	   /// <summary>
	   /// Protobuf tag numbers identify fields on the wire, so renumbering them breaks reading data
	   /// written earlier.
	   /// </summary>
	   [ProtoMember(3)]
	   protected int keyOffset;
	
	   [ProtoMember(4)]
	   protected int stateOffset;
	
	   protected int keyReadIndex;
	
	   protected int stateReadIndex;
	
	   [ProtoMember(2)]
	   protected List<KeyEvent> keyEvents = new List<KeyEvent>();
	
	   [ProtoMember(5)]
	   protected List<StateEvent> stateEvents = new List<StateEvent>();
	
	   private int formatVersion;
	
	   public KeyEventStream()
	   {
	      FormatVersion = CurrentFormatVersion;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public int GetKeyEventCount()
	   {
	      return keyEvents.Count;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public KeyEvent GetKeyEvent(int index)
	   {
	      return keyEvents[index];
	   }
	
	   [ProtoMember(1)]
	   public int FormatVersion
	   {
	      get
	      {
	         return formatVersion;
	      }
	
	      protected set
	      {
	         formatVersion = value;
	      }
	   }
	
	   /// <summary>
	   /// Appends every key and state event of other through AddKey and AddState, so FrameDelta is
	   /// recomputed against this stream's tail rather than copied. A null other does nothing.
	   /// Frame order holds only if other starts at or after this stream's last frame.
	   /// </summary>
	   public void MergeFrom(ref KeyEventStream other)
	   {
	      if (null != other)
	      {
	         int lastFrame = 0;
	         int firstFrame = int.MaxValue;
	         for (int keyIndex = 0; keyIndex < other.GetKeyEvents().Count; keyIndex++)
	         {
	            KeyEvent keyEvent = other.GetKeyEvents()[keyIndex];
	            this.AddKey(keyEvent.Frame, keyEvent.Value, keyEvent.Amount);
	            if (keyEvent.Frame > lastFrame)
	            {
	               lastFrame = keyEvent.Frame;
	            }
	
	            if (keyEvent.Frame < firstFrame)
	            {
	               firstFrame = keyEvent.Frame;
	            }
	         }
	
	         for (int stateIndex = 0; stateIndex < other.stateEvents.Count; stateIndex++)
	         {
	            this.AddState(other.stateEvents[stateIndex].Frame, other.stateEvents[stateIndex].StateValue);
	            if (other.stateEvents[stateIndex].Frame > lastFrame)
	            {
	               lastFrame = other.stateEvents[stateIndex].Frame;
	            }
	         }
	      }
	   }
	
	   /// <summary>
	   /// Resets cursors and offsets and empties both lists; FormatVersion is kept.
	   /// </summary>
	   public void Clear()
	   {
	      keyReadIndex = 0;
	      stateReadIndex = 0;
	      keyOffset = 0;
	      stateOffset = 0;
	      keyEvents.Clear();
	      stateEvents.Clear();
	   }
	
	   /// <summary>
	   /// Copies events with fromFrame &lt;= Frame &lt; toFrame into a new stream, and deltas
	   /// restart inside it. Keys at frames 10, 20 and 30 sliced with (15, 40) give frames 20 and
	   /// 30 with deltas 20 and 10.
	   /// </summary>
	   public KeyEventStream Slice(int fromFrame, int toFrame)
	   {
	      KeyEventStream result = new KeyEventStream();
	      for (int keyIndex = 0; keyIndex < keyEvents.Count; keyIndex++)
	      {
	         if (keyEvents[keyIndex].Frame >= fromFrame && keyEvents[keyIndex].Frame < toFrame)
	         {
	            result.AddKey(keyEvents[keyIndex].Frame, keyEvents[keyIndex].Value, keyEvents[keyIndex].Amount);
	         }
	      }
	
	      for (int stateIndex = 0; stateIndex < stateEvents.Count; stateIndex++)
	      {
	         if (stateEvents[stateIndex].Frame >= fromFrame && stateEvents[stateIndex].Frame < toFrame)
	         {
	            result.AddState(stateEvents[stateIndex].Frame, stateEvents[stateIndex].StateValue);
	         }
	      }
	
	      return result;
	   }
	
	   /// <summary>
	   /// Moves the state cursor forward past every event at or before frame and stops on the first
	   /// later one, or clamps to the last index. With frames 10, 20 and 30, from index 0 and frame
	   /// 20, it ends at 2; with frame 40 it also clamps to 2. If the current event is already
	   /// later than frame, it does not move. AdvanceKeyTo does the same for keys.
	   /// </summary>
	   public void AdvanceStateTo(int frame)
	   {
	      if (stateEvents.Count == 0)
	      {
	         return ;
	      }
	
	      if (stateReadIndex >= stateEvents.Count)
	      {
	         stateReadIndex = stateEvents.Count - 1;
	      }
	
	      bool advance = stateEvents[stateReadIndex].Frame <= frame;
	      while (advance)
	      {
	         stateReadIndex++;
	         if (stateReadIndex >= stateEvents.Count)
	         {
	            stateReadIndex = stateEvents.Count - 1;
	            advance = false;
	         }
	         else
	         {
	            StateEvent stateEvent = stateEvents[stateReadIndex];
	            int eventFrame = stateEvent.Frame;
	            if (eventFrame > frame)
	            {
	               advance = false;
	            }
	         }
	      }
	   }
	
	   public void AdvanceKeyTo(int frame)
	   {
	      if (GetKeyEventCount() == 0)
	      {
	         return ;
	      }
	
	      if (keyReadIndex >= GetKeyEventCount())
	      {
	         keyReadIndex = GetKeyEventCount() - 1;
	      }
	
	      bool advance = keyEvents[keyReadIndex].Frame <= frame;
	      while (advance)
	      {
	         keyReadIndex++;
	         if (keyReadIndex >= GetKeyEventCount())
	         {
	            keyReadIndex = GetKeyEventCount() - 1;
	            advance = false;
	         }
	         else if (keyEvents[keyReadIndex].Frame > frame)
	         {
	            advance = false;
	         }
	      }
	   }
	
	   public List<KeyEvent> GetKeyEvents()
	   {
	      return keyEvents;
	   }
	
	   /// <summary>
	   /// Takes the last element of each list as its latest frame, so it relies on ascending order.
	   /// An empty stream gives 0.
	   /// </summary>
	   public int GetLastFrame()
	   {
	      int lastFrame = 0;
	      if (GetKeyEventCount() > 0)
	      {
	         lastFrame = keyEvents[GetKeyEventCount() - 1].Frame;
	      }
	
	      if (stateEvents.Count > 0 && stateEvents[stateEvents.Count - 1].Frame > lastFrame)
	      {
	         lastFrame = stateEvents[stateEvents.Count - 1].Frame;
	      }
	
	      return lastFrame;
	   }
	
	   /// <summary>
	   /// Returns -1 once every key event has been read.
	   /// </summary>
	   public int PeekKeyFrame()
	   {
	      if (keyReadIndex >= GetKeyEventCount())
	      {
	         return -1;
	      }
	
	      return keyEvents[keyReadIndex].Frame;
	   }
	
	   public List<StateEvent> GetStateEvents()
	   {
	      return stateEvents;
	   }
	
	   /// <summary>
	   /// FrameDelta is measured from the last appended key, or from 0 for the first; keys at 5 and
	   /// 12 get deltas 5 and 7. Order is not checked, so an earlier frame gets a negative delta.
	   /// </summary>
	   public void AddKey(int frame, int value, float amount)
	   {
	      KeyEvent keyEvent = default(KeyEvent);
	      keyEvent.Frame = frame;
	      keyEvent.Value = value;
	      keyEvent.Amount = amount;
	      int previousFrame = 0;
	      if (keyEvents.Count > 0)
	      {
	         previousFrame = keyEvents[keyEvents.Count - 1].Frame;
	      }
	
	      keyEvent.FrameDelta = frame - previousFrame;
	      keyEvents.Add(keyEvent);
	   }
	
	   public void AddState(int frame, Vector3F state)
	   {
	      StateEvent stateEvent = default(StateEvent);
	      int previousFrame = 0;
	      if (stateEvents.Count > 0)
	      {
	         previousFrame = stateEvents[stateEvents.Count - 1].Frame;
	      }
	
	      stateEvent.Frame = frame;
	      stateEvent.FrameDelta = frame - previousFrame;
	      stateEvent.StateValue = state;
	      stateEvents.Add(stateEvent);
	   }
	
	   /// <summary>
	   /// Consumes the next event only when its frame equals frame. A later event returns false
	   /// quietly. An earlier one logs a missed-event warning and also returns false without moving
	   /// the cursor, which stays there until AdvanceKeyTo moves it. ReadState works the same for
	   /// states.
	   /// </summary>
	   public bool ReadKey(int frame, out int value, out float amount)
	   {
	      value = -1;
	      amount = 0f;
	      if (keyReadIndex >= GetKeyEventCount())
	      {
	         return false;
	      }
	
	      KeyEvent keyEvent = keyEvents[keyReadIndex];
	      if (keyEvent.Frame == frame)
	      {
	         value = keyEvent.Value;
	         amount = keyEvent.Amount;
	         keyReadIndex++;
	      }
	      else
	      {
	         if (frame > keyEvent.Frame)
	         {
	            GameLog.LogWarning("KeyEventStream::ReadEvent: missed events, frame=" + frame + ", event=" + keyEvent.Frame);
	         }
	
	         return false;
	      }
	
	      return true;
	   }
	
	   public bool ReadState(int frame, out Vector3F state)
	   {
	      state = Vector3F.ZeroVector;
	      if (stateReadIndex >= stateEvents.Count)
	      {
	         return false;
	      }
	
	      StateEvent stateEvent = stateEvents[stateReadIndex];
	      if (stateEvent.Frame == frame)
	      {
	         state = stateEvent.StateValue;
	         stateReadIndex++;
	      }
	      else
	      {
	         if (frame > stateEvent.Frame)
	         {
	            GameLog.LogWarning("KeyEventStream::ReadState: missed events, frame=" + frame + ", event=" + stateEvent.Frame);
	         }
	
	         return false;
	      }
	
	      return true;
	   }
	
	   /// <summary>
	   /// Moves the state cursor back to the first of the events at or after frame, so the next
	   /// ReadState at frame finds it. It always steps back once before checking. With frames 10,
	   /// 20 and 30, from index 2 and frame 20, index 1 holds 20, index 0 holds 10 &lt; 20, so the
	   /// cursor ends on 1. RewindKeyTo does the same for keys.
	   /// </summary>
	   public void RewindStateTo(int frame)
	   {
	      if (stateEvents.Count == 0)
	      {
	         return ;
	      }
	
	      if (stateReadIndex >= stateEvents.Count)
	      {
	         stateReadIndex = stateEvents.Count - 1;
	      }
	
	      bool rewind = false;
	      do
	      {
	         rewind = true;
	         stateReadIndex--;
	         if (stateReadIndex < 0)
	         {
	            stateReadIndex = 0;
	            rewind = false;
	         }
	         else
	         {
	            StateEvent stateEvent = stateEvents[stateReadIndex];
	            int eventFrame = stateEvent.Frame;
	            if (eventFrame < frame)
	            {
	               stateReadIndex++;
	               rewind = false;
	            }
	         }
	      }
	      while (rewind);
	   }
	
	   public void RewindKeyTo(int frame)
	   {
	      if (GetKeyEventCount() == 0)
	      {
	         return ;
	      }
	
	      if (keyReadIndex >= GetKeyEventCount())
	      {
	         keyReadIndex = GetKeyEventCount() - 1;
	      }
	
	      bool rewind = false;
	      do
	      {
	         rewind = true;
	         keyReadIndex--;
	         if (keyReadIndex < 0)
	         {
	            keyReadIndex = 0;
	            rewind = false;
	         }
	         else if (keyEvents[keyReadIndex].Frame < frame)
	         {
	            keyReadIndex++;
	            rewind = false;
	         }
	      }
	      while (rewind);
	   }
	
	   [ProtoContract()]
	   public struct KeyEvent
	   {
	      [ProtoMember(1)]
	      public int Frame;
	
	      [ProtoMember(2)]
	      public int FrameDelta;
	
	      [ProtoMember(3)]
	      public int Value;
	
	      [ProtoMember(4)]
	      public float Amount;
	   }
	
	   [ProtoContract()]
	   public struct StateEvent
	   {
	      [ProtoMember(1)]
	      public int Frame;
	
	      [ProtoMember(2)]
	      public int FrameDelta;
	
	      [ProtoMember(3)]
	      public Vector3F StateValue;
	   }
	}
}
