using System.Collections.Generic;
using System.Linq;

namespace AdLoading
{
    /// <summary>
    /// Owns the networking layers and advances them each update. Entries may be null until the next
    /// Update drops them.
    /// </summary>
    public class ChannelManager : State
    {
        public int MaxChannels = 10;

        public bool IsReady;

        // the networking layers
        private List<ProtocolBase> channels = new List<ProtocolBase>();

        protected ChannelManager()
        {
        }

        /// <summary>
        /// When the application quits: make sure all connections are going
        /// to be shutdown properly before.
        /// </summary>
        public override void OnApplicationQuit()
        {
            // close all connections
            DisconnectAll();
        }

        /// <summary>
        /// Called when the game object gets disabled -> make sure all connections are closed
        /// </summary>
        public override void OnDisable2()
        {
            base.OnDisable2();
            // close all connections
            DisconnectAll();
        }

        /// <summary>
        /// Adds a new networking layer
        /// </summary>
        /// <param name="channel">the networking layer to add</param>
        public void AddChannel(ProtocolBase channel)
        {
            // store it
            channels.Add(channel);
        }

        /// <summary>
        /// Static method to get the single instance of this class.
        /// </summary>
        /// <returns>the singleton pattern instance of this class</returns>
        public static ChannelManager Get()
        {
            return State.GetState<ChannelManager>();
        }

        /// <summary>
        /// convenience method to shutdown the connections of all networking layers
        /// </summary>
        public void DisconnectAll()
        {
            // Null entries are layers cleared by RemoveChannelsOf that Update has not yet dropped.
            foreach (ProtocolBase channel in channels)
            {
                if (channel == null)
                {
                    continue;
                }

                Connection connection = channel.GetConnection();
                if (connection != null)
                {
                    connection.Disconnect();
                }
                else
                {
                    AppCore.GameLog.WarnNoConnection();
                }
            }
        }

        /// <summary>
        /// Removes all networking layers which use the given connection.
        /// </summary>
        /// <param name="connection">the connection whose layers are removed</param>
        public void RemoveChannelsOf(Connection connection)
        {
            for (int index = 0; index < channels.Count; index++)
            {
                if ((channels[index] == null) || (channels[index].GetConnection() != connection))
                {
                    continue;               // select only the layers in question
                }

                // The slot is set to null rather than removed, so the list keeps its length while
                // it may be iterated. Update drops the nulls after advancing every layer.
                channels[index] = null;     // removed from the list on the next update
            }
        }

        /// <summary>
        /// Advances all networking layers.
        /// </summary>
        public override void Update()
        {
            // act on all networking layers
            for (int index = 0; index < channels.Count; index++)
            {
                ProtocolBase channel = channels[index];
                // A layer cleared earlier in this same loop is skipped.
                if (channel == null)
                {
                    continue;
                }

                channel.Update();
            }

            // remove all null entries
            channels.RemoveAll(channel => channel == null);
        }

        /// <summary>
        /// Return true, if there is at least one networking layer.
        /// </summary>
        /// <returns>true if any networking layer is present</returns>
        public bool HasChannels()
        {
            // Cleared layers not yet dropped do not count, so a list holding only nulls reports
            // false.
            return ((channels.Count > 0) && channels.Any(channel => channel != null));
        }
    }

}
